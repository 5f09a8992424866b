// Stand-in for the game server's other battle modes: blood battle (stages fought in a row, resets, sweeps, records), cave levels and explore.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
    public partial class Server
    {
        // The blood battle stage each account entered and has not left yet.
        readonly Dictionary<Account, string> m_inBlood = new Dictionary<Account, string>();
        // The cave level ("cave_id.cave_level_id") each account entered and has not left yet.
        readonly Dictionary<Account, string> m_inCave = new Dictionary<Account, string>();

        static double ModeF(JsonObject o, string path) => double.TryParse(Player.GetPath(o ?? new JsonObject(), path)?.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out double v) ? v : 0;

        void AddModeRoutes()
        {
            // Marks the stages the actor's level has opened and gives the current stage its armies (the stage row's match) and boss once.
            Routes["blood_battle/checkAndMatchCurrentLevelArmy"] = c =>
            {
                foreach (var kv in Player.Table("blood_battle") ?? new JsonObject())
                    if (c.Get("level") >= Player.GetInt(kv.Value as JsonObject, "activate_level") && !Player.IsTrue(Player.GetPath(c.Actor, "blood_battle.levels." + kv.Key + ".activate")))
                        c.Set("blood_battle.levels." + kv.Key + ".activate", true);
                string cur = BloodCur(c);
                if (Player.GetPath(c.Actor, "blood_battle.levels." + cur + ".match") == null)
                {
                    // Each army member's state carries a uid of its own, so the fight's army_state maps back to it.
                    var match = Player.Row("blood_battle", cur)?["match"]?.DeepClone() as JsonObject ?? new JsonObject();
                    foreach (var army in match)
                        foreach (var k in new[] { "1", "2" })
                            if (army.Value?["player" + k + "_state"] is JsonObject st && !Player.IsTrue(st["death"])) st["uid"] = army.Key + "_" + k;
                    c.Set("blood_battle.levels." + cur + ".match", match);
                }
                if (Player.GetPath(c.Actor, "blood_battle.levels." + cur + ".boss_state") == null) c.Set("blood_battle.levels." + cur + ".boss_state", new JsonObject());
                return null;
            };
            Routes["blood_battle/updateTeam"] = c =>
            {
                c.Set("blood_battle.team", BloodTeam(c));
                return null;
            };
            // The current stage, open and not passed, with heroes of the actor that are not dead in this run.
            Routes["blood_battle/enter"] = c =>
            {
                var team = BloodTeam(c);
                string cur = BloodCur(c);
                var row = Player.Row("blood_battle", cur);
                if (c.Get("level") < Player.GetInt(row, "activate_level") || Player.IsTrue(Player.GetPath(c.Actor, "blood_battle.levels." + cur + ".pass")))
                    throw new RouteError("s_reset_blood_battle_first");
                c.Set("blood_battle.team", team);
                if (Player.GetPath(c.Actor, "blood_battle.levels." + cur + ".first_challenge_date") == null) c.Set("blood_battle.levels." + cur + ".first_challenge_date", Player.Now());
                m_inBlood[c.Account] = cur;
                return null;
            };
            // Heroes missing from hero_state died and leave the team; living army members (army_state by uid) and boss keep their hp for the next try. A win passes the stage:
            // money = blood_money_factor_1 x (1 + level / f2) x (1 + stage / f3), b_score from the stage row; a new best time
            // (while top_score_count < blood_battle_max_top_score_count) doubles both.
            Routes["blood_battle/leave"] = c =>
            {
                if (!m_inBlood.TryGetValue(c.Account, out string cur)) return new JsonObject { ["repeat_request"] = true };
                m_inBlood.Remove(c.Account);
                string lp = "blood_battle.levels." + cur;
                var alive = c.Req["hero_state"] as JsonObject ?? new JsonObject();
                foreach (var kv in (Player.GetPath(c.Actor, "blood_battle.team") as JsonObject ?? new JsonObject()).ToList())
                {
                    c.Set("blood_battle.hero_state." + kv.Key, alive[kv.Key]?.DeepClone() ?? new JsonObject { ["death"] = true });
                    if (alive[kv.Key] == null) c.Set("blood_battle.team." + kv.Key, null);
                }
                var armyState = c.Req["army_state"] as JsonObject ?? new JsonObject();
                foreach (var army in (Player.GetPath(c.Actor, lp + ".match") as JsonObject ?? new JsonObject()).ToList())
                    foreach (var k in new[] { "1", "2" })
                    {
                        string uid = Player.GetStr(army.Value?["player" + k + "_state"] as JsonObject, "uid");
                        if (uid == "") continue;
                        var st = armyState[uid]?.DeepClone() as JsonObject ?? new JsonObject { ["death"] = true };
                        st["uid"] = uid;
                        c.Set(lp + ".match." + army.Key + ".player" + k + "_state", st);
                    }
                var boss = c.Req["boss_state"] as JsonObject;
                c.Set(lp + ".boss_state", boss != null && boss.Count > 0 ? boss.DeepClone() : new JsonObject { ["death"] = true });
                if (c.Str("result") != "success") return new JsonObject { ["rewards"] = new JsonObject() };
                double useTime = ModeF(c.Req, "use_time"), best = ModeF(c.Actor, lp + ".min_use_time");
                bool record = best == 0 || useTime < best, limit = false;
                var misc = Player.Table("misc");
                if (record && c.Get("blood_battle.top_score_count") >= Player.GetInt(misc, "blood_battle_max_top_score_count")) { record = false; limit = true; }
                int factor = record ? 2 : 1, baseScore = Player.GetInt(Player.Row("blood_battle", cur), "b_score"), money = BloodMoney(c, cur);
                if (record) { c.Add("blood_battle.top_score_count", 1); c.Set(lp + ".min_use_time", Math.Round(useTime, 2)); c.Set(lp + ".battle_score", baseScore * 2); }
                c.Set(lp + ".pass", true);
                c.Add("money", money * factor);
                c.Add("b_score", baseScore * factor);
                BloodNext(c, cur);
                return new JsonObject { ["use_time"] = useTime, ["min_use_time"] = ModeF(c.Actor, lp + ".min_use_time"), ["my_rank"] = BloodRank(c, cur), ["top_score_limit"] = limit,
                    ["rewards"] = new JsonObject { ["base_b_score"] = baseScore, ["b_score"] = record ? baseScore : 0, ["top_score_money_factor"] = factor, ["money"] = money, ["drop_items"] = new JsonObject() } };
            };
            // One of the day's resets: every stage closes again (records stay), the dead heroes rise, the run starts at stage 1.
            Routes["blood_battle/reset"] = c =>
            {
                if (c.Get("blood_battle.reset_times") < 1) throw new RouteError("s_blood_battle_reset_time_use_up");
                c.Add("blood_battle.reset_times", -1);
                foreach (var kv in (Player.GetPath(c.Actor, "blood_battle.levels") as JsonObject ?? new JsonObject()).ToList())
                    foreach (var k in new[] { "pass", "match", "boss_state" })
                        if (Player.GetPath(c.Actor, "blood_battle.levels." + kv.Key + "." + k) != null) c.Set("blood_battle.levels." + kv.Key + "." + k, null);
                c.Set("blood_battle.hero_state", new JsonObject());
                c.Set("blood_battle.all_level_pass", false);
                c.Set("blood_battle.current_challenge_level", 1);
                return null;
            };
            // VIP buy: vip[vip_level].buy_reset_blood_battle_times a day, buy_resource[times].buy_reset_blood_battle diamonds, one more reset.
            Routes["vip/buyResetBloodBattleTimes"] = c =>
            {
                int times = c.Get("vip.buy_reset_blood_battle_times");
                if (times >= Player.GetInt(Player.Row("vip", c.Get("vip_level").ToString()), "buy_reset_blood_battle_times")) throw new RouteError("s_buy_times_used_up");
                JsonObject row = null;
                for (int t = times; row == null && t >= 0; t--) row = Player.Row("buy_resource", t.ToString());
                c.Spend("diamond", Player.GetInt(row, "buy_reset_blood_battle"), "s_error_no_enough_diamond");
                c.Add("blood_battle.reset_times", 1);
                c.Set("vip.buy_reset_blood_battle_times", times + 1);
                return null;
            };
            // Passes at once, from the current stage on, every stage with a recorded clear, for the plain rewards of each.
            Routes["blood_battle/sweeps"] = c =>
            {
                int vip = Player.GetInt(Player.Table("misc"), "blood_battle_sweep_vip_level");
                if (c.Get("vip_level") < vip) throw new RouteError("s_blood_battle_sweeps_need_vip_level");
                int money = 0, score = 0;
                double last = 0;
                string cur = BloodCur(c);
                while (!Player.IsTrue(Player.GetPath(c.Actor, "blood_battle.all_level_pass")) && !Player.IsTrue(Player.GetPath(c.Actor, "blood_battle.levels." + cur + ".pass"))
                    && ModeF(c.Actor, "blood_battle.levels." + cur + ".min_use_time") > 0)
                {
                    money += BloodMoney(c, cur);
                    score += Player.GetInt(Player.Row("blood_battle", cur), "b_score");
                    last = ModeF(c.Actor, "blood_battle.levels." + cur + ".min_use_time");
                    c.Set("blood_battle.levels." + cur + ".pass", true);
                    BloodNext(c, cur);
                    cur = BloodCur(c);
                }
                if (money == 0) throw new RouteError("s_reset_blood_battle_first");
                c.Add("money", money);
                c.Add("b_score", score);
                return new JsonObject { ["min_use_time"] = last, ["my_rank"] = -1,
                    ["rewards"] = new JsonObject { ["base_b_score"] = score, ["b_score"] = 0, ["top_score_money_factor"] = 1, ["money"] = money, ["drop_items"] = new JsonObject() } };
            };
            // The fastest clear of the stage among all actors.
            Routes["blood_battle/getTopScoreActorInfo"] = c =>
            {
                var best = BloodBest(c.Str("level_id"));
                if (best == null) return new JsonObject();
                string p = "blood_battle.levels." + c.Str("level_id");
                return new JsonObject { ["name"] = Player.GetStr(best, "name"), ["level"] = Player.GetInt(best, "level"),
                    ["use_time"] = ModeF(best, p + ".min_use_time").ToString("F2", CultureInfo.InvariantCulture), ["score"] = Player.GetInt(best, p + ".battle_score") };
            };

            // Entering the world, the actor gets a team per cave and the cave levels and explore grades its level has opened.
            var enterWorld = Routes["userMgr/enterWorld"];
            Routes["userMgr/enterWorld"] = c =>
            {
                var a = Player.ByUserID(c.Str("userID"))?.Actor;
                if (a != null) { CaveOpen(a); ExploreOpen(a); }
                return enterWorld(c);
            };
            // An opened level of the cave, with the level's stamina and cave scrolls at hand.
            Routes["cave/enter"] = c =>
            {
                string cave = c.Str("cave_id"), id = c.Str("cave_level_id");
                var cfg = Player.Row("cave_levels", id);
                if (cfg == null || Player.GetStr(cfg, "cave_id") != cave || !Player.IsTrue(Player.GetPath(c.Actor, "cave.caves." + cave + ".levels." + id + ".activate")))
                    throw new RouteError("s_cave_level_not_activated");
                var team = BloodTeamCheck(c, false);
                if (c.Get("stamina") < Player.GetInt(cfg, "need_stamina")) throw new RouteError("s_stamina_not_enough");
                if (ModeItemCount(c, Player.GetStr(Player.Row("caves", cave), "cave_scroll_id")) < Player.GetInt(cfg, "need_cave_scrolls")) throw new RouteError("s_cave_scrolls_not_enough");
                c.Set("cave.team." + cave, team);
                m_inCave[c.Account] = cave + "." + id;
                var drops = new JsonObject();
                foreach (var item in EcoStrs(Player.Row("caves", cave)?["drop_item_ids"])) drops[item] = 1;
                return new JsonObject { ["drop_info"] = new JsonObject { ["common_drop_items"] = drops, ["boss_drop_items"] = new JsonObject() } };
            };
            Routes["cave/updateTeam"] = c =>
            {
                if (Player.Row("caves", c.Str("cave_id")) == null) throw new RouteError("s_error_param");
                c.Set("cave.team." + c.Str("cave_id"), BloodTeamCheck(c, false));
                return null;
            };
            // A win costs the level's stamina and scrolls and gives its money, actor and hero exp and one of each cave drop item.
            Routes["cave/leave"] = c =>
            {
                string cave = c.Str("cave_id"), id = c.Str("cave_level_id");
                if (!m_inCave.TryGetValue(c.Account, out string entered) || entered != cave + "." + id) return new JsonObject { ["repeat_request"] = true };
                m_inCave.Remove(c.Account);
                if (c.Str("result") != "success") return new JsonObject { ["rewards"] = new JsonObject() };
                var cfg = Player.Row("cave_levels", id);
                var caveCfg = Player.Row("caves", cave);
                c.Spend("stamina", Player.GetInt(cfg, "need_stamina"), "s_stamina_not_enough");
                ModeTakeItem(c, Player.GetStr(caveCfg, "cave_scroll_id"), Player.GetInt(cfg, "need_cave_scrolls"), "s_cave_scrolls_not_enough");
                c.Add("cave.caves." + cave + ".levels." + id + ".pass_count", 1);
                int money = Player.GetInt(cfg, "money"), actorExp = Player.GetInt(cfg, "actor_exp");
                c.Add("money", money);
                ActorAddExp(c, actorExp);
                var drops = new JsonObject();
                foreach (var item in EcoStrs(caveCfg?["drop_item_ids"])) { Player.GiveItem(c, item, 1); drops[item] = 1; }
                return new JsonObject { ["rewards"] = new JsonObject { ["star_level"] = Math.Max(1, 3 - c.Int("dead_count")), ["money"] = money, ["actor_exp"] = actorExp,
                    ["drop_items"] = drops, ["level_up_heros"] = ModeHeroExp(c, Player.GetPath(c.Actor, "cave.team." + cave) as JsonObject, Player.GetInt(cfg, "hero_exp")) } };
            };

            // Each run of an opened grade costs its need_energy and finds medal, actor_exp and one of its drop_item_ids in turn;
            // every box_event_every-th run of the grade is a treasure chest instead: box_item_id and twice the medals.
            Routes["explore/doExplore"] = c =>
            {
                string grade = c.Str("grade_id");
                var cfg = Player.Row("explore", grade);
                if (cfg == null || !Player.IsTrue(Player.GetPath(c.Actor, "explore.grade." + grade + ".activate"))) throw new RouteError("s_error_param");
                int times = Player.IsTrue(c.Req["multi"]) ? Player.GetInt(Player.Table("misc"), "multi_explore_times") : 1;
                c.Spend("energy", Player.GetInt(cfg, "need_energy") * times, "s_not_enough_energy");
                var rewards = new JsonObject();
                for (int i = 0; i < times; i++)
                {
                    int n = c.Get("explore.grade." + grade + ".times") + 1;
                    c.Set("explore.grade." + grade + ".times", n);
                    bool box = n % Math.Max(1, Player.GetInt(cfg, "box_event_every")) == 0;
                    var drops = EcoStrs(cfg["drop_item_ids"]);
                    string item = box ? Player.GetStr(cfg, "box_item_id") : drops.Count == 0 ? null : drops[n % drops.Count];
                    int medal = Player.GetInt(cfg, "medal") * (box ? 2 : 1), exp = Player.GetInt(cfg, "actor_exp");
                    var items = new JsonObject();
                    if (!string.IsNullOrEmpty(item)) { Player.GiveItem(c, item, 1); c.Add("explore.today_get_items." + item, 1); items[item] = 1; }
                    c.Add("e_medal", medal);
                    c.Add("explore.medal_weekly", medal);
                    if (c.Get("e_medal") > c.Get("max_e_medal")) c.Set("max_e_medal", c.Get("e_medal"));
                    ActorAddExp(c, exp);
                    rewards[i.ToString()] = new JsonObject { ["event"] = box ? "2" : "1", ["medal"] = medal, ["actor_exp"] = exp, ["drop_items"] = items };
                }
                var actors = ExploreRanked();
                int rank = actors.IndexOf(c.Actor) + 1, size = Player.Accounts.Count(a => a.Actor != null);
                double highest = ModeF(c.Actor, "explore.highest_rank_percent"), current = (double)(size - rank) / size;
                c.Set("explore.rank", rank);
                c.Set("explore.rank_size", size);
                // A better share than ever tells the diamonds of the week's reward mail at the new rank.
                int diamonds = 0;
                if (current > highest) { c.Set("explore.highest_rank_percent", current); diamonds = Player.GetInt(Player.Row("mail_template", ExploreWeeklyMail(rank, size)), "diamond"); }
                return new JsonObject { ["rewards"] = rewards, ["highest_rank_percent"] = highest, ["current_rank_percent"] = current, ["explore_rank_weekly_diamonds"] = diamonds };
            };
            // This week's explorers by medals won.
            Routes["explore/getRankList"] = c => new JsonObject { ["rank"] = new JsonArray(ExploreRanked().Select(a => (JsonNode)new JsonObject {
                ["name"] = Player.GetStr(a, "name"), ["nobility"] = Player.GetInt(a, "arena.nobility", 1), ["medal_weekly"] = Player.GetInt(a, "explore.medal_weekly") }).ToArray()) };
        }

        string BloodCur(Ctx c) => Math.Max(1, c.Get("blood_battle.current_challenge_level")).ToString();

        JsonObject BloodTeam(Ctx c) => BloodTeamCheck(c, true);

        // The request's team: at least one hero, all the actor's own (and, in the blood battle, not dead in this run).
        JsonObject BloodTeamCheck(Ctx c, bool blood)
        {
            var team = c.Req["team"] as JsonObject ?? new JsonObject();
            if (team.Count == 0) throw new RouteError("s_no_enough_team_hero");
            foreach (var kv in team)
            {
                Hero(c, kv.Key);
                if (blood && Player.IsTrue(Player.GetPath(c.Actor, "blood_battle.hero_state." + kv.Key + ".death"))) throw new RouteError("s_error_param");
            }
            return team;
        }

        void CaveOpen(JsonObject a)
        {
            foreach (var kv in Player.Table("caves") ?? new JsonObject())
            {
                if (Player.GetPath(a, "cave.team." + kv.Key) == null) Player.SetPath(a, "cave.team." + kv.Key, new JsonObject());
                foreach (var id in EcoStrs(kv.Value?["level_ids"]))
                    if (Player.GetInt(a, "level") >= Player.GetInt(Player.Row("cave_levels", id), "activate_level"))
                        Player.SetPath(a, "cave.caves." + kv.Key + ".levels." + id + ".activate", true);
            }
        }

        void ExploreOpen(JsonObject a)
        {
            foreach (var kv in Player.Table("explore") ?? new JsonObject())
                if (Player.GetInt(a, "level") >= Player.GetInt(kv.Value as JsonObject, "activate_level")) Player.SetPath(a, "explore.grade." + kv.Key + ".activate", true);
            if (Player.GetPath(a, "explore.rank") == null) Player.SetPath(a, "explore.rank", -1);
        }

        // The weekly_reward explore mail for a rank, as the client picks it: pairs (rank bound, mail), a bound of 1 or more is that rank less one,
        // a fraction (and the last pair) that share of the ranked players.
        string ExploreWeeklyMail(int rank, int size)
        {
            var list = EcoStrs(Player.Row("weekly_reward", "explore")?["reward"]);
            for (int i = 0; i + 1 < list.Count; i += 2)
            {
                double p = double.Parse(list[i], CultureInfo.InvariantCulture);
                if (rank >= 0 && rank <= (p >= 1 && i != list.Count - 2 ? (int)(p - 1) : (int)Math.Round(p * size))) return list[i + 1];
            }
            return null;
        }

        List<JsonObject> ExploreRanked() => Player.Accounts.Where(a => a.Actor != null && Player.GetInt(a.Actor, "explore.medal_weekly") > 0).Select(a => a.Actor)
            .OrderByDescending(a => Player.GetInt(a, "explore.medal_weekly")).ToList();

        int ModeItemCount(Ctx c, string id) => ((JsonObject)c.Actor["items"]).Select(kv => kv.Value as JsonObject).Where(o => Player.GetStr(o, "id") == id).Sum(o => Player.GetInt(o, "count"));

        void ModeTakeItem(Ctx c, string id, int count, string error)
        {
            if (count <= 0) return;
            if (ModeItemCount(c, id) < count) throw new RouteError(error);
            var it = ((JsonObject)c.Actor["items"]).Select(kv => kv.Value as JsonObject).First(o => Player.GetStr(o, "id") == id);
            int left = Player.GetInt(it, "count") - count;
            c.Set("items." + Player.GetStr(it, "uid") + (left > 0 ? ".count" : ""), left > 0 ? left : null);
        }

        // Hero exp to every hero of the team, levelling up by hero_grow; returns {uid: true} for those that levelled up.
        JsonObject ModeHeroExp(Ctx c, JsonObject team, int exp)
        {
            var levelUp = new JsonObject();
            foreach (var kv in (team ?? new JsonObject()).ToList())
            {
                var h = Hero(c, kv.Key);
                int level = Player.GetInt(h, "level"), e = Player.GetInt(h, "exp") + exp;
                while (NeedExp(level) > 0 && e >= NeedExp(level)) { e -= NeedExp(level); level++; levelUp[kv.Key] = true; }
                c.Set("hero." + kv.Key + ".level", level);
                c.Set("hero." + kv.Key + ".exp", e);
            }
            return levelUp;
        }

        int BloodMoney(Ctx c, string stage)
        {
            var f = Player.Table("formula");
            return Convert.ToInt32(ModeF(f, "blood_money_factor_1") * (1 + c.Get("level") / ModeF(f, "blood_money_factor_2")) * (1 + int.Parse(stage) / ModeF(f, "blood_money_factor_3")));
        }

        // The next stage in the table becomes current; after the last, the run is over until a reset.
        void BloodNext(Ctx c, string cur)
        {
            string next = (int.Parse(cur) + 1).ToString();
            if (Player.Row("blood_battle", next) != null) c.Set("blood_battle.current_challenge_level", int.Parse(next));
            else c.Set("blood_battle.all_level_pass", true);
        }

        JsonObject BloodBest(string stage) => Player.Accounts.Where(a => a.Actor != null && ModeF(a.Actor, "blood_battle.levels." + stage + ".min_use_time") > 0)
            .Select(a => a.Actor).OrderBy(a => ModeF(a, "blood_battle.levels." + stage + ".min_use_time")).FirstOrDefault();

        int BloodRank(Ctx c, string stage) => BloodBest(stage) == c.Actor ? 0 : -1;
    }
}
