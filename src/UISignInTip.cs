/*
 * Shows a small modal tip describing one sign-in reward, either a hero or an item, and the day it
 * is granted. ShowSignTip is the entry point: it packs id, type and day into the parameters that
 * OnShow stores as m_context. UpdateUI reads those parameters to fill either the hero panel or the
 * item panel and hides the other one. Clicking anywhere on the screen closes the tip.
 */
using System;
using UnityEngine;

public class UISignInTip : XUI
{
    SignInController m_signInCtrl;
    JsonTree m_context;
    UISignInTip()
    {
        modal = MODAL_TYPE.MODAL;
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
            m_signInCtrl = GlobalManager.main_actor.GetSignInController();
            m_context = e.ps;
            UpdateUI();
        }
        catch (Exception ex)
        {
            GlobalManager.LogException(ex);
        }
    }
    void UpdateUI()
    {
        var itemCtrl = GlobalManager.main_actor.GetItemController();
        var seCtrl = GlobalManager.main_actor.GetSoulEquipController();
        var hCtrl = GlobalManager.main_actor.GetHeroController();
        var itemTip = gameObject.FindSubObjectRecursive("item");
        var heroTip = gameObject.FindSubObjectRecursive("hero");
        var id = m_context.GetString("id");
        var type = m_context.GetString("type");
        // Any type other than "hero" is treated as an item id.
        if (type == "hero")
        {
            heroTip.SetActive(true);
            itemTip.SetActive(false);
            var heroCfg = ConfigManager.GetConfig("object", id);
            heroTip.GetWidget<XViewBox>("vb").SetHero(heroCfg);
            var combatpowerObj = heroTip.FindSubObjectRecursive("cp_area");
            // level defaults to 1. ShowSignTip never passes a level, so tips opened through it
            // show Lv 1.
            var level = m_context.GetInt("level", 1);
            // Combat power is computed from the hero config alone, not from a hero the player
            // owns.
            var combatPower = HeroController.GetCombatPower(heroCfg);
            combatpowerObj.SetActive(true);
            combatpowerObj.GetWidget<UILabel>("cp").text = combatPower.ToString();
            var nameLabel = heroTip.GetWidget<UILabel>("name");
            nameLabel.SetTextKey(heroCfg.GetString("name"));
            nameLabel.color = XColorTable.QualityToColor(heroCfg.GetInt("quality"));
            heroTip.GetWidget<UILabel>("level").text = "Lv " + level;
            heroTip.GetWidget<UILabel>("position_desc").SetTextKey(heroCfg.GetString("position_desc"));
            heroTip.GetWidget<UISprite>("icon_talent").SetSpriteName(HeroController.GetTalentSpriteName(heroCfg));
            heroTip.GetWidget<UILabel>("desc").SetTextKey(heroCfg.GetString("desc"));
            heroTip.GetWidget<UILabel>("tip").text = string.Format(Localization.Get("s_signin_n_day_can_get"), m_context.GetInt("day"));
        }
        else
        {
            heroTip.SetActive(false);
            itemTip.SetActive(true);
            var itemCfg = ConfigManager.GetConfig("item", id);
            itemTip.GetWidget<XViewBox>("vb").SetItem(itemCfg);
            itemTip.GetWidget<UILabel>("name").SetTextKey(itemCfg.GetString("name"));
            // Shows how many of this item the player already holds, using the item controller.
            itemTip.GetWidget<UILabel>("ItemCount").text = string.Format(Localization.Get("s_has_item_count"), itemCtrl.GetItemCount(id));
            // sale and limit level
            var itemType = itemCfg.GetEnum<ITEM_TYPE>("type");
            // FINDING items hide the level and price rows and show a type tag. Other items clear
            // the tag and show the limit level and the sale price, which falls back to "0" when
            // unset.
            if (itemType == ITEM_TYPE.FINDING)
            {
                xSubObject("level_area").SetActive(false);
                xSubObject("price_area").SetActive(false);
                xLabel("type_tag").text = Localization.Get("s_finding");
            }
            else
            {
                xSubObject("price_area").SetActive(true);
                xSubObject("level_area").SetActive(true);
                xLabel("type_tag").text = string.Empty;
                itemTip.GetWidget<UILabel>("level").text = itemCfg.GetString("limit_level");
                itemTip.GetWidget<UILabel>("price").text = itemCfg.GetString("sale_get_money", "0");
            }
            // description
            var descLayout = xWidget<XLayout>("desc");
            // The layout sizes itself to its content and is cleared first because it is reused
            // between openings.
            descLayout.auto_adjust_size = true;
            descLayout.SetCSSTag("tip/item/desc");
            descLayout.Clear();
            // Equipment lists each n_cp entry as a localized property name followed by " +value",
            // and equipment without n_cp gets an empty description. Every other item shows its
            // localized desc text.
            if (itemType == ITEM_TYPE.EQUIP)
            {
                var ncp = itemCfg.GetSubJsonTree("n_cp");
                if (ncp != null)
                {
                    foreach (var kvp in ncp)
                    {
                        var propertyName = Localization.Get(kvp.Key) + " +" + kvp.Value;
                        descLayout.AddVertical().SetCSSTag("tip/item/ncp").AddText(propertyName);
                    }
                }
            }
            else
            {
                descLayout.AddText(Localization.Get(itemCfg.GetString("desc")));
            }
            descLayout.Layout();
            itemTip.GetWidget<UILabel>("tip").text = string.Format(Localization.Get("s_signin_n_day_can_get"), m_context.GetInt("day"));
        }
    }
    protected override void OnClickScreen()
    {
        base.OnClickScreen();
        CloseUI();
    }
    
    /// <summary>
    /// day is the one-based day number used in the footer text; UISignIn passes index plus one.
    /// </summary>
    public static void ShowSignTip(string id, string type, int day)
    {
        UIMgr.instance.ShowUI("SignInTipUI", JsonTree.Create("id", id, "type", type, "day", day));
    }
}
