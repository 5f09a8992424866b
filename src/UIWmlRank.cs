/*
 * Ranking board UI with three tabs: player wm_tw, nation total wm_tw and yijie fragments. Fetched
 * lists are cached per board name. OnShow restores the last selected tab, defaulting to the wm_tw
 * board. SyncData requests a board's list when it is missing or when more than 300 seconds have
 * passed since the last request for any board. UpdateUI draws whatever is cached for the current
 * board, so a cached board appears at once and a missing one draws when its response arrives.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class UIWmlRank : XUI
{
    WmlController m_wmlCtrl;
    PropController m_propCtrl;
    GameObject m_master;
    /// <summary>
    /// Cache of rank lists keyed by board name. Each response replaces its board's entry, and
    /// entries are never removed.
    /// </summary>
    Dictionary<string, List<JsonTree>> m_rankList = new Dictionary<string, List<JsonTree>>();
    string m_mainActorName;
    const string NATION_TOTAL_WM_TW_RANK_NAME = "nation_total_wm_tw";
    const string WM_TW_RANK_NAME = "wm_tw";
    const string YIJIE_FRAGMENTS_RANK_NAME = "yijie_fragments";
    /// <summary>
    /// Time.time of the last request sent for any board. All boards share this one timestamp.
    /// </summary>
    float m_lastSyncTime;
    /// <summary>
    /// Kept across shows of this UI instance, so reopening returns to the last chosen board.
    /// </summary>
    string m_rankName;

    UIWmlRank ()
    {
        this.modal = MODAL_TYPE.MODAL_WITH_DARK;
    }
    protected override void OnStart()
    {
        base.OnStart();
    }

    protected override void OnShow(XEvent e)
    {
        try{
            base.OnShow(e);

            m_master = GlobalManager.main_actor;
            m_wmlCtrl = m_master.GetWmlController();
            m_propCtrl = m_master.GetPropController();
            m_mainActorName = m_propCtrl.GetString("name");

            var xCategory = this.gameObject.GetWidget<UIToggleEx>("category");
            xCategory.SetListener(()=>{

                m_rankName = xCategory.currentTab.name;
                SyncData();
                UpdateUI();
            });

            if (string.IsNullOrEmpty(m_rankName))
            {
                m_rankName = WM_TW_RANK_NAME;
            }

            xCategory.SetTab(m_rankName, false);

            SyncData();
            UpdateUI();
        }
        catch(Exception ex)
        {
            GlobalManager.LogException(ex);
        }
    }

    /// <summary>
    /// Returns null when no list has been fetched for the current board yet; UpdateUI then draws
    /// nothing.
    /// </summary>
    List<JsonTree> GetRankData()
    {
        List<JsonTree> ret;
        if (m_rankList.TryGetValue(m_rankName, out ret))
        {
            return ret;
        }

        return null;
    }

    void UpdateUI()
    {
        try {
            var rank_list = GetRankData();
            if (rank_list == null)
            {
                return;
            }

            var xList = this.xWidget<XList>("RankList");
            // Rows follow the order the server returned. The rank number is the 1-based row index,
            // so the first entry shows 1.
            xList.Resize(rank_list.Count);

            for (int i = 0; i < xList.count; i++)
            {
                UIWidget panel = xList[i];
                JsonTree rank = rank_list[i];
                if (rank == null)
                    continue;
                
                panel.GetWidget<XRankNo>("rankNo").SetNo(i + 1);
                
                var nation = NationMgr.instance.GetNationName(rank.GetString("nation_id"));
                string icon_name;
                // The nation board uses each entry's own icon. Player boards look up the nobility
                // config icon, with nobility defaulting to 1 when absent.
                if (m_rankName == NATION_TOTAL_WM_TW_RANK_NAME)
                {
                    icon_name = rank.GetString("icon");
                }
                else
                {
                    var nobility = rank.GetInt("nobility", 1);
                    var nobilityConfig = ConfigManager.GetConfig("nobility", nobility);
                    icon_name = nobilityConfig.GetString("icon");
                }

                panel.GetWidget<UISprite>("icon").SetSpriteName(icon_name);
                
                string name = rank.GetString("name");
                if (m_rankName == NATION_TOTAL_WM_TW_RANK_NAME)
                {
                    name = nation;
                }
                
                UILabel xName = panel.GetWidget<UILabel>("name");
                UILabel xInfo = panel.GetWidget<UILabel>("info");
                       
                // The nation board shows the nation name. Player boards show the player name,
                // yellow when it equals the main actor's name and white otherwise.
                xName.SetTextKey(name);
                if (m_rankName != NATION_TOTAL_WM_TW_RANK_NAME)
                {
                    if (name == m_mainActorName)
                    {
                        xName.color = XColorTable.NameToColor("yellow");
                    }
                    else
                    {
                        xName.color = XColorTable.NameToColor("white");
                    }
                       
                    // Robot players show the robot nation label instead of their nation.
                    if (rank.GetBool("is_robot"))
                    {
                        nation = Localization.Get("s_nation_yijie");
                    }
                
                    xInfo.text = nation;
                }
                else
                {
                    xInfo.text = Localization.Get("s_nation_power") + ":" + NationMgr.instance.GetNationPower(rank.GetString("nation_id"));
                }


                var xState = panel.gameObject.FindSubObject(WM_TW_RANK_NAME);
                var xFragments = panel.gameObject.FindSubObject("fragments_count");
                // The fragments board shows the fragments count and hides the wm_tw value. The
                // other two boards show the formatted wm_tw and hide the fragments count.
                if (m_rankName == YIJIE_FRAGMENTS_RANK_NAME)
                {
                    xState.SetActive(false);
                    xFragments.SetActive(true);
                    var xFragmentsText = xFragments.GetComponentInChildren<UILabel>();
                    xFragmentsText.text = " X " + rank.GetString("fragments_count");
                }
                else
                {
                    xState.SetActive(true);
                    var xStateText = xState.GetComponentInChildren<UILabel>();
                    xStateText.text = LocalizationMgr.FormatNumber( rank.GetInt(WM_TW_RANK_NAME));
                    xFragments.SetActive(false);
                }
            }

            // The footer shows the controller's own rank description for the current board.
            if (m_rankName == NATION_TOTAL_WM_TW_RANK_NAME)
            {
                xLabel("my_info").text = m_wmlCtrl.nationWmTwRankDesc;
            }
            else if (m_rankName == WM_TW_RANK_NAME)
            {
                xLabel("my_info").text = m_wmlCtrl.wmTwRankDesc;
            }
            else if (m_rankName == YIJIE_FRAGMENTS_RANK_NAME)
            {
                xLabel("my_info").text = m_wmlCtrl.yjFragmentRankDesc;
            }

            var xScrollView = gameObject.GetWidget<UIScrollView>("panel");
            xScrollView.ResetPosition();
        } catch (Exception e) {
            GlobalManager.LogException(e);
        }
    }

    void SyncData()
    {
        bool validate = false;
        var rank_list = GetRankData();
        // A request is sent when the current board has no cached list, or when more than 300
        // seconds have passed since the last request; otherwise the cached list is reused.
        if(rank_list == null || Time.time - m_lastSyncTime > 300)
        {
            validate = true;
        }

        if (validate == true)
        {
            // The timestamp is updated when the request is sent, not when it returns.
            m_lastSyncTime = Time.time;
            string rankName = m_rankName;
            GlobalManager.requestMgr.Request("wml/getRankList", JsonTree.Create("rank_name", rankName),
                delegate(string url, JsonTree req, string error, JsonTree ret)
            {
                // The board name is taken when the request is sent, so the list is stored under the
                // board that was asked for even if the tab changed in between.
                if (m_rankList.ContainsKey(rankName))
                {
                    m_rankList[rankName] = ret.GetSubJsonTreeList("rank");
                }
                else
                {
                    m_rankList.Add(rankName, ret.GetSubJsonTreeList("rank"));
                }
                // The response is stored even if the UI has closed, but the redraw happens only
                // while it is active.
                if (IsActive())
                    UpdateUI();
            });
        }
    }
}
