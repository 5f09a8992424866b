// Stand-in for the game server's PvP routes (arena, twm, wml): opponents are the other players' actor trees with their defense
// teams; the client fights them and reports the result, which these routes turn into stars, ranks, rewards and reports.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
    public partial class Server
    {
        // The opponent each account started a fight with and has not reported yet (per mode).
        readonly Dictionary<string, string> m_pvpFight = new Dictionary<string, string>();
        readonly List<JsonObject> m_arenaWorldReports = new List<JsonObject>();
        readonly Dictionary<string, List<JsonObject>> m_pvpReports = new Dictionary<string, List<JsonObject>>();

        void AddPvpRoutes()
        {
            Routes["arena/updateTeam"] = c =>
            {
                var team = c.Req["team"] as JsonObject ?? new JsonObject();
                foreach (var kv in team) Hero(c, kv.Key);
                c.Set("arena.team", team);
                c.Set("arena.defense_team", team);
                return null;
            };
            // A free match while match_times last, then arena_match_cost diamonds; three players nearest in level.
            Routes["arena/matchOpponents"] = c =>
            {
                if (c.Get("arena.match_times") > 0) c.Add("arena.match_times", -1);
                else c.Spend("diamond", Misc("arena_match_cost"), "s_error_no_enough_diamond");
                var opps = new JsonObject();
                foreach (var a in Opponents(c)) opps[Uid(a)] = ArenaOpponent(c, a);
                c.Set("arena.match", new JsonObject { ["opponents"] = opps });
                return null;
            };
            Routes["arena/startCombat"] = c =>
            {
                if (Player.GetPath(c.Actor, "arena.match.opponents." + c.Str("opponent_uid")) == null) throw new RouteError("s_error_unknown_opponent");
                if (c.Get("arena.challenge_times") <= 0) throw new RouteError("s_arena_no_challenge_times");
                m_pvpFight["arena" + Uid(c.Actor)] = c.Str("opponent_uid");
                return null;
            };
            // Win: the opponent's diff in stars plus the streak's stars at its thresholds; loss: one star back and the streak ends.
            Routes["arena/endCombat"] = c =>
            {
                string me = Uid(c.Actor), opp = c.Str("opponent_uid");
                bool win = c.Str("result") == "success";
                // A fight not started, or a win reported with no recorded hit, is not taken.
                if (!m_pvpFight.TryGetValue("arena" + me, out string started) || started != opp || win && (c.Req["seq"] as JsonArray)?.Count is null or 0)
                    return new JsonObject { ["repeat_request"] = true };
                m_pvpFight.Remove("arena" + me);
                var oppTree = Player.GetPath(c.Actor, "arena.match.opponents." + opp) as JsonObject;
                c.Add("arena.challenge_times", -1);
                int combat = win ? Player.GetInt(oppTree, "diff") : (c.Get("arena.stars") > 0 ? -1 : 0);
                int consec = win ? c.Get("arena.consec_wins") + 1 : 0;
                int consecStars = win ? ConsecStars(c, consec) : 0;
                c.Set("arena.consec_wins", consec);
                int stars = combat + consecStars;
                c.Add("arena.stars", stars);
                if (stars > 0) c.Add("arena.stars_weekly", stars);
                var nob = Player.Row("nobility", c.Get("arena.nobility").ToString());
                if (c.Get("arena.stars") >= Player.GetInt(nob, "need_stars") && c.Get("arena.nobility") < Misc("max_nobility") && Player.Row("nobility", (c.Get("arena.nobility") + 1).ToString()) != null)
                {
                    c.Add("arena.stars", -Player.GetInt(nob, "need_stars"));
                    c.Add("diamond", Player.GetInt(nob, "reward_diamonds"));
                    c.Add("arena.nobility", 1);
                }
                // Rank among all players by weekly stars; a better share than ever pays arena_rank_percent_diamonds per point.
                var all = Player.Accounts.Where(a => a.Actor != null).Select(a => a.Actor).OrderByDescending(a => Player.GetInt(a, "arena.stars_weekly")).ToList();
                double high = Player.GetPath(c.Actor, "arena.highest_rank_percent") is JsonNode h ? (double)h : 0, cur = high;
                int diamonds = 0;
                if (c.Get("arena.stars_weekly") > 0)
                {
                    int rank = all.IndexOf(c.Actor) + 1;
                    c.Set("arena.rank", rank);
                    c.Set("arena.rank_size", all.Count);
                    cur = Math.Round((double)(all.Count - rank) / all.Count, 2);
                    if (cur > high)
                    {
                        diamonds = (int)Math.Round((cur - high) * 100) * Misc("arena_rank_percent_diamonds");
                        c.Add("diamond", diamonds);
                        c.Set("arena.highest_rank_percent", cur);
                    }
                }
                var report = new JsonObject { ["a_name"] = Player.GetStr(c.Actor, "name"), ["a_nobility"] = c.Get("arena.nobility"), ["a_consec_wins"] = consec,
                    ["a_reward_stars"] = stars, ["b_name"] = Player.GetStr(oppTree, "name"), ["b_nobility"] = Player.GetInt(oppTree, "arena.nobility", 1),
                    ["result"] = win ? "success" : "fail", ["seed"] = c.Int("seed"), ["time"] = Player.Now() };
                Reports("arena" + me).Add(report);
                if (win) m_arenaWorldReports.Add((JsonObject)report.DeepClone());
                return new JsonObject { ["result"] = win ? "success" : "fail", ["reward_stars"] = stars, ["combat_rewards"] = combat, ["consec_stars"] = consecStars,
                    ["drop_item"] = new JsonObject { ["id"] = "", ["count"] = 0 }, ["arena_rank_weekly_diamonds"] = diamonds,
                    ["highest_rank_percent"] = high, ["current_rank_percent"] = cur };
            };
            Routes["arena/getRankList"] = c => new JsonObject { ["rank"] = new JsonArray(Player.Accounts.Where(a => a.Actor != null).Select(a => a.Actor)
                .OrderByDescending(a => Player.GetInt(a, "arena.stars_weekly")).Take(20).Select(a => (JsonNode)new JsonObject { ["name"] = Player.GetStr(a, "name"),
                    ["nobility"] = Player.GetInt(a, "arena.nobility", 1), ["consec_wins"] = Player.GetInt(a, "arena.consec_wins"), ["stars_weekly"] = Player.GetInt(a, "arena.stars_weekly") }).ToArray()) };
            Routes["arena/getMyReports"] = c => new JsonObject { ["reports"] = new JsonArray(Reports("arena" + Uid(c.Actor)).Select(r => r.DeepClone()).ToArray()) };
            Routes["arena/getWorldReports"] = c => new JsonObject { ["reports"] = new JsonArray(m_arenaWorldReports.Select(r => r.DeepClone()).ToArray()) };
            // The nth purchase (up to vip[vip_level].buy_arena_times a day) costs buy_resource[n].buy_arena_times diamonds.
            Routes["vip/buyArenaChallengeTimes"] = c => { PvpBuy(c, "arena", "challenge_times"); return null; };
        }

        void PvpBuy(Ctx c, string mode, string prop)
        {
            int times = c.Get("vip.buy_" + mode + "_times");
            if (times >= Player.GetInt(Player.Row("vip", c.Get("vip_level").ToString()), "buy_" + mode + "_times")) throw new RouteError("s_buy_times_used_up");
            var cfg = EcoBuyCfg(c, mode);
            c.Spend("diamond", Player.GetInt(cfg, "buy_" + mode + "_times"), "s_error_no_enough_diamond");
            c.Add(mode + "." + prop, Player.GetInt(cfg, "buy_" + mode + "_times_count"));
            c.Set("vip.buy_" + mode + "_times", times + 1);
        }

        List<JsonObject> Reports(string key) => m_pvpReports.TryGetValue(key, out var l) ? l : m_pvpReports[key] = new List<JsonObject>();

        // The three other players nearest the caller's level.
        List<JsonObject> Opponents(Ctx c) => Others().Select(a => a.Actor).OrderBy(a => Math.Abs(Player.GetInt(a, "level") - c.Get("level"))).Take(3).ToList();

        // Another player's tree as the client fights it: its heroes and its defense team (its arena team, or all its heroes).
        JsonObject PvpActor(JsonObject a, string teamPath)
        {
            var heroes = (JsonObject)a["hero"].DeepClone();
            var team = Player.GetPath(a, teamPath) as JsonObject;
            var defense = new JsonObject();
            foreach (var kv in heroes) if (team == null || team.Count == 0 || team.ContainsKey(kv.Key)) defense[kv.Key] = kv.Value.DeepClone();
            var t = new JsonObject { ["uid"] = Uid(a), ["name"] = Player.GetStr(a, "name"), ["level"] = Player.GetInt(a, "level"), ["hero"] = heroes };
            Player.SetPath(t, teamPath.Replace(".team", ".defense_team"), defense);
            return t;
        }

        // diff: 3 for a higher-level opponent, 2 for the same level, 1 for a lower one.
        JsonObject ArenaOpponent(Ctx c, JsonObject a)
        {
            var t = PvpActor(a, "arena.team");
            Player.SetPath(t, "arena.nobility", Player.GetInt(a, "arena.nobility", 1));
            t["diff"] = 2 + Math.Sign(Player.GetInt(a, "level") - c.Get("level"));
            t["reward_consec_wins_stars"] = ConsecStars(c, c.Get("arena.consec_wins") + 1);
            return t;
        }

        // Stars for reaching a streak of n wins: nobility.reward_consec_wins_stars holds (wins, stars) pairs.
        int ConsecStars(Ctx c, int n)
        {
            var list = (Player.Row("nobility", c.Get("arena.nobility").ToString())?["reward_consec_wins_stars"] as JsonArray)?.Select(x => (int)x).ToList() ?? new List<int>();
            for (int i = 0; i + 1 < list.Count; i += 2) if (list[i] == n) return list[i + 1];
            return 0;
        }
    }
}
