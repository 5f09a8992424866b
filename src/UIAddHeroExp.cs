/*
 * A modal dialog that spends a stack of experience items across the player's owned heroes, one
 * item per tap or repeatedly while a hero's button is held. On show it reads the item's stock,
 * sorts the heroes and caches each hero's remaining experience capacity by uid. Taps and holds
 * then move items into a per-uid tally and update that hero's bar, level label and full marker
 * locally. Nothing is committed until close, when the tally goes to the item controller if any
 * item was used.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIAddHeroExp : XUI
{
    List<JsonTree> m_heroList;
    JsonTree m_item;
    /// <summary>
    /// Items assigned in this session, keyed by hero uid; cleared on each show.
    /// </summary>
    JsonTree m_heroUseItemInfo = new JsonTree();
    /// <summary>
    /// Per-uid experience capacity from GetHeroCanAddMaxExp, cached once at show time and not
    /// refreshed while items are assigned.
    /// </summary>
    JsonTree m_heroCanAddMaxExp = new JsonTree();
    int m_itemMaxCount;
    int m_itemCount;
    int m_itemAddExp;

    HeroController m_heroCtrl;
    ItemController m_itemCtrl;

    /// <summary>
    /// Experience already assigned to the held hero when a hold began; the baseline for the hold
    /// stop rule in UseExpItem.
    /// </summary>
    int m_heroLastAddExpCount;
    /// <summary>
    /// Growth-list entry for the main actor's level, subtracted from a hero's capacity to find
    /// where a hold pauses.
    /// </summary>
    int m_heroMaxLevelNeedExp;

    private UIAddHeroExp()
    {
        this.modal = XUI.MODAL_TYPE.MODAL_WITH_DARK;
    }

    protected override void OnStart()
    {
        base.OnStart();
    }

    protected override void OnShow(XEvent e)
    {
        GameObject gameobj = GlobalManager.main_actor;

        m_heroCtrl = gameobj.GetHeroController();
        m_itemCtrl = gameobj.GetItemController();

        int level = gameobj.GetMainActorController().level;
        m_heroMaxLevelNeedExp = HeroController.s_heroGrowList[level];

        base.OnShow(e);

        m_item = e.ps.GetSubJsonTree("item");
        m_itemCount = m_itemCtrl.GetItemCount(m_item.GetString("id"));
        // With no items in stock the dialog closes at once.
        if (m_itemCount <= 0)
        {
            UIMgr.instance.ShowMessage("s_error_have_not_exp_item");
            HideEx();
            return;
        }
        // Starting stock, kept so OnClose can tell whether any item was used.
        m_itemMaxCount = m_itemCount;
        m_itemAddExp = m_item.GetInt("exp");

        m_heroUseItemInfo.Clear();
        //  sort heros
        m_heroList = m_heroCtrl.GetOwnHeros((o) =>
        {
            return true;
        });

        HeroController.SortHeros(m_heroList);

        m_heroCanAddMaxExp.Clear();
        foreach (var hero in m_heroList)
        {
            m_heroCanAddMaxExp.SetInt(hero.GetString("uid"), m_heroCtrl.GetHeroCanAddMaxExp(hero));
        }
        UpdateUI();
    }

    void UpdateUI()
    {
        XList heroList = this.xWidget<XList>("HeroList");
        heroList.Resize(m_heroList.Count);

        int index = 0;
        foreach (var hero in m_heroList)
        {
            var panel = heroList[index];
            UpdateHeroPanel(panel, hero);
            NGUIEx.SetListener(panel.GetComponent<UIButton>(), () =>
            {
                UseExpItem(hero, panel, false);
            });
            panel.GetComponent<XRepeatButton>().SetListener((int clickCount) =>
            {
                // A clickCount of 1 marks the start of a hold, so the baseline is taken then and
                // not on later repeats.
                if (clickCount == 1)
                {
                    string uid = hero.GetString("uid");
                    int count = m_heroUseItemInfo.GetInt(uid);
                    m_heroLastAddExpCount = count * m_itemAddExp;
                }

                UseExpItem(hero, panel, true);
            });
            index++;
        }
    }

    void UpdateHeroPanel(UIWidget panel, JsonTree hero)
    {
        var heroViewBox = panel.GetComponentInChildren<XViewBox>();
        heroViewBox.SetHero(hero);
        heroViewBox.showTip = false;
        var nameArea = GameObjectEx.FindSubObject(panel.gameObject, "NameArea");
        nameArea.GetWidget<UILabel>("HeroName").SetTextKey(hero.GetString("name"));
        nameArea.GetWidget<UISprite>("Talent").SetSpriteName(HeroController.GetTalentSpriteName(hero));
        panel.GetWidget<UILabel>("Level").text = "Lv." + hero.GetString("level");
        panel.GetComponentInChildren<XGrowSlideBar>().SetTargetValue(hero.GetInt("exp"), hero.GetInt("level")
            , m_heroCtrl.maxHeroLevel, HeroController.s_heroGrowList);
        string uid1 = hero.GetString("uid");
        int canAdd1 = m_heroCanAddMaxExp.GetInt(uid1);
        if (canAdd1 == 0)
        {
            GameObjectEx.FindSubObject(panel.gameObject, "FullExpTips").SetActive(true);
        }
        else
        {
            GameObjectEx.FindSubObject(panel.gameObject, "FullExpTips").SetActive(false);
        }
    }

    void UseExpItem(JsonTree hero, UIWidget panel, bool pressed)
    {
        if (m_itemCount == 0)
        {
            UIMgr.instance.ShowMessage(string.Format(Localization.Get("s_error_item_use_up"), Localization.Get(m_item.GetString("name"))));
            return;
        }
        string uid = hero.GetString("uid");
        int canAdd = m_heroCanAddMaxExp.GetInt(uid);
        int useCount = m_heroUseItemInfo.GetInt(uid);
        int addExpCount = useCount * m_itemAddExp;
        // The last item may overshoot the cap: capacity 250 and item exp 100 allow a third item
        // (200 < 250) for a total of 300, then refuse a fourth.
        if (canAdd <= addExpCount)
        {
            UIMgr.instance.ShowMessage("s_error_hero_exp_max");
            return;
        }

        if (pressed)
        {
            // Example: capacity 1000 and need 300 give 700; holding from 0 with 100 per item stops
            // after the eighth item (800 > 700). The baseline becomes 800, so a fresh hold passes
            // this point without stopping.
            int maxAddExp = canAdd - m_heroMaxLevelNeedExp;
            if (addExpCount > maxAddExp && maxAddExp > m_heroLastAddExpCount)
            {
                m_heroLastAddExpCount = addExpCount;
                panel.GetComponent<XRepeatButton>().CancelPress();
                return;
            }
        }

        // Only local counters change here; the items are consumed in OnClose.
        m_itemCount--;
        useCount++;
        m_heroUseItemInfo.SetInt(hero.GetString("uid"), useCount);
        panel.GetComponentInChildren<XGrowSlideBar>().AddValue(m_itemAddExp, true);

        panel.GetWidget<UILabel>("Level").text = "Lv." + m_heroCtrl.GetAddExpHeroLevel(hero, useCount * m_itemAddExp);
        if (canAdd <= (useCount * m_itemAddExp))
        {
            GameObjectEx.FindSubObject(panel.gameObject, "FullExpTips").SetActive(true);
        }
        var addItem = GameObjectEx.FindSubObject(panel.gameObject, "HadAddItem");
        addItem.SetActive(true);
        addItem.GetComponent<UILabel>().text = "X " + useCount;
        addItem.GetComponent<UIWidget>().alpha = 1;
        // The "X n" label fades to transparent over one second.
        var tween = TweenAlpha.Begin(addItem, 1f, 0);
    }

    protected override void OnClose(XEvent e)
    {
        base.OnClose(e);

        // Hands over the whole per-uid tally only when the stock count changed.
        if (m_itemCount != m_itemMaxCount)
        {
            m_itemCtrl.UseExpItem(m_item, m_heroUseItemInfo);
        }
    }
}
