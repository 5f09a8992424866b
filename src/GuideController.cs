/*
 * Keeps a count for each dotted UI point path: setting a node raises the count of every ancestor
 * and fires an event for each changed node, so screens can ask whether a hero, its skills or its
 * soul equips need attention. Changes to level or arena nobility show a one-time prompt for each
 * newly opened feature. Trigger methods pass a check time to CheckGuideList. It starts the first
 * unfinished newbie guide of that check time whose type-specific check passes, and asks the server
 * to set its finish flag once the guide completes. OnStart must run first, because the other
 * methods use the controllers and configs it fetches.
 */
using UnityEngine;
using System.Collections.Generic;

public class GuideController : XActorBehaviour
{
    PropController m_propCtrl;
    HeroController m_heroCtrl;
    ItemController m_itemCtrl;
    TaskController m_taskCtrl;
    /// <summary>
    /// Maps a full dotted node name to a count. A node set through SetHandleState holds 0 or 1,
    /// while an ancestor reached only through its descendants holds the number of its set
    /// descendants, never below 0.
    /// </summary>
    Dictionary<string, int> m_nodeStates = new Dictionary<string, int>();

    /// <summary>
    /// Per-account "guide" property subtree, read by GetGuideIsFinishFlag as one bool per guide id.
    /// </summary>
    JsonTree m_guideProp;
    JsonTree m_guideNodes;
    /// <summary>
    /// Guide type entries that CheckGuideList walks in enumeration order; each entry carries id,
    /// type and check_time, and some carry sub_type.
    /// </summary>
    JsonTree m_guideTypeCfg;
    JsonTree m_guideListCfg;

    protected override void OnStart()
    {
        base.OnStart();

        m_nodeStates.Clear();
        m_guideNodes = new JsonTree();

        m_propCtrl = gameObject.GetPropController();
        m_heroCtrl = gameObject.GetHeroController();
        m_itemCtrl = gameObject.GetItemController();
        m_taskCtrl = gameObject.GetTaskController();
        m_guideProp = m_propCtrl.GetSubJsonTree("guide");
        m_guideTypeCfg = ConfigManager.GetConfig("newbie_guide_type");
        m_guideListCfg = ConfigManager.GetConfig("guide_list");

        // Both listeners ignore the event data and rescan every feature, so a level change that
        // opens several features shows a tip for each one not yet prompted.
        m_propCtrl.SetPropertyChangeEventListener("level", this, delegate(XEvent e) {
            CheckNewFunctionActivate();
        });
        m_propCtrl.SetPropertyChangeEventListener("arena.nobility", this, delegate(XEvent e) {
            CheckNewFunctionActivate();
        });
    }

    public bool IsNeedHandle(string fullNodeName)
    {
        // A missing key reads as nothing to handle; any positive count, whether a leaf's 1 or an
        // ancestor's total, reads as needing handling.
        return m_nodeStates.ContainsKey(fullNodeName) && m_nodeStates[fullNodeName] > 0;
    }

    public bool IsHeroNeedHandle(string heroUID)
    {
        // Hero nodes live under actor.hero.<uid>, so this is true when the hero node itself is set
        // or when any node beneath it, such as skill, memory or a soul equip, is set.
        string fullNodeName = "actor.hero." + heroUID;
        return IsNeedHandle(fullNodeName);
    }

    public bool IsHeroSoulEquipsNeedHandle(string heroUID)
    {
        string fullNodeName = "actor.hero." + heroUID + ".soul_equips";
        return IsNeedHandle(fullNodeName);
    }

    public bool IsHeroMemorysNeedHandle(string heroUID)
    {
        string fullNodeName = "actor.hero." + heroUID + ".memory";
        return IsNeedHandle(fullNodeName);
    }

    public bool IsHeroSoulEquipNeedHandle(string heroUID, string soulEquipID)
    {
        // A single soul equip is a child of the soul_equips node, so setting it also raises the
        // counts read by IsHeroSoulEquipsNeedHandle and IsHeroNeedHandle.
        string fullNodeName = "actor.hero." + heroUID + ".soul_equips." + soulEquipID;
        return IsNeedHandle(fullNodeName);
    }

