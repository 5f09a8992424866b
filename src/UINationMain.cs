/*
 * A full-screen nation page with a header and a function tab in which only "nationStrength" is
 * unlocked. OnShow selects that tab, and UpdateUI updates the lock icons, fills the header and
 * opens the strength view. Later tab changes go through PopupDetailUI. It opens UINationStrength
 * for the strength tab. For any other tab it switches back to the last accepted tab and shows a
 * "not open" message.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 系统界面--国家详情
/// </summary>
public class UINationMain : XUI
{
	private NationController m_nationCtrl;
	private PropController m_psCtrl;

	private UIToggleEx m_funcTab;
	/// <summary>
	/// Name of the last tab that opened successfully. It is restored when a locked tab is picked.
	/// </summary>
	private string m_curTab;

	private UINationMain()
	{
		isNeedGoBack = true;
		uiType = UI_TYPE.FULL_SCREEN;
		modal = MODAL_TYPE.MODAL_WITH_BLUR;
	}

	protected override void OnStart()
	{
		base.OnStart();
	}

	protected override void OnShow(XEvent e)
	{
		base.OnShow(e);
		m_nationCtrl = GlobalManager.main_actor.GetNationCotroller();
		m_psCtrl = GlobalManager.main_actor.GetPropController();

		// 取控件
		m_funcTab = this.xWidget <UIToggleEx>("FuncTab");

		m_funcTab.SetListener(delegate()
		{
			PopupDetailUI();
		});

		m_funcTab.SetTab("nationStrength");

		UpdateUI();
	}

	private void UpdateUI()
	{
		try
		{
			UpdateFuncTab();

			// 更新头部UI
			UpdateHeader();

			// 弹出详情界面
			PopupDetailUI();
		}
		catch (System.Exception ex)
		{
			GlobalManager.LogException(ex);
		}
	}

	private void UpdateFuncTab()
	{
		IEnumerable<GameObject> btnObjs = m_funcTab.gameObject.GetSubObjects();
		foreach (GameObject btnObj in btnObjs)
		{
			// Every child except nationStrength shows its lock icon.
			if (btnObj.name == "nationStrength")
			{
				GameObject locker = btnObj.FindSubObject("lock");
				locker.SetActive(false);
			}
			else
			{
				GameObject locker = btnObj.FindSubObject("lock");
				locker.SetActive(true);
			}
		}
	}

	private void UpdateHeader()
	{
		// 当前级别
		int curLevel = m_nationCtrl.nationLevel;

		// 取等级表
		JsonTree cfg = ConfigManager.GetConfig("nation_grow");

		// 当前的等级配置结构
		JsonTree curCfg = cfg.GetSubJsonTree(curLevel.ToString());

		// 取头部对象, 并更新
		GameObject header = gameObject.FindSubObjectRecursive("Header");
		header.GetWidget<UILabel>("nationName").text = m_nationCtrl.nationName;
		// King and treasury always show these fixed text keys, whatever the nation's state.
		header.GetWidget<UILabel>("kingName").SetTextKey("s_nation_has_not_king");
		header.GetWidget<UILabel>("nationTreasury").SetTextKey("s_unknown");
		header.GetWidget<UILabel>("nationLevel").SetTextKey(curCfg.GetString("name"));
		header.GetWidget<UISprite>("nationIcon").SetSpriteName(curCfg.GetString("icon"));
	}

	private void PopupDetailUI()
	{
		if (m_funcTab.currentTab.name == "nationStrength")
		{
			UINationStrength.Show();
		}
		else
		{
			// The return below skips the assignment, so m_curTab keeps the last accepted tab.
			m_funcTab.SetTab(m_curTab);

			UIMgr.instance.ShowMessage("s_feature_no_open_2");

			return;
		}

		m_curTab = m_funcTab.currentTab.name;
	}

	public static void Show()
	{
		UIMgr.instance.ShowUI("NationMainUI");
	}

	/// <summary>
	/// ContextMenu lets Show be run from the component's menu in the Unity editor.
	/// </summary>
	[UnityEngine.ContextMenu("show")]
	void Test()
	{
		Show();
	}
}
