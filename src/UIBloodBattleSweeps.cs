/*
 * Shows sweep results with the same layout as the success screen but without the current time or
 * the rank prompts. It displays the best time, money times the top score factor, and base plus
 * bonus score.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;

public class UIBloodBattleSweeps : XUI
{
    private UIBloodBattleSweeps()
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

        JsonTree rewards = e.ps.GetSubJsonTree("rewards");
        float minUseTime = e.ps.GetFloat("min_use_time");
        int baseScore = rewards.GetInt("base_b_score");
        int topScore = rewards.GetInt("b_score");
        int myTopRank = e.ps.GetInt("my_rank", -1);
        int top_score_money_factor = rewards.GetInt("top_score_money_factor");
        int money = rewards.GetInt("money");

        xWidget<XTitleLable>("minUseTime").SetText(minUseTime.ToString("f2"));
        // Shows money beside its multiplier, such as "200 X 3".
        xWidget<UILabel>("money").text = money + " X " + top_score_money_factor.ToString();
        xWidget<UILabel>("b_score").text = baseScore.ToString() + " + " + XColorTable.ColorToBBCode(Color.green) + topScore.ToString();

        // As on the success screen, each dropped unit gets its own slot, so {a:2, b:1} fills 3
        // slots.
        JsonTree drop_items = rewards.GetSubJsonTree("drop_items");
        List<ID_Count> itemBag = JsonTree.ToID_CountArray(drop_items);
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
    }

    protected override void OnClose(XEvent e)
    {
        base.OnClose(e);
    }
}
