/*
 * Builds the daily sign-in window, which has a grid with one cell per configured day and a row of
 * consecutive sign-in markers next to a reward box. OnShow caches the sign-in and property
 * controllers, which every later fill and click handler reads, and then fills both parts. Clicking
 * today's cell signs in through the controller and, on success, opens the rewards window and
 * rebuilds the grid. Clicking any other cell only opens a tip. When the rewards window closes, it
 * sends a ShowConsecSignInAnimation event to SignInUI. Claiming the box refreshes the whole window
 * and opens the consecutive rewards window.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public class UISignIn : XUI
{
    SignInController m_signInCtrl;
    PropController m_propCtrl;
    TweenScale m_boxTweenScale;
    UISignIn()
    {
        modal = MODAL_TYPE.MODAL_WITH_DARK;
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
            m_signInCtrl = GlobalManager.main_actor.GetSignInController();
            m_propCtrl = GlobalManager.main_actor.GetPropController();
            UpdateUI();
        }
        catch (Exception ex)
        {
            GlobalManager.LogException(ex);
        }
    }
    void UpdateUI()
    {
        UpdateSignListUI();
        UpdateConsecSignIn();
    }
    void UpdateSignListUI()
    {
        var List = m_signInCtrl.GetSignInList();
        var vipLevel = GlobalManager.main_actor.GetMainActorController().vip_level;
        var todayIndex = m_signInCtrl.todaySignInDate;
        var hadSignInCount = m_signInCtrl.signInCount;
        var listWidget = xWidget<XList>("ItemList");
        // Resize makes the list hold exactly one cell per config entry. Cells are reused, so every
        // visual field below is set in both branches to clear values left over from an earlier
        // fill.
        listWidget.Resize(List.Count);
        for (int i = 0; i < List.Count; ++i)
        {
            var item = listWidget[i];
            var viewBox = item.GetComponent<XViewBox>();
            viewBox.showTip = false;
            viewBox.showCount = true;
            // todaySignInDate is compared with the zero-based index i, while the day shown in tips
            // is i plus one.
            var day = i + 1;
            // day and signInCfg are declared inside the loop, so each click handler below captures
            // its own day's values rather than those of the last iteration.
            var signInCfg = List[i];
            // whether item is hero
            if (!string.IsNullOrEmpty(signInCfg.GetString("hero_id")))
            {
                var heroId = signInCfg.GetString("hero_id");
                var heroCfg = ConfigManager.GetConfig("object", heroId);
                viewBox.SetHero(heroCfg);
            }
            else
            {
                // rewards is read as [item id, count]. Only that first pair is shown, and the
                // count string is parsed with Convert.ToInt32.
                var items = signInCfg.GetStringList("rewards");
                var itemId = items[0];
                var itemCount = Convert.ToInt32(items[1]);
                viewBox.SetItem(itemId, itemCount);
            }
            // VIP
            var vip = signInCfg.GetInt("vip");
            if (vip > 0)
            {
                var vipObj = item.gameObject.FindSubObject("vip");
                vipObj.SetActive(true);
                vipObj.GetComponentInChildren<UILabel>().text = string.Format(Localization.Get("s_vip_signin_get_double_rewards"), vip);
            }
            else
            {
                item.gameObject.FindSubObject("vip").SetActive(false);
            }
            // checked
            if (i < hadSignInCount)
            {
                // Cells before signInCount are ticked. With a count of 3, cells 0, 1 and 2 show
                // the tick.
                item.GetComponent<XViewBox>().SetTick(true);
            }
            else
            {
                item.GetComponent<XViewBox>().SetTick(false);
            }
            if (i == todayIndex)
            {
                viewBox.SetSelected(true);
                // Today's cell first tries a normal or VIP sign-in. If neither is allowed but a
                // VIP sign-in can be prompted, it offers the recharge shop. Otherwise it just
                // shows the day's tip.
                item.gameObject.SetListener(() =>
                {
                    var canNormalSignIn = m_signInCtrl.IsCanNormalSignIn();
                    // VIP eligibility is checked against the vip_level property as it is at click
                    // time, not when the grid was built.
                    var canVipSignIn = m_signInCtrl.IsCanVipSignIn(m_propCtrl.GetInt("vip_level"));
                    var canPromptVipSignIn = m_signInCtrl.IsCanPromptVipSignIn();
                    if (canNormalSignIn || canVipSignIn)
                    {
                        m_signInCtrl.SignIn((data1) =>
                        {
                            UIMgr.instance.ShowUI("SignInRewardsUI", JsonTree.Create("rewards", data1, "signInCfg", signInCfg));
                            UIMgr.instance.PlaySound("sound/ui_signin_success");
                            // Only the grid is rebuilt here; the consecutive markers are not
                            // refreshed by this callback.
                            UpdateSignListUI();
                        });
                    }
                    else if (canPromptVipSignIn)
                    {
                        UIMgr.instance.ShowOKCancelMessageBox(string.Format(Localization.Get("s_signin_recharge_vip_tip"), signInCfg.GetInt("vip")), () =>
                        {
                            UIMgr.instance.ShowUI("RechargeShopUI");
                        }, null);
                    }
                    else
                    {
                        ShowSignTip(signInCfg, day);
                    }
                });
            }
            else
            {
                viewBox.SetSelected(false);
                item.gameObject.SetListener(() =>
                {
                    ShowSignTip(signInCfg, day);
                });
            }
        }
    }
    void ShowSignTip(JsonTree signInCfg, int day)
    {
        var heroId = signInCfg.GetString("hero_id");
        if (!string.IsNullOrEmpty(heroId))
        {
            UISignInTip.ShowSignTip(heroId, "hero", day);
        }
        else
        {
            var items = signInCfg.GetStringList("rewards");
            var itemId = items[0];
            UISignInTip.ShowSignTip(itemId, "item", day);
        }
    }
    /// <summary>
    /// Stamps the marker for the latest consecutive day, then redraws the marker row once the
    /// effect finishes. The child name is min(count - 1, 2), so a count of 1 picks "0" and a count
    /// of 5 picks "2". Counts below 1 do nothing.
    /// </summary>
    void ShowConsecSignInAnimation()
    {
        var count = m_signInCtrl.consecSignInCount;
        if (count < 1)
            return;
        var parentObj = gameObject.FindSubObjectRecursive("ConsecSignin");
        var child = parentObj.FindSubObject((Mathf.Min(count - 1, 2)).ToString());
        var effectObj = child.FindSubObjectRecursive("checked");
        UIMgr.StampEffect(effectObj, () =>
        {
            UpdateConsecSignIn();
        });
    }
    void UpdateConsecSignIn()
    {
        var parentObj = gameObject.FindSubObjectRecursive("ConsecSignin");
        var childCount = parentObj.transform.childCount;
        var consecCount = m_signInCtrl.consecSignInCount;
        for (int i = 0; i < childCount; ++i)
        {
            var child = parentObj.transform.GetChild(i);
            var checkObj = child.gameObject.FindSubObjectRecursive("checked");
            // Child i is checked when the consecutive count exceeds i, so a count of 2 checks
            // children 0 and 1.
            if (consecCount > i)
            {
                checkObj.SetActive(true);
            }
            else
            {
                checkObj.SetActive(false);
            }
        }
        var boxObj = gameObject.FindSubObjectRecursive("box");
        // The TweenScale is added once and kept in a field, so later calls only toggle it.
        if (m_boxTweenScale == null)
        {
            m_boxTweenScale = boxObj.CheckAddComponent<TweenScale>();
            m_boxTweenScale.enabled = false;
        }
        // From three consecutive days on, the box ping-pongs between its scale and 1.1x every 0.5
        // s. Below that, the tween is disabled and the scale is reset so the box does not stay
        // enlarged.
        if (m_signInCtrl.consecSignInCount >= 3)
        {
            m_boxTweenScale.enabled = true;
            var tweenScaleGOT = TweenScale.Begin(boxObj, 0.5f, Vector3.one * 1.1f);
            tweenScaleGOT.style = UITweener.Style.PingPong;
        }
        else
        {
            m_boxTweenScale.enabled = false;
            boxObj.SetScale(Vector3.one);
        }
        // The listener is replaced on every call and is set whatever the count. A claim rebuilds
        // the whole window before opening the consecutive rewards window with the data the
        // controller returns.
        boxObj.SetListener(() =>
        {
            m_signInCtrl.GetConsecSignInRewards((data) =>
            {
                UpdateUI();
                UIMgr.instance.ShowUI("ConsecSignInRewardsUI", data);
            });
        });
    }
}