    public bool IsHeroSkillNeedHandle(string heroUID)
    {
        string fullNodeName = "actor.hero." + heroUID + ".skill";
        return IsNeedHandle(fullNodeName);
    }

    /// <summary>
    /// The event name matches the one SetHandleState fires, so a listener here hears changes to
    /// this node and, through its count, to the nodes below it.
    /// </summary>
    public void SetEventListener(string fullNodeName, MonoBehaviour behaviour, CsCallbackFunc csfunc)
    {
        var eventCtrl = GlobalManager.main_actor.GetEventController();
        eventCtrl.SetEventListener("ui_guide_point." + fullNodeName, behaviour, csfunc);
    }

    public void SetHandleState(string fullNodeName, bool state)
    {
        bool lastState = false;
        // An unknown node counts as off, so clearing a node that was never set returns at once
        // without touching ancestors or firing events.
        if (m_nodeStates.ContainsKey(fullNodeName)) lastState = m_nodeStates[fullNodeName] > 0;

        // Repeating the current state changes nothing, which keeps the same node from raising its
        // ancestors' counts twice.
        if (lastState == state) return;

        int value = state == false ? 0 : 1;
        // The node's own value is overwritten with 0 or 1 rather than stepped, so calling this
        // directly on a node that already counts descendants replaces that count.
        m_nodeStates[fullNodeName] = value;
        int step = state == false ? -1 : 1;

        List<string> changedNodes = new List<string>();
        string[] splitParts = fullNodeName.Split('.');
        string parentNodeName = string.Empty;
        // Walks every proper prefix of the path, shortest first, leaving out the node itself.
        // Example: setting actor.hero.7.skill to true visits actor, actor.hero and actor.hero.7,
        // adding 1 to each or creating it at 1. Setting actor.hero.7.memory afterwards raises
        // actor.hero.7 to 2, and clearing one of them brings it back to 1, so IsHeroNeedHandle
        // stays true.
        for (int i = 0; i < splitParts.Length - 1; i++) {
            if (string.IsNullOrEmpty(parentNodeName)) parentNodeName = splitParts[i];
            else parentNodeName += '.' + splitParts[i];

            if (m_nodeStates.ContainsKey(parentNodeName)) {
                int currValue = m_nodeStates[parentNodeName];
                // Clamped at 0, so a clear with no matching earlier set cannot push a count
                // negative; when the clamp leaves the value unchanged, the node is not reported.
                int newValue = Mathf.Max(0, currValue + step);
                m_nodeStates[parentNodeName] = newValue;
                if (newValue != currValue) changedNodes.Add(parentNodeName);
            }
            else {
                // A missing ancestor is created only when turning a node on; clearing never adds
                // entries.
                if (state) {
                    m_nodeStates.Add(parentNodeName, 1);
                    changedNodes.Add(parentNodeName);
                }
            }
        }

        // The leaf and then each ancestor whose count changed are told once all counts are set, so
        // a listener on an ancestor reads the new counts of the nodes below it.
        gameObject.GetEventController().FireEvent("ui_guide_point." + fullNodeName, JsonTree.Empty);
        foreach (string nodeName in changedNodes) {
            gameObject.GetEventController().FireEvent("ui_guide_point." + nodeName, JsonTree.Empty);
        }
    }

    public void CheckNewFunctionActivate()
    {
        // Scans the whole feature config on each call, but only entries flagged
        // is_show_activate_prompt are considered.
        var featureCfg = ConfigManager.GetConfig("feature");
        var featureCtrl = GlobalManager.main_actor.GetFeatureController();
        string accountUID = m_propCtrl.GetString("uid");
        foreach (var item in featureCfg)
        {
            JsonTree feature = item.Value as JsonTree;
            var isShowActivatePrompt = feature.GetBool("is_show_activate_prompt");
            if (isShowActivatePrompt == false) continue;

            if (featureCtrl.IsFeatureOpen(item.Key))
            {
                // The key pairs the account uid with the feature key, so uid A1 and feature arena
                // give feature_A1_arena and each account on a device sees each tip once.
                // PlayerPrefs returns 0 for a key never stored, which lets the first pass show the
                // tip.
                string playerPrefsKey = "feature_" + accountUID + "_" + item.Key;
                if (PlayerPrefs.GetInt(playerPrefsKey) < 1)
                {
                    // Stored before the tip is shown, so a later property change in the same
                    // session already sees the key as done.
                    PlayerPrefs.SetInt(playerPrefsKey, 1);
                    UINewFunction.ShowNewFunctionTip(item.Key);
                }
            }
        }
    }

