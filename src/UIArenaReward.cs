/*
 * Builds the arena post-battle settlement screen from the parameters it is shown with. OnShow
 * copies the result, medal, score, win-streak, drop and rank values into fields, picks the success
 * or fail background, and starts the animation. StartAnimation hides the content sections and
 * shows the result badge. UpdateUI then fills the nobility panel at once and queues the score
 * rows, each dropped item and the buttons on a TimeSequence with rising delays. The Back button
 * closes the screen, closing returns to the previous UI, and a rank-reward prompt may follow the
 * buttons.
 */
using UnityEngine;

/// <summary>
/// 处理竞技场结束奖励，战斗结算页面
/// </summary>
public class UIArenaReward : XUI
{
    /// <summary>
    /// 挑战结果
    /// </summary>
    private string m_result;
    /// <summary>
    /// 本次战斗得到的勋章奖励
    /// </summary>
    private int m_reward_stars;
    /// <summary>
    /// 本次战斗挑战积分的奖励
    /// </summary>
    private int m_combat_rewards;
    /// <summary>
    /// 连续胜利积分奖励 (如果为0，表示没有)
    /// </summary>
    private int m_consecStars;
    /// <summary>
    /// 掉落道具 (有可能是空的：分数小扣的比较多的时候)
    /// </summary>
    private JsonTree m_dropItems;
    /// <summary>
    /// 历史最高排名奖励钻石
    /// </summary>
    private int m_rankPercentDiamonds;
    /// <summary>
    /// 历史最高排名百分比
    /// </summary>
    private float m_highRankPercent;
    /// <summary>
    /// 当前排名百分比
    /// </summary>
    private float m_currentRankPercent;
    /// <summary>
    /// 属性控制器
    /// </summary>
    private PropController m_psCtrl;
    /// <summary>
    /// 英雄管理器
    /// </summary>
    private HeroController m_heroCtrl;
    /// <summary>
    /// 竞技场
    /// </summary>
    private ArenaController m_arenaCtrl;
    /// <summary>
    /// 竞技场胜利失败标志图片
    /// </summary>
    private GameObject m_xResultObj;
    /// <summary>
    /// 内容控件的父结点
    /// </summary>
    private GameObject m_xContentObj;

    /// <summary>
    /// Cache fields filled by the matching x-prefixed properties on first use; a field Unity
    /// reports as null, which includes a destroyed object, is looked up again.
    /// </summary>
    private GameObject m_xNobility;
    private GameObject m_xCombatRewards;
    private GameObject m_xConsecRewards;
    private GameObject m_xConsecWin;
    private GameObject m_xItems;
    private GameObject m_xItemList;
    private GameObject m_xItemTitle;
    private GameObject m_xFuncBtns;
    private GameObject m_xSuccessBg;
    private GameObject m_xFailBg;

    private UIArenaReward()
    {
        modal = XUI.MODAL_TYPE.MODAL_WITH_DARK;
    }

    /// <summary>
    /// Parent of the combat, win-streak and streak-label sections; those properties search beneath
    /// it rather than the whole screen.
    /// </summary>
    private GameObject xContentObj
    {
        get
        {
            if (m_xContentObj == null)
            {
                m_xContentObj = gameObject.FindSubObjectRecursive("Content");
            }
            return m_xContentObj;
        }
    }

    protected override void OnStart()
    {
        base.OnStart();
    }

    protected override void OnShow(XEvent e)
    {
        base.OnShow(e);

        // 读取参数
        m_result = e.ps.GetString("result");
        m_reward_stars = e.ps.GetInt("reward_stars");
        m_combat_rewards = e.ps.GetInt("combat_rewards");
        m_consecStars = e.ps.GetInt("consec_stars");
        // UpdateUI reads "count" and "id" from this tree: it builds count slots that all show the
        // one item id.
        m_dropItems = e.ps.GetSubJsonTree("drop_item");
        // 添加历史最高排名奖励参数
        m_rankPercentDiamonds = e.ps.GetInt("arena_rank_weekly_diamonds");
        m_highRankPercent = e.ps.GetFloat("highest_rank_percent");
        m_currentRankPercent = e.ps.GetFloat("current_rank_percent");

        // m_psCtrl supplies the live star and win-streak values and m_arenaCtrl the nobility tier;
        // both are fetched again on every show.
        m_psCtrl = GlobalManager.main_actor.GetPropController();
        m_heroCtrl = GlobalManager.main_actor.GetHeroController();
        m_arenaCtrl = GlobalManager.main_actor.GetArenaController();

        // Found again and hidden on every show, so the badge only reappears when ShowResult
        // activates it.
        m_xResultObj = gameObject.FindSubObjectRecursive("Result");
        m_xResultObj.SetActive(false);

        // Only the exact string "success" counts as a win; any other value, null included, shows
        // the fail background. ShowResult applies the same test to the badge.
        if (m_result == "success")
        {
            xSuccessBg.SetActive(true);
            xFailBg.SetActive(false);
        }
        else
        {
            xSuccessBg.SetActive(false);
            xFailBg.SetActive(true);
        }

        StartAnimation();
    }

