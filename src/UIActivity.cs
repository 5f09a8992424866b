/*
 * Lists the activities passed in the show event and shows details for one selected activity.
 * OnShow takes the "alist" list from the event parameters. UpdateUI builds one row per activity,
 * selects the first, and wires each row to select its own activity. UpdateActivityDesc fills the
 * content area from m_act, the only state the two methods share. It then calls UpdateRewardInfo to
 * rebuild the reward layout by activity type and moves that layout under the description. Show
 * fetches the list from the server and opens the screen with the reply, so the event carries that
 * reply.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIActivity : XUI
{
    /// <summary>
    /// The activity shown in the content area. It is null when the list is empty, and the details
    /// are then hidden.
    /// </summary>
    private JsonTree m_act;
    /// <summary>
    /// Activity trees from the last show event. UpdateUI reads this list without a null check, so
    /// OnShow has to set it first.
    /// </summary>
    private List<JsonTree> m_actList;


    private UIActivity()
    {
        modal = MODAL_TYPE.MODAL_WITH_DARK;
    }
  
    protected override void OnStart()
    {
        base.OnStart();
    }

    protected override void OnShow(XEvent e)
    {
        base.OnShow(e);
        m_actList = e.ps.GetSubJsonTreeList("alist");
        UpdateUI();
    }

    void UpdateUI()
    {
        // Cleared first so that an empty list leaves no earlier selection behind and
        // UpdateActivityDesc hides the details.
        m_act = null;
        var acts = m_actList;
        var uiList = xWidget<XList>("activity_list");
        uiList.Resize(acts.Count);
        for (int i = 0; i < acts.Count; i++)
        {
            var act = acts[i];
            // The first row becomes the default selection.
            if (i == 0)
            {
                m_act = act;
            }
            var item = uiList[i];
            var uiName = (item).GetWidget<UILabel>("name");
            uiName.text = act.GetString("name");
            var uiTimeDesc = (item).GetWidget<UILabel>("time_desc");
            var start_time = act.GetTime("start_time");
            var end_time = act.GetTime("end_time");
            
            // A span longer than 360 days shows the "s_open" text instead of dates. A 400-day
            // activity shows "s_open", while a 30-day one shows its two short dates.
            if ((end_time - start_time).TotalDays > 360)
            {
                NGUIEx.SetTextKey(uiTimeDesc, "s_open");
            }
            else
            {
                uiTimeDesc.text = string.Format("{0} - {1}", start_time.ToShortDateString(), end_time.ToShortDateString()).ToString();
            }

            var obj_open = item.gameObject.FindSubObject("open");

            // The "open" marker is shown only for status "running". Any other status, including a
            // missing one, hides it.
            if (act.GetString("status") == "running")
            {
                obj_open.SetActive(true);
            }
            else
            {
                obj_open.SetActive(false);
            }

            // Each row's handler captures its own act, makes it the selection and refreshes the
            // details.
            NGUIEx.SetListener(item.GetComponent<UIButton>(), () =>
                {
                    m_act = act;
                    UpdateActivityDesc();
                    // Type "9" also opens RedeemUI. All other types reset the description scroll
                    // view to its start.
                    if (m_act.GetString("type") == "9")
                    {
                        UIMgr.instance.ShowUI("RedeemUI");
                    }
                    else
                    {
                        base.gameObject.GetWidget<UIScrollView>("desc_panel").ResetPosition();
                    }

                });
        }
        // Runs once after all rows are built. It shows the first activity, or hides the details
        // when the list is empty.
        UpdateActivityDesc();
    }

    void UpdateActivityDesc()
    {
        // The content area is found recursively, and the labels and the model node below are
        // looked up inside it.
        var desc_area = base.gameObject.FindSubObjectRecursive("content_area");
        if (m_act == null)
        {
            desc_area.SetActive(false);
            return;
        }

        desc_area.SetActive(true);
        NGUIEx.SetTextKey(desc_area.GetWidget<UILabel>("name"), m_act.GetString("name"));
        var uiTimeDesc = desc_area.GetWidget<UILabel>("time_desc");
        var start_time = m_act.GetTime("start_time");
        var end_time = m_act.GetTime("end_time");
        
        // Same 360-day rule as the list rows, but here the times are shown along with the dates.
        if ((end_time - start_time).TotalDays > 360)
        {
            NGUIEx.SetTextKey(uiTimeDesc, "s_open");
        }
        else
        {
            uiTimeDesc.text = string.Format("{0} {1} - {2} {3}",
                                                   start_time.ToShortDateString(),
                                                   start_time.ToShortTimeString(),
                                                   end_time.ToShortDateString(),
                                                   end_time.ToShortTimeString()).ToString();
        }

        // The current server-local time is shown as a short date and time.
        var st = TimeMgr.instance.GetServerLocalTime();
        desc_area.GetWidget<UILabel>("server_time_desc").text = string.Format("{0} {1}",                                               
                                               st.ToShortDateString(),
                                               st.ToShortTimeString()).ToString();

        var uiDesc = desc_area.GetWidget<UILabel>("desc");
        uiDesc.text = m_act.GetString("desc");
        // The reward layout is rebuilt first and then moved. Its position is set to
        // worldCorners[0] of the description label, which NGUI gives as the bottom-left corner, so
        // the rewards start just under the description text.
        UpdateRewardInfo();
        var xReward = xWidget<XLayout>("reward_layout");
        var np = uiDesc.worldCorners[0];
        xReward.transform.position = np;

        string model_preview = m_act.GetString("model_preview");
        var model_node = desc_area.FindSubObjectRecursive("model");
        // An empty or missing model_preview hides the model node. Otherwise the node is shown and
        // the named model is previewed in it.
        if (!string.IsNullOrEmpty(model_preview))
        {            
            model_node.SetActive(true);
            var preview = model_node.GetComponent<XModelPreviewer>();
            preview.PreviewModel(model_preview, 1f);
        }
        else
        {
            model_node.SetActive(false);
        }
    }

    /// <summary>
    /// Rebuilds the reward layout for m_act: it clears the layout, sets auto-size and top-left
    /// alignment, fills it by "type", then lays it out. Its only caller, UpdateActivityDesc, has
    /// already checked that m_act is not null. Exceptions are logged, not rethrown.
    /// </summary>
    void UpdateRewardInfo()
    {
        try
        {
            var rewards = xWidget<XLayout>("reward_layout");
            rewards.auto_adjust_size = true;
            rewards.align = UIWidget.Pivot.TopLeft;
            rewards.Clear();

            string type = m_act.GetString("type");
            // When set, the reward icons go on a separate horizontal row below their caption
            // instead of sharing the caption's row.
            bool start_new_row = m_act.GetBool("rewards_start_new_row");
            switch (type)
            {
                // Types 1, 2, 3, 4, 6, 8 and 11 get the "s_activity_reward" heading, and every
                // other type leaves the layout empty. Type 3 matches no inner case, so it shows
                // only the heading.
                case "1":
                case "2":
                case "3":
                case "6":
                case "8":
                case "4":
                case "11":
                    {
                        rewards.AddTextKey("s_activity_reward");

                        switch (type)
                        {
                            // Type 1: "reward" is a single mail_template id, and its rewards fill
                            // one row with no caption.
                            case "1":
                                {
                                    var reward_layout = rewards.AddHorizontal();
                                    reward_layout.SetCSSTag("act_reward");
                                    var _reward = ConfigManager.GetConfig("mail_template", m_act.GetString("reward"));
                                    if (start_new_row)
                                    {
                                        reward_layout = rewards.AddHorizontal();
                                    }
                                    reward_layout.AddRewards(_reward);
                                }
                                break;
                            case "2":
                                {
                                    // Type 2: "reward" is a flat list of pairs, each a caption
                                    // value followed by a mail_template id. For example, [100, a,
                                    // 500, b] gives two rows, the first captioned with 100 via
                                    // s_accu_recharge and showing a's rewards. The Count - 1 bound
                                    // drops an unpaired last entry, so [100, a, 500] gives one
                                    // row.
                                    var reward_vec = m_act.GetStringList("reward");
                                    for (int i = 0; i < reward_vec.Count - 1; i += 2)
                                    {
                                        var reward_layout = rewards.AddHorizontal();
                                        reward_layout.SetCSSTag("act_reward");
                                        reward_layout.AddHorizontal().AddText(string.Format(Localization.Get("s_accu_recharge"), (reward_vec[i])).ToString());
                                        if (start_new_row)
                                        {
                                            reward_layout = rewards.AddHorizontal();
                                        }
                                        var _reward = ConfigManager.GetConfig("mail_template", reward_vec[i + 1]);
                                        reward_layout.AddHorizontal().AddRewards(_reward);
                                    }
                                }
                                break;
                            case "4":
                                {
                                    // Type 4 uses the same pair list, with the first element of
                                    // each pair formatted into s_act_login_reward.
                                    var reward_vec = m_act.GetStringList("reward");
                                    for (int i = 0; i < reward_vec.Count - 1; i += 2)
                                    {
                                        var reward_layout = rewards.AddHorizontal();
                                        reward_layout.SetCSSTag("act_reward");
                                        reward_layout.AddHorizontal().AddText(string.Format(Localization.Get("s_act_login_reward"), (reward_vec[i])).ToString());
                                        if (start_new_row)
                                        {
                                            reward_layout = rewards.AddHorizontal();
                                        }
                                        var _reward = ConfigManager.GetConfig("mail_template", reward_vec[i + 1]);
                                        reward_layout.AddHorizontal().AddRewards(_reward);
                                    }
                                }
                                break;

                            case "6":
                                {
                                    var reward_vec = m_act.GetStringList("reward");
                                    for (int i = 0; i < reward_vec.Count - 1; i += 2)
                                    {
                                        var reward_layout = rewards.AddHorizontal();
                                        reward_layout.SetCSSTag("act_reward");
                                        // Type 6: the first element of each pair is a nobility
                                        // config id, and that config's localized name fills the
                                        // caption.
                                        string noble_name = Localization.Get(ConfigManager.GetConfig("nobility", reward_vec[i]).GetString("name"));
                                        reward_layout.AddHorizontal().AddText(string.Format(Localization.Get("s_act_nobility_levelup_reward"), (noble_name)).ToString());
                                        if (start_new_row)
                                        {
                                            reward_layout = rewards.AddHorizontal();
                                        }
                                        var _reward = ConfigManager.GetConfig("mail_template", reward_vec[i + 1]);
                                        reward_layout.AddHorizontal().AddRewards(_reward);
                                    }
                                }
                                break;

                            case "8":
                                {
                                    var reward_vec = m_act.GetStringList("reward");
                                    for (int i = 0; i < reward_vec.Count - 1; i += 2)
                                    {
                                        var reward_layout = rewards.AddHorizontal();
                                        reward_layout.SetCSSTag("act_reward");
                                        // Type 8: the first element is a nation_grow config id.
                                        // Its localized name and its star_level fill the caption's
                                        // two slots.
                                        var nation_cfg = ConfigManager.GetConfig("nation_grow", reward_vec[i]);
                                        string name = Localization.Get(nation_cfg.GetString("name"));                                        
                                        reward_layout.AddHorizontal().AddText(string.Format(Localization.Get("s_act_nation_upgrade_reward"), name, nation_cfg.GetInt("star_level")).ToString());
                                        if (start_new_row)
                                        {
                                            reward_layout = rewards.AddHorizontal();
                                        }
                                        var _reward = ConfigManager.GetConfig("mail_template", reward_vec[i + 1]);
                                        reward_layout.AddHorizontal().AddRewards(_reward);
                                    }
                                }                                
                                break;
                            case "11":
                                {
                                    var reward_vec = m_act.GetStringList("reward");
                                    for (int i = 0; i < reward_vec.Count - 1; i += 2)
                                    {
                                        var reward_layout = rewards.AddHorizontal();
                                        reward_layout.SetCSSTag("act_reward");
                                        // Type 11: the first element goes into the caption
                                        // unchanged.
                                        var level = reward_vec[i];
                                        reward_layout.AddHorizontal().AddText(string.Format(Localization.Get("s_act_levelup_reward"), level).ToString());
                                        if (start_new_row)
                                        {
                                            reward_layout = rewards.AddHorizontal();
                                        }
                                        var _reward = ConfigManager.GetConfig("mail_template", reward_vec[i + 1]);
                                        reward_layout.AddHorizontal().AddRewards(_reward);
                                    }                                    
                                }
                                break;
                        }
                    }
                    break;                

                default:
                    break;
            }
            // Runs for every type, including those that added nothing, so the cleared layout is
            // always laid out again.
            rewards.Layout();
        }
        catch (Exception e) { GlobalManager.LogException(e); }
    }

    public static void Show()
    {
        // The reply tree is handed to ShowUI unchanged, so OnShow reads "alist" from it.
        GlobalManager.requestMgr.Request("/activity/getActivityShowList", new JsonTree(), (url, req, error, ret) =>
            {
                UIMgr.instance.ShowUI("ActivityUI", ret);
            }, true, false);
    }
}
