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

        static double ModeF(JsonObject o, string path) => double.TryParse(Player.GetPath(o ?? new JsonObject(), path)?.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out double v) ? v : 0;

        void AddModeRoutes()
        {
            // Marks the stages the actor's level has opened and gives the current stage its armies (the stage row's match) once.
            Routes["blood_battle/checkAndMatchCurrentLevelArmy"] = c =>
            {
                foreach (var kv in Player.Table("blood_battle") ?? new JsonObject())
                    if (c.Get("level") >= Player.GetInt(kv.Value as JsonObject, "activate_level") && !Player.IsTrue(Player.GetPath(c.Actor, "blood_battle.levels." + kv.Key + ".activate")))
                        c.Set("blood_battle.levels." + kv.Key + ".activate", true);
                string cur = BloodCur(c);
                if (Player.GetPath(c.Actor, "blood_battle.levels." + cur + ".match") == null)
                    c.Set("blood_battle.levels." + cur + ".match", Player.Row("blood_battle", cur)?["match"]?.DeepClone() ?? new JsonObject());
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
            // Heroes missing from hero_state died; a living boss keeps its hp for the next try. A win passes the stage:
            // money = blood_money_factor_1 x (1 + level / f2) x (1 + stage / f3), b_score from the stage row; a new best time
            // (while top_score_count < blood_battle_max_top_score_count) doubles both.
            Routes["blood_battle/leave"] = c =>
            {
                if (!m_inBlood.TryGetValue(c.Account, out string cur)) return new JsonObject { ["repeat_request"] = true };
                m_inBlood.Remove(c.Account);
                string lp = "blood_battle.levels." + cur;
                var alive = c.Req["hero_state"] as JsonObject ?? new JsonObject();
                foreach (var kv in (Player.GetPath(c.Actor, "blood_battle.team") as JsonObject ?? new JsonObject()).ToList())
                    c.Set("blood_battle.hero_state." + kv.Key, alive[kv.Key]?.DeepClone() ?? new JsonObject { ["death"] = true });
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
        }

        string BloodCur(Ctx c) => Math.Max(1, c.Get("blood_battle.current_challenge_level")).ToString();

        JsonObject BloodTeam(Ctx c)
        {
            var team = c.Req["team"] as JsonObject ?? new JsonObject();
            if (team.Count == 0) throw new RouteError("s_no_enough_team_hero");
            foreach (var kv in team)
            {
                Hero(c, kv.Key);
                if (Player.IsTrue(Player.GetPath(c.Actor, "blood_battle.hero_state." + kv.Key + ".death"))) throw new RouteError("s_error_param");
            }
            return team;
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
