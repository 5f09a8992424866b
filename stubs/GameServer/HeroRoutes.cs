// Stand-in for the game server's hero and item routes: activate, exp items, skills, soul equips, memories, compound, sale, random boxes (costs from the config tables).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
    public partial class Server
    {
        void AddHeroRoutes()
        {
            // Summons a hero from its stones: object row activate_item_id x activate_item_count.
            Routes["hero/activate"] = c =>
            {
                string id = c.Str("id");
                var cfg = Player.Row("object", id) ?? throw new RouteError("s_error_unknown_hero");
                if (((JsonObject)c.Actor["hero"]).Any(kv => Player.GetStr(kv.Value as JsonObject, "id") == id)) throw new RouteError("s_error_hero_activated");
                Player.TakeItem(c, Player.GetStr(cfg, "activate_item_id"), Player.GetInt(cfg, "activate_item_count"));
                var h = Player.NewHero(c.Player.NewUid(), id);
                c.Set("hero." + Player.GetStr(h, "uid"), h);
                return null;
            };
            // hero_use_info {hero_uid: count} of item item_id (item.exp each); levels by hero_grow up to actor_grow.max_hero_level.
            Routes["item/useExpItem"] = c =>
            {
                string itemId = c.Str("item_id");
                int exp = Player.GetInt(Player.Row("item", itemId), "exp");
                var use = c.Req["hero_use_info"] as JsonObject ?? new JsonObject();
                int maxLevel = Player.GetInt(Player.Row("actor_grow", c.Get("level").ToString()), "max_hero_level", c.Get("level"));
                Player.TakeItem(c, itemId, use.Sum(kv => Player.GetInt(use, kv.Key)), "s_error_have_not_exp_item");
                foreach (var kv in use)
                {
                    var h = Hero(c, kv.Key);
                    int level = Player.GetInt(h, "level"), e = Player.GetInt(h, "exp") + exp * Player.GetInt(use, kv.Key);
                    int need = NeedExp(level);
                    if (level >= maxLevel && Player.GetInt(h, "exp") >= need) throw new RouteError("s_error_hero_exp_max");
                    while (level < maxLevel && need > 0 && e >= need) { e -= need; level++; need = NeedExp(level); }
                    if (level >= maxLevel) e = Math.Min(e, need);
                    c.Set("hero." + kv.Key + ".level", level);
                    c.Set("hero." + kv.Key + ".exp", e);
                    foreach (var se in Player.SoulEquips(Player.GetStr(h, "id"), level).Where(se => Player.GetPath(h, "soul_equips." + se.Key) == null).ToList())
                        c.Set("hero." + kv.Key + ".soul_equips." + se.Key, se.Value.DeepClone());
                }
                return null;
            };
            // Costs skill_levelup[level].need_money and need_skill_points.
            Routes["skill/upgradeSkill"] = c =>
            {
                var s = Skill(c, out string path);
                if (!Player.IsTrue(s["usable"])) throw new RouteError("s_skill_not_activate");
                int level = Player.GetInt(s, "level");
                var cost = Player.Row("skill_levelup", level.ToString()) ?? throw new RouteError("s_skill_level_max");
                CheckSkillTier(c, level);
                c.Spend("skill_points", Player.GetInt(cost, "need_skill_points"), "s_not_enough_skill_points");
                c.Spend("money", Player.GetInt(cost, "need_money"), "s_error_no_enough_money");
                c.Set(path + ".level", level + 1);
                return null;
            };
            // Puts skill_point points toward skill.activate_need_point; the skill becomes usable when reached.
            Routes["skill/addActivateSkillPoint"] = c =>
            {
                var s = Skill(c, out string path);
                if (Player.IsTrue(s["usable"])) throw new RouteError("s_skill_had_activate");
                var cfg = Player.Row("skill", c.Str("skill_id"));
                if (Player.GetInt(cfg, "activate_level") > Player.GetInt(Hero(c, c.Str("hero_uid")), "level")) throw new RouteError("s_skill_level_not_enough");
                int n = Math.Max(1, c.Int("skill_point")), need = Player.GetInt(cfg, "activate_need_point"), cur = Player.GetInt(s, "activate_skill_point");
                n = Math.Min(n, Math.Max(0, need - cur));
                c.Spend("skill_points", n, "s_not_enough_skill_points");
                c.Set(path + ".activate_skill_point", cur + n);
                if (cur + n >= need) { c.Set(path + ".usable", true); c.Set(path + ".level", Math.Max(1, Player.GetInt(cfg, "init_skill_level"))); }
                return null;
            };
            // Fills slot slot_id of the soul equip's next star level with one item_id (item.limit_level <= hero level).
            Routes["soul_equip/onEquip"] = c =>
            {
                var h = Hero(c, c.Str("hero_uid"));
                string id = c.Str("soul_equip_id"), item = c.Str("item_id"), slot = c.Str("slot_id"), path = "hero." + c.Str("hero_uid") + ".soul_equips." + id;
                if (Player.GetInt(Player.Row("item", item), "limit_level") > Player.GetInt(h, "level")) throw new RouteError("s_on_equip_level_not_enough");
                var need = StarLevelCfg(id, Player.GetInt(c.Actor, path + ".star_level") + 1);
                if (need != null && int.TryParse(slot, out int si) && Player.GetStr(need, "need_item." + si) is var want && want != "" && want != item) throw new RouteError("s_error_wrong_equip");
                if (Player.GetPath(c.Actor, path + ".equips." + slot) != null) throw new RouteError("s_error_slot_equiped");
                Player.TakeItem(c, item, 1);
                if (Player.GetPath(c.Actor, path) == null) c.Set(path, new JsonObject { ["id"] = id, ["star_level"] = 0, ["equips"] = new JsonObject() });
                c.Set(path + ".equips." + slot, new JsonObject { ["id"] = item });
                return null;
            };
            // All slots of the next star level filled: star_level + 1, slots emptied.
            Routes["soul_equip/activateStarLevel"] = c =>
            {
                string id = c.Str("soul_equip_id"), path = "hero." + c.Str("hero_uid") + ".soul_equips." + id;
                Hero(c, c.Str("hero_uid"));
                int star = Player.GetInt(c.Actor, path + ".star_level");
                var cfg = StarLevelCfg(id, star + 1) ?? throw new RouteError("s_error_soul_equip_max_star_level");
                int filled = (Player.GetPath(c.Actor, path + ".equips") as JsonObject)?.Count ?? 0;
                if (filled == 0 || filled < ((cfg["need_item"] as JsonArray)?.Count ?? 0)) throw new RouteError("s_not_enough_items");
                c.Set(path + ".star_level", star + 1);
                c.Set(path + ".equips", new JsonObject());
                return null;
            };
            // items {item_id: count}: energy = sum(enchant_item.energy * count); enchant_grow[level].need_energy takes level to level + 1,
            // while the hero's level reaches the next row's activate_level.
            Routes["soul_equip/enchant"] = c =>
            {
                var h = Hero(c, c.Str("hero_uid"));
                string id = c.Str("soul_equip_id"), path = "hero." + c.Str("hero_uid") + ".soul_equips." + id;
                var items = c.Req["items"] as JsonObject;
                if (items == null || items.Sum(kv => Player.GetInt(items, kv.Key)) == 0) throw new RouteError("s_error_pls_select_enchant_items");
                int energy = Player.GetInt(c.Actor, path + ".enchant_energy"), level = Player.GetInt(c.Actor, path + ".enchant_level");
                Func<int, bool> open = l => Grow(l + 1) != null && Player.GetInt(Grow(l + 1), "activate_level") <= Player.GetInt(h, "level");
                if (!open(level)) throw new RouteError("s_error_sequip_enchant_max_level");
                foreach (var kv in items)
                {
                    Player.TakeItem(c, kv.Key, Player.GetInt(items, kv.Key), "s_error_enchant_item_use_up");
                    energy += Player.GetInt(Player.Row("enchant_item", kv.Key), "energy") * Player.GetInt(items, kv.Key);
                }
                while (open(level) && energy >= Player.GetInt(Grow(level), "need_energy")) energy -= Player.GetInt(Grow(level++), "need_energy");
                if (Player.GetPath(c.Actor, path) == null) c.Set(path, new JsonObject { ["id"] = id, ["star_level"] = 0, ["equips"] = new JsonObject() });
                c.Set(path + ".enchant_level", level);
                c.Set(path + ".enchant_energy", energy);
                return null;
            };
            Routes["item/compound"] = c => { Compound(c, c.Str("item_id"), 0); return null; };
            // Sells count of item_id for item.sale_get_money / sale_get_diamond each.
            Routes["item/saleItem"] = c =>
            {
                var cfg = Player.Row("item", c.Str("item_id"));
                int n = Math.Max(1, c.Int("count"));
                Player.TakeItem(c, c.Str("item_id"), n, "s_error_item_use_up");
                if (Player.GetInt(cfg, "sale_get_money") > 0) c.Add("money", Player.GetInt(cfg, "sale_get_money") * n);
                if (Player.GetInt(cfg, "sale_get_diamond") > 0) c.Add("diamond", Player.GetInt(cfg, "sale_get_diamond") * n);
                return null;
            };
            // Opens count boxes: each gives one entry of item.random_box_item_list [id, count, weight, ...], drawn by weight; reply item_list [id, count, ...].
            Routes["item/openRandomBox"] = c =>
            {
                string id = c.Str("item_id");
                int n = Math.Max(1, c.Int("count"));
                var list = (Player.Row("item", id)?["random_box_item_list"] as JsonArray)?.Select(x => x?.ToString()).ToList() ?? new List<string>();
                if (list.Count < 3) throw new RouteError("s_not_enough_items");
                Player.TakeItem(c, id, n, "s_error_item_use_up");
                var got = new Dictionary<string, int>();
                for (int k = 0; k < n; k++)
                {
                    int r = m_boxRand.Next(Enumerable.Range(0, list.Count / 3).Sum(i => int.Parse(list[i * 3 + 2])));
                    for (int i = 0; i + 2 < list.Count; i += 3)
                        if ((r -= int.Parse(list[i + 2])) < 0) { got[list[i]] = got.GetValueOrDefault(list[i]) + int.Parse(list[i + 1]); break; }
                }
                var items = new JsonArray();
                foreach (var kv in got) { Player.GiveItem(c, kv.Key, kv.Value); items.Add(kv.Key); items.Add(kv.Value); }
                return new JsonObject { ["item_list"] = items };
            };
            // Fills skill_points up to max_skill_points for buy_resource[vip.buy_sp_times].buy_sp diamonds, vip[vip_level].buy_sp_times a day.
            Routes["vip/buySkillPoints"] = c =>
            {
                int times = c.Get("vip.buy_sp_times");
                if (times >= Player.GetInt(Player.Row("vip", c.Get("vip_level").ToString()), "buy_sp_times")) throw new RouteError("s_buy_times_used_up");
                var cfg = Enumerable.Range(0, times + 1).Reverse().Select(t => Player.Row("buy_resource", t.ToString())).FirstOrDefault(r => r != null);
                c.Spend("diamond", Player.GetInt(cfg, "buy_sp"), "s_error_no_enough_diamond");
                int max = c.Get("max_skill_points") > 0 ? c.Get("max_skill_points") : Player.GetInt(Player.Row("actor_grow", c.Get("level").ToString()), "max_skill_points");
                c.Set("skill_points", Math.Max(c.Get("skill_points"), max));
                c.Set("vip.buy_sp_times", times + 1);
                return null;
            };
            // The hero's next memory (quality, sub_quality) for need_money and need_item [id, count, ...].
            Routes["memory/activate"] = c =>
            {
                var h = Hero(c, c.Str("hero_uid"));
                var m = Player.Row("memory", c.Str("memory_id")) ?? throw new RouteError("s_error_unknown_memory");
                if (Player.GetStr(m, "hero_id") != Player.GetStr(h, "id")) throw new RouteError("s_error_unknown_memory");
                int q = Player.GetInt(h, "quality"), sq = Player.GetInt(h, "sub_quality"), mq = Player.GetInt(m, "quality"), msq = Player.GetInt(m, "sub_quality");
                bool next = (mq == q && msq == sq + 1) || (mq == q + 1 && msq == 0 && !Memories(h).Any(o => Player.GetInt(o, "quality") == q && Player.GetInt(o, "sub_quality") > sq));
                if (!next) throw new RouteError("s_error_memory_not_next");
                c.Spend("money", Player.GetInt(m, "need_money"), "s_error_no_enough_money");
                var need = (m["need_item"] as JsonArray)?.Select(n => n?.ToString()).ToList() ?? new List<string>();
                for (int i = 0; i + 1 < need.Count; i += 2) Player.TakeItem(c, need[i], int.Parse(need[i + 1]));
                c.Set("hero." + c.Str("hero_uid") + ".quality", mq);
                c.Set("hero." + c.Str("hero_uid") + ".sub_quality", msq);
                return null;
            };
        }

        // Makes one item_id from item.need_item [id, count, ...] and item.need_money; missing materials are made first when they can be.
        void Compound(Ctx c, string id, int depth)
        {
            var need = (Player.Row("item", id)?["need_item"] as JsonArray)?.Select(n => n?.ToString()).ToList();
            if (need == null || need.Count < 2 || depth > 8) throw new RouteError("s_not_enough_items");
            c.Spend("money", Player.GetInt(Player.Row("item", id), "need_money"), "s_not_enough_money");
            for (int i = 0; i + 1 < need.Count; i += 2)
            {
                int count = int.Parse(need[i + 1]);
                for (int k = Player.ItemCount(c.Actor, need[i]); k < count; k++) Compound(c, need[i], depth + 1);
                Player.TakeItem(c, need[i], count);
            }
            Player.GiveItem(c, id, 1);
        }

        readonly Random m_boxRand = new Random();

        JsonObject Hero(Ctx c, string uid) => Player.GetPath(c.Actor, "hero." + uid) as JsonObject ?? throw new RouteError("s_error_unknown_hero");

        JsonObject Skill(Ctx c, out string path)
        {
            Hero(c, c.Str("hero_uid"));
            path = "hero." + c.Str("hero_uid") + ".skill." + c.Str("skill_id");
            return Player.GetPath(c.Actor, path) as JsonObject ?? throw new RouteError("s_error_unknown_skill");
        }

        // At the end level of its skill_quality tier a skill needs a next tier (<= misc.max_skill_quality) and the soul equip star
        // level that the skill's "qualities" [quality, soul_equip_id, star_level, ...] asks for it.
        void CheckSkillTier(Ctx c, int level)
        {
            var tiers = Player.Table("skill_quality");
            var tier = tiers?.Select(kv => kv.Value as JsonObject).FirstOrDefault(t => level >= Player.GetInt(t, "start_level") && level <= Player.GetInt(t, "end_level"));
            if (tier == null || level != Player.GetInt(tier, "end_level")) return;
            int q = Player.GetInt(tier, "quality") + 1;
            if (q > Player.GetInt(Player.Table("misc"), "max_skill_quality", int.MaxValue) || Player.Row("skill_quality", q.ToString()) == null) throw new RouteError("s_skill_level_max");
            var qs = (Player.Row("skill", c.Str("skill_id"))?["qualities"] as JsonArray)?.Select(n => n?.ToString()).ToList() ?? new List<string>();
            for (int i = 0; i + 2 < qs.Count; i += 3)
                if (qs[i] == q.ToString() && Player.GetInt(c.Actor, "hero." + c.Str("hero_uid") + ".soul_equips." + qs[i + 1] + ".star_level") < int.Parse(qs[i + 2]))
                    throw new RouteError("s_skill_need_soul_equip_star_level");
        }

        int NeedExp(int level) => Player.Table("hero_grow")?.Select(kv => kv.Value as JsonObject).Where(r => Player.GetInt(r, "level") == level).Select(r => Player.GetInt(r, "need_exp")).FirstOrDefault() ?? 0;

        IEnumerable<JsonObject> Memories(JsonObject hero) =>
            Player.Table("memory")?.Select(kv => kv.Value as JsonObject).Where(m => Player.GetStr(m, "hero_id") == Player.GetStr(hero, "id")) ?? Enumerable.Empty<JsonObject>();

        JsonObject StarLevelCfg(string soulEquipId, int starLevel)
        {
            var ids = Player.Row("soul_equip", soulEquipId)?["star_level_ids"] as JsonArray;
            return ids == null || starLevel < 1 || starLevel > ids.Count ? null : Player.Row("soul_equip_star_level", ids[starLevel - 1]?.ToString());
        }

        JsonObject Grow(int level) => Player.Table("enchant_grow")?.Select(kv => kv.Value as JsonObject).FirstOrDefault(r => Player.GetInt(r, "enchant_level") == level);
    }
}