    private void StartAnimation()
    {
        // Every section starts hidden so the timed steps in UpdateUI can reveal them one by one.
        ClearContent();

        ShowResult(m_result, delegate()
        {
            // ShowResult calls this callback immediately, so the check runs within the same call
            // as OnShow and skips filling when the screen is no longer active in the hierarchy.
            if (gameObject.activeInHierarchy == false)
            {
                return;
            }

            ShowContent();
        });
    }

    /// <summary>
    /// Activates the badge, shows the Success or Fail child to match result, then calls cb
    /// synchronously; a null cb is allowed.
    /// </summary>
    private void ShowResult(string result, EventDelegate.Callback cb)
    {
        m_xResultObj.SetActive(true);

        var successObj = m_xResultObj.FindSubObject("Success");
        var failObj = m_xResultObj.FindSubObject("Fail");

        if (result == "success")
        {
            successObj.SetActive(true);
            failObj.SetActive(false);
        }
        else
        {
            successObj.SetActive(false);
            failObj.SetActive(true);
        }

        if (cb != null)
        {
            cb();
        }
    }

    private void ShowContent()
    {
        UpdateUI();
    }

    private void ClearContent()
    {
        xNobilityPanel.SetActive(false);
        xCombatRewards.SetActive(false);
        xConsecRewards.SetActive(false);
        xItemPanel.FindSubObject("ItemTitle").SetActive(false);
        xItemPanel.FindSubObjectRecursive("ItemList").SetActive(false);
        xConsecWin.SetActive(false);
        xFuncBtns.SetActive(false);
    }

    private void UpdateUI()
    {
        try
        {
            // The screen's TimeSequence is added on first use and cleared before new actions are
            // queued.
            TimeSequence seq = gameObject.CheckAddComponent<TimeSequence>();
            seq.Clear();

            // Delays build up along t. With m_reward_stars 3 and m_consecStars 2, the score row
            // appears at 0.5 and the streak row at 0.5+1.5=2.0. t then becomes 3.0, so items
            // appear at 3.2, 3.4 and so on, and the buttons at 3.5. A negative m_reward_stars
            // subtracts from t and moves the later steps earlier.
            float t = 0.0f;

            UpdateNobility();

            // 积分
            t += 0.5f;
            UpdateCombatRewards(seq, t);

            t += m_reward_stars * 0.5f;
            UpdateConsecRewards(seq, t);

            t += m_consecStars * 0.5f;

            // The list is activated only while the slots are resized and each slot is hidden, then
            // hidden again; AddItem later shows the list and one slot per timed step.
            xItemList.SetActive(true);

            XList item_list = xItemList.GetComponentInChildren<XList>();
            // A count of 0 queues no item steps, so the title and list stay hidden.
            int count = m_dropItems.GetInt("count");
            item_list.Resize(count);

            foreach (var item in item_list)
            {
                item.gameObject.SetActive(false);
            }

            xItemList.SetActive(false);

            string itemID = m_dropItems.GetString("id");

            for (int i = 0; i < count; ++i)
            {
                // item is declared inside the loop body, so each delegate captures its own slot.
                UIWidget item = item_list[i];
                seq.AddDelayedAction(t + 0.2f * ((i) + 1), null, delegate(object userdata, int __no)
                {
                    AddItem(item, itemID);
                });
            }

            // Buttons appear 0.5 after t, before the third and later items at t+0.6 onward; the
            // Back listener is attached here each time the sequence runs.
            seq.AddDelayedAction(t + 0.5f, null, delegate(object userdata, int __no)
            {
                xFuncBtns.SetActive(true);

                NGUIEx.SetListener(xFuncBtns.GetWidget<UIButton>("Back"), delegate()
                {
                    CloseUI();
                });

                CheckShowRankPercentRewardsUI();
            });

            seq.Begin();
        }
        catch (System.Exception e)
        {
            GlobalManager.LogException(e);
        }
    }

