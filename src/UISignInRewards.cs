/*
 * Shows what a sign-in just granted, using the rewards tree and the day's config passed in by the
 * sign-in window. UpdateUI rebuilds a layout with a normal section and a VIP section, and opens
 * the hero reveal for hero or hero-stone rewards. OnClose floats the granted items onto the
 * screen, runs the base close, and then sends ShowConsecSignInAnimation to SignInUI.
 */
using System;
using UnityEngine;


public class UISignInRewards : XUI
{
    SignInController m_signInCtrl;
    JsonTree m_rewards;
    JsonTree m_signInCfg;
    UISignInRewards()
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
            base.OnShow(e);
            // Both trees come from the parameters SignInUI passes. rewards is the sign-in result,
            // and signInCfg is the config of the clicked day.
            m_rewards = e.ps.GetSubJsonTree("rewards");
            m_signInCfg = e.ps.GetSubJsonTree("signInCfg");
            m_signInCtrl = GlobalManager.main_actor.GetSignInController();
            UpdateUI();
        }
        catch (Exception ex)
        {
            GlobalManager.LogException(ex);
        }
    }
    void UpdateUI()
    {
        var normalRewards = m_rewards.GetSubJsonTree("normal");
        var vipRewards = m_rewards.GetSubJsonTree("vip");
        var rewardsLayout = xWidget<XLayout>("Rewards");
        // The layout is cleared first because it is reused across openings.
        rewardsLayout.Clear();
        // normal SignIn
        if (normalRewards != null)
        {
            rewardsLayout.AddVertical().SetCSSTag("signin_title").AddTextKey("s_signin_rewards");
            var items = normalRewards.GetSubJsonTree("items");
            var hero_stones = normalRewards.GetSubJsonTree("hero_stone");
            var heroId = normalRewards.GetString("hero_id");
            if (items != null || hero_stones != null)
            {
                // items wins when both maps exist; hero_stone entries are shown only when items is
                // absent.
                var multiRewards = items ?? hero_stones;
                foreach (var kvp in multiRewards)
                {
                    var itemId = kvp.Key;
                    var itemCount = Convert.ToInt32(kvp.Value);
                    // Each map entry is an item id mapped to a count, and the count is converted
                    // with Convert.ToInt32.
                    rewardsLayout.AddVertical().SetCSSTag("signin_item_count").AddWidget("signin_item_name_count", out var item);
                    var itemCfg = ConfigManager.GetConfig("item", itemId);
                    item.GetWidget<XViewBox>("vb").SetItem(itemId);
                    item.GetWidget<UILabel>("name").SetTextKey(itemCfg.GetString("name"));
                    item.GetWidget<UILabel>("value").text = "X " + itemCount;
                    // In the hero-stone case the hero reveal opens once per entry, with the hero
                    // id and the stone passed as [id, count].
                    if (items == null)
                    {
                        UIGetHero.Show(JsonTree.Create("id", heroId, "type", "hero_stone", "decompose_item", new System.Collections.Generic.List<string> { itemId, itemCount.ToString() }));
                    }
                }
            }
            else if (!string.IsNullOrEmpty(heroId))
            {
                // A hero_id with no item maps is shown as a single hero with a count of 1.
                rewardsLayout.AddVertical().SetCSSTag("signin_item_count").AddWidget("signin_item_name_count", out var item);
                var heroCfg = ConfigManager.GetConfig("object", heroId);
                item.GetWidget<XViewBox>("vb").SetHero(heroCfg);
                item.GetWidget<UILabel>("name").SetTextKey(heroCfg.GetString("name"));
                item.GetWidget<UILabel>("value").text = "X 1";
                UIGetHero.Show(JsonTree.Create("id", heroId, "type", "hero"));
            }
        }
        {
            // VIP rewards
            if (vipRewards != null)
            {
                rewardsLayout.AddVertical().SetCSSTag("signin_title").AddTextKey("s_vip_signin_rewards");
                var items = vipRewards.GetSubJsonTree("items");
                // Only the first VIP item gets a row, because the loop breaks after one pass.
                foreach (var kvp in items)
                {
                    var itemId = kvp.Key;
                    var itemCount = Convert.ToInt32(kvp.Value);
                    rewardsLayout.AddVertical().SetCSSTag("signin_item_count").AddWidget("signin_item_name_count", out var item);
                    var itemCfg = ConfigManager.GetConfig("item", itemId);
                    item.GetWidget<XViewBox>("vb").SetItem(itemId);
                    item.GetWidget<UILabel>("name").SetTextKey(itemCfg.GetString("name"));
                    item.GetWidget<UILabel>("value").text = "X " + itemCount;
                    break;
                }
            }
            else
            {
                // Without VIP rewards, a day with a vip requirement shows a hint naming that
                // level. Days with vip 0 get no VIP section at all.
                var vipLevel = m_signInCfg.GetInt("vip");
                if (vipLevel > 0)
                {
                    rewardsLayout.AddVertical().SetCSSTag("signin_title").AddText(string.Format(Localization.Get("s_vip_will_get_signin_rewards"), vipLevel));
                }
            }
            rewardsLayout.Layout();
        }
    }
    /// <summary>
    /// The floats mirror UpdateUI's choice for normal rewards (items over hero_stone). A hero-only
    /// reward floats nothing, while VIP rewards are floated as a whole tree.
    /// </summary>
    protected override void OnClose(XEvent e)
    {
        var normalRewards = m_rewards.GetSubJsonTree("normal");
        var vipRewards = m_rewards.GetSubJsonTree("vip");
        if (normalRewards != null)
        {
            var items = normalRewards.GetSubJsonTree("items");
            var hero_stones = normalRewards.GetSubJsonTree("hero_stone");
            if (items != null || hero_stones != null)
            {
                var multiRewards = items ?? hero_stones;
                foreach (var kvp in multiRewards)
                {
                    var itemId = kvp.Key;
                    var itemCount = Convert.ToInt32(kvp.Value);
                    var itemArg = JsonTree.Create("id", itemId, "count", itemCount);
                    itemArg.prototype = ConfigManager.GetConfig("item", itemId);
                    UIFlowTip.FlowItem(Vector3.zero, itemArg, "flow_item");
                }
            }
        }
        {
            if (vipRewards != null)
            {
                UIFlowTip.FlowGetRewards(Vector3.zero, vipRewards);
            }
        }
        base.OnClose(e);
        // The event is sent only after base.OnClose has run.
        UIMgr.instance.OnEvent("SignInUI", "ShowConsecSignInAnimation");
    }
}
