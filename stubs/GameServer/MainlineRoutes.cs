// Stand-in for the game server's mainline routes: team, entering a level (unlock, stamina and boss attempt rules), leaving it (stars, rewards, drops),
// sweeps, boss attempts bought back, area star boxes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
    public partial class Server
    {
        // The level each account entered and has not left yet.
        readonly Dictionary<Account, string> m_inLevel = new Dictionary<Account, string>();

        void AddMainlineRoutes()
        {
            Routes["mainline/updateTeam"] = c =>
            {
                var team = c.Req["team"] as JsonObject ?? new JsonObject();
                foreach (var kv in team) Hero(c, kv.Key);
                c.Set("mainline.team", team);
                return null;
            };
            // Open when first in its dungeon or the level before it is passed; needs the level's stamina.
            Routes["mainline/enter"] = c =>
            {
                string id = c.Str("level_id");
                var cfg = Player.Row("levels", id) ?? throw new RouteError("s_level_not_activate");
                if (!LevelOpen(c, cfg, id)) throw new RouteError("s_level_not_activate");
                if (c.Get("stamina") < Player.GetInt(cfg, "need_stamina")) throw new RouteError("s_stamina_not_enough");
                if (BossTimesLeft(c, cfg, id) < 1) throw new RouteError("s_mainline_not_enough_times");
                if (c.Req["team"] is JsonObject team && team.Count > 0) c.Set("mainline.team", team);
                m_inLevel[c.Account] = id;
                return new JsonObject { ["drop_info"] = new JsonObject { ["common_drop_items"] = LevelDrops(id), ["boss_drop_items"] = new JsonObject() } };
            };
            // A win costs the stamina and gives stars (3 less one per dead hero), an attempt of a boss level, and the level's rewards.
            Routes["mainline/leave"] = c =>
            {
                string id = c.Str("level_id");
                if (!m_inLevel.TryGetValue(c.Account, out string entered) || entered != id) return new JsonObject { ["repeat_request"] = true };
                m_inLevel.Remove(c.Account);
                if (c.Str("result") != "success") return new JsonObject { ["rewards"] = new JsonObject() };
                var cfg = Player.Row("levels", id);
                string path = LevelPath(id);
                int stars = Math.Max(1, 3 - c.Int("dead_count"));
                c.Spend("stamina", Player.GetInt(cfg, "need_stamina"), "s_stamina_not_enough");
                c.Set(path + ".pass", true);
                c.Set(path + ".star_level", Math.Max(stars, c.Get(path + ".star_level")));
                var rewards = LevelRewards(c, cfg, id);
                rewards["star_level"] = stars;
                rewards["level_up_heros"] = ModeHeroExp(c, c.Actor["mainline"]?["team"] as JsonObject, Player.GetInt(cfg, "hero_exp"));
                return new JsonObject { ["rewards"] = rewards };
            };
            // A 3-star level swept once, or (from misc.mainline_multi_sweeps_vip) mainline_multi_sweeps_times, a boss level the day's attempts left:
            // each sweep costs the level's stamina and a sweeps_use_item_id ticket (without enough tickets, sweeps_once_need_diamond diamonds each)
            // and gives the level's rewards, the team its hero exp.
            Routes["mainline/sweepsLevel"] = c =>
            {
                string id = c.Str("level_id");
                var cfg = Player.Row("levels", id) ?? throw new RouteError("s_level_not_activate");
                var misc = Player.Table("misc");
                if (Player.GetInt(cfg, "type") == 2 || c.Get(LevelPath(id) + ".star_level") < 3) throw new RouteError("s_sweeps_need_three_stars");
                var team = c.Actor["mainline"]?["team"] as JsonObject;
                if (team == null || team.Count == 0) throw new RouteError("s_not_enough_team_hero");
                bool multi = Player.IsTrue(c.Req["multi"]);
                if (multi && c.Get("vip_level") < Player.GetInt(misc, "mainline_multi_sweeps_vip")) throw new RouteError("s_error_multi_sweep_need_vip");
                int left = BossTimesLeft(c, cfg, id), times = !multi ? 1 : Player.GetInt(cfg, "type") == 1 ? left : Player.GetInt(misc, "mainline_multi_sweeps_times", 10);
                if (times < 1 || times > left) throw new RouteError("s_mainline_not_enough_times");
                c.Spend("stamina", Player.GetInt(cfg, "need_stamina") * times, "s_stamina_not_enough");
                string ticket = Player.GetStr(misc, "sweeps_use_item_id");
                if (Player.ItemCount(c.Actor, ticket) >= times) Player.TakeItem(c, ticket, times);
                else c.Spend("diamond", times * Player.GetInt(misc, "sweeps_once_need_diamond", 1), "s_error_no_enough_diamond");
                var rewards = new JsonObject();
                for (int i = 0; i < times; i++) rewards[i.ToString()] = LevelRewards(c, cfg, id);
                ModeHeroExp(c, team, Player.GetInt(cfg, "hero_exp") * times);
                return new JsonObject { ["rewards"] = rewards, ["extra_items"] = new JsonObject() };
            };
            // Buys back a boss level's attempts: vip[vip_level].reset_mainline_boss_level_times a day, the nth for buy_resource[n].reset_mainline_boss_level diamonds.
            Routes["mainline/resetBossLevelTimes"] = c =>
            {
                string id = c.Str("level_id"), path = LevelPath(id);
                if (Player.GetInt(Player.Row("levels", id), "type") != 1) throw new RouteError("s_error_param");
                int times = DayTimes(c, path, "reset_times");
                if (times >= Player.GetInt(Player.Row("vip", c.Get("vip_level").ToString()), "reset_mainline_boss_level_times")) throw new RouteError("s_buy_times_used_up");
                var cost = Enumerable.Range(0, times + 1).Reverse().Select(t => Player.Row("buy_resource", t.ToString())).FirstOrDefault(r => r != null);
                c.Spend("diamond", Player.GetInt(cost, "reset_mainline_boss_level"), "s_error_no_enough_diamond");
                CountDayTimes(c, path, "reset_times", 1);
                c.Set(path + ".cur_times", 0);
                return null;
            };
            // Box 1..3 of an area opens once, when the area's stars reach that third of its most (3 a level); gives the area row's star_rewards_*_<box>.
            Routes["mainline/openAreaStarBox"] = c =>
            {
                string area = c.Str("area_id"), box = c.Str("box_index"), opened = "mainline.areas." + area + ".open_star_box_" + box;
                var cfg = Player.Row("mainline_area", area);
                if (cfg == null || !(box is "1" or "2" or "3")) throw new RouteError("s_error_param");
                if (Player.IsTrue(Player.GetPath(c.Actor, opened))) throw new RouteError("s_area_box_had_opened");
                var levels = EcoStrs(cfg["dungeon_ids"]).Select(d => Player.Row("dungeons", d)).SelectMany(d => EcoStrs(d?["level_ids"]).Concat(EcoStrs(d?["treasure_level_ids"]))).ToList();
                if (levels.Sum(l => c.Get(LevelPath(l) + ".star_level")) < levels.Count * int.Parse(box)) throw new RouteError("s_area_box_need_more_stars");
                c.Set(opened, true);
                var items = new JsonObject();
                var list = EcoStrs(cfg["star_rewards_items_" + box]);
                for (int i = 0; i + 1 < list.Count; i += 2) { Player.GiveItem(c, list[i], int.Parse(list[i + 1])); items[list[i]] = int.Parse(list[i + 1]); }
                int money = Player.GetInt(cfg, "star_rewards_money_" + box), diamonds = Player.GetInt(cfg, "star_rewards_diamonds_" + box);
                c.Add("money", money);
                c.Add("diamond", diamonds);
                return new JsonObject { ["rewards"] = new JsonObject { ["items"] = items, ["money"] = money, ["diamonds"] = diamonds } };
            };
        }

        string LevelPath(string id)
        {
            var cfg = Player.Row("levels", id);
            return "mainline.areas." + Player.GetStr(cfg, "area_id") + ".dungeons." + Player.GetStr(cfg, "dungeon_id") + ".levels." + id;
        }

        // Each item whose item.json drop_levels names the level drops once a win.
        JsonObject LevelDrops(string id)
        {
            var drops = new JsonObject();
            foreach (var kv in Player.Table("item") ?? new JsonObject())
                if ((kv.Value?["drop_levels"] as JsonObject)?.Any(d => Player.GetStr(d.Value as JsonObject, "level_id") == id) == true) drops[kv.Key] = 1;
            return drops;
        }

        // One win's money, actor exp and drops (into the bag), a pass and a boss level's attempt counted.
        JsonObject LevelRewards(Ctx c, JsonObject cfg, string id)
        {
            int money = Player.GetInt(cfg, "money"), actorExp = Player.GetInt(cfg, "actor_exp");
            var drops = LevelDrops(id);
            c.Add("money", money);
            ActorAddExp(c, actorExp);
            foreach (var kv in drops) Player.GiveItem(c, kv.Key, (int)kv.Value);
            c.Add(LevelPath(id) + ".pass_count", 1);
            if (Player.GetInt(cfg, "type") == 1) CountDayTimes(c, LevelPath(id), "cur_times", 1);
            return new JsonObject { ["money"] = money, ["actor_exp"] = actorExp, ["drop_items"] = drops };
        }

        // A boss level's attempts left today (free_times less those used); other levels have no limit.
        int BossTimesLeft(Ctx c, JsonObject cfg, string id) => Player.GetInt(cfg, "type") == 1 ? Player.GetInt(cfg, "free_times") - DayTimes(c, LevelPath(id), "cur_times") : int.MaxValue;

        // A counter of the day with its <name>_reset_time, read as the client reads it: 0 once that time is a day or more from today's mainline_reset_time hour.
        int DayTimes(Ctx c, string path, string name)
        {
            var today = DateTime.Today.AddHours(Player.GetInt(Player.Table("misc"), "mainline_reset_time"));
            return DateTime.TryParse(Player.GetStr(c.Actor, path + "." + name + "_reset_time"), out DateTime t) && Math.Abs((today - t).TotalHours) < 24 ? c.Get(path + "." + name) : 0;
        }

        void CountDayTimes(Ctx c, string path, string name, int n)
        {
            c.Set(path + "." + name, DayTimes(c, path, name) + n);
            c.Set(path + "." + name + "_reset_time", Player.Now());
        }

        bool LevelOpen(Ctx c, JsonObject cfg, string id)
        {
            var ids = (Player.Row("dungeons", Player.GetStr(cfg, "dungeon_id"))?["level_ids"] as JsonArray)?.Select(n => n?.ToString()).ToList() ?? new List<string>();
            int i = ids.IndexOf(id);
            if (i < 0) return false;
            if (i == 0) return true;
            var prev = Player.Row("levels", ids[i - 1]);
            return Player.IsTrue(Player.GetPath(c.Actor, "mainline.areas." + Player.GetStr(prev, "area_id") + ".dungeons." + Player.GetStr(prev, "dungeon_id") + ".levels." + ids[i - 1] + ".pass"));
        }
    }
}
