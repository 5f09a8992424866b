/*
 * Walks a crafting tree for an item. The current item shows either its materials and a compound
 * button or, when it has no materials, where it drops. m_itemStack holds the path from the target
 * item down to the item being viewed and is drawn as a header row; clicking a material pushes onto
 * it, while a header click or going back pops. Handlers only change the stack and set
 * m_needUpdate, and SmartUpdate rebuilds the screen from them. After a successful compound the
 * animation returns to the parent item and notifies other screens when the target itself was made.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class UIEquipCompound : XUI
{
	private JsonTree m_curItem;
	private JsonTree m_hero;
	private JsonTree m_targetItem;

	private ItemController m_itemCtrl;
	private MainlineController m_mainlineCtrl;
	private PropController m_psCtrl;

	/// <summary>
	/// The bottom entry is the event's target item and the top is m_curItem. BackToLastItem never
	/// pops below one entry, so after OnShow the target stays at the bottom.
	/// </summary>
	private Stack<JsonTree> m_itemStack = new Stack<JsonTree>();
	/// <summary>
	/// Set by click and animation handlers; SmartUpdate rebuilds the UI on its next run and clears
	/// it.
	/// </summary>
	public bool  			m_needUpdate;

	private UIEquipCompound ()
	{
		AddSwitchUI ("subPanel", "CompoundContent");
		AddSwitchUI ("subPanel", "SourceContent");

		m_needUpdate = false;
	}

	protected override void OnStart() 
	{ 
		base.OnStart (); 

		StartSmartUpdate ();
	}

	protected override void OnShow(XEvent e)
	{
		base.OnShow(e);

		m_itemCtrl 			= GlobalManager.main_actor.GetItemController();
		m_mainlineCtrl		= GlobalManager.main_actor.GetMainlineController();
		m_psCtrl 			= GlobalManager.main_actor.GetPropController();

		m_targetItem 		= e.ps.GetSubJsonTree("item");
		SetCurItem (m_targetItem);
		m_hero 				= e.ps.GetSubJsonTree("hero");

		// Each show starts a fresh path containing only the target item.
		m_itemStack.Clear();
		m_itemStack.Push (m_curItem);
		UpdateUI();
	}

	private void UpdateUI()
	{
		
		try
		{
			//Item header
			XList itemHeader = xWidget<XList>("HeaderItemList");
			itemHeader.Resize (m_itemStack.Count);

			XList symbolHeader = xWidget<XList>("HeaderSymbolList");
			symbolHeader.Resize (m_itemStack.Count - 1);

			// A Stack enumerates from top to bottom, so the index starts at the last header slot:
			// the current item lands there, the target lands in slot 0, and only the first
			// iteration gets the select border. Symbols sit between items, hence one fewer.
			int headerIndex = m_itemStack.Count - 1;
			
			foreach (JsonTree item in m_itemStack)
			{
				XViewBox xViewBox = itemHeader[headerIndex].GetComponentInChildren<XViewBox>();
				xViewBox.SetItem (item);
				xViewBox.showTip = false;
				if (headerIndex == m_itemStack.Count - 1) 
				{
					itemHeader[headerIndex].gameObject.FindSubObjectRecursive ("selectBorder").SetActive (true);
				}
				else 
				{
					itemHeader[headerIndex].gameObject.FindSubObjectRecursive ("selectBorder").SetActive (false);
				}	
				// Clicking a header item makes it current and pops every entry above it.
				xViewBox.SetListener (null, 
									  _ => 
									  {
											SetCurItem (item);
											while (m_itemStack.Peek () != item) 
											{
												m_itemStack.Pop ();
											}
											m_needUpdate = true;
								      }
									 );
				headerIndex--;
			}

			List<string> needItem = m_curItem.GetStringList("need_item");
			// need_item is a flat list of id and count pairs. For example, ["a","2","b","5"] gives
			// two materials, the "equip_craft_2" tree sprite, and counts read from index 2*i+1.
			int materialNum = needItem.Count / 2;

			if (materialNum > 0)
			{
				SwitchUI ("subPanel", "CompoundContent");

				xLabel("Name").SetTextKey(m_curItem.GetString("name"));
				xWidget<XViewBox>("Equip").SetItem(m_curItem);

				NGUIEx.SetSpriteName (xWidget<UISprite>("TreeLine"), "equip_craft_" + materialNum.ToString ());
				xWidget<UISprite>("TreeLine").MakePixelPerfect ();

				XList materialItemList = xWidget<XList>("MaterialItemList");
				materialItemList.Resize(materialNum);
				// Fill the need item info
				for (int i = 0; i < materialNum; i++)
				{
					int index = i * 2;
					JsonTree item = ConfigManager.GetConfig ("item", needItem[index]);
					XViewBox xViewBox = materialItemList [i].GetComponentInChildren<XViewBox> ();
					xViewBox.showTip = false;
					xViewBox.SetItem (item);
					xViewBox.SetListener (item, _ => 
						{
							SetCurItem (item);
							// Drilling into a material makes it current and pushes the listener's
							// argument; the rebuild waits for SmartUpdate.
							m_itemStack.Push(_);
							m_needUpdate = true;
						}
					);
					int hasNum = m_itemCtrl.GetItemCount (needItem [index]);
					// Shows owned over required, for example "1/5".
					NGUIEx.GetWidget<UILabel>(materialItemList[i], "num").text = hasNum.ToString() + "/" + needItem[index + 1].ToString();
				}
					
				this.xButton("CompoundBtn").SetListener (() => 
					{
						// The item is captured when the button is pressed, so the animation gets
						// the item that was compounded even if m_curItem changes before the
						// callback.
						JsonTree item = m_curItem;
						m_itemCtrl.OnCompound(item,
							_ => 
							{
								PlayCompoundAnimation (item);
							});
					});

				int moneyCost = m_curItem.GetInt("need_money");
				XTitleLable price = xWidget<XTitleLable>("Price");
				price.SetText(moneyCost.ToString ());
				// The price turns red when the player's money is below the cost.
				if( m_psCtrl.GetInt("money") < moneyCost ){
					price.SetValueColor (XColorTable.NameToColor("red"));
				}else{
					price.SetValueColor (XColorTable.NameToColor("white"));
				}
			}
			else
			{
				SwitchUI ("subPanel", "SourceContent");
				xLabel("ItemName").SetTextKey(m_curItem.GetString("name"));
				xWidget<XViewBox>("Item").SetItem(m_curItem);

				GameObject dropLevelList = gameObject.FindSubObjectRecursive ("DropLevelList");
				GameObject dropSourceDesc = gameObject.FindSubObjectRecursive ("DropSourceDesc");

				JsonTree dropLevels = m_curItem.GetSubJsonTree("drop_levels");
				string dropSourceDescString = m_curItem.GetString ("drop_source_desc");

				// Items with "drop_levels" list each drop level, and clicking one opens that level
				// through MainlineController; otherwise the "drop_source_desc" text is shown.
				if (dropLevels != null) 
				{
					dropLevelList.SetActive (true);
					dropSourceDesc.SetActive (false);
					XList levels = dropLevelList.GetComponent<XList> ();
					levels.Resize (dropLevels.Count);
					int i = 0;
					foreach (var kvp in dropLevels)
					{
						var level = kvp.Value as JsonTree;
						var areaID = level.GetString ("area_id");
						var dungeonID = level.GetString ("dungeon_id");
						var levelID = level.GetString ("level_id");
						levels [i].GetComponent<XOutputLevel> ().SetLevel (levelID);
						levels [i].GetComponent<XOutputLevel> ().SetListener (null, 
						                                                      _ => 
							{
								m_mainlineCtrl.ShowLevelUI(levelID, true);
							}
						);
						i++;
					}
				} 
				else 
				{
					dropLevelList.SetActive (false);
					dropSourceDesc.SetActive (true);
					dropSourceDesc.GetComponent<UILabel>().SetTextKey (dropSourceDescString);
				}

				xButton ("GoBackBtn").SetListener (() => 
				{
					// Back steps up one item in the path, or closes the screen when only the
					// target is left.
					if (m_itemStack.Count > 1)
					{
						BackToLastItem();
					}
					else
					{
						CloseUI();
					}
				});
			}
		}
		catch (Exception ex)
		{
			GlobalManager.LogException(ex);
		}
	}

	private void BackToLastItem()
	{
		if (m_itemStack.Count > 1)
		{
			m_itemStack.Pop();
			SetCurItem (m_itemStack.Peek ());
			m_needUpdate = true;
		}
	}

	protected override void SmartUpdate() 
	{ 
		if (m_needUpdate) 
		{ 
			UpdateUI (); 
			m_needUpdate = false; 
		} 
	}

	private void SetCurItem(JsonTree item)
	{
		
		m_curItem = item;
	}

	protected override void OnClose(XEvent e)
	{
		base.OnClose (e);
	}

	/// <summary>
	/// Flies clones of every material view box to the Equip box. On completion it returns to the
	/// parent item (no pop when the target is the only entry) and shows the success message. When
	/// the compounded item is the target, it also sends "NotifyItemCompound" to
	/// "SoulEquipCompoundUI" and "EquipUI".
	/// </summary>
	private void PlayCompoundAnimation(JsonTree item)
	{
		GameObject equipObj = gameObject.FindSubObjectRecursive ("Equip");
		IEnumerable<GameObject> materialObjs = gameObject.FindSubObjectRecursive ("MaterialItemList").GetSubObjects();
		List<GameObject> materialViewBox = new List<GameObject> ();
		foreach (GameObject materialObj in materialObjs) 
		{
			materialViewBox.Add (materialObj.GetComponentInChildren<XViewBox> ().gameObject);
		}
		UIFlyGameObjectList.FlyToClone (materialViewBox, equipObj.transform.position, 0.5f, 0f, 1f,
						() => 
						{
							m_needUpdate = true;
							BackToLastItem ();
							UIMgr.instance.ShowMessage ("s_compound_success");
							if (item == m_targetItem)
							{
								UIMgr.instance.OnEvent ("SoulEquipCompoundUI", "NotifyItemCompound");
								UIMgr.instance.OnEvent ("EquipUI", "NotifyItemCompound");
							}

						}
						);
	}
}