    public bool GetGuideIsFinishFlag(JsonTree cfg)
    {
        string guideID = cfg.GetString("id");
        // Looks up the finish flag keyed by the guide entry's id in the "guide" property subtree.
        return m_guideProp.GetBool(guideID);
    }

    private void SetGuideIsFinishFlag(string guideTypeID)
    {
        // Sends only the guide type id, with no response callback; this method does not change
        // m_guideProp itself.
        GlobalManager.requestMgr.Request(
            "guide/setFinishFlag",
            JsonTree.Create("type_id", guideTypeID),
            null
        );
    }

    private void CheckGuideList(string checkTimeType)
    {
        // Entries whose check_time differs from the trigger, and entries already finished, are
        // skipped before any type check runs.
        foreach(var item in m_guideTypeCfg)
        {
            JsonTree param;

            JsonTree cfg = item.Value as JsonTree;
            string checkTime = cfg.GetString("check_time");
            if (checkTime != checkTimeType) continue;
            string guideType = cfg.GetString("type");

            if (GetGuideIsFinishFlag(cfg)) continue;
            bool needShow = false;
            // Each check both decides whether to show and fills param with what the guide needs,
            // such as hero_id or slot_id. Types not listed fall to CheckGuide, which always shows
            // with a null param.
            switch (guideType)
            {
                case "first_on_equip":
                    needShow = CheckOnEquipGuide(cfg, out param);
                    break;
                case "first_activate_skill":
                    needShow = CheckCanActivateSkillGuide(cfg, out param);
                    break;
                case "new_mainline_dungeon":
                    needShow = CheckNewDungeonActivateGuide(cfg, out param);
                    break;
                case "first_treasure_level":
                    needShow = CheckFirstTreasureActivateGuide(cfg, out param);
                    break;
                case "activate_new_hero":
                    needShow = CheckActivateNewHeroGuide(cfg, out param);
                    break;
                case "adjust_team":
                    needShow = CheckAdjustTeamGuide(cfg, out param);
                    break;
                case "handbook":
                    needShow = CheckHandBookGuide(cfg, out param);
                    break;
                case "daily_task_upgrade_skill":
                    needShow = CheckDailyTaskUpgradeSkill(cfg, out param);
                    break;
                case "new_feature_open":
                    needShow = CheckNewFeatureOpenGuide(cfg, out param);
                    break;
                case "activate_hero_memory":
                    needShow = CheckActivateHeroMemory(cfg, out param);
                    break;
                default:
                    needShow = CheckGuide(cfg, out param);
                    break;
            }

            if (needShow)
            {
                string guideTypeID = cfg.GetString("id");
                // The finish flag is requested only from the callback handed to guideMgr, so it is
                // set when that callback runs, not when the guide starts.
                GlobalManager.instance.guideMgr.StartGuide(cfg, param, delegate {
                    SetGuideIsFinishFlag(guideTypeID);
                });
                // At most one guide starts per trigger, and which one is decided by the
                // enumeration order of the guide type config.
                break;
            }
        }
    }

    /// <summary>
    /// Each trigger passes one check_time value, and a guide type entry must carry that value to be
    /// considered at that moment.
    /// </summary>
    public void OnLevelUp()
    {
        CheckGuideList("level_up");
    }

    public void OnMainlineUIShow()
    {
        CheckGuideList("mainline_ui_show");
    }

    public void OnMainlineDungeonUIShow()
    {
        CheckGuideList("dungeon_ui_show");
    }

