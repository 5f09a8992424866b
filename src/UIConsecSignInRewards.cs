/*
 * Shows the sign-in reward popup. OnShow stores the show parameters as the reward tree, and
 * UpdateUI rebuilds the Rewards layout: a title row, then one row per entry of "items", keyed by
 * item id with a count. When the popup closes, the same reward tree is handed to
 * UIFlowTip.FlowGetRewards before the base close runs.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class UIConsecSignInRewards : XUI
{
    private SignInController m_signInCtrl;
    private JsonTree m_rewards;
    private JsonTree m_signInCfg;

    private UIConsecSignInRewards()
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
        try
        {
            // Any failure while showing is logged rather than propagated.
            base.OnShow(e);
            //event attributes
            m_rewards = e.ps;

            m_signInCtrl = GlobalManager.main_actor.GetSignInController();

            UpdateUI();
        }
        catch (Exception exec)
        {
            GlobalManager.LogException(exec);
        }
    }

    private void UpdateUI()
    {
        XLayout rewardsLy = this.xWidget<XLayout>("Rewards");
        // Cleared first so repeated shows do not append rows.
        rewardsLy.Clear();

        rewardsLy.AddVertical().SetCSSTag("signin_title").AddTextKey("s_signin_rewards");
        JsonTree items = m_rewards.GetSubJsonTree("items");
        if (items != null)
        {
            foreach (KeyValuePair<string, object> kv in items)
            {
                string item_id = kv.Key;
                // The value may be a boxed number or a numeric string; for example, 3 displays as
                // "X 3".
                int count = Convert.ToInt32(kv.Value);

                UIWidget item_count;
                rewardsLy.AddVertical().SetCSSTag("signin_item_count").AddWidget(
                    "signin_item_name_count",
                    out item_count);
                JsonTree item_cfg = ConfigManager.GetConfig("item", item_id);
                NGUIEx.GetWidget<XViewBox>(item_count, "vb").SetItem(item_id);
                NGUIEx.SetTextKey(NGUIEx.GetWidget<UILabel>(item_count, "name"), item_cfg.GetString("name"));
                NGUIEx.GetWidget<UILabel>(item_count, "value").text = "X " + count.ToString();
            }
        }
        rewardsLy.Layout();
    }

    protected override void OnClose(XEvent e)
    {
        UIFlowTip.FlowGetRewards(Vector3.zero, m_rewards, null);
        base.OnClose(e);
    }
}
