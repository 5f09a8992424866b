/*
 * Wraps the player's owned heroes, which live under the "hero" subtree of the property controller
 * keyed by UID, and answers lookup, filtering, combat power, level and experience questions about
 * them. OnStart builds the static level-to-experience table from the "hero_grow" config, caches
 * sibling controllers and, if the hero subtree exists, fills an index keyed by config id that is
 * rebuilt whenever the "hero" property changes. UID lookups read the subtree directly, while id
 * lookups and IsOwnHero go through the index, so they reflect its last rebuild. Hero entries get
 * their "object" config attached as prototype lazily on lookup, and the static helpers read only
 * the trees passed in and config tables.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;

public class HeroController : XActorBehaviour, IEnumerable<JsonTree>
{
    /// <summary>
    /// Maps a hero level to the experience needed to leave that level; static, so every instance
    /// shares it and each OnStart rebuilds it.
    /// </summary>
    public static Dictionary<int, int> s_heroGrowList = new Dictionary<int, int>();
    private JsonTree m_heros;
    private ItemController m_itemCtrl;
    private EquipController m_equipCtrl;
    private PropController m_psCtrl;
    /// <summary>
    /// Owned heroes keyed by config id rather than UID; an id appearing twice in the hero subtree
    /// would make Add in UpdateOwnHeros throw.
    /// </summary>
    private Dictionary<string, JsonTree> m_ownHeros = new Dictionary<string, JsonTree>();
    /// <summary>
    /// Talent code to sprite name; GetTalentSpriteName returns an empty string for codes outside 1
    /// to 3.
    /// </summary>
    private static IDictionary<int, string> s_talentIconMap = new Dictionary<int, string>()
        {
            {1, "talent_physical"},
            {2, "talent_magical"},
            {3, "talent_live"},
        };
    #region 碎片表统计英雄处理
    /// <summary>
    /// The non-generic enumerator delegates to the typed one, so foreach over the controller yields
    /// hero trees either way.
    /// </summary>
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
        return this.GetEnumerator();
    }

    void InitIndex()
    {
        // Clearing first lets a later OnStart refill the table without Add throwing on levels
        // already present; a level repeated within the config itself would still throw.
        s_heroGrowList.Clear();
        JsonTree heroconfigs = ConfigManager.GetConfig("hero_grow");
        foreach (var item in heroconfigs)
        {
            JsonTree t = item.Value as JsonTree;
            s_heroGrowList.Add(t.GetInt("level"), t.GetInt("need_exp"));
        }
    }
    #endregion
    protected override void OnStart()
    {
        base.OnStart();
        InitIndex();
        m_itemCtrl = this.gameObject.GetComponent<ItemController>();
        m_equipCtrl = this.gameObject.GetComponent<EquipController>();
        m_psCtrl = this.gameObject.GetPropController();
        m_heros = this.gameObject.GetPropController().GetSubJsonTree("hero");
        // Without a hero subtree no change listener is registered and the id index stays empty, so
        // IsOwnHero answers false for every id; the members that read m_heros directly need it
        // set.
        if (m_heros == null)
        {
            return;
        }
        // The rebuild is registered as the change handler so the id index follows updates to the
        // "hero" property.
        m_psCtrl.SetPropertyChangeEventListener("hero", this, this.UpdateOwnHeros);
        this.UpdateOwnHeros(XEvent.Empty);
    }

    public void UpdateOwnHeros(XEvent e)
    {
        // A full rebuild instead of an incremental update, so heroes removed from the subtree also
        // leave the index.
        m_ownHeros.Clear();
        foreach (var i in m_heros)
        {
            JsonTree t = i.Value as JsonTree;
            m_ownHeros.Add(t.GetString("id"), t);
        }
    }

    /// <summary>
    /// Yields nothing when there is no hero subtree, and skips values that are not trees so callers
    /// only see hero entries.
    /// </summary>
    public IEnumerator<JsonTree> GetEnumerator()
    {
        if (m_heros == null)
        {
            yield break;
        }
        foreach (var i in m_heros)
        {
            if (i.Value is JsonTree)
            {
                yield return i.Value as JsonTree;
            }
        }
    }

    #region 英雄查找，自有，未拥有英雄
    /// <summary>
    /// 	英雄UID----仅统计自有拥有英雄
    /// </summary>
    public JsonTree GetHeroByUID(string hero_uid)
    {
        // m_heros is keyed by UID, so this reads the live subtree rather than the id index.
        JsonTree hero = this.m_heros.GetSubJsonTree(hero_uid);
        if (hero == null)
        {
            Debug.LogError("can not found hero, hero uid" + hero_uid);
            return null;
        }
        // The prototype is fetched once per entry and kept on the tree for later lookups.
        if (hero.prototype == null)
        {
            hero.prototype = ConfigManager.GetConfig("object", hero.GetString("id"));
        }
        return hero;

    }
    /// <summary>
    /// 	英雄ID-----非自有英雄----同样可以
    /// </summary>
    public JsonTree GetHeroByID(string heroID)
    {
        JsonTree hero;
        // Only owned heroes are in the index, so an id the player does not own returns null.
        if (m_ownHeros.TryGetValue(heroID, out hero))
        {
            if (hero.prototype == null)
            {
                hero.prototype = ConfigManager.GetConfig("object", heroID);
            }
            return hero;
        }
        return null;
    }
    /// <summary>
    /// 用于碎片页面自有英雄统计
    /// </summary>
    public bool IsOwnHero(string heroID)
    {
        return m_ownHeros.ContainsKey(heroID);
    }

    /// <summary>
    /// 	在碎片点开合成页面操作直接上阵使用，使用UID
    /// </summary>
    /// <param name="heroUID"></param>
    /// <returns></returns>
    public bool IsOwnHeroByUID(string heroUID)
    {
        // Checks the live subtree, unlike IsOwnHero which checks the id index.
        return (this.m_heros.GetSubJsonTree(heroUID) != null);
    }
    #endregion
    #region 英雄排位Str型和Int型
    public static HERO_LINEUP_TYPE GetHeroLineUpType(JsonTree hero)
    {
        int row = hero.GetInt("formation_row");
        return GetHeroLineUpType(row);
    }

    /// <summary>
    /// Rows below 4 are front, 4 and 5 are middle, 6 and up are back; for example row 5 gives
    /// MIDDLE and row 6 gives BACK, and negative rows count as front.
    /// </summary>
    public static HERO_LINEUP_TYPE GetHeroLineUpType(int formationRow)
    {
        if (formationRow < 4)
        {
            return HERO_LINEUP_TYPE.FRONT;
        }
        else if (formationRow < 6)
        {
            return HERO_LINEUP_TYPE.MIDDLE;
        }
        else
        {
            return HERO_LINEUP_TYPE.BACK;
        }
    }
    #endregion
    #region 获取不同分类的英雄
    /// <summary>
    /// 	碎片页面中使用---显示未拥有的英雄---可以理解为没有激活
    /// </summary>
    public List<JsonTree> GetNoActivateHeros(Predicate<JsonTree> pred)
    {
        List<JsonTree> result = new List<JsonTree>();
        JsonTree cfg_heros = ConfigManager.GetConfig("object");
        foreach (var item in cfg_heros)
        {
            JsonTree hero = item.Value as JsonTree;
            // Keeps config entries that are main actors of type "hero" whose "open" flag is true
            // or absent, since the flag defaults to true.
            if (!hero.GetBool("main_actor") || hero.GetString("type") != "hero" || !hero.GetBool("open", true))
            {
                continue;
            }
            //查询的过滤
            if (!this.IsOwnHero(hero.GetString("id")) && pred(hero))
            {
                // Reached only for heroes the player does not own that pred accepts; because
                // ownership is tested first, pred is never called for owned heroes.
                result.Add(hero);
            }
        }
        return result;
    }
    /// <summary>
    /// 碎片页面统计使用--统计所有英雄
    /// </summary>
    public static List<JsonTree> GetAllHeros(Predicate<JsonTree> pred)
    {
        // Same entry filter as GetNoActivateHeros but without the ownership test, so pred is
        // called for every open main-actor hero and must not be null.
        List<JsonTree> result = new List<JsonTree>();
        JsonTree cfg_heros = ConfigManager.GetConfig("object");
        foreach (var item in cfg_heros)
        {
            JsonTree hero = item.Value as JsonTree;
            if (hero.GetString("type") != "hero" || !hero.GetBool("main_actor") || !hero.GetBool("open", true))
            {
                continue;
            }
            //查询的过滤
            if (pred(hero))
            {
                result.Add(hero);
            }
        }
        return result;
    }

    public List<JsonTree> GetOwnHeros(Predicate<JsonTree> pred)
    {
        List<JsonTree> result = new List<JsonTree>();
        // Keys are UIDs and go through GetHeroByUID so each result carries its prototype; a null
        // pred yields an empty list.
        foreach (var item in this.m_heros)
        {
            JsonTree hero = this.GetHeroByUID(item.Key);
            if (pred != null && pred(hero))
            { //英雄类型过滤
                result.Add(hero);
            }
        }
        return result;
    }
    #endregion
    #region 当前英雄数量
    /// <summary>
    /// 英雄列表中的数量，加载look_a_look图标时用
    /// </summary>
    public int ownHerosCount
    {
        get
        {
            // Counts every child of the cached hero subtree, whereas hero_count fetches the
            // subtree again on each read.
            return this.m_heros.Count;
        }
    }
    #endregion
    #region 英雄战斗属性

    public JsonTree GetCombatProps(string hero_uid)
    {
        JsonTree hero = this.GetHeroByUID(hero_uid);
        return this.GetCombatProps(hero);
    }
    public JsonTree GetCombatProps(JsonTree hero)
    {
        // Creates and stores an empty "cp" subtree when none exists, so repeated calls return the
        // same tree and callers can fill it in place.
        JsonTree cp = hero.GetSubJsonTree("cp");
        if (cp == null)
        {
            cp = new JsonTree();
            hero.SetSubJsonTree("cp", cp);
        }
        return cp;
    }
    #endregion
    #region 英雄装备装备

    public JsonTree GetheroEquip(string hero_hero_uid, string equip_hero_uid)
    {
        JsonTree hero = this.GetHeroByUID(hero_hero_uid);
        // The hero's "equip" subtree holds entries keyed by the given equip UID, each storing an
        // item "uid" that is resolved through the item controller.
        JsonTree hero_equip = hero.GetSubJsonTree("equip");
        JsonTree equip = hero_equip.GetSubJsonTree(equip_hero_uid);
        if (equip == null)
        {
            return null;
        }
        return m_itemCtrl.GetItem(equip.GetString("uid"));
    }
    #endregion
    #region 英雄数值
    /// <summary>
    /// Power is the sum over "n_cp" of value times combat_power_conversion divided by
    /// combat_power_unit from "property_desc", plus level2power for each usable skill's level,
    /// rounded; for example value 200, conversion 3 and unit 10 give 60, and one usable skill worth
    /// 25 makes 85.
    /// </summary>
    public static int GetCombatPower(JsonTree hero)
    {
        JsonTree props = hero.GetSubJsonTree("n_cp");
        if (props == null)
        {
            return 0;
        }
        float power = 0f;
        //计算属性值战力
        foreach (var item in props)
        {
            string id = item.Key;
            var cfg = ConfigManager.GetConfig("property_desc", id);
            if (cfg == null)
            {
                // Properties without a "property_desc" entry contribute nothing.
                continue;
            }
            float unit = cfg.GetFloat("combat_power_unit");
            float c = cfg.GetFloat("combat_power_conversion");
            if (unit == 0f)
            {
                // A zero unit is skipped rather than divided by.
                continue;
            }
            // Convert.ToSingle accepts the stored value whether it is a number or a numeric
            // string.
            power += Convert.ToSingle(item.Value) * c / unit;
        }
        var skills = hero.GetSubJsonTree("skill");
        float powerOfSkills = 0f;
        if (skills != null)
        {
            foreach (var item in skills)
            {
                JsonTree skill = item.Value as JsonTree;
                // Skills not flagged usable add no power.
                if (!skill.GetBool("usable"))
                {
                    continue;
                }
                float powerOfSkill = ConfigManager.GetConfig("skill_levelup", skill.GetString("level")).GetFloat("level2power");
                powerOfSkills += powerOfSkill;
            }
        }
        //计算技能值战力
        return Mathf.RoundToInt(power + powerOfSkills);
    }

    /// <summary>
    /// 获取队伍的战斗力
    /// </summary>
    /// <param name="hero_list">英雄列表</param>
    public static int GetTeamCombatPower(List<JsonTree> hero_list)
    {
        // Sums each hero's already rounded power, so the total can differ from rounding the summed
        // raw values.
        int power = 0;
        foreach (var hero in hero_list)
        {
            power += GetCombatPower(hero);
        }
        return power;
    }

    /// <summary>
    /// 	获得英雄的天赋图标
    /// </summary>
    public static string GetTalentSpriteName(JsonTree hero)
    {
        string spirteName = null;
        if (s_talentIconMap.TryGetValue(hero.GetInt("talent"), out spirteName))
        {
            return spirteName;
        }
        return string.Empty;
    }
    #endregion
    #region 英雄级别---英雄初始级别为零

    /// <summary>
    /// 	获取添加一些经验之后将会升到达的级别
    /// </summary>
    public int GetAddExpHeroLevel(JsonTree hero, int val)
    {
        // Adds val to the stored exp and spends it level by level; for example level 3 needing 100
        // with exp 30 and val 250 gives 280, which reaches level 4 with 180, then level 5 with 30,
        // and stops there if level 5 needs 200. Every level reached must be in s_heroGrowList, or
        // the lookup throws.
        int level = hero.GetInt("level");
        int levelupNeedExp = s_heroGrowList[level];

        // A hero without "exp" counts as zero.
        int exp = val + hero.GetInt("exp", 0);
        int maxLevel = maxHeroLevel;
        while (exp >= levelupNeedExp)
        {
            // The cap is checked before spending, so the level does not rise past maxHeroLevel
            // whatever experience is left.
            if (level >= maxLevel)
            {
                break;
            }
            exp -= levelupNeedExp;
            ++level;
            levelupNeedExp = s_heroGrowList[level];
        }
        return level;
    }

    /// <summary>
    /// 	升级英雄需要的经验
    /// </summary>
    public static int GetHeroLevelupNeedExp(JsonTree hero)
    {
        // Throws KeyNotFoundException for a level the grow table lacks.
        return s_heroGrowList[hero.GetInt("level")];
    }

    public static int GetHeroLevelupNeedExp(int heroLevel)
    {
        return s_heroGrowList[heroLevel];
    }
    #endregion
    #region 英雄数据请求---英雄激活
    public void ActivateHero(string hero_id)
    {
        // The reply callback does not read its arguments and only shows the acquired-hero UI for
        // this id.
        GlobalManager.requestMgr.Request("/hero/activate", JsonTree.Create("id", hero_id),
                            (url, req, error, res) =>
                            {

                                UIGetHero.Show(JsonTree.Create("id", hero_id));

                            }, true);
    }
    #endregion

    /// <summary>
    /// 计算英雄可升级时，最大能增加的经验值（跳转满级时英雄最大可升级级别）
    /// </summary>
    /// <param name="hero"></param>
    /// <returns></returns>
    public int GetHeroCanAddMaxExp(JsonTree hero)
    {
        // Sums what is left on the current level plus the full requirement of every level above it
        // up to maxHeroLevel; for example level 3 needing 100 with exp 30, max 5, and levels 4 and
        // 5 needing 150 and 200 gives 70 + 150 + 200 = 420. Dictionary order does not matter
        // because only a sum is taken.
        int heroLevel = hero.GetInt("level");
        int maxLevel = this.maxHeroLevel;
        int maxExp = 0;
        foreach (var item in s_heroGrowList)
        {
            int lv = item.Key;
            int exp = item.Value;
            if (lv <= maxLevel && lv > heroLevel)
            {
                maxExp += exp;
            }
            else if (lv == heroLevel)
            {
                maxExp += exp - hero.GetInt("exp");
            }
        }
        return maxExp;
    }

    /// <summary>
    /// 当前玩家英雄上限级别
    /// </summary>
    public int maxHeroLevel
    {
        get
        {
            // Read live from the property controller on each access.
            return m_psCtrl.GetInt("max_hero_level");
        }
    }

    /// <summary>
    /// 当前拥有的英雄数
    /// </summary>
    public int hero_count
    {
        get
        {
            // Fetches the hero subtree afresh rather than using the reference cached in OnStart.
            return m_psCtrl.GetSubJsonTree("hero").Count;
        }
    }
    #region 英雄总战力
    /// <summary>
    /// 计算所有英雄的战斗力
    /// </summary>
    /// <returns></returns>
    public int GetAllHeroCombatPower()
    {
        int power = 0;
        // Goes through GetHeroByUID so each hero has its prototype before its power is computed.
        foreach (var item in this.m_heros)
        {
            JsonTree hero = this.GetHeroByUID(item.Key);
            power += GetCombatPower(hero);
        }
        return power;
    }
    #endregion

    public override IEnumerator Test()
    {
        yield break;
    }

    /// <summary>
    /// 排序英雄信息
    /// </summary>
    /// <param name="heros"></param>
    public static void SortHeros(List<JsonTree> heros)
    {
        // Orders by level descending, then quality descending, then sub_quality descending; for
        // example a level 10 hero comes before a level 8 one. List.Sort is unstable, so heroes
        // equal on all three keep no fixed order.
        heros.Sort((heroA, heroB) =>
        {
            int level_a = heroA.GetInt("level");
            int level_b = heroB.GetInt("level");
            if (level_a == level_b)
            {//如果级别相当，比较品质
                int quality_a = heroA.GetInt("quality");
                int quality_b = heroB.GetInt("quality");
                if (quality_a == quality_b)
                {//品质相同 比较子品质
                    return heroB.GetInt("sub_quality") - heroA.GetInt("sub_quality");
                }
                return quality_b - quality_a;
            }
            return level_b - level_a;

        });
    }

    public static string QualityToName(int q)
    {
        // Qualities 1 to 5 use their own localization key; any other value falls back to the key
        // for quality 1.
        if (q >= 1 && q <= 5)
        {
            return Localization.Get("s_hero_quality_" + q.ToString());
        }
        else
        {
            return Localization.Get("s_hero_quality_" + 1.ToString());
        }
    }
    /// <summary>
    /// 	品质等级（qL）换成品质（QD,qd）
    /// </summary>
    /// <param name="q_level"></param>
    /// <returns></returns>
    public static JsonTree QualityLevelToQuality(int q_level)
    {
        // A missing "level2quality" entry is logged as an exception, and the default tree of
        // quality 1, sub_quality 0 is returned instead.
        JsonTree quality = ConfigManager.GetConfig("level2quality", q_level);
        if (quality != null)
        {
            return quality;
        }
        GlobalManager.LogException(new Exception("hero quality level out of range, level:" + q_level));
        return JsonTree.Create("quality", 1, "sub_quality", 0);//默认返回白色
    }

    /// <summary>
    /// 按照一定的规则排序英雄，并获取他们的id_level列表(用于同步)
    /// 在预览时调用，因为此时数据尚未真正同步
    /// </summary>
    /// <returns></returns>
    public static List<JsonTree> GetTeamHeros(JsonTree oppo, JsonTree team)
    {
        // A null team gives an empty list; otherwise each team key is looked up as a UID in the
        // opponent's "hero" subtree and must exist there.
        List<JsonTree> heros = new List<JsonTree>();
        if (team == null)
        {
            return heros;
        }
        JsonTree h = oppo.GetSubJsonTree("hero");
        foreach (var item in team)
        {
            JsonTree hero = h.GetSubJsonTree(item.Key);
            // The prototype is set unconditionally here, replacing any one already attached.
            hero.prototype = ConfigManager.GetConfig("object", hero.GetString("id"));
            heros.Add(hero);
        }
        // Orders heroes by the underlying values of their HERO_LINEUP_TYPE as derived from
        // formation_row.
        heros.Sort((e1, e2) =>
        {
            HERO_LINEUP_TYPE t1 = HeroController.GetHeroLineUpType(e1);
            HERO_LINEUP_TYPE t2 = HeroController.GetHeroLineUpType(e2);
            return t1.CompareTo(t2);
        });
        return heros;
    }
}