    public void OnMainlineLevelWin()
    {
        CheckGuideList("mainline_pass");
    }

    void OnGameStart()
    {
        CheckGuideList("game_start");
    }

    public void OnMainUIShow()
    {
        CheckGuideList("city");
    }

    bool CheckNewDungeonActivateGuide(JsonTree cfg, out JsonTree ps)
    {
        ps = null;

        MainlineController mainlineCtrl = gameObject.GetMainlineController();
        var areaIDs = ConfigManager.GetConfig("mainline").GetStringList("big_areas");
        // Looks only at the second dungeon of the first big area and at that dungeon's first
        // level, so the config must list at least one area, two dungeons in it and one level in
        // the second. The result is true when that dungeon is active but its first level is not
        // yet passed.
        string areaID = areaIDs[0];
        JsonTree area = mainlineCtrl.GetArea(areaID);
        var dungeonIDs = area.GetStringList("dungeon_ids");
        string dungeonID = dungeonIDs[1];
        JsonTree dungeon = mainlineCtrl.GetDungeon(area, dungeonID);
        var levelIDs = dungeon.GetStringList("level_ids");

        if (mainlineCtrl.IsDungeonActivate(areaID, dungeonID, false) &&
            !mainlineCtrl.IsLevelPass(mainlineCtrl.GetLevel(levelIDs[0])))
        {
            return true;
        }
        return false;
    }

    bool CheckFirstTreasureActivateGuide(JsonTree cfg, out JsonTree ps)
    {
        ps = null;

        MainlineController mainlineCtrl = gameObject.GetMainlineController();

        var areaIDs = ConfigManager.GetConfig("mainline").GetStringList("big_areas");
        string treasureLevelID = null;
        // Picks the first treasure level in mainline order: the inner break leaves the dungeon
        // loop, and the check at the top of the area loop stops the outer one.
        foreach(var areaID in areaIDs)
        {
            if (!string.IsNullOrEmpty(treasureLevelID)) break;
            JsonTree area = mainlineCtrl.GetArea(areaID);
            var dungeonIDs = area.GetStringList("dungeon_ids");
            foreach (var dungeonID in dungeonIDs)
            {
                JsonTree dungeon = mainlineCtrl.GetDungeon(area, dungeonID);
                var tLevelIDs = dungeon.GetStringList("treasure_level_ids");
                if (tLevelIDs.Count > 0)
                {
                    treasureLevelID = tLevelIDs[0];
                    break;
                }
            }
        }

        // Shows when that treasure level is open but not yet passed; the config is expected to
        // hold at least one treasure level.
        if (!mainlineCtrl.IsLevelPass(mainlineCtrl.GetLevel(treasureLevelID)) &&
            mainlineCtrl.IsMainlineLevelActivate(treasureLevelID))
        {
            return true;
        }
        return false;
    }

    bool CheckOnEquipGuide(JsonTree cfg, out JsonTree ps)
    {
        ps = null;

        string slotID;
        string heroID = GetCanOnEquipHeroID(out slotID);
        if (!string.IsNullOrEmpty(heroID))
        {
            // hero_id carries the hero's config id, not its uid, and slot_id is the index of the
            // needed item in the next star level's need_item list.
            ps = JsonTree.Create("hero_id", heroID, "slot_id", slotID);
            return true;
        }

        return false;
    }

