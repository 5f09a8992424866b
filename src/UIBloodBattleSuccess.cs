/*
 * Shows a won blood battle's results from the show params. It displays this run's time against the
 * best time, money times the top score factor, base score plus bonus score, and one item slot per
 * dropped unit. It may then pop a message box for a first-place top score or for hitting the top
 * score limit. Closing it returns the current state to its previous UI.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;

public class UIBloodBattleSuccess : XUI
{
    private UIBloodBattleSuccess()
    {
        modal = MODAL_TYPE.MODAL_WITH_DARK;
        animationMode = ANIMATION_MODE.SCALE;
    }

    protected override void OnStart()
    {
        base.OnStart();
    }

    protected override void OnShow(XEvent e)
    {
        base.OnShow(e);

        BloodBattleController bloodBattleCtrl = GlobalManager.main_actor.GetBloodBattleController();

        JsonTree rewards = e.ps.GetSubJsonTree("rewards");
        float use_time = e.ps.GetFloat("use_time");
        float minUseTime = e.ps.GetFloat("min_use_time");
        int baseScore = rewards.GetInt("base_b_score");
        int topScore = rewards.GetInt("b_score");
        int myTopRank = e.ps.GetInt("my_rank", -1);
        int top_score_money_factor = rewards.GetInt("top_score_money_factor");
        int money = rewards.GetInt("money");
        bool isTopScoreLimit = e.ps.GetBool("top_score_limit");

        XTitleLable lbCurTime = xWidget<XTitleLable>("curUseTime");
        lbCurTime.SetText(use_time.ToString("f2"));
        xWidget<XTitleLable>("minUseTime").SetText(minUseTime.ToString("f2"));
        // The current time turns yellow only when it beats the previous best, for example 10.50
        // against 12.00. An equal or slower time stays white.
        if (minUseTime > use_time)
        {
            lbCurTime.SetValueColor(XColorTable.NameToColor("yellow"));
        }
        else
        {
            lbCurTime.SetValueColor(XColorTable.NameToColor("white"));
        }
        // Money and its multiplier are shown side by side, such as "200 X 3".
        xWidget<UILabel>("money").text = money + " X "+ top_score_money_factor.ToString();
        // The bonus score is wrapped in a green BBCode colour after the base score, as in "50 +
        // 20".
        xWidget<UILabel>("b_score").text = baseScore.ToString() + " + " + XColorTable.ColorToBBCode(Color.green) + topScore.ToString();

        JsonTree drop_items = rewards.GetSubJsonTree("drop_items");
        List<ID_Count> itemBag = JsonTree.ToID_CountArray(drop_items);
        // The item list gets one slot per unit rather than one per item. For example, {a:2, b:1}
        // fills 3 slots as a, a, b.
        int drop_item_camps = 0;
        foreach (ID_Count item in itemBag)
        {
            drop_item_camps += item.count;
        }

        XList xItems = xWidget<XList>("items");
        xItems.Resize(drop_item_camps);
        int j = 0;
        foreach (ID_Count item in itemBag)
        {
            ID_Count id_count = item;
            for (int i = 0, total = id_count.count; i < total; ++i)
            {
                UIWidget xItem = xItems[j];
                xItem.GetComponentInChildren<XViewBox>().SetItem(id_count.id);
                ++j;
            }
        }

        // my_rank defaults to -1 when it is absent. Rank 0 gets the top score prompt, which takes
        // precedence over the limit prompt.
        if (myTopRank == 0)
        {
            UIMgr.instance.ShowMessageBox(string.Format(Localization.Get("s_blood_battle_top_score_prompt"), top_score_money_factor));
        } 
        else if (isTopScoreLimit)
        {
            UIMgr.instance.ShowMessageBox(string.Format(Localization.Get("s_top_score_limit_prompt"), bloodBattleCtrl.topScoreCount, ConfigManager.misc.GetInt("blood_battle_max_top_score_count")));
        }
    }

    protected override void OnClose(XEvent e)
    {
        base.OnClose(e);

        GlobalManager.instance.currentState.ReturnToLastUI();
    }
}