    /// <summary>
    /// 检查显示排名相关奖励
    /// </summary>
    private void CheckShowRankPercentRewardsUI()
    {
        // Opens the prompt only for a positive diamond reward; zero or negative shows nothing.
        if (m_rankPercentDiamonds > 0)
        {
            UIArenaRankPrompt.Show(m_highRankPercent, m_currentRankPercent, m_rankPercentDiamonds);
        }
    }

    private void UpdateNobility()
    {
        JsonTree t = m_arenaCtrl.nobility;

        xNobilityPanel.SetActive(true);

        xNobilityPanel.FindSubObject("NobilityName").GetComponent<UILabel>().SetTextKey(t.GetString("name"));

        XSmoothSlideBar xBar = xNobilityPanel.GetComponentInChildren<XSmoothSlideBar>();
        // Fill ratio is current stars over the tier's need_stars; for example, 30 of 60 gives 0.5
        // and the text "30/60".
        xBar.SetTargetValue((float)m_psCtrl.GetInt("arena.stars") / (float)t.GetInt("need_stars"), false);
        xBar.SetText(m_psCtrl.GetInt("arena.stars") + "/" + t.GetInt("need_stars"));

        // A negative medal change shows SubMedal with its magnitude, so -5 reads "- 5"; zero or
        // positive shows AddMedal, so 0 reads "+ 0".
        if (m_reward_stars < 0)
        {
            xNobilityPanel.FindSubObject("AddMedal").SetActive(false);

            GameObject xSubMedal = xNobilityPanel.FindSubObject("SubMedal");
            xSubMedal.SetActive(true);
            UILabel eValue = xSubMedal.GetComponentInChildren<UILabel>();
            eValue.text = "- " + Mathf.Abs(m_reward_stars);
        }
        else
        {
            xNobilityPanel.FindSubObject("SubMedal").SetActive(false);

            GameObject xAddMedal = xNobilityPanel.FindSubObject("AddMedal");
            xAddMedal.SetActive(true);
            UILabel aValue = xAddMedal.GetComponentInChildren<UILabel>();
            aValue.text = "+ " + Mathf.Abs(m_reward_stars);
        }
    }

    /// <summary>
    /// Queues the score row; m_combat_rewards is read when the action runs. Zero or positive goes
    /// to AddStarLevel and negative to SubStarLevel, both given the absolute value, so -2 shows two
    /// stars on the Sub row.
    /// </summary>
    private void UpdateCombatRewards(TimeSequence seq, float time)
    {
        seq.AddDelayedAction(
            time,
            null,
            delegate(object userdata, int __no)
            {
                xCombatRewards.SetActive(true);

                if (m_combat_rewards >= 0)
                {
                    xCombatRewards.FindSubObject("SubStarLevel").SetActive(false);

                    GameObject xAddStarLevel = xCombatRewards.FindSubObject("AddStarLevel");
                    xAddStarLevel.SetActive(true);
                    xAddStarLevel.GetComponentInChildren<XStarLevel>().SetStarLevel(Mathf.Abs(m_combat_rewards),"1");
                }
                else
                {
                    xCombatRewards.FindSubObject("AddStarLevel").SetActive(false);

                    GameObject xSubStarLevel = xCombatRewards.FindSubObject("SubStarLevel");
                    xSubStarLevel.SetActive(true);
                    xSubStarLevel.GetComponentInChildren<XStarLevel>().SetStarLevel(Mathf.Abs(m_combat_rewards),"1");
                }
            }
        );
    }

    /// <summary>
    /// Queues the win-streak row, whose label shows arena.consec_wins. A positive m_consecStars
    /// shows that many stars with a yellow value; zero or less shows the s_empty text with a red
    /// value.
    /// </summary>
    private void UpdateConsecRewards(TimeSequence seq, float time)
    {
        seq.AddDelayedAction(
            time,
            null,
            delegate(object userdata, int __no)
            {
                xConsecRewards.SetActive(true);
                xConsecWin.SetActive(true);

                XTitleLable xLabel = xConsecWin.GetComponent<XTitleLable>();

                xLabel.SetText(m_psCtrl.GetString("arena.consec_wins"));

                if (m_consecStars > 0)
                {
                    xConsecRewards.FindSubObject("Desc").SetActive(false);

                    GameObject xAddStarLevel = xConsecRewards.FindSubObject("AddStarLevel");
                    xAddStarLevel.SetActive(true);
                    xAddStarLevel.GetComponentInChildren<XStarLevel>().SetStarLevel(m_consecStars, "1");

                    xLabel.SetValueColor(XColorTable.NameToColor("yellow"));
                }
                else
                {
                    xConsecRewards.FindSubObject("AddStarLevel").SetActive(false);

                    GameObject xSubStarLevel = xConsecRewards.FindSubObject("Desc");
                    xSubStarLevel.SetActive(true);
                    xSubStarLevel.GetComponentInChildren<UILabel>().SetTextKey("s_empty");

                    xLabel.SetValueColor(XColorTable.NameToColor("red"));
                }
            }
        );
    }