    string GetCanOnEquipHeroID(out string slotID)
    {
        HeroController heroCtrl = gameObject.GetHeroController();
        SoulEquipController soulEquipCtrl = gameObject.GetSoulEquipController();
        slotID = null;

        ItemController itemCtrl = gameObject.GetItemController();
        // Returns the first match found over owned heroes, then their activated soul equips, then
        // each item slot, in that nesting order.
        foreach (JsonTree hero in heroCtrl)
        {
            string heroUID = hero.GetString("uid");
            string heroID = hero.GetString("id");
            JsonTree owmHeroInfo = heroCtrl.GetHeroByUID(heroUID);
            List<JsonTree> soulEquips = SoulEquipController.GetSoulEquipList(owmHeroInfo);
            foreach (JsonTree se in soulEquips)
            {
                if (!soulEquipCtrl.IsActivate(se)) continue;

                // The next star level's config lists the items to fit; a soul equip with no config
                // for the next star level is skipped.
                int starLevel = SoulEquipController.GetSoulEquipStarLevel(se) + 1;
                JsonTree starLevelCfg = soulEquipCtrl.GetStarLevelCfg(se.GetString("id"), starLevel);

                if (starLevelCfg == null) continue;

                var needItems = starLevelCfg.GetStringList("need_item");
                // Slot index i matches the position in need_item. Example: need_item lists three
                // items, slot 0 is already fitted, and the hero can fit item 1, which the player
                // holds or can compound, so slotID becomes "1".
                for (int i = 0; i < needItems.Count; ++i)
                {
                    if (!soulEquipCtrl.IsOnEquip(se, i.ToString()))
                    {
                        string needItemID = needItems[i];

                        JsonTree needItemInfo = ConfigManager.GetConfig("item", needItemID);
                        if (soulEquipCtrl.IsCanOnEquip(needItemInfo, hero))
                        {
                            if (itemCtrl.GetItemCount(needItemID) > 0 || itemCtrl.IsCanCompound(needItemID))
                            {
                                slotID = i.ToString();
                                return heroID;
                            }
                        }
                    }
                }
            }
        }
        return null;
    }

    bool CheckCanActivateSkillGuide(JsonTree cfg, out JsonTree ps)
    {
        ps = null;

        string heroID;
        int skillIdx;
        GetCanActivateSkillHeroInfo(out heroID, out skillIdx);
        // A skillIdx of -1 is the value left by GetCanActivateSkillHeroInfo when no hero has an
        // activatable skill.
        if (skillIdx == -1) return false;
        else
        {
            ps = JsonTree.Create("hero_id", heroID, "skill_idx", skillIdx);
        }
        return true;
    }

    void GetCanActivateSkillHeroInfo(out string heroID, out int skillIdx)
    {
        HeroController heroCtrl = gameObject.GetHeroController();
        SkillController skillCtrl = gameObject.GetSkillController();

        heroID = null;
        skillIdx = -1;

        // The break below only leaves the skill loop, so every hero is scanned and the result
        // comes from the last hero with such a skill; skillIdx is that skill's position in the
        // hero's skill list. A null entry ends the scan, keeping whatever was found so far.
        foreach (JsonTree hero in heroCtrl)
        {
            if (hero == null) return;

            string heroUID = hero.GetString("uid");
            JsonTree owmHeroInfo = heroCtrl.GetHeroByUID(heroUID);
            List<JsonTree> skillList = skillCtrl.GetSkillList(owmHeroInfo);
            int idx = 0;
            foreach (var skillInfo in skillList)
            {
                string skillID = skillInfo.GetString("id");
                if (skillCtrl.IsSkillCanAddActivatePoint(owmHeroInfo, skillInfo))
                {
                    heroID = owmHeroInfo.GetString("id");
                    skillIdx = idx;
                    break;
                }
                idx++;
            }
        }
    }

    bool CheckActivateNewHeroGuide(JsonTree cfg, out JsonTree ps)
    {
        ps = null;

        // The predicate accepts every entry, so all heroes not yet activated are checked in the
        // order returned.
        List<JsonTree> heroList = m_heroCtrl.GetNoActivateHeros(delegate(JsonTree o)
        {
            return true;
        });
        foreach (var heroInfo in heroList)
        {
            string heroID = heroInfo.GetString("id");
            int ownNum = m_itemCtrl.GetItemCount(heroInfo.GetString("activate_item_id"));
            int needNum = heroInfo.GetInt("activate_item_count");
            // The first hero whose owned activation items reach the required count is chosen.
            bool canActivate = (ownNum >= needNum);
            if (canActivate)
            {
                ps = JsonTree.Create("hero_id", heroID);
                return true;
            }
        }
        return false;
    }

    bool CheckAdjustTeamGuide(JsonTree cfg, out JsonTree ps)
    {
        ps = null;

        // Needs at least four owned heroes.
        if (m_heroCtrl.ownHerosCount > 3) return true;
        return false;
    }

