/*
 * Fills in a cave panel. SetCave by ID loads the "caves" config and passes it on. The JsonTree
 * form resets the panel, sets the name and description, previews the boss model, lists the drop
 * items, and then shows either the level needed to activate the cave or the battle info with a
 * scroll count. StartCD swaps the battle info for a countdown, and EndCD swaps it back. Exceptions
 * in SetCave are logged, not thrown.
 */
using UnityEngine;
using System.Collections.Generic;

public class XCave : XUIBehaviour
{
    GameObject m_caveName = null;
    GameObject m_itemList = null;
    GameObject m_tips = null;
    GameObject m_cd = null;
    GameObject m_battleInfo = null;
    GameObject m_battleBtn = null;

    public GameObject caveName
    {
        get
        {
            // Each child is found by name on first use and cached. A missing child is searched for
            // again on each access.
            if (m_caveName != null)
            {
                return m_caveName;
            }
            m_caveName = GameObjectEx.FindSubObjectRecursive(gameObject, "Name");
            return m_caveName;
        }
    }

    public GameObject itemList
    {
        get
        {
            if (m_itemList != null)
            {
                return m_itemList;
            }
            m_itemList = GameObjectEx.FindSubObjectRecursive(gameObject, "ItemList");
            return m_itemList;
        }
    }

    public GameObject tips
    {
        get
        {
            if (m_tips != null)
            {
                return m_tips;
            }
            m_tips = GameObjectEx.FindSubObjectRecursive(gameObject, "Tips");
            return m_tips;
        }
    }

    public GameObject cd
    {
        get
        {
            if (m_cd != null)
            {
                return m_cd;
            }
            m_cd = GameObjectEx.FindSubObjectRecursive(gameObject, "CD");
            return m_cd;
        }
    }

    public GameObject battleInfo
    {
        get
        {
            if (m_battleInfo != null)
            {
                return m_battleInfo;
            }
            m_battleInfo = GameObjectEx.FindSubObjectRecursive(gameObject, "BattleInfo");
            return m_battleInfo;
        }
    }

    public GameObject battleBtn
    {
        get
        {
            if (m_battleBtn == null)
            {
                m_battleBtn = GameObjectEx.FindSubObjectRecursive(gameObject, "Battle");
            }
            return m_battleBtn;
        }
    }

    public void SetCave(string caveID)  
    {
        try
        {
            JsonTree cfg = ConfigManager.GetConfig("caves", caveID);
            SetCave(cfg);
        }
        catch (System.Exception e)
        {
            GlobalManager.LogException(e);
            return;
        }
    }

    public void SetCave(JsonTree cave)  
    {
        try
        {
            Clear();

            CaveController cc = GlobalManager.main_actor.GetCaveController();
            ItemController ic = GlobalManager.main_actor.GetItemController();

            NGUIEx.SetTextKey(caveName.GetComponentInChildren<UILabel>(), cave.GetString("name"));
            NGUIEx.SetTextKey(NGUIEx.GetWidget<UILabel>(gameObject, "Desc"), cave.GetString("desc"));

            JsonTree monster_cfg = ConfigManager.GetConfig("object", cave.GetString("boss_id"));
            XModelPreviewer mp = NGUIEx.GetWidget<XModelPreviewer>(gameObject, "MonsterView");
            // The object's name must parse as an integer. Otherwise Convert throws, and the catch
            // below logs it and skips the rest of the setup.
            mp.rttNo = System.Convert.ToInt32(gameObject.name);
            mp.PreviewModel(
                monster_cfg.GetString("res_path"), 
                monster_cfg.GetFloat("scale"));
            mp.isCanRotate = false;

            // set drop items
            List<string> item_ids = cave.GetStringList("drop_item_ids");
            XList xl = itemList.GetComponent<XList>();
            // The list is resized to one entry per drop id, and entry i shows id i.
            xl.Resize(item_ids.Count);
            for (int i = 0; i < item_ids.Count; i++)
            {
                xl[i].GetComponentInChildren<XViewBox>().SetItem(item_ids[i]);
            }

            // activate information need
            if (!cc.IsCaveActivated(cave))  // !activate
            {
                tips.SetActive(true);
                tips.GetComponent<UILabel>().text = string.Format(Localization.Get("s_n_level_activate_cave"),
                    cc.GetCaveActivateLevel(cave));
                battleInfo.SetActive(false);
            }
            else
            {
                battleInfo.SetActive(true);
                tips.SetActive(false);
                // 显示需要消耗的卷轴数目
                string scroll_id = cave.GetString("cave_scroll_id");
                JsonTree scroll_cfg = ConfigManager.GetConfig("item", scroll_id);
                NGUIEx.GetWidget<XViewBox>(battleInfo, "ScrollVb").SetItem(scroll_cfg);
                // The owned count is written over the config's max_count, for example "3/10".
                NGUIEx.GetWidget<UILabel>(battleInfo, "ScrollNeedNum").text =
                    ic.GetItemCount(scroll_id) + "/" + scroll_cfg.GetString("max_count");
            }
        }
        catch (System.Exception e)
        {
            GlobalManager.LogException(e);
        }
    }

    public void SetListener(JsonTree userdata, UIEventCallback cb)
    {
        // The listener goes on the button under the "Battle" child, not on the whole panel.
        NGUIEx.SetListener(battleBtn.GetComponentInChildren<UIButton>(), () => { cb(userdata); });
    }

    public void SetEnable(bool b)
    {   
        // Only grays the texture on this object. The battle button stays clickable.
        gameObject.GetComponent<XTextureWithMask>().SetGray(!b);
    }

    /// <summary>
    /// The completion callback ends the cooldown view before calling cb, so cb sees the battle
    /// info restored.
    /// </summary>
    public void StartCD(int seconds, XCountdown.MODE mode, EventDelegate.Callback cb)
    {
        cd.SetActive(true);
        battleInfo.SetActive(false);
        cd.GetComponent<XCountdown>().StartCountdown(seconds, mode, delegate {
            EndCD();
            cb();
        });          
    }

    public void Clear()
    {
        tips.SetActive(false);
        battleInfo.SetActive(true);
        EndCD();
    }

    public void EndCD()
    {
        // When the panel or one of its parents is inactive, activeInHierarchy is false, so the
        // countdown is neither stopped nor hidden.
        if (cd && cd.activeInHierarchy) 
        {
            cd.GetComponentInChildren<XCountdown>().StopCountDown();
            cd.SetActive(false);
            battleInfo.SetActive(true);
        }
    }
}
