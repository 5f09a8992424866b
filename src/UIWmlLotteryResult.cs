/*
 * Displays the results of a lottery draw passed in the show event's payload, one row per reward
 * entry. OnShow stores the payload. UpdateUI resizes the list to the payload's count and gives
 * each row a draw number, a win or no-win label and icon, and the formatted money amount.
 */
using UnityEngine;
using System;

public class UIWmlLotteryResult : XUI
{
    WmlController m_wmlCtrl;
    JsonTree m_rewards;

    UIWmlLotteryResult()
    {
        this.modal = MODAL_TYPE.MODAL_WITH_DARK;
    }
    protected override void OnStart()
    {
        base.OnStart();
    }

    protected override void OnShow(XEvent e)
    {
        base.OnShow(e);
        
        m_rewards = e.ps;

        UpdateUI();
    }

    void UpdateUI()
    {
        var xRewards = this.gameObject.GetWidget<XList>("Rewards");

        xRewards.Resize(m_rewards.Count);
        int index = 0;

        foreach(var pairReward in m_rewards)
        {
            var reward = pairReward.Value as JsonTree;
            var lottery_no = reward.GetString("no");
            // The displayed draw number is the 1-based position in the payload, not the reward's
            // own "no" field, so the third entry shows 3.
            var no = index + 1;
            var money = reward.GetString("money");
            
            var xReward = xRewards[index];
            xReward.GetWidget<UILabel>("no").text = String.Format(Localization.Get("s_lottery_n_times"), no);

            
            var xIconPanel = xReward.GetWidget<UISprite>("icon");
            var xLotteryNo = xReward.GetWidget<UILabel>("lottery_no");
            // A "no" value of "0" gets the default label in white at size 32. Any other value gets
            // the numbered reward text in orange at size 50.
            if (lottery_no == "0")//print no lottery
            {
                xLotteryNo.text = Localization.Get("s_default_lottery_reward");
                xLotteryNo.color = XColorTable.NameToColor("white");
                xLotteryNo.fontSize = 32;
                xIconPanel.SetSpriteName("icon_money_3");
            }
            else
            {
                xLotteryNo.text = string.Format(Localization.Get("s_lottery_n_rewards"), lottery_no);
                xLotteryNo.color = XColorTable.NameToColor("orange");
                xLotteryNo.fontSize = 50;
                xIconPanel.SetSpriteName("icon_money_4");
            }

            xReward.GetWidget<UILabel>("money").text = LocalizationMgr.FormatNumber(reward.GetInt("money"));
            
            index++;
        }
    }
}
