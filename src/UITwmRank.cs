/*
 * Modal ranking list for twm. Show requests /twm/getRankList and passes the whole response to the
 * UI. OnShow takes the response's "rank" list, the main actor's name and the TwmController, then
 * UpdateUI fills in the player's own rank description and tw value plus one row per ranked actor.
 * Rows are numbered by position, the player's own name is drawn in yellow, and tapping a row
 * queries and shows that actor's defense team.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UITwmRank : XUI {
    
    List<JsonTree> m_rankData;
    private GameObject m_master;
    private TwmController m_twCtrl;
    private string m_mainActorName;

    UITwmRank()
    {
        // The panel has no back navigation and uses a darkened modal backdrop.
        this.isNeedGoBack = false;
        this.modal = XUI.MODAL_TYPE.MODAL_WITH_DARK;
    }
    protected override void OnStart()
    {
        base.OnStart();
    }
    protected override void OnShow(XEvent e)
    {
        try
        {
            base.OnShow(e);

            m_master = GlobalManager.main_actor;
            m_twCtrl = m_master.GetTwmController();

            var props_ctrl = m_master.GetPropController();
            m_mainActorName = props_ctrl.GetString("name");

            // A response without "rank" leaves m_rankData null, and UpdateUI then draws nothing.
            m_rankData = e.ps.GetSubJsonTreeList("rank");
            UpdateUI();
        }
        catch (Exception ex)
        {
            GlobalManager.LogException(ex);
        }
    }
    private void UpdateUI()
    {
        try
        {
            if (m_rankData == null)
            {
                return;
            }

            UnityEngine.GameObject self_area = xSubObject("self_area");
            self_area.GetWidget<UILabel>("rank_desc").text = m_twCtrl.rank_desc;
            self_area.GetWidget<UILabel>("tw").text = LocalizationMgr.FormatNumber(m_twCtrl.tw);

            XList rank_list = this.xWidget<XList>("rank_list");
            rank_list.Resize(m_rankData.Count);
            for (int i = 0; i < rank_list.count; ++i)
            {
                UIWidget panel = rank_list[i];

                JsonTree actor_info = m_rankData[i];
                // A null entry leaves its row's widgets as they were.
                if (actor_info != null)
                {
                    var name = actor_info.GetString("name");
                    // The rank number comes from list position, not from a field, so the first
                    // entry is 1.
                    panel.GetWidget<XRankNo>("rankNo").SetNo(i + 1);
                    UILabel name_label = panel.GetWidget<UILabel>("name");
                    name_label.text = name;
                    // Rows are matched to the player by name, so any other entry with the same
                    // name is highlighted too.
                    if (name == m_mainActorName)
                    {
                        name_label.color = XColorTable.NameToColor("yellow");
                    }
                    else
                    {
                        name_label.color = XColorTable.NameToColor("white");
                    }

                    var nobility_level = actor_info.GetInt("nobility");
                    // The nobility config row, keyed by the actor's nobility level, supplies both
                    // the localized title and the icon sprite.
                    var nobilityConfig = ConfigManager.GetConfig("nobility", nobility_level);
                    var nobility = nobilityConfig.GetString("name");
                    nobility = Localization.Get(nobility);
                    panel.GetWidget<UILabel>("nobility_level").text = nobility;
                    panel.GetWidget<UILabel>("tw").text = LocalizationMgr.FormatNumber(actor_info.GetInt("tw"));

                    panel.GetWidget<UISprite>("icon_nobility").SetSpriteName(nobilityConfig.GetString("icon"));

                    NGUIEx.SetListener(panel.GetComponent<UIButton>(), () =>
                    {
                        // The lambda captures this row's panel and actor_info, so each row opens
                        // its own actor's team, anchored at that panel.
                        UISimpleHeroList.QueryAndShowActorTeam(panel.gameObject, actor_info.GetString("uid"), "twm.defense_team", true, true);
                    });
                }
            }
        }
        catch (Exception e)
        {
            GlobalManager.LogException(e);
        }
    }

    public static void Show()
    {
        GlobalManager.requestMgr.Request("/twm/getRankList", new JsonTree(), (string url, JsonTree req, string error, JsonTree ret) => {
            UIMgr.instance.ShowUI("TwmRankUI", ret);
        });
    }
}
