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
                    c.Add("arena.nobility", 1);
                    c.Add("diamond", Player.GetInt(Player.Row("nobility", c.Get("arena.nobility").ToString()), "reward_diamonds"));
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
            AddWmlRoutes();
            AddTwmRoutes();
        }

        // ---- twm: the tower war score (tw) is assessed from the heroes' combat power; the rank is among all players by tw ----

        void AddTwmRoutes()
        {
            Routes["twm/queryTwRange"] = c => new JsonObject { ["min_tw"] = CombatPower(c.Actor) * 9 / 10, ["max_tw"] = CombatPower(c.Actor) * 11 / 10 };
            // Every place climbed above the unranked end pays twm_rank_diamond diamonds.
            Routes["twm/assessTw"] = c =>
            {
                if (c.Get("twm.tw") > 0) throw new RouteError("s_twm_had_assessed");
                var all = Player.Accounts.Where(a => a.Actor != null && a.Actor != c.Actor).Select(a => a.Actor).ToList();
                int tw = CombatPower(c.Actor), oldRank = all.Count, rank = all.Count(a => Player.GetInt(a, "twm.tw") > tw);
                int diamonds = (oldRank - rank) * Misc("twm_rank_diamond");
                c.Set("twm.tw", tw);
                c.Set("twm.max_tw", tw);
                c.Set("twm.rank", rank);
                c.Set("twm.best_rank", rank);
                c.Set("twm.challenge_times", Misc("twm_max_challenge_times"));
                c.Add("diamond", diamonds);
                return new JsonObject { ["best_rank"] = rank, ["rank"] = rank, ["old_rank"] = oldRank, ["twm_rank_diamonds"] = diamonds };
            };
            // Others' scores move the rank of an assessed player.
            Routes["twm/syncData"] = c =>
            {
                if (c.Get("twm.tw") > 0) c.Set("twm.rank", TwmRank(c.Get("twm.tw"), c.Actor));
                return null;
            };
            Routes["twm/updateAttackTeam"] = c => { TwmTeam(c, "twm.team"); return null; };
            Routes["twm/updateDefenseTeam"] = c => { TwmTeam(c, "twm.defense_team"); return null; };
            // The three players with the next higher scores (or the highest ones).
            Routes["twm/matchOpponents"] = c =>
            {
                var opps = new JsonObject();
                int tw = c.Get("twm.tw");
                foreach (var a in Others().Select(x => x.Actor).OrderBy(a => Player.GetInt(a, "twm.tw") > tw ? 0 : 1).ThenBy(a => Math.Abs(Player.GetInt(a, "twm.tw") - tw)).Take(3))
                {
                    var t = PvpActor(a, "twm.team");
                    Player.SetPath(t, "arena.nobility", Player.GetInt(a, "arena.nobility", 1));
                    Player.SetPath(t, "twm.tw", Player.GetInt(a, "twm.tw"));
                    Player.SetPath(t, "twm.rank", TwmRank(Player.GetInt(a, "twm.tw"), a));
                    opps[Uid(a)] = t;
                }
                c.Set("twm.match", new JsonObject { ["opponents"] = opps });
                return null;
            };
            Routes["twm/startCombat"] = c =>
            {
                if (Player.GetPath(c.Actor, "twm.match.opponents." + c.Str("opponent_uid")) == null) throw new RouteError("s_error_unknown_opponent");
                if (c.Get("twm.challenge_times") <= 0) throw new RouteError("s_arena_no_challenge_times");
                if (DateTime.TryParse(Player.GetStr(c.Actor, "twm.challenge_cd"), out DateTime cd) && cd > DateTime.Now) throw new RouteError("s_in_cd");
                m_pvpFight["twm" + Uid(c.Actor)] = c.Str("opponent_uid");
                return null;
            };
            // A win takes a tenth of the opponent's score; a loss starts the challenge cooldown (twm_challenge_cd seconds).
            Routes["twm/endCombat"] = c =>
            {
                string me = Uid(c.Actor), opp = c.Str("opponent_uid");
                bool win = c.Str("result") == "success";
                if (!m_pvpFight.TryGetValue("twm" + me, out string started) || started != opp || win && (c.Req["seq"] as JsonArray)?.Count is null or 0)
                    return new JsonObject { ["repeat_request"] = true };
                m_pvpFight.Remove("twm" + me);
                var o = Player.GetPath(c.Actor, "twm.match.opponents." + opp) as JsonObject;
                c.Add("twm.challenge_times", -1);
                int oldTw = c.Get("twm.tw"), oldRank = c.Get("twm.rank"), best = c.Get("twm.best_rank"), diamonds = 0;
                if (win)
                {
                    c.Add("twm.tw", Math.Max(1, Player.GetInt(o, "twm.tw") / 10));
                    c.Set("twm.max_tw", Math.Max(c.Get("twm.max_tw"), c.Get("twm.tw")));
                    c.Set("twm.rank", TwmRank(c.Get("twm.tw"), c.Actor));
                    if (c.Get("twm.rank") < best)
                    {
                        diamonds = (best - c.Get("twm.rank")) * Misc("twm_rank_diamond");
                        c.Add("diamond", diamonds);
                        c.Set("twm.best_rank", c.Get("twm.rank"));
                    }
                }
                else c.Set("twm.challenge_cd", DateTime.Now.AddSeconds(Misc("twm_challenge_cd")).ToString("yyyy-MM-dd HH:mm:ss"));
                Reports("twm" + me).Add(new JsonObject { ["a_uid"] = me, ["a_name"] = Player.GetStr(c.Actor, "name"), ["b_name"] = Player.GetStr(o, "name"), ["result"] = win ? "success" : "fail",
                    ["a_old_tw"] = oldTw, ["a_tw"] = c.Get("twm.tw"), ["a_old_rank"] = oldRank, ["a_rank"] = c.Get("twm.rank"), ["b_player"] = o.DeepClone(), ["time"] = Player.Now() });
                return new JsonObject { ["result"] = win ? "success" : "fail", ["old_tw"] = oldTw, ["tw"] = c.Get("twm.tw"), ["old_rank"] = oldRank, ["rank"] = c.Get("twm.rank"),
                    ["old_bonus_add_p"] = 0, ["bonus_add_p"] = 0, ["twm_rank_diamonds"] = diamonds, ["best_rank"] = c.Get("twm.best_rank") };
            };
            Routes["twm/clearChallengeCD"] = c =>
            {
                c.Spend("diamond", Player.GetInt(Player.Table("formula"), "twm_reset_challenge_cd_cost"), "s_error_no_enough_diamond");
                c.Set("twm.challenge_cd", Player.Now());
                return null;
            };
            Routes["vip/buyTwmChallengeTimes"] = c => { PvpBuy(c, "twm", "challenge_times"); return null; };
            // Another player's name, tower war data, heroes and the asked team (a path such as twm.defense_team).
            Routes["modelViewMgr/viewTeam"] = c =>
            {
                var a = ActorByUid(c.Str("uid")) ?? throw new RouteError("s_error_unknown_actor");
                var t = PvpActor(a, (c.Req["fields"]?["team"]?.ToString() ?? "twm.defense_team").Replace(".defense_team", ".team"));
                Player.SetPath(t, "twm.tw", Player.GetInt(a, "twm.tw"));
                return t;
            };
            Routes["twm/getMyReports"] = c => new JsonObject { ["reports"] = new JsonArray(Reports("twm" + Uid(c.Actor)).Select(r => r.DeepClone()).ToArray()) };
            Routes["twm/getRankList"] = c => new JsonObject { ["rank"] = new JsonArray(Player.Accounts.Where(a => a.Actor != null && Player.GetInt(a.Actor, "twm.tw") > 0).Select(a => a.Actor)
                .OrderByDescending(a => Player.GetInt(a, "twm.tw")).Take(20).Select(a => (JsonNode)new JsonObject { ["uid"] = Uid(a), ["name"] = Player.GetStr(a, "name"),
                    ["nobility"] = Player.GetInt(a, "arena.nobility", 1), ["tw"] = Player.GetInt(a, "twm.tw") }).ToArray()) };
        }

        void TwmTeam(Ctx c, string path)
        {
            var team = c.Req["team"] as JsonObject ?? new JsonObject();
            foreach (var kv in team) Hero(c, kv.Key);
            c.Set(path, team);
        }

        // 0-based place of a score among all other players.
        int TwmRank(int tw, JsonObject self) => Player.Accounts.Count(a => a.Actor != null && a.Actor != self && Player.GetInt(a.Actor, "twm.tw") > tw);

        // ---- wml: a signed contract hunts three targets (other players with their shards); beating every team of a target takes its shards ----

        void AddWmlRoutes()
        {
            // Shards cost yijie_fragments.price gold each, at most nation_grow.wml_fragment_count; the contract starts with full hunting power.
            Routes["wml/signContract"] = c =>
            {
                if (Player.IsTrue(Player.GetPath(c.Actor, "wml.is_sign"))) return null;
                var frags = c.Req["fragments"] as JsonObject ?? new JsonObject();
                var team = c.Req["defense_team"] as JsonObject ?? new JsonObject();
                int count = frags.Sum(kv => (int)kv.Value), max = Player.GetInt(Player.Row("nation_grow", "1"), "wml_fragment_count");
                if (count < Math.Max(1, Misc("wml_least_buy_fragments_count")) || count > max) throw new RouteError("s_error_only_can_buy_n_fragment");
                if (team.Count == 0) throw new RouteError("s_error_select_wml_defense_team");
                foreach (var kv in team) Hero(c, kv.Key);
                foreach (var kv in frags)
                {
                    var cfg = Player.Row("yijie_fragments", kv.Key) ?? throw new RouteError("s_error_unknown_item");
                    if (Player.GetInt(cfg, "activate_level") > c.Get("level")) throw new RouteError("s_error_fragment_activate_n_level");
                    c.Spend("money", Player.GetInt(cfg, "price") * (int)kv.Value, "s_error_no_enough_money");
                }
                c.Set("wml.is_sign", true);
                c.Set("wml.mode", c.Str("mode"));
                c.Set("wml.fragments", frags);
                c.Set("wml.defense_team", team);
                c.Set("wml.defense_team_cp", TeamPower(c.Actor, team));
                c.Set("wml.team", team);
                c.Set("wml.wm_tw", 0);
                c.Set("wml.lottery_times", 0);
                c.Set("wml.wm_tw_rank", -1);
                c.Set("wml.yj_fragment_rank", -1);
                c.Set("wml_power", Misc("max_wml_power"));
                WmlInit(c);
                WmlTargets(c);
                return null;
            };
            Routes["wml/syncData"] = c => { if (Player.IsTrue(Player.GetPath(c.Actor, "wml.is_sign"))) WmlTargets(c); return null; };
            Routes["wml/updateDefenseTeam"] = c =>
            {
                var team = c.Req["team"] as JsonObject ?? new JsonObject();
                foreach (var kv in team) Hero(c, kv.Key);
                c.Set("wml.defense_team", team);
                c.Set("wml.defense_team_cp", TeamPower(c.Actor, team));
                return null;
            };
            // A fight costs wml_power_cost hunting power.
            Routes["wml/combatBegin"] = c =>
            {
                if (!Player.IsTrue(Player.GetPath(c.Actor, "wml.is_sign"))) throw new RouteError("s_error_sign_contract_first");
                string id = c.Str("target_id");
                var target = Player.GetPath(c.Actor, "wml.targets." + id) as JsonObject ?? throw new RouteError("s_error_unknown_wml_target");
                if (WmlTeamOf(target, c.Str("target_actor_uid")) == null) throw new RouteError("s_error_unknown_wml_target");
                c.Spend("wml_power", Misc("wml_power_cost"), "s_wml_power_not_enough");
                var team = c.Req["team"] as JsonObject ?? new JsonObject();
                foreach (var kv in team) Hero(c, kv.Key);
                c.Set("wml.team", team);
                c.Set("wml.targets_info." + id + ".state", "in_attack");
                m_pvpFight["wml" + Uid(c.Actor)] = id + "/" + c.Str("target_actor_uid");
                return null;
            };
            // A win beats that team; when the target and all its leagues are beaten the hunt passes: its shards, a draw and its hunt score are taken.
            Routes["wml/combatOver"] = c =>
            {
                string me = Uid(c.Actor), id = c.Str("target_id"), uid = c.Str("target_actor_uid");
                if (!m_pvpFight.TryGetValue("wml" + me, out string started) || started != id + "/" + uid) return new JsonObject { ["repeat_request"] = true };
                m_pvpFight.Remove("wml" + me);
                string path = "wml.targets." + id;
                var target = (JsonObject)Player.GetPath(c.Actor, path);
                if (c.Str("result") != "success")
                {
                    c.Set("wml.hero_state", c.Req["hero_state"] as JsonObject ?? new JsonObject());
                    return new JsonObject();
                }
                c.Set(Player.GetStr(target, "uid") == uid ? path + ".defeat" : path + ".wml.leagues." + uid + ".defeat", true);
                c.Set("wml.hero_state", new JsonObject());
                target = (JsonObject)Player.GetPath(c.Actor, path);
                bool pass = Player.IsTrue(target["defeat"]) && ((target["wml"]?["leagues"] as JsonObject) ?? new JsonObject()).All(kv => Player.IsTrue(kv.Value?["defeat"]));
                double oldTw = Player.GetInt(c.Actor, "wml.wm_tw");
                int oldTwRank = c.Get("wml.wm_tw_rank"), oldFragRank = c.Get("wml.yj_fragment_rank");
                int addTw = Player.GetInt(target, "level");
                var got = new JsonObject();
                if (pass)
                {
                    foreach (var kv in (target["wml"]?["fragments"] as JsonObject) ?? new JsonObject())
                    {
                        got[kv.Key] = (int)kv.Value;
                        c.Add("wml.fragments." + kv.Key, (int)kv.Value);
                        if (ActorByUid(Player.GetStr(target, "uid")) is JsonObject owner) Player.SetPath(owner, "wml.fragments." + kv.Key, 0);
                    }
                    c.Add("wml.lottery_times", 1);
                    c.Set("wml.targets_info." + id + ".state", "in_cd");
                    c.Set("wml.targets_info." + id + ".next_match_time", DateTime.Now.AddHours(1).ToString("yyyy-MM-dd HH:mm:ss"));
                }
                c.Add("wml.wm_tw", addTw);
                Reports("wml" + me).Add(new JsonObject { ["uid"] = c.Player.NewUid(), ["a_uid"] = me, ["a_name"] = Player.GetStr(c.Actor, "name"), ["b_uid"] = uid,
                    ["b_name"] = Player.GetStr(WmlTeamOf(target, uid), "name"), ["b_nation_id"] = Player.GetStr(target, "nation_id"), ["result"] = "success", ["is_revenge"] = id == "revenge_id",
                    ["fragments"] = got.DeepClone(), ["b_player"] = WmlTeamOf(target, uid).DeepClone(), ["time"] = Player.Now() });
                // Ranks (0 = first) among all players by hunt score and by shards.
                var all = Player.Accounts.Where(a => a.Actor != null).Select(a => a.Actor).ToList();
                int Shards(JsonObject a) => ((Player.GetPath(a, "wml.fragments") as JsonObject) ?? new JsonObject()).Sum(kv => (int)kv.Value);
                c.Set("wml.wm_tw_rank", all.Count(a => Player.GetInt(a, "wml.wm_tw") > c.Get("wml.wm_tw")));
                c.Set("wml.yj_fragment_rank", all.Count(a => Shards(a) > Shards(c.Actor)));
                return new JsonObject { ["pass"] = pass, ["add_nation_power"] = 0, ["old_yj_fragment_rank"] = oldFragRank, ["old_wm_tw_rank"] = oldTwRank,
                    ["old_wm_tw"] = oldTw, ["add_lottery_times"] = pass ? 1 : 0, ["add_wm_tw"] = addTw, ["drop_fragments"] = new JsonObject(), ["add_fragments"] = got };
            };
            // The prize boxes (wml_lottery rows: money, count, weight) with the prizes left this round.
            // Players by hunt score (wm_tw) or by shards (yijie_fragments), or nations by their players' total hunt score (nation_total_wm_tw).
            Routes["wml/getRankList"] = c =>
            {
                var all = Player.Accounts.Where(a => a.Actor != null).Select(a => a.Actor).ToList();
                int Shards(JsonObject a) => ((Player.GetPath(a, "wml.fragments") as JsonObject) ?? new JsonObject()).Sum(kv => (int)kv.Value);
                IEnumerable<JsonNode> rows = c.Str("rank_name") == "nation_total_wm_tw"
                    ? all.GroupBy(a => Player.GetStr(a, "nation_id")).Select(g => (JsonNode)new JsonObject { ["nation_id"] = g.Key, ["wm_tw"] = g.Sum(a => Player.GetInt(a, "wml.wm_tw")) })
                        .OrderByDescending(n => (int)n["wm_tw"])
                    : all.Select(a => (JsonNode)new JsonObject { ["uid"] = Uid(a), ["name"] = Player.GetStr(a, "name"), ["nation_id"] = Player.GetStr(a, "nation_id"),
                        ["nobility"] = Player.GetInt(a, "arena.nobility", 1), ["wm_tw"] = Player.GetInt(a, "wml.wm_tw"), ["fragments_count"] = Shards(a) })
                        .OrderByDescending(n => (int)n[c.Str("rank_name") == "yijie_fragments" ? "fragments_count" : "wm_tw"]);
                return new JsonObject { ["rank"] = new JsonArray(rows.Take(20).ToArray()) };
            };
            // Refills hunting power to max_wml_power for buy_resource[n].buy_wml_power diamonds (vip[vip_level].buy_wml_power_times a day).
            Routes["vip/buyWmlPower"] = c =>
            {
                int times = c.Get("vip.buy_wml_power_times");
                if (times >= Player.GetInt(Player.Row("vip", c.Get("vip_level").ToString()), "buy_wml_power_times")) throw new RouteError("s_buy_times_used_up");
                c.Spend("diamond", Player.GetInt(EcoBuyCfg(c, "wml_power"), "buy_wml_power"), "s_error_no_enough_diamond");
                c.Set("wml_power", Math.Max(c.Get("wml_power"), Misc("max_wml_power")));
                c.Set("vip.buy_wml_power_times", times + 1);
                return null;
            };
            // A target given up is replaced by the next player at the sync.
            Routes["wml/abandonTarget"] = c =>
            {
                WmlTarget(c, c.Str("target_id"));
                c.Set("wml.targets." + c.Str("target_id"), null);
                c.Set("wml.targets_info." + c.Str("target_id"), null);
                WmlTargets(c);
                return null;
            };
            // Ends a target's rest for wml_reset_trace_cd_cost diamonds; its teams stand again.
            Routes["wml/resetTargetCD"] = c =>
            {
                string id = c.Str("target_id");
                var t = WmlTarget(c, id);
                c.Spend("diamond", Misc("wml_reset_trace_cd_cost"), "s_error_no_enough_diamond");
                c.Set("wml.targets_info." + id + ".state", "normal");
                c.Set("wml.targets_info." + id + ".next_match_time", Player.Now());
                c.Set("wml.targets." + id + ".defeat", false);
                return null;
            };
            // The request waits in my_leagues_request for the target's answer.
            Routes["wml/inLeagueWithTarget"] = c =>
            {
                var t = WmlTarget(c, c.Str("target_id"));
                c.Set("wml.my_leagues_request." + Player.GetStr(t, "uid"), new JsonObject { ["uid"] = Player.GetStr(t, "uid"), ["name"] = Player.GetStr(t, "name"),
                    ["time"] = Player.Now(), ["hero"] = t["hero"]?.DeepClone(), ["wml"] = new JsonObject { ["defense_team"] = t["wml"]?["defense_team"]?.DeepClone() } });
                return null;
            };
            // At the sync of a signed player, the generated players act: one hunting its first target asks to join a league, one attacks its defense.
            var quick = Routes["sync/quickSync"];
            Routes["sync/quickSync"] = c =>
            {
                var reply = quick(c);
                if (c.Actor != null && Player.IsTrue(Player.GetPath(c.Actor, "wml.is_sign"))) { WmlInit(c); OthersHunt(c); }
                return reply;
            };
            // A league: each is in the other's leagues.
            Routes["wml/agreeInLeagueWithTarget"] = c =>
            {
                string uid = c.Str("league_uid");
                var o = Player.GetPath(c.Actor, "wml.leagues_request." + uid) != null ? ActorByUid(uid) : null;
                if (o == null) throw new RouteError("s_error_league_request_not_exist");
                c.Set("wml.leagues_request." + uid, null);
                c.Set("wml.leagues." + uid, League(o));
                Player.SetPath(o, "wml.leagues." + Uid(c.Actor), League(c.Actor));
                return null;
            };
            Routes["wml/refuseInLeagueWithTarget"] = c =>
            {
                string uid = c.Str("league_uid");
                c.Set("wml.leagues_request." + uid, null);
                if (ActorByUid(uid) is JsonObject o) Player.SetPath(o, "wml.refused." + Uid(c.Actor), true);
                return null;
            };
            // A raid that took at least wml_revenge_fragment_count shards from the caller makes its attacker the target revenge_id (once).
            Routes["wml/revenge"] = c =>
            {
                var rec = WmlRecord(c);
                if (Player.GetStr(rec, "result") != "success" || Player.GetStr(rec, "b_uid") != Uid(c.Actor) || Player.IsTrue(rec["is_revenge"])
                    || Player.GetPath(c.Actor, "wml.revenge." + c.Str("rec_uid")) != null
                    || ((rec["fragments"] as JsonObject) ?? new JsonObject()).Sum(kv => (int)kv.Value) < Player.GetInt(Player.Table("formula"), "wml_revenge_fragment_count"))
                    throw new RouteError("s_error_wml_cannot_revenge");
                var a = ActorByUid(Player.GetStr(rec, "a_uid")) ?? throw new RouteError("s_error_user_not_exist");
                c.Set("wml.revenge." + c.Str("rec_uid"), true);
                c.Set("wml.targets.revenge_id", WmlTargetTree(a, "revenge_id"));
                c.Set("wml.targets_info.revenge_id", new JsonObject { ["state"] = "normal", ["time_out"] = DateTime.Now.AddHours(1).ToString("yyyy-MM-dd HH:mm:ss"), ["next_match_time"] = Player.Now() });
                return null;
            };
            // The defender of a won raid takes wml_add_wml_power hunting power once per record.
            Routes["wml/takeWmlPower"] = c =>
            {
                var rec = WmlRecord(c);
                if (Player.GetStr(rec, "result") != "success" || Player.GetStr(rec, "b_uid") != Uid(c.Actor) || Player.GetPath(c.Actor, "wml.take_wml_power." + c.Str("rec_uid")) != null)
                    throw new RouteError("s_error_wml_power_had_take");
                c.Add("wml_power", Player.GetInt(Player.Table("formula"), "wml_add_wml_power"));
                c.Set("wml.take_wml_power." + c.Str("rec_uid"), true);
                return null;
            };
            Routes["wml/getMyReports"] = c => new JsonObject { ["reports"] = new JsonArray(Reports("wml" + Uid(c.Actor)).Select(r => r.DeepClone()).ToArray()) };
            Routes["wmlLotteryMgr/getLotteryBoxs"] = c => new JsonObject(LotteryBoxes().Select(kv => KeyValuePair.Create(kv.Key, (JsonNode)new JsonObject {
                ["money"] = Player.GetInt(Player.Row("wml_lottery", kv.Key), "money"), ["count"] = kv.Value })));
            // One draw per lottery time: a box by weight among those with prizes left, or none (wml_lottery_default_money).
            Routes["wml/doLottery"] = c =>
            {
                int times = c.Get("wml.lottery_times");
                if (times <= 0) throw new RouteError("s_error_wml_lottery_times_empty");
                var boxes = LotteryBoxes();
                var rnd = new Random(Player.GetInt(c.Actor, "uid") * 31 + m_lotteryDraws);
                var result = new JsonObject();
                for (int i = 0; i < times; i++, m_lotteryDraws++)
                {
                    var open = boxes.Where(kv => kv.Value > 0).ToList();
                    int total = open.Sum(kv => Player.GetInt(Player.Row("wml_lottery", kv.Key), "weight")), r = rnd.Next(100), money = Misc("wml_lottery_default_money");
                    string no = "0";
                    foreach (var kv in open)
                    {
                        r -= Player.GetInt(Player.Row("wml_lottery", kv.Key), "weight");
                        if (r < 0) { no = kv.Key; money = Player.GetInt(Player.Row("wml_lottery", kv.Key), "money"); boxes[kv.Key]--; break; }
                    }
                    c.Add("money", money);
                    result[i.ToString()] = new JsonObject { ["no"] = no, ["money"] = money };
                }
                c.Set("wml.lottery_times", 0);
                return new JsonObject { ["lottery"] = result };
            };
        }

        Dictionary<string, int> m_lotteryBoxes;
        int m_lotteryDraws;
        Dictionary<string, int> LotteryBoxes() => m_lotteryBoxes ??= (Player.Table("wml_lottery") ?? new JsonObject()).ToDictionary(kv => kv.Key, kv => Player.GetInt(kv.Value as JsonObject, "count"));

        JsonObject WmlTarget(Ctx c, string id) => Player.GetPath(c.Actor, "wml.targets." + id) as JsonObject ?? throw new RouteError("s_error_unknown_wml_target");

        // Three targets (ids 1-3): the other players nearest in level not hunted yet, each with its heroes, its shards and a defense team; open for an hour.
        void WmlTargets(Ctx c)
        {
            var have = Player.GetPath(c.Actor, "wml.targets") as JsonObject ?? new JsonObject();
            var free = Others().Select(x => x.Actor).Where(a => !have.Any(kv => Player.GetStr(kv.Value as JsonObject, "uid") == Uid(a)))
                .OrderBy(a => Math.Abs(Player.GetInt(a, "level") - c.Get("level"))).ToList();
            var ids = Player.Table("yijie_fragments")?.Select(kv => kv.Key).ToList() ?? new List<string>();
            for (int n = 1; n <= 3 && free.Count > 0; n++)
            {
                string id = n.ToString();
                if (have.ContainsKey(id)) continue;
                var a = free[0];
                free.RemoveAt(0);
                if (Player.GetPath(a, "wml.fragments") == null && ids.Count > 0) Player.SetPath(a, "wml.fragments", new JsonObject { [ids[0]] = 1 + n % 2 });
                var tree = WmlTargetTree(a, id);
                c.Set("wml.targets." + id, tree);
                c.Set("wml.targets_info." + id, new JsonObject { ["state"] = "normal", ["time_out"] = DateTime.Now.AddHours(1).ToString("yyyy-MM-dd HH:mm:ss"), ["next_match_time"] = Player.Now() });
            }
        }

        // A player's tree as its targets' and leagues' entries show it: heroes, defense team, nobility, hunt score and shards.
        JsonObject League(JsonObject a)
        {
            var t = PvpActor(a, "wml.team");
            Player.SetPath(t, "arena.nobility", Player.GetInt(a, "arena.nobility", 1));
            Player.SetPath(t, "wml.fragments", Player.GetPath(a, "wml.fragments")?.DeepClone() ?? new JsonObject());
            Player.SetPath(t, "wml.wm_tw", Player.GetInt(a, "wml.wm_tw"));
            return t;
        }

        JsonObject WmlTargetTree(JsonObject a, string id)
        {
            var tree = League(a);
            tree["target_id"] = id;
            tree["nation_id"] = Player.GetStr(a, "nation_id");
            tree["level_l"] = Math.Max(1, Player.GetInt(a, "level") - 2);
            tree["level_r"] = Player.GetInt(a, "level") + 2;
            Player.SetPath(tree, "wml.leagues", new JsonObject());
            Player.SetPath(tree, "wml.defense_team_cp_l", 0.9);
            Player.SetPath(tree, "wml.defense_team_cp_r", 1.1);
            return tree;
        }

        void WmlInit(Ctx c)
        {
            foreach (var k in new[] { "leagues", "leagues_request", "my_leagues_request", "revenge", "take_wml_power" })
                if (Player.GetPath(c.Actor, "wml." + k) == null) c.Set("wml." + k, new JsonObject());
        }

        JsonObject WmlRecord(Ctx c) => Reports("wml" + Uid(c.Actor)).FirstOrDefault(r => Player.GetStr(r, "uid") == c.Str("rec_uid")) ?? throw new RouteError("s_error_wml_record_not_exist");

        // The other players not hunted by the caller: the one nearest in level to its first target hunts that target too and asks to join
        // a league (once; not after a refusal); the strongest other attacks its defense team once, winning with more team power and taking all its shards.
        void OthersHunt(Ctx c)
        {
            string me = Uid(c.Actor);
            WmlTargets(c);
            var targets = ((Player.GetPath(c.Actor, "wml.targets") as JsonObject) ?? new JsonObject()).Select(kv => Player.GetStr(kv.Value as JsonObject, "uid")).ToHashSet();
            var first = Player.GetPath(c.Actor, "wml.targets.1") as JsonObject;
            var rest = Others().Select(a => a.Actor).Where(a => !targets.Contains(Uid(a))).ToList();
            var hunter = first == null ? null : rest.OrderBy(a => Math.Abs(Player.GetInt(a, "level") - Player.GetInt(first, "level"))).FirstOrDefault();
            if (hunter != null && Player.GetPath(hunter, "wml.asked." + me) == null && Player.GetPath(c.Actor, "wml.leagues." + Uid(hunter)) == null)
            {
                Player.SetPath(hunter, "wml.hunting", Player.GetStr(first, "uid"));
                Player.SetPath(hunter, "wml.asked." + me, true);
                var ask = League(hunter);
                ask["time"] = Player.Now();
                c.Set("wml.leagues_request." + Uid(hunter), ask);
            }
            var raider = rest.Where(a => a != hunter).OrderByDescending(CombatPower).FirstOrDefault();
            if (raider == null || Player.GetPath(raider, "wml.attacked." + me) != null) return;
            Player.SetPath(raider, "wml.attacked." + me, true);
            var defense = (Player.GetPath(c.Actor, "wml.defense_team") as JsonObject) ?? new JsonObject();
            bool won = CombatPower(raider) > TeamPower(c.Actor, defense);
            var got = new JsonObject();
            if (won)
                foreach (var kv in ((Player.GetPath(c.Actor, "wml.fragments") as JsonObject) ?? new JsonObject()).Where(kv => (int)kv.Value > 0).ToList())
                {
                    got[kv.Key] = (int)kv.Value;
                    Player.SetPath(raider, "wml.fragments." + kv.Key, Player.GetInt(raider, "wml.fragments." + kv.Key) + (int)kv.Value);
                    c.Set("wml.fragments." + kv.Key, 0);
                }
            var attacker = PvpActor(raider, "wml.team");
            Player.SetPath(attacker, "wml.team", Player.GetPath(attacker, "wml.defense_team").DeepClone());
            var rec = new JsonObject { ["uid"] = c.Player.NewUid(), ["a_uid"] = Uid(raider), ["a_name"] = Player.GetStr(raider, "name"), ["a_nation_id"] = Player.GetStr(raider, "nation_id"),
                ["a_player"] = attacker, ["b_uid"] = me, ["b_name"] = Player.GetStr(c.Actor, "name"), ["b_nation_id"] = Player.GetStr(c.Actor, "nation_id"),
                ["result"] = won ? "success" : "fail", ["fragments"] = got, ["time"] = Player.Now() };
            Reports("wml" + me).Add(rec);
            Reports("wml" + Uid(raider)).Add((JsonObject)rec.DeepClone());
        }

        static JsonObject WmlTeamOf(JsonObject target, string uid) =>
            Player.GetStr(target, "uid") == uid ? target : Player.GetPath(target, "wml.leagues." + uid) as JsonObject;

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

        // Another player's tree as the client fights it: its heroes and its defense team (else its team, else all its heroes).
        JsonObject PvpActor(JsonObject a, string teamPath)
        {
            var heroes = (JsonObject)a["hero"].DeepClone();
            var team = (Player.GetPath(a, teamPath.Replace(".team", ".defense_team")) ?? Player.GetPath(a, teamPath)) as JsonObject;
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
