/*
 * Shows a modal panel with a dark backdrop for one item: its name, view box and owned count, plus
 * where the item can be obtained. For hero memory items tied to a hero, the count is shown
 * together with the number needed. That number comes from the hero config when the hero is not
 * owned, or from the hero's next memory that still needs activation. The source area is either a
 * clickable list of drop levels or a text description. Any click on the screen closes the panel.
 * The two static methods open it from an item tree or from an item id.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIItemOutput : XUI
{
    JsonTree m_curItem;
    MainlineController m_mainlineCtrl;
    ItemController m_itemCtrl;

    private UIItemOutput()
    {
        modal = XUI.MODAL_TYPE.MODAL_WITH_DARK;
    }

    protected override void OnShow(XEvent e)
    {
        base.OnShow(e);

        m_mainlineCtrl = GlobalManager.main_actor.GetMainlineController();
        m_itemCtrl = GlobalManager.main_actor.GetItemController();
        m_curItem = e.ps.GetSubJsonTree("item");

        UpdateUI();
    }

    void UpdateUI()
    {
        NGUIEx.SetTextKey(xWidget<UILabel>("ItemName"), m_curItem.GetString("name"));
        xWidget<XViewBox>("Item").SetItem(m_curItem);
        string itemId = m_curItem.GetString("id");
        int itemCount = m_itemCtrl.GetItemCount(itemId);

        if (m_curItem.GetEnum<ITEM_TYPE>("type") == ITEM_TYPE.HERO_MEMORY)
        {
            int activateItemCount = 0;
            string heroId = m_curItem.GetString("hero_id");
            // A memory item without a hero id shows only the plain owned count.
            if (heroId == string.Empty)
            {
                xWidget<UILabel>("Count").text = string.Format(Localization.Get("s_has_item_count"), itemCount);
            }
            else
            {
                HeroController heroCtrl = GlobalManager.main_actor.GetHeroController();
                JsonTree hero = heroCtrl.GetHeroByID(heroId);
                if (hero == null)
                {
                    //没有该英雄
                    JsonTree heroConfig = ConfigManager.GetConfig("object", heroId);
                    // The hero is not owned yet, so the needed number is the count required to
                    // activate the hero.
                    activateItemCount = heroConfig.GetInt("activate_item_count");
                }
                else
                {
                    // For an owned hero, the needed number comes from the next memory's need_item
                    // list. If no memory needs activation, or this item is not listed, the number
                    // stays 0.
                    JsonTree nextMemoryConfig = MemoryController.GetNextMemoryNeedActivate(hero);
                    if (nextMemoryConfig != null)
                    {
                        var needItem = nextMemoryConfig.GetStringList("need_item");
                        var needItemArr = JsonTree.ToID_CountArray(needItem);
                        for (int i = 0; i < needItemArr.Count; i++)
                        {
                            // There is no break, so if the id appears more than once, the count of
                            // the last match is used.
                            if (needItemArr[i].id == itemId)
                            {
                                activateItemCount = needItemArr[i].count;
                            }
                        }
                    }
                }
                // Two values are formatted here: the owned count first and the needed count
                // second.
                xWidget<UILabel>("Count").text = string.Format(Localization.Get("s_item_n_and_max_count"), itemCount, activateItemCount);
            }
        }
        else
        {
            xWidget<UILabel>("Count").text = string.Format(Localization.Get("s_has_item_count"), itemCount);
        }

        GameObject dropLevelList = GameObjectEx.FindSubObjectRecursive(gameObject, "DropLevelList");
        GameObject dropSourceDesc = GameObjectEx.FindSubObjectRecursive(gameObject, "DropSourceDesc");

        JsonTree dropLevels = m_curItem.GetSubJsonTree("drop_levels");
        string dropSourceDescKey = m_curItem.GetString("drop_source_desc");

        // Whether drop_levels is null decides between showing the level list and showing the
        // description text.
        if (dropLevels != null)
        {
            dropLevelList.SetActive(true);
            dropSourceDesc.SetActive(false);

            XList list = dropLevelList.GetComponent<XList>();
            // The list is resized to the entry count so that list[i] lines up with the enumeration
            // order below.
            list.Resize(dropLevels.Count);

            int i = 0;
            foreach (KeyValuePair<string, object> pair in dropLevels)
            {
                JsonTree dropLevelDetail = pair.Value as JsonTree;
                string areaId = dropLevelDetail.GetString("area_id");
                string dungeonId = dropLevelDetail.GetString("dungeon_id");
                // levelID is a local declared inside the loop, so each click handler opens its own
                // level and not the last one.
                string levelID = dropLevelDetail.GetString("level_id");

                list[i].GetComponent<XOutputLevel>().SetLevel(levelID);
                list[i].GetComponent<XOutputLevel>().SetListener(null, (o) =>
                {
                    m_mainlineCtrl.ShowLevelUI(levelID, true);
                });

                ++i;
            }
        }
        else
        {
            dropLevelList.SetActive(false);
            dropSourceDesc.SetActive(true);
            NGUIEx.SetTextKey(dropSourceDesc.GetComponent<UILabel>(), dropSourceDescKey);
        }
    }

    /// <summary>
    /// A click anywhere on the screen closes the panel.
    /// </summary>
    protected override void OnClickScreen()
    {
        base.OnClickScreen();
        CloseUI();
    }

    public static void ShowItemOutputUI(JsonTree item)
    {
        UIMgr.instance.ShowUI("ItemOutputUI", JsonTree.Create("item", item));
    }

    public static void ShowItemOutputUI(string id)
    {
        // Looks up the item config by id and opens the same UI as the overload above.
        UIMgr.instance.ShowUI("ItemOutputUI", JsonTree.Create("item", ConfigManager.GetConfig("item", id)));
    }
}
