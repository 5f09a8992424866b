/*
 * Full-screen mainland picker. UpdateUI counts the open nations of every mainland in config and
 * finds the mainland holding the most recently opened nation. It then binds one Mainland_N object
 * to each config entry. Tapping an open mainland opens SelectNationUI with the mainland id and the
 * callback received in OnShow, so the callback travels through both screens. A closed mainland
 * only shows a message.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Text;

public class UISelectMainland : XUI
{
	private UISelectMainland() : base()
	{
		uiType = XUI.UI_TYPE.FULL_SCREEN;
	}

	protected override void OnStart()
	{
		base.OnStart();
		GameObject UI = GameObjectEx.FindSubObjectRecursive(gameObject,"UI");
		// Clicks and presses on the UI object are forwarded as 2D raycasts at the last world
		// position of the UI camera.
		NGUIEx.SetListener(UI, delegate() {
			GlobalManager.RayCast2DClick(UICamera.lastWorldPosition);
		});
		NGUIEx.SetPressListener(UI, delegate(GameObject go, bool isPress) {
			GlobalManager.RayCast2DPress(UICamera.lastWorldPosition, isPress);
		});
	}

	private EventDelegate.Callback m_cb;
	protected override void OnShow(XEvent e)
	{
		base.OnShow(e);
		m_cb = e.ps.GetObject("cb") as EventDelegate.Callback;
		UpdateUI();
	}

	void UpdateUI()
	{
		JsonTree mainlandList = ConfigManager.GetConfig("mainland");
		JsonTree mainlandData = null;
		JsonTree mainKeyData = new JsonTree();
		JsonTree value;
		string key;
		List<JsonTree> nationList;
		// First pass: each mainland's nation count is stored under its config key, and the newest
		// nation is tracked by comparing only the first nation of each mainland's list by
		// open_time.
		foreach(KeyValuePair<string, System.Object> pair in mainlandList)
		{
			value = pair.Value as JsonTree;
			key = pair.Key;
			nationList = NationMgr.instance.GetNationList(key, false, true);
			mainKeyData.SetInt(key, nationList.Count);
			if(nationList.Count > 0)
			{
				if (mainlandData == null)
				{
					mainlandData = nationList[0];
				}
				// Only a strictly later open_time replaces the pick, so on a tie the mainland
				// enumerated first keeps it.
				if (nationList[0].GetTime("open_time") > mainlandData.GetTime("open_time"))
				{
					mainlandData = nationList[0];
				}
			}
		}
		// Second pass binds config entries in enumeration order to objects Mainland_1, Mainland_2
		// and so on, so the scene needs one such object per config entry.
		int i = 1;
		JsonTree mainlandCfg;
		string itemName;
		foreach(KeyValuePair<string, System.Object> pair in mainlandList)
		{
			mainlandCfg = pair.Value as JsonTree;
			// isOpen and mainlandID are locals inside the loop, so each button's delegate captures
			// its own mainland's values.
			bool isOpen = mainKeyData.GetInt(pair.Key) > 0;
            string mainlandID = mainlandCfg.GetString("id");
			itemName = "Mainland_" + i;
			GameObject item = GameObjectEx.FindSubObjectRecursive(gameObject, itemName);
			GameObject xMainlandHighlight = GameObjectEx.FindSubObject(item, "Highlight");
			xMainlandHighlight.SetActive(false);
			NGUIEx.SetTextKey(item.GetWidget<UILabel>("MainlandName"), mainlandCfg.GetString("name"));
			NGUIEx.SetListener(item.GetComponent<UIButton>(), delegate() {
                if (isOpen)
                {
                    UIMgr.instance.ShowUI("SelectNationUI", JsonTree.Create("mainland_id", mainlandID, "cb", m_cb));
                }
                else
                {
                    UIMgr.instance.ShowMessage("s_mainland_not_open");
                }

			});
			// The highlight follows the press state and is hidden again on every rebuild.
			NGUIEx.SetPressListener(item, delegate(GameObject go, bool isPress) {
				xMainlandHighlight.SetActive(isPress);
			});
			GameObject NationInfo = GameObjectEx.FindSubObject(item, "NationInfo");
			GameObject NotActivate = GameObjectEx.FindSubObject(item, "NotActivate");
			if(isOpen)
			{
				NationInfo.SetActive(true);
				NotActivate.SetActive(false);
				NationInfo.GetWidget<UILabel>("NationCount").text = mainKeyData.GetString(mainlandID);
				GameObject NewNationArea = GameObjectEx.FindSubObject(NationInfo, "NewNationArea");
				// Only the mainland that owns the newest nation shows that nation's name.
				if(mainlandData != null && mainlandData.GetString("mainland_id") == mainlandID)
				{
					NewNationArea.SetActive(true);
					NGUIEx.SetTextKey(NewNationArea.GetWidget<UILabel>("NewNationName"), mainlandData.GetString("name"));
				}
				else
				{
					NewNationArea.SetActive(false);

				}
			}
			else
			{
				NationInfo.SetActive(false);
				NotActivate.SetActive(true);
			}
			i++;
		}
	}

	/// <summary>
	/// Entry point that passes cb to the screen under the "cb" show parameter.
	/// </summary>
	public static void Show(EventDelegate.Callback cb)
	{
		UIMgr.instance.ShowUI("SelectMainlandUI", JsonTree.Create("cb", cb));
	}

	[ContextMenu("Test")]
	void Test()
	{
		UIMgr.instance.ShowUI("SelectMainlandUI");
	}
}
