/*
 * Works out soul equip state for heroes from config tables and per-hero JSON trees, and sends
 * equip, star-upgrade and enchant requests to the server. On start it builds a static enchant
 * energy index, then rescans every hero whenever the "items" or "hero" property changes, and
 * stores a handle flag for each activated soul equip in the guide controller. Star levels count
 * from 1 and map to zero-based entries in a soul equip's "star_level_ids". Combat power is summed
 * into JsonTree numbers from the star config, the equipped items and enchant percentages. A
 * throttled cache maps item ids to the heroes whose next star level still needs that item.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Text;

public class SoulEquipController : XActorBehaviour
{
    // property controller
    private PropController m_psCtrl = null;
    private HeroController m_heroCtrl = null;

    /// <summary>
    /// Set ten seconds in the past so the first UpdateItemHeroCanUseList call passes the throttle
    /// and fills the cache at once.
    /// </summary>
    private DateTime m_itemHeroCanUseListRefreshTime = DateTime.Now.AddSeconds(-10);

    // 道具可以装配到哪些英雄身上, 魂器下一星级需要这个道具且尚未装备的英雄id列表
    private Dictionary<string, List<string>> m_itemCanOnEquipHeroList = new Dictionary<string, List<string>>();

    // 增幅索引表
    public static Dictionary<int, int> s_enchantGrowList = new Dictionary<int, int>();

    private void InitIndex()
    {
        // Cleared first because the map is static and Add would throw when a second start re-adds
        // an existing enchant_level; a duplicate enchant_level inside the config throws the same
        // way.
        s_enchantGrowList.Clear();

        JsonTree config = ConfigManager.GetConfig("enchant_grow");
        foreach (KeyValuePair<string, object> kp in config)
        {
            var data = kp.Value as JsonTree;
            s_enchantGrowList.Add(data.GetInt("enchant_level"), data.GetInt("need_energy"));
        }
    }

    protected override void OnStart ()
    {
        base.OnStart ();

        // The index is built before the controllers are fetched; InitGuidePoint needs both
        // controllers, so it must run after them.
        InitIndex();

        m_psCtrl = gameObject.GetPropController();
        m_heroCtrl = gameObject.GetHeroController();

        InitGuidePoint();

    }
    private void InitGuidePoint()
    {
        // A change to either the items or the hero property can change whether an empty slot can
        // be filled or a star can be raised, so both trigger a full rescan.
        m_psCtrl.SetPropertyChangeEventListener("items", this, delegate(XEvent e)
        {
            CheckIsSoulEquipNeedHandle();
        });

        m_psCtrl.SetPropertyChangeEventListener("hero", this, delegate(XEvent e)
        {
            CheckIsSoulEquipNeedHandle();
        });

        // Runs once straight away so the guide state is set before any property change arrives.
        CheckIsSoulEquipNeedHandle();
    }
    private void CheckIsSoulEquipNeedHandle()
    {
        // 检查所有英雄的所有魂器是否需要装配或者升星
        GuideController guide = gameObject.GetComponent<GuideController>();
        // A null entry ends the whole scan, so heroes after it keep whatever guide state they had
        // before.
        foreach (JsonTree hero_data in m_heroCtrl)
        {
            if (hero_data == null)
            {
                return;
            }

            string hu_uid = hero_data.GetString("uid");
            JsonTree hero = m_heroCtrl.GetHeroByUID(hu_uid);

            List<JsonTree> soul_equip_list = GetSoulEquipList(hero);
            foreach (var soul_equip in soul_equip_list)
            {
                JsonTree soul_equip_dt = soul_equip;

                if (IsActivate(soul_equip_dt))
                {
                    var soul_equip_need_handle = IsSoulEquipNeedHandle(soul_equip_dt, hero);
                    // The guide key is a path such as "actor.hero.<uid>.soul_equips.<id>". Soul
                    // equips that are not activated get no state set here.
                    guide.SetHandleState("actor.hero." + hu_uid + ".soul_equips." + soul_equip_dt.GetString("id"), soul_equip_need_handle);
                }
            }
        }
    }
    /// <summary>
    /// Returns true when all slots are filled and the star can be raised, or when some empty slot's
    /// item for the next star passes the hero-level check and is either in the bag or can be
    /// compounded. Max-star equips return false before any star config is looked up.
    /// </summary>
    public bool IsSoulEquipNeedHandle(JsonTree soulEquip, JsonTree hero)
    {
        // 如果魂器满星了, 这个魂器就不需要升星了
        if (IsSoulEquipMaxStarLevel(soulEquip))
        {
            return false;
        }

        ItemController itemctrl = gameObject.GetItemController();

        int next_star_level = GetSoulEquipStarLevel(soulEquip) + 1;
        JsonTree star_level_cfg = GetStarLevelCfg(soulEquip.GetString("id"), next_star_level);
        List<string> item_ids = star_level_cfg.GetStringList("need_item");

        // 是否足够升级星级
        if (IsCanActivateStarLevel(hero, soulEquip.GetString("id")))
        {
            return true;
        }

        // Slot keys in "equips" are the zero-based positions of "need_item" written as strings, so
        // position 0 is checked as "0".
        for (int i = 0; i < item_ids.Count; ++i)
        {
            // 如果当前魂器的这个槽没有装备, 则要检查是否有可以装备的道具
            if (!IsOnEquip(soulEquip, i.ToString()))
            {
                string item_id = item_ids[i];
                var item_dt = ConfigManager.GetConfig("item", item_id);

                if (IsCanOnEquip(item_dt, hero))
                {
                    if (itemctrl.GetItemCount(item_id) > 0 || itemctrl.IsCanCompound(item_id))
                    {
                        // 如果背包有道具可以装备, 则此魂器需要装备
                        return true;
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Returns the hero ids for itemID from the cache, or null when no hero needs it. The data can
    /// be up to ten seconds old because of the refresh throttle.
    /// </summary>
    public List<string> GetItemCanOnEquipHeroList(string itemID)
    {
        UpdateItemHeroCanUseList();

        List<string> list = null;
        if (m_itemCanOnEquipHeroList.TryGetValue(itemID, out list))
        {
            return list;
        }

        return list;
    }

    // 此函数内涉及到所有英雄的魂器遍历, 消耗大, 做了防护, 需要的时候调用
    void UpdateItemHeroCanUseList()
    {
        // 每10秒内最多更新一次, 以免过多刷新
        if (XDateEx.GetSecondsBetween(m_itemHeroCanUseListRefreshTime, DateTime.Now) < 10)
        {
            return;
        }
        // The time is stamped before the rebuild, so a call arriving during the next ten seconds
        // reuses this result.
        m_itemHeroCanUseListRefreshTime = DateTime.Now;

        m_itemCanOnEquipHeroList.Clear();

        // 更新能穿戴道具的英雄列表
        foreach (JsonTree hero_data in m_heroCtrl)
        {
            string hu_uid = hero_data.GetString("uid");
            string h_id = hero_data.GetString("id");
            JsonTree hero = m_heroCtrl.GetHeroByUID(hu_uid);

            List<JsonTree> soul_equip_list = GetSoulEquipList(hero);
            foreach (var soul_equip in soul_equip_list)
            {
                // Max-star equips are skipped because GetStarLevelCfg has no entry for the level
                // above the maximum.
                if (IsSoulEquipMaxStarLevel(soul_equip))
                {
                    continue;
                }

                if(IsActivate(soul_equip))
                {
                    // For star level 2 this asks for level 3, which is entry index 2 of
                    // "star_level_ids".
                    int next_star_level = GetSoulEquipStarLevel(soul_equip) + 1;
                    JsonTree star_level_cfg = GetStarLevelCfg(soul_equip.GetString("id"), next_star_level);
                    List<string> item_ids = star_level_cfg.GetStringList("need_item");
                    for (int i = 0; i < item_ids.Count; ++i)
                    {
                        if (!IsOnEquip(soul_equip, i.ToString()))
                        {
                            string item_id = item_ids[i];

                            List<string> list = null;
                            if (m_itemCanOnEquipHeroList.TryGetValue(item_id, out list))
                            {
                                if(!list.Contains(h_id))
                                {
                                    list.Add(h_id);
                                }
                            }
                            else
                            {
                                // The first hero that needs an item creates that item's list;
                                // later heroes are appended only if not already present.
                                m_itemCanOnEquipHeroList[item_id] = new List<string>();
                                m_itemCanOnEquipHeroList[item_id].Add(h_id);
                            }

                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// A slot counts as filled only when "equips" exists and has a subtree under slotID.
    /// </summary>
    public bool IsOnEquip(JsonTree soulEquip, string slotID)
    {
        JsonTree equips = soulEquip.GetSubJsonTree("equips");
        if (equips != null && equips.GetSubJsonTree(slotID) != null)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// 安装一个装备到魂器上
    /// </summary>
    /// <param name="soulEquipID">魂器ID</param>
    /// <param name="itemID">装备ID</param>
    /// <param name="slotID">装备槽ID</param>
    public void OnEquip(JsonTree hero , string soulEquipID, string itemID, int slotID, UIEventCallback callback)
    {
        JsonTree item_cfg = ConfigManager.GetConfig("item", itemID);
        int limit_level  = item_cfg.GetInt("limit_level");

        // The hero level is checked locally first so no request is sent for an item the hero is
        // too low to wear. limit_level is kept for the message text here and in the server reply.
        if(!IsCanOnEquip(item_cfg, hero))
        {
            UIMgr.instance.ShowMessage(string.Format(Localization.Get("s_on_equip_level_not_enough"), limit_level.ToString()));
            return;
        }

        JsonTree ps = new JsonTree();
        ps.Add("soul_equip_id", soulEquipID);
        ps.Add("item_id", itemID);
        ps.Add("hero_uid", hero.GetString("uid"));
        ps.Add("slot_id", slotID);

        GlobalManager.requestMgr.Request("/soul_equip/onEquip", ps,
        delegate(string url, JsonTree body, string error, JsonTree retmsg)
        {
            if(error != "ok")
            {
                switch(error)
                {
                    // The server may still answer with this key, so its message is formatted with
                    // the same limit level. Any other error string is shown as it is.
                    case "s_on_equip_level_not_enough" :
                        UIMgr.instance.ShowMessage(string.Format(Localization.Get(error), limit_level.ToString()));
                        break;
                    default:
                        UIMgr.instance.ShowMessage(error);
                        break;
                }
                
                return;
            }

            UIMgr.instance.PlaySound("sound/ui_equip_success");
            // callback only runs on success and always gets JsonTree.Empty; callers must re-read
            // state themselves.
            callback(JsonTree.Empty);
        }, true, false);
    }

    public void ActivateStarLevel(JsonTree hero, string soulEquipID , UIEventCallback callback)
    {
        // If the local check fails, nothing is sent and callback is never called.
        if(!IsCanActivateStarLevel(hero, soulEquipID))
        {
            return;
        }

        JsonTree ps = new JsonTree();
        ps.Add("soul_equip_id", soulEquipID);
        ps.Add("hero_uid", hero.GetString("uid"));

        GlobalManager.requestMgr.Request("/soul_equip/activateStarLevel", ps,
        delegate(string url, JsonTree body, string error, JsonTree retmsg)
        {
            // The sound and callback run whenever a reply arrives; error is not read.
            UIMgr.instance.PlaySound("sound/ui_soul_equip_star_upgrade");
            callback(JsonTree.Empty);
        }, true, false);
    }

    /// <summary>
    /// Returns the hero's own soul equip tree with its prototype set to the config, the bare config
    /// when the hero has no entry for id, and null with an error log when id has no config.
    /// </summary>
    public static JsonTree GetSoulEquip(JsonTree hero, string id)
    {
        JsonTree soul_equip_cfg = ConfigManager.GetConfig("soul_equip", id);
        if (soul_equip_cfg == null)
        {
            Debug.LogError ("unknow soul equip , id:" + id);
            return null;
        }

        JsonTree soul_equips = hero.GetSubJsonTree("soul_equips");
        if(soul_equips != null)
        {
            JsonTree soul_equip = soul_equips.GetSubJsonTree(id);
            if (soul_equip != null)
            {
                // The prototype is set again on every call, so the hero tree always points at the
                // current config entry.
                soul_equip.prototype = soul_equip_cfg;

                return soul_equip;
            }
        }

        return soul_equip_cfg;
    }

    /// <summary>
    /// 获取与此英雄绑定的所有魂器
    /// </summary>
    public static List<JsonTree> GetSoulEquipList(JsonTree hero)
    {
        // Entries follow the order of "soul_equip_ids". An unknown id adds a null entry, which
        // IsActivate accepts.
        var list = new List<JsonTree>();
        List<string> soul_equip_ids = hero.GetStringList("soul_equip_ids");
        
        foreach (var _id in soul_equip_ids)
        {
            JsonTree equip = GetSoulEquip(hero, _id);
            list.Add(equip);
        }

        return list;
    }

    /// <summary>
    /// 判断魂器是否已经激活
    /// </summary>
    public bool IsActivate(JsonTree ps)
    {
        if (ps == null)
        {
            return false;
        }

        return ps.GetBool("activate");
    }

    /// <summary>
    /// The hero can wear the item when its level is at least limit_level: limit 30 and hero level
    /// 30 gives true, hero level 29 gives false.
    /// </summary>
    public bool IsCanOnEquip(JsonTree equip, JsonTree hero)
    {
        int hero_level =  hero.GetInt("level");
        int limit_level = equip.GetInt("limit_level");

        if(hero_level < limit_level)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// 获取魂器某个星级的配置, 没有这个星级时返回null
    /// </summary>
    public JsonTree GetStarLevelCfg(string soul_equip_id, int star_level)
    {
        // Star level 0 or lower has no config. For a valid level n the config id sits at index
        // n-1, so a list of 5 ids covers levels 1 to 5 and level 6 returns null.
        if(star_level <= 0)
        {
            return null;
        }

        JsonTree soul_euip_cfg = ConfigManager.GetConfig("soul_equip", soul_equip_id);

        List<int> star_level_cfg_ids = soul_euip_cfg.GetIntList("star_level_ids");

        if(star_level - 1 >= star_level_cfg_ids.Count)
        {
            return null;
        }

        return ConfigManager.GetConfig("soul_equip_star_level", star_level_cfg_ids[star_level - 1]);
    }

    /// <summary>
    /// 判断魂器是否可以升级星级
    /// </summary>
    public bool IsCanActivateStarLevel(JsonTree hero, string soulEquipID)
    {
        // A hero without this soul equip gets the config tree, which has no "equips" and so
        // returns false.
        JsonTree equip = GetSoulEquip(hero, soulEquipID);
        JsonTree equips = equip.GetSubJsonTree("equips");
        if(equips == null || equips.Count == 0)
        {
            return false;
        }

        // The current star level, used as a zero-based index, picks the next level's config: star
        // 2 reads index 2, which is star 3. This relies on callers not passing an equip that is
        // already at max star.
        int next_star_level = equip.GetInt("star_level", 0);
        List<string> star_level_cfg_ids = equip.GetStringList("star_level_ids");
        
        JsonTree soul_equip_star_level_cfg  = ConfigManager.GetConfig("soul_equip_star_level", star_level_cfg_ids[next_star_level]);
        List<string> need_equips = soul_equip_star_level_cfg.GetStringList("need_item");

        // Only the counts are compared, so the star can be raised once every needed slot holds
        // something, whatever the items are.
        if(need_equips.Count == equips.Count)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// 获取战斗力加成, 包括所有已激活魂器的星级加成, 装备加成, 附魔加成
    /// </summary>
    public JsonTree GetEquipCp(JsonTree hero)
    {
        var ret = new JsonTree();

        List<JsonTree> soul_equip_list = GetSoulEquipList(hero);
        foreach (var soul_equip in soul_equip_list)
        {
            if(IsActivate(soul_equip))
            {
                // Only activated soul equips add to the total; each adds its full GetSoulEquipNcp
                // tree.
                ret.AddNumberic(GetSoulEquipNcp(soul_equip));
            }
        }

        return ret;
    }

    // 获取魂器的战力加成(魂器本身的战斗力加成+魂器身上装备的总战斗力加成), 再按附魔百分比加成
    public JsonTree GetSoulEquipNcp(JsonTree soulEquip)
    {
        var ret = new JsonTree();
        string soul_equip_id = soulEquip.GetString("id");
        int star_level = soulEquip.GetInt("star_level");
        // At star 0 there is no star config, so only equipped items and enchant add power.
        if (star_level > 0)
        {
            JsonTree star_level_cfg = GetStarLevelCfg(soul_equip_id, star_level);
            ret.AddNumberic(star_level_cfg.GetSubJsonTree("n_cp"));
        }

        JsonTree equips = soulEquip.GetSubJsonTree("equips");
        if (equips != null)
        {
            foreach (KeyValuePair<string, object> kp_equip in equips)
            {
                JsonTree equip = kp_equip.Value as JsonTree;
                JsonTree equip_cfg = ConfigManager.GetConfig("item", equip.GetString("id"));
                ret.AddNumberic(equip_cfg.GetSubJsonTree("n_cp"));
            }
        }

        float percent = GetEnchantNcpAddPercent(soulEquip);
        if (percent > 0)
        {
            // The enchant percent scales the whole sum, covering the star bonus and the item
            // bonuses together.
            ret.AddByPercent(percent);
        }

        return ret;
    }

    /// <summary>
    /// 获取魂器的星级
    /// </summary>
    public static int GetSoulEquipStarLevel(JsonTree soulEquip)
    {
        return soulEquip.GetInt("star_level", 0);
    }

    /// <summary>
    /// 获取魂器的最大星级
    /// </summary>
    public static int GetSoulEquipMaxStarLevel(JsonTree soulEquip)
    {
        return soulEquip.GetIntList("star_level_ids").Count;
    }

    /// <summary>
    /// 魂器是否达到最大星级
    /// </summary>
    public static bool IsSoulEquipMaxStarLevel(JsonTree soulEquip)
    {
        // With an empty "star_level_ids" list and no star_level this gives 0 == 0, so such an
        // equip counts as max star.
        return (GetSoulEquipStarLevel(soulEquip) == GetSoulEquipMaxStarLevel(soulEquip));
    }

    /// <summary>
    /// 获取魂器加的特殊效果字符串
    /// </summary>
    public static string GetSoulEquipSpecialStateID(JsonTree soulEquip)
    {
        return soulEquip.GetString("effect_id");
    }

    // 获取英雄身上满星的魂器加的特殊效果字符串列表
    public static List<string> GetSoulEquipSpecialStateIDs(JsonTree hero)
    {
        List<string> ret = new List<string>();
        List<JsonTree> soul_equip_list = GetSoulEquipList(hero);
        foreach (var soul_equip in soul_equip_list)
        {
            if(IsSoulEquipMaxStarLevel(soul_equip))
            {
                ret.Add(GetSoulEquipSpecialStateID(soul_equip));
            }
        }

        return ret;
    }

    /// <summary>
    /// 获取安装到魂器上的装备战斗力加成的总和
    /// </summary>
    public JsonTree GetEquipAddNcp(JsonTree soulEquip)
    {
        var ret = new JsonTree();
        var soul_equis = soulEquip.GetSubJsonTree("equips");
        if (soul_equis != null)
        {
            foreach (KeyValuePair<string, object> kp in soul_equis)
            {
                var equip = kp.Value as JsonTree;
                var equip_cfg = ConfigManager.GetConfig("item", equip.GetString("id"));

                ret.AddNumberic(equip_cfg.GetSubJsonTree("n_cp"));
            }
        }

        return ret;
    }

    /// <summary>
    /// 获取魂器上已经装备的附魔对英雄战斗力增加的总和
    /// </summary>
    public JsonTree GetEnchantAddNcp(JsonTree soulEquip, int curEnchantLevel = -1)
    {
        // 计算附魔本身的战斗力加成 = 最大星级时基本战斗力 * (成长附魔战斗力加成百分比之和)
        JsonTree ret = new JsonTree();
        // The base is the n_cp of the highest star config, not the current star, so enchant power
        // does not depend on star progress.
        JsonTree config = GetStarLevelCfg(soulEquip.GetString("id"), GetSoulEquipMaxStarLevel(soulEquip));
        JsonTree n_cp_tree = config.GetSubJsonTree("n_cp");
        if (n_cp_tree == null)
        {
            return ret;
        }

        ret.AddNumberic(n_cp_tree);
        float percent;
        // -1 means use the equip's stored enchant_level; any other value previews that level.
        if (curEnchantLevel == -1)
        {
            percent = GetEnchantNcpAddPercent(soulEquip);
        }
        else
        {
            percent = GetEnchantNcpAddPercent(soulEquip, curEnchantLevel);
        }
        // Unlike GetSoulEquipNcp, this multiplies the base by the percent sum, so it returns only
        // the enchant share.
        ret.EachMulNumber(percent);

        return ret;
    }

    /// <summary>
    /// 获取魂器的增幅等级
    /// </summary>
    public int GetEnchantLevel(JsonTree soulEquip)
    {
        int level = soulEquip.GetInt("enchant_level");
        return level;
    }

    /// <summary>
    /// 获取当前魂器的增幅能量
    /// </summary>
    public int GetEnchantEnergy(JsonTree soulEquip)
    {
        return soulEquip.GetInt("enchant_energy");
    }

    /// <summary>
    /// 获取魂器的可以达到的最大增幅能等级
    /// </summary>
    public int GetMaxEnchantLevel(JsonTree hero, JsonTree soulEquip)
    {
        // Keeps the last row, in the config's iteration order, whose activate_level the hero has
        // reached and whose enchant_level is at least the equip's starting level. With start 3,
        // rows 3/4/5 needing hero levels 10/20/30 and a hero at level 25, the result is 4. It
        // stays 0 when no row qualifies.
        JsonTree growConfig = ConfigManager.GetConfig("enchant_grow");
        JsonTree levelConfig = GetInitEnchantCfg(soulEquip);
        int normalMaxLevel = levelConfig.GetInt("enchant_level");
        int heroLevel = hero.GetInt("level");

        int enchantLevel = 0;
        foreach (KeyValuePair<string, object> kp in growConfig)
        {
            JsonTree unit = kp.Value as JsonTree;
            int curEnchantLevel = unit.GetInt("enchant_level");
            int activateLevel = unit.GetInt("activate_level");
            if (heroLevel >= activateLevel && curEnchantLevel >= normalMaxLevel)
            {
                enchantLevel = curEnchantLevel;
            }
        }

        return enchantLevel;
    }

    /// <summary>
    /// 是否可以进行增幅, 英雄等级限制和是否已达最大增幅等级
    /// </summary>
    public bool IsCanEnchant(JsonTree hero, JsonTree soulEquip)
    {
        JsonTree levelConfig = GetInitEnchantCfg(soulEquip);
        int heroLevel = hero.GetInt("level");
        // 英雄等级情况
        if (heroLevel < levelConfig.GetInt("activate_level"))
        {
            return false;
        }

        // 当前等级
        int enchantLevel = GetEnchantLevel(soulEquip);
        int maxLevel = GetMaxEnchantLevel(hero, soulEquip);

        if (enchantLevel >= maxLevel)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// 获取能升级到多少级, 需要多少能量
    /// </summary>
    public int GetCanEnchantEnergy(JsonTree hero, JsonTree soulEquip)
    {
        // Sums need_energy from the current level, or from one below the starting level when the
        // level is 0, up to but not including the max level, then subtracts the stored energy.
        // With start 3, max 6 and level 0, rows 2 to 5 are summed; at level 4 only rows 4 and 5
        // are summed. The result can be zero or negative.
        JsonTree growConfig = ConfigManager.GetConfig("enchant_grow");
        JsonTree levelConfig = GetInitEnchantCfg(soulEquip);
        int limitLevel = levelConfig.GetInt("enchant_level");
        int unlockCount = GetMaxEnchantLevel(hero, soulEquip);
        int curEnchantLevel = GetEnchantLevel(soulEquip);

        int energyNeed = 0;
        foreach (KeyValuePair<string, object> kp in growConfig)
        {
            JsonTree unit = kp.Value as JsonTree;
            int enchantLevel = unit.GetInt("enchant_level");
            if (enchantLevel >= unlockCount)
            {
                // The loop stops at the first row at or above the limit, which assumes rows come
                // in ascending enchant_level order.
                break;
            }

            if (curEnchantLevel == 0)
            {
                if (enchantLevel < limitLevel - 1)
                {
                    continue;
                }
            }
            else
            {
                if (enchantLevel < curEnchantLevel)
                {
                    continue;
                }   
            }

            energyNeed += unit.GetInt("need_energy");
        }

        return energyNeed - GetEnchantEnergy(soulEquip);
    }

    /// <summary>
    /// 获取增幅能到的下一级信息
    /// </summary>
    public JsonTree GetEnchantNextLevelCfg(JsonTree soulEquip)
    {
        int enchantLevel = GetEnchantLevel(soulEquip);
        JsonTree config = null;

        // 如果当前增幅等级为0, 则从初始配置读
        if (enchantLevel == 0)
        {
            // At level 0 the next step is the starting row; from then on it is the row keyed by
            // level+1, and that lookup returns whatever the config gives for a missing key.
            return GetInitEnchantCfg(soulEquip);
        }

        config = ConfigManager.GetConfig("enchant_grow", (enchantLevel + 1).ToString());

        return config;
    }

    // 获取初始的增幅信息
    JsonTree GetInitEnchantCfg(JsonTree soulEquip)
    {
        return ConfigManager.GetConfig("enchant_grow", soulEquip.GetString("enchant_begin_level"));
    }

    // 根据当前增幅等级获取增幅战斗力加成百分比
    private float GetEnchantNcpAddPercent(JsonTree soulEquip, int curEnchantLevel)
    {
        JsonTree levelConfig = GetInitEnchantCfg(soulEquip);
        int normalMaxLevel = levelConfig.GetInt("enchant_level");

        // Level 0 means not enchanted, so no bonus. Otherwise rows from the starting level up to
        // and including the current level are added: start 3 and current 5 adds rows 3, 4 and 5.
        if (curEnchantLevel == 0)
        {
            return 0;
        }

        float totalPercent = 0;
        JsonTree growConfig = ConfigManager.GetConfig("enchant_grow");
        foreach (KeyValuePair<string, object> kp in growConfig)
        {
            JsonTree unit = kp.Value as JsonTree;
            int enchantLevel = unit.GetInt("enchant_level");
            if (enchantLevel >= normalMaxLevel && enchantLevel <= curEnchantLevel)
            {
                totalPercent += unit.GetFloat("enchant_add_percent");
            }
        }

        return totalPercent;
    }

    private float GetEnchantNcpAddPercent(JsonTree soulEquip)
    {
        int curEnchantLevel = soulEquip.GetInt("enchant_level");
        return GetEnchantNcpAddPercent(soulEquip, curEnchantLevel);
    }

    public void Enchant(JsonTree hero, JsonTree soulEquip, JsonTree items, EventDelegate.Callback cb)
    {
        int count = 0;
        foreach (KeyValuePair<string, object> list in items)
        {
            // Each value is a selected count converted with Convert.ToInt32; only the total is
            // checked here, so at least one item must be picked.
            int val = Convert.ToInt32(list.Value);
            count += val;
        }

        if (count == 0)
        {
            UIMgr.instance.ShowMessage("s_error_pls_select_enchant_items");
            return;
        }

        JsonTree ps = new JsonTree();
        ps.SetString("hero_uid", hero.GetString("uid"));
        ps.SetString("soul_equip_id", soulEquip.GetString("id"));
        ps.SetSubJsonTree("items", items);

        GlobalManager.requestMgr.Request("/soul_equip/enchant", ps,
        delegate(string url, JsonTree body, string error, JsonTree retmsg)
        {
            // cb is optional and runs once the request answers, whatever error holds.
            if (cb != null)
            {
                cb();
            }
        }, true, false);
    }
}