    /// <summary>
    /// Runs once per timed item step; the first call activates the title and the list, and later
    /// calls find them already active.
    /// </summary>
    private void AddItem(UIWidget xItem, string itemID)
    {
        if (xItemTitle.activeSelf == false)
        {
            xItemTitle.SetActive(true);
        }

        if (xItemList.activeSelf == false)
        {
            xItemList.SetActive(true);
        }

        xItem.gameObject.SetActive(true);

        XViewBox viewbox = xItem.GetComponentInChildren<XViewBox>();
        viewbox.SetItem(itemID);

        // 做一个表现
        NextFrame(delegate(XEvent o)
        {
            Vector3 origin = viewbox.transform.localScale;
            Vector3 start = origin * 2f;
            viewbox.transform.localScale = start;
            TweenScale.Begin(viewbox.gameObject, 0.2f, origin);
        });
    }

    protected override void OnClose(XEvent e)
    {
        base.OnClose(e);
        // Control returns to whichever UI the current state showed before this screen.
        GlobalManager.instance.currentState.ReturnToLastUI();
    }

    #region 组件名

    /// <summary>
    /// Nobility, Items, ItemList, ItemTitle, FuncBtns and the two backgrounds are searched for
    /// across the whole screen, and each result is cached in its m_ field.
    /// </summary>
    private GameObject xNobilityPanel
    {
        get
        {
            if (m_xNobility == null)
            {
                m_xNobility = gameObject.FindSubObjectRecursive("Nobility");
            }
            return m_xNobility;
        }
    }

    private GameObject xCombatRewards
    {
        get
        {
            if (m_xCombatRewards == null)
            {
                m_xCombatRewards = xContentObj.FindSubObject("CombatRewards");
            }
            return m_xCombatRewards;
        }
    }

    private GameObject xConsecRewards
    {
        get
        {
            if (m_xConsecRewards == null)
            {
                m_xConsecRewards = xContentObj.FindSubObject("ConsecRewards");
            }
            return m_xConsecRewards;
        }
    }

    private GameObject xConsecWin
    {
        get
        {
            if (m_xConsecWin == null)
            {
                m_xConsecWin = xContentObj.FindSubObject("ConsecWin");
            }
            return m_xConsecWin;
        }
    }

    private GameObject xItemPanel
    {
        get
        {
            if (m_xItems == null)
            {
                m_xItems = gameObject.FindSubObjectRecursive("Items");
            }
            return m_xItems;
        }
    }

    private GameObject xItemList
    {
        get
        {
            if (m_xItemList == null)
            {
                m_xItemList = gameObject.FindSubObjectRecursive("ItemList");
            }
            return m_xItemList;
        }
    }

    private GameObject xItemTitle
    {
        get
        {
            if (m_xItemTitle == null)
            {
                m_xItemTitle = gameObject.FindSubObjectRecursive("ItemTitle");
            }
            return m_xItemTitle;
        }
    }

    private GameObject xFuncBtns
    {
        get
        {
            if (m_xFuncBtns == null)
            {
                m_xFuncBtns = gameObject.FindSubObjectRecursive("FuncBtns");
            }
            return m_xFuncBtns;
        }
    }

    private GameObject xSuccessBg
    {
        get
        {
            if (m_xSuccessBg == null)
            {
                m_xSuccessBg = gameObject.FindSubObjectRecursive("SuccessBg");
            }
            return m_xSuccessBg;
        }
    }

    private GameObject xFailBg
    {
        get
        {
            if (m_xFailBg == null)
            {
                m_xFailBg = gameObject.FindSubObjectRecursive("FailBg");
            }
            return m_xFailBg;
        }
    }

    #endregion
}
