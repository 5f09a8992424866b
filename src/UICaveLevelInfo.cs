/*
 * Shows a full-screen list of one cave's levels, built from the "cave" tree passed in when the
 * screen is shown. OnShow fetches the main actor's controllers, stores the cave in m_cave and
 * calls UpdateUI. UpdateUI sizes the list to the cave's levels and hands each row to
 * UpdateCaveLevel by its index. An activated row shows its stamina and scroll costs, and clicking
 * it opens team adjustment and then enters the level; a locked row shows the level it unlocks at.
 * Exceptions raised while showing are logged, not rethrown, so a failure may leave the screen
 * partly filled.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class UICaveLevelInfo : XUI
{
    JsonTree m_cave;
    JsonTree m_caveLevel;
    CaveController m_caveCtrl;
    ItemController m_itemCtrl;
    PropController m_propCtrl;
    MainActorController m_actorCtrl;

    UICaveLevelInfo()
    {
        uiType = UI_TYPE.FULL_SCREEN;
        modal = MODAL_TYPE.MODAL_WITH_BLUR;
        isNeedGoBack = true;
    }

    protected override void OnStart()
    {
        base.OnStart();
    }

    protected override void OnShow(XEvent e)
    {
        base.OnShow(e);
        UIMgr.instance.ShowUI("SystemBar");
        try
        {
            m_itemCtrl = GlobalManager.main_actor.GetItemController();
            m_caveCtrl = GlobalManager.main_actor.GetCaveController();
            m_propCtrl = GlobalManager.main_actor.GetPropController();
            m_actorCtrl = GlobalManager.main_actor.GetMainActorController();

            // UpdateUI and every row's click handler read m_cave, so it has to be assigned before
            // UpdateUI runs.
            m_cave = e.ps.GetSubJsonTree("cave");
            UpdateUI();
        }
        catch (Exception ex)
        {
            GlobalManager.LogException(ex);
        }
    }

    void UpdateUI()
    {
        List<JsonTree> caveLevelList = m_caveCtrl.GetCaveLevelList(m_cave);
        xWidget<UILabel>("Title").SetTextKey(m_cave.GetString("name"));
        XList csList = xWidget<XList>("StageLevelList");
        // Resizing first makes sure a row exists for every index from 0 to Count-1 before
        // UpdateCaveLevel reads xl[i].
        csList.Resize(caveLevelList.Count);
        int index = 0;
        // The index is both the row slot and the suffix of that row's icon sprite name.
        foreach (JsonTree caveLevel in caveLevelList)
        {
            UpdateCaveLevel(caveLevel, csList, index);
            index++;    
        }
    }

    void UpdateCaveLevel(JsonTree caveLevelProp, XList xl, int i)
    {
        UIWidget w = xl[i];

        XTextureWithMask tex = w.GetWidget<XTextureWithMask>("Icon");
        // The icon depends on list position, not on the level data: the third level in the list
        // uses "StageLevel2".
        tex.SetTextureBySpriteName("StageLevel" + i);

        GameObject lockGo = w.gameObject.FindSubObject("Lock");
        GameObject tipGo = w.gameObject.FindSubObject("Tip");
        GameObject infoGo = w.gameObject.FindSubObject("Info");

        // All three checks are computed here and captured by the click handler, which rechecks
        // stamina; later changes to items are not seen until the screen is rebuilt.
        bool isCaveLevelActivate = m_caveCtrl.IsCaveLevelActivated(caveLevelProp);

        //外层精力需求
        int staminaNeed = caveLevelProp.GetInt("need_stamina");
        //外层精力是否足够
        bool isStaminaEnough = m_actorCtrl.IsStaminaEnough(staminaNeed);

        //洞穴钥匙需求
        int scrollNumNeed = caveLevelProp.GetInt("need_cave_scrolls");
        //洞穴钥匙数量是否足够
        bool isScrollNumEnough = m_itemCtrl.IsItemEnough(m_cave.GetString("cave_scroll_id"), scrollNumNeed);

        // An activated level shows the info panel and hides the lock and tip; a locked level does
        // the reverse in the else branch.
        if (isCaveLevelActivate)
        {
            tex.SetGray(false);
            tipGo.SetActive(false);
            lockGo.SetActive(false);
            infoGo.SetActive(true);

            UILabel staminaNeedLabel = infoGo.GetWidget<UILabel>("Stamina");
            // Costs are shown as "X" followed by the number; for example, need_stamina 10 shows
            // "X10", drawn in red when the player lacks it.
            staminaNeedLabel.text = "X" + staminaNeed;
            if (isStaminaEnough)
            {
                staminaNeedLabel.color = XColorTable.NameToColor("white");
            }
            else
            {
                staminaNeedLabel.color = XColorTable.NameToColor("red");
            }

            UILabel scrollNeeNumdLabel = infoGo.GetWidget<UILabel>("ScrollNeedNum");
            scrollNeeNumdLabel.text = "X" + scrollNumNeed;
            if (isScrollNumEnough)
            {
                scrollNeeNumdLabel.color = XColorTable.NameToColor("white");
            }
            else
            {
                scrollNeeNumdLabel.color = XColorTable.NameToColor("red");
            }

            var xbItem = infoGo.GetWidget<XViewBox>("ScrollVb");
            // The icon shows the same cave_scroll_id item that the scroll-count check above used.
            xbItem.SetItem(m_cave.GetString("cave_scroll_id"));
        }
        else
        {
            tex.SetGray(true);
            infoGo.SetActive(false);
            lockGo.SetActive(true);
            tipGo.SetActive(true);
            // The tip fills the localized "s_cave_level_tips" format with the level at which this
            // cave level activates.
            tipGo.GetComponentInChildren<UILabel>().text = string.Format(Localization.Get("s_cave_level_tips"), m_caveCtrl.GetCaveLevelActivateLevel(caveLevelProp));
        }

        //跳转到队伍调整显示、失败检查
        NGUIEx.SetListener(w.gameObject.GetComponent<UIButton>(), delegate()
        {
            // Checks run in order: stamina first, then scrolls. A player short of both only sees
            // the buy-stamina box.
            if (isCaveLevelActivate)
            {
                isStaminaEnough = m_actorCtrl.IsStaminaEnough(staminaNeed);
                if (!isStaminaEnough)
                {
                    m_actorCtrl.ShowBuyStaminaMessageBox();
                    return;
                }
                else if (!isScrollNumEnough)
                {
                    UIMgr.instance.ShowMessage("s_cave_scrolls_not_enough");
                    return;
                }
                else
                {
                    // The team is looked up by cave id. When the team screen confirms, the level
                    // is entered with the cave id, the level id and the team UIAdjustTeam holds at
                    // that moment.
                    UIAdjustTeam.ShowAdjustTeamUI(m_caveCtrl.GetTeam(m_cave.GetString("id")), null, delegate()
                    {
                        m_caveCtrl.EnterCaveLevel(JsonTree.Create("cave_id", m_cave.GetString("id"), "cave_level_id", caveLevelProp.GetString("id")), UIAdjustTeam.GetTeam());
                    });
                }
            }
            else
            {
                // A locked level's click repeats the tip text as a message.
                UIMgr.instance.ShowMessage(string.Format(Localization.Get("s_cave_level_tips"), m_caveCtrl.GetCaveLevelActivateLevel(caveLevelProp)));
            }
        });
    }
}
