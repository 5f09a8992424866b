/*
 * Full-screen nation picker for one mainland. OnShow reads the mainland id and the completion
 * callback, then UpdateUI fills the mainland header and splits the nation list into tabs of
 * nation_each_page_count (default 10). Selecting a tab rebuilds the list with that page's slice.
 * Tapping an open nation asks NationMgr whether it can be entered, confirms with a message box,
 * stores the mainland and nation ids in PlayerPrefs, closes the screen and invokes the callback.
 * Back reopens the mainland picker with the same callback.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Text;

public class UISelectNation : XUI
{
    private JsonTree m_malineCfg;
    private string m_mainlandID;
    /// <summary>
    /// Page size for the tabs, read again on every OnShow.
    /// </summary>
    private int m_nationEachPageCount;
    private EventDelegate.Callback m_cb;
    private UISelectNation() : base()
    {
        uiType = XUI.UI_TYPE.FULL_SCREEN;
    }

    protected override void OnStart()
    {
        base.OnStart();
        // Back hands m_cb to the mainland picker, so the final callback still runs after the
        // player picks again.
        NGUIEx.SetListener(xButton("Back"),delegate {
            UISelectMainland.Show(m_cb);
        });
    }

    protected override void OnShow(XEvent e)
    {
        base.OnShow(e);
        m_nationEachPageCount = ConfigManager.misc.GetInt("nation_each_page_count", 10);
        m_mainlandID = e.ps.GetString("mainland_id");
        m_malineCfg = ConfigManager.GetConfig("mainland", m_mainlandID);
        m_cb = e.ps.GetObject("cb") as EventDelegate.Callback;
        UpdateUI();
    }

    void UpdateUI()
    {
        List<JsonTree> list = NationMgr.instance.GetNationList(m_mainlandID, false, true);
        UpdateMainlandInfo();
        UpdateNationAreaList(list);
    }

	void UpdateMainlandInfo()
	{
		NGUIEx.SetTextKey(xWidget<UILabel>("MainlandName"), m_malineCfg.GetString("name"));
		NGUIEx.SetTextKey(xWidget<UILabel>("MainlandDesc"), m_malineCfg.GetString("desc"));
		NGUIEx.SetSpriteName(xWidget<UISprite>("MainlandIcon"), m_malineCfg.GetString("icon"));
	}

    /// <summary>
    /// beginOrderIdx and endOrderIdx are inclusive zero-based positions in nationList. The XList is
    /// resized to the slice length, and slot i - beginOrderIdx shows nation i.
    /// </summary>
    private void UpdateNationList(List<JsonTree> nationList, int beginOrderIdx, int endOrderIdx)
    {
        XList itemList = xWidget<XList>("NationList");
        itemList.Resize(endOrderIdx - beginOrderIdx + 1);
        xWidget<UIScrollView>("NationListPanel").ResetPosition();
        int i = 0;
        foreach (JsonTree item in nationList)
        {
            // i counts every nation, including skipped ones, so it always matches the nation's
            // position in the full list.
            if (i < beginOrderIdx || i > endOrderIdx)
            {
                i++;
                continue;
            }
            JsonTree temp = item;
            int nationPower = temp.GetInt("nation_power");
            int nationScale = temp.GetInt("level",1);
            bool isOpen = temp.GetBool("is_open");
            System.DateTime openTime = temp.GetTime("open_time");
            System.DateTime preShowTime = temp.GetTime("pre_show_time");
            string nationName = Localization.Get(temp.GetString("name"));
            string nationID = temp.GetString("nation_id");
            UIWidget itemWidget = itemList[i - beginOrderIdx];
            GameObject nationLogo = GameObjectEx.FindSubObjectRecursive(itemWidget.gameObject, "Icon");
            GameObject nationLogoBorder = GameObjectEx.FindSubObjectRecursive(itemWidget.gameObject, "IconBorder");
            GameObject lockIcon = GameObjectEx.FindSubObjectRecursive(itemWidget.gameObject, "LockIcon");
            GameObject descParent = GameObjectEx.FindSubObjectRecursive(itemWidget.gameObject, "info");


            
           
            //判断国旗显示
            if (isOpen)
            {
                // Only open nations show their slot; the else branch below deactivates the slot of
                // a closed nation.
                itemWidget.gameObject.SetActive(true);
                NGUIEx.SetSpriteName(nationLogo.GetComponent<UISprite>(), temp.GetString("icon"));
                NGUIEx.SetSpriteName(nationLogoBorder.GetComponent<UISprite>(), temp.GetString("border"));
                lockIcon.SetActive(false);
                descParent.SetActive(true);
                
                //判断国家状态
                UILabel desc = descParent.GetComponentInChildren<UILabel>();
				string fontColor = temp.GetString("font_color");
                string status = temp.GetString("status");
                // Status hot, new or full picks a text key and colour; an empty or other status
                // hides the status line.
                if(!string.IsNullOrEmpty(status))
                {
                    if (status == "hot")
                    {
                        NGUIEx.SetTextKey(desc, "s_btn_hot_nation");
                        desc.color = XColorTable.NameToColor("orange");
                    }
                    else if (status == "new")
                    {
                        NGUIEx.SetTextKey(desc, "s_btn_new_nation");
                        desc.color = XColorTable.NameToColor("green");
                    }
                    else if (status == "full")
                    {
                        NGUIEx.SetTextKey(desc, "s_btn_full_nation");
                        desc.color = XColorTable.NameToColor("red");
                    }
                    else
                    {
                        descParent.SetActive(false);
                    }
                }
                else
                {
                    descParent.SetActive(false);
                }

                // If the nation's open_time is still ahead of server time, the status line is
                // always shown with the pre-open text in white, overriding the status chosen
                // above.
                if(openTime > GlobalManager.serverTime)
                {
                    descParent.SetActive(true);
                    NGUIEx.SetTextKey(desc, "s_btn_pre_nation");
                    desc.color = XColorTable.NameToColor("white");
                }
                // A non-empty font_color from the nation data replaces either colour whenever the
                // status line is visible.
                if(descParent.activeSelf && !string.IsNullOrEmpty(fontColor))
                {
                    desc.color = XColorTable.NameToColor(fontColor);
                }

				//国王名
				string kingName = temp.GetString("king_name");
				if(!string.IsNullOrEmpty(kingName))
				{
					itemWidget.GetWidget<XTitleLable>("King").SetText(kingName);
				}
				else
				{
					itemWidget.GetWidget<XTitleLable>("King").SetText(Localization.Get("s_nation_has_not_king"));
				}

                //国家发展阶段
                JsonTree nationGrow = ConfigManager.GetConfig("nation_grow", nationScale);
                // The growth stage name comes from the nation_grow config, keyed by the nation's
                // level, which defaults to 1.
                NGUIEx.SetTextKey(itemWidget.GetWidget<UILabel>("GrowName"), nationGrow.GetString("name"));

                //国家战力
				itemWidget.GetWidget<XTitleLable>("NationPower").SetText(LocalizationMgr.FormatNumber(nationPower));

                //国家名
                NGUIEx.SetTextKey(itemWidget.GetWidget<UILabel>("Name"), temp.GetString("name"));
                itemWidget.GetWidget<UILabel>("ID").text = nationID;
                // Entering goes through NationMgr.IsCanEnterNation first. Only its callback raises
                // the confirmation box, and only button index 1 commits the choice.
                NGUIEx.SetListener(itemWidget.GetComponent<UIButton>(), delegate
                {
                    NationMgr.instance.IsCanEnterNation(nationID,delegate{
                        string message_box_str = string.Format(Localization.Get("s_make_sure_select_nation"), nationName);
                        UIMgr.instance.ShowMessageBox(message_box_str, MessageBoxMode.OK_CANCEL, delegate(JsonTree e)
                            {
                                int btnIndex = e.GetInt("btnIndex");
                                if (btnIndex == 1)
                                {
                                    // Both ids are written to PlayerPrefs before the screen closes
                                    // and before m_cb runs.
                                    PlayerPrefs.SetString("mainland_id", m_mainlandID);
                                    PlayerPrefs.SetString("nation_id", nationID);
                                    CloseUI();
                                    if(m_cb != null)
                                    {
                                        m_cb();
                                    }
                                }
                            });
                    });
                    
                });

            }
            else
            {
                itemWidget.gameObject.SetActive(false);
            }
            
            i++;
        }
    }
    
    private void UpdateNationAreaList(List<JsonTree> nationList)
    {
        // The tab count rounds up: 25 nations with a page size of 10 give 3 tabs.
        int groupCount = Mathf.CeilToInt((float)nationList.Count / (float)m_nationEachPageCount);
        XList tabs = xWidget<XList>("NationAreaList");
        tabs.Resize(groupCount);
        for (int i = 0; i < groupCount; i++)
        {
            // Tab labels count from 1, so with page size 10 tab 1 reads "11-20", and every label
            // shows a full page's end.
            int beginOrderIdx = i * m_nationEachPageCount + 1;
            int endOrderIdx = (i + 1) * m_nationEachPageCount;
            tabs[i].GetComponentInChildren<UILabel>().text = beginOrderIdx.ToString() + "-" + endOrderIdx.ToString();
        }
        UIToggleEx xToggle = xWidget<UIToggleEx>("NationAreaList");
        xToggle.SetListener(delegate() {
            // The tab object's name is parsed as its zero-based index. For 25 nations and page
            // size 10, tab 2 gives begin 20 and end min(29, 24) = 24, a slice of 5.
            int tabIndex = Convert.ToInt32(xToggle.currentTab.name);
            int beginOrderIdx = tabIndex * m_nationEachPageCount;
            int endOrderIdx = Mathf.Min((tabIndex + 1) * m_nationEachPageCount - 1, nationList.Count - 1);
            UpdateNationList(nationList, beginOrderIdx, endOrderIdx);
        });
        // With no nations, no tab is selected and the nation list is not rebuilt.
        if (groupCount > 0)
        {
            xToggle.SetTab("0");
        }
    }

    protected override void OnClose(XEvent e)
    {
        base.OnClose(e);
        
        // Closing this screen also closes GuideClickUI.
        UIMgr.instance.CloseUI("GuideClickUI");

    }

    [ContextMenu("Test")]
    private void Test()
    {
        Show();
    }

    public static void Show()
    {
        UIMgr.instance.ShowUI("SelectNationUI");
    }
}