    bool CheckHandBookGuide(JsonTree cfg, out JsonTree ps)
    {
        ps = null;

        HandbookController handbookCtrl = GlobalManager.main_actor.GetHandbookController();
        JsonTree currHandbookInfo = handbookCtrl.GetCanTakeHandbookInfo();
        // An empty id from the handbook controller means there is nothing to take now, so no guide
        // shows.
        string handbookID = currHandbookInfo.GetString("id");
        if (!string.IsNullOrEmpty(handbookID))
        {
            ps = JsonTree.Create("handbook_id", handbookID, "handbook_type", currHandbookInfo.GetString("type"));
            return true;
        }
        return false;
    }

    bool CheckNewFeatureOpenGuide(JsonTree cfg, out JsonTree ps)
    {
        ps = null;

        // For this type, sub_type names the feature whose open state decides the guide.
        string featureTypeID = cfg.GetString("sub_type");
        var featureCtrl = gameObject.GetFeatureController();
        if (featureCtrl.IsFeatureOpen(featureTypeID)) return true;

        return false;
    }

    bool CheckActivateHeroMemory(JsonTree cfg, out JsonTree ps)
    {
        ps = null;

        HeroController heroCtrl = gameObject.GetHeroController();
        MemoryController memoryCtrl = gameObject.GetMemoryController();
        
        // Walks the hero brief entries and reloads each hero by config id. The first hero whose
        // next memory can be activated is chosen, and a null entry ends the search with false.
        foreach (JsonTree heroBrief in m_heroCtrl)
        {
            if (heroBrief == null) return false;

            string heroID = heroBrief.GetString("id");
            JsonTree faHeroInfo = m_heroCtrl.GetHeroByID(heroID);
            JsonTree memoryInfo = MemoryController.GetNextMemoryNeedActivate(faHeroInfo);

            bool result = memoryCtrl.IsMemoryCanActivate(memoryInfo);
            if (result)
            {
                ps = JsonTree.Create("hero_id", heroID);
                return true;
            }
        }

        return false;
    }

    bool CheckDailyTaskUpgradeSkill(JsonTree cfg, out JsonTree ps)
    {
        ps = null;

        // Both conditions are required: this fixed task must be open, and some hero must have a
        // skill that can take a point.
        string taskID = "1101";
        string heroID;
        int skillIdx;
        GetCanAddSkillPointHeroInfo(out heroID, out skillIdx);
        if (skillIdx == -1) return false;

        bool result = m_taskCtrl.IsTaskOpen(taskID);
        if (result)
        {
            ps = JsonTree.Create("hero_id", heroID, "skill_idx", skillIdx);
        }
        
        return result;
    }

    void GetCanAddSkillPointHeroInfo(out string heroID, out int skillIdx)
    {
        HeroController heroCtrl = gameObject.GetHeroController();
        SkillController skillCtrl = gameObject.GetSkillController();

        heroID = null;
        skillIdx = -1;

        // Same scan as GetCanActivateSkillHeroInfo but testing IsSkillCanAddPoint, so the last
        // hero with a skill that can take a point wins.
        foreach (JsonTree hero in heroCtrl)
        {
            if (hero == null) return;

            string heroUID = hero.GetString("uid");
            JsonTree owmHeroInfo = heroCtrl.GetHeroByUID(heroUID);
            List<JsonTree> skillList = skillCtrl.GetSkillList(owmHeroInfo);
            int idx = 0;
            foreach (var skillInfo in skillList)
            {
                string skillID = skillInfo.GetString("id");
                if (skillCtrl.IsSkillCanAddPoint(owmHeroInfo, skillInfo))
                {
                    heroID = owmHeroInfo.GetString("id");
                    skillIdx = idx;
                    break;
                }
                idx++;
            }
        }
    }

    bool CheckGuide(JsonTree cfg, out JsonTree ps)
    {
        // Fallback for guide types without their own check: it always shows, with no parameters.
        ps = null;

        return true;
    }
}
