/// <summary>
/// 好友主界面
/// </summary>
public class UIFriendMain : XUI 
{
    UIFriendMain()
	{
		this.isNeedGoBack = true;
        this.uiType = XUI.UI_TYPE.FULL_SCREEN;        
	}

    private UIToggleEx m_funcTab;
    FriendController m_friendCtrl;
    GuideController m_guideCtrl;

	protected override void OnStart()
	{
		base.OnStart();
        m_funcTab = this.xWidget<UIToggleEx>("FuncBtns");
        // Tab changes go through PopupDetailUI, which opens the sub-view for the selected tab.
        m_funcTab.SetListener(PopupDetailUI);

        this.xButton("TakeBrokerage").SetListener(() =>
        {
            // Matches UpdateBrokerage, which disables the button when brokerage is zero or less.
            if(m_friendCtrl.brokerage > 0)
            {
                m_friendCtrl.TakeBrokerage(() => 
                {
                    UpdateBrokerage();
                });
            }
        });

		this.xButton("HireHeroList").SetListener(() =>
        {
            UIMgr.instance.ShowUI("FriendHireHeroListUI");
        });
    }
	
	protected override void OnShow(XEvent e)
    {
        base.OnShow(e);
        m_friendCtrl = GlobalManager.main_actor.GetFriendController();
        m_guideCtrl = GlobalManager.main_actor.GetGuideController();                
        UISystemBar.ShowSystemBar();

        //默认显示好友列表界面
        m_funcTab.SetTab("FriendList");

        // The brokerage label and button state are refreshed on every show.
        UpdateBrokerage();

		m_guideCtrl = GlobalManager.main_actor.GetGuideController();
        //注册监听
        m_guideCtrl.SetEventListener("actor.friend", this, (xe) => 
        {
            // Guide events under "actor.friend" refresh the tabs' guide points while the view is
            // shown.
            UpdateGuidePointState();
        });

        UpdateGuidePointState();
    }
    void UpdateGuidePointState()
    {
        // Each tab's guide point follows whether its own guide key still needs handling.
        m_funcTab.gameObject.FindSubObject("FriendList").SetGuidePoint(m_guideCtrl.IsNeedHandle("actor.friend.friendList"));
        m_funcTab.gameObject.FindSubObject("Request").SetGuidePoint(m_guideCtrl.IsNeedHandle("actor.friend.requset"));
        m_funcTab.gameObject.FindSubObject("AddFriend").SetGuidePoint(m_guideCtrl.IsNeedHandle("actor.friend.addFriend"));
    }

    void UpdateBrokerage()
    {
        this.xWidget<UILabel>("Money").text = m_friendCtrl.brokerage.ToString();
        // The button is enabled only while there is brokerage to collect.
        this.xButton("TakeBrokerage").isEnabled = m_friendCtrl.brokerage > 0;
    }

    void PopupDetailUI()
    {
        // Tab names map to sub-views; a tab with any other name opens nothing.
        if (m_funcTab.currentTab.name == "FriendList")
        {
            UIMgr.instance.ShowUI("FriendListUI");
        }
        else if (m_funcTab.currentTab.name == "Request")
        {
            UIMgr.instance.ShowUI("FriendRequestUI");
        }
        else if (m_funcTab.currentTab.name == "AddFriend")
        {
            UIMgr.instance.ShowUI("AddFriendUI");
        }
    }
}
