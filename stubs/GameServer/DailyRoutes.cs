// Stand-in for the game server's daily-play routes: sign-in, daily tasks and achievements, handbook exchange (rules from the config tables).
using System;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
    public partial class Server
    {
        void AddDailyRoutes()
        {
            // The actor's tasks come from the task_type table: one entry per type, at its first task, counted again each day.
            foreach (var route in new[] { "userMgr/enterWorld", "userMgr/newRole" })
            {
                var enter = Routes[route];
                Routes[route] = c =>
                {
                    var r = enter(c);
                    var a = Player.Current?.Actor;
                    if (a != null) { DailyTasks(a); r["tasks"] = a["tasks"].DeepClone(); }
                    return r;
                };
            }
            // A skill upgrade counts toward the daily skill task.
            if (Routes.TryGetValue("skill/upgradeSkill", out var upgrade))
                Routes["skill/upgradeSkill"] = c => { var r = upgrade(c); DailyProgress(c, "1101", 1); return r; };
            // Normal sign-in once per 24 hours (signin_list row begin_id + count - 1); after it, a VIP sign-in
            // the same day when vip_level reaches the row's vip. Otherwise refused.
            Routes["signin/signin"] = c =>
            {
                DateTime now = DateTime.Now, last = DailyTime(c, "signin.signin_time"), vipLast = DailyTime(c, "signin.vip_signin_time");
                var month = Player.Row("signin", now.Year + "_" + now.Month) ?? throw new RouteError("s_error_signin_not_open");
                bool sameMonth = last.Year == now.Year && last.Month == now.Month;
                if ((now - last).TotalHours >= 24)
                {
                    int count = (sameMonth ? c.Get("signin.signin_count") : 0) + 1;
                    int consec = sameMonth && (now - last).TotalHours < 48 ? c.Get("signin.consec_signin_count") + 1 : 1;
                    var row = Player.Row("signin_list", (Player.GetInt(month, "begin_id") + count - 1).ToString());
                    c.Set("signin.signin_time", Player.Now());
                    c.Set("signin.signin_count", count);
                    c.Set("signin.consec_signin_count", consec);
                    DailyProgress(c, "1102", 1);
                    DailyProgress(c, "2101", 1);
                    return new JsonObject { ["normal"] = DailySignInReward(c, row) };
                }
                var today = Player.Row("signin_list", (Player.GetInt(month, "begin_id") + c.Get("signin.signin_count") - 1).ToString());
                int vip = Player.GetInt(today, "vip");
                if (vip <= 0 || c.Get("vip_level") < vip || (now - vipLast).TotalHours <= 24) throw new RouteError("s_error_had_signin_today");
                c.Set("signin.vip_signin_time", Player.Now());
                return new JsonObject { ["vip"] = DailySignInReward(c, today) };
            };
            // Three consecutive days give the month's consec_rewards and start the count again.
            Routes["signin/getConsecSigninRewards"] = c =>
            {
                if (c.Get("signin.consec_signin_count") < 3) throw new RouteError("s_error_consec_signin_count_no_enough");
                var items = Player.Row("signin", DateTime.Now.Year + "_" + DateTime.Now.Month)?["consec_rewards"] as JsonObject ?? new JsonObject();
                foreach (var kv in items) Player.GiveItem(c, kv.Key, Player.GetInt(items, kv.Key));
                c.Set("signin.consec_signin_count", 0);
                return new JsonObject { ["items"] = items.DeepClone() };
            };
            // Reward of the type's current task when its value reaches target_value; a task with next_task goes on to it, else it is over.
            Routes["task/takeReward"] = c =>
            {
                string type = c.Str("task_type");
                var t = c.Actor["tasks"]?[type] as JsonObject ?? throw new RouteError("s_error_task_not_exist");
                var cfg = Player.Row("task", Player.GetStr(t, "cur_task")) ?? throw new RouteError("s_error_task_not_exist");
                if (Player.GetStr(t, "status") != "open") throw new RouteError("s_error_task_reward_taken");
                if (Player.GetInt(cfg, "open_level") > c.Get("level")) throw new RouteError("s_error_task_level_not_enough");
                if (Player.GetInt(t, "value") < Player.GetInt(cfg, "target_value")) throw new RouteError("s_error_task_not_finish");
                DailyGive(c, cfg, "");
                string next = Player.GetStr(cfg, "next_task");
                if (next != "" && Player.Row("task", next) != null) c.Set("tasks." + type + ".cur_task", next);
                else c.Set("tasks." + type + ".status", "over");
                return null;
            };
            // Box box_type of a handbook: needs box_<n>_need_kinds kinds of its findings, and takes one of each of those kinds.
            Routes["hand_book/exchange"] = c =>
            {
                var hb = Player.Row("hand_book", c.Str("hand_book_id")) ?? throw new RouteError("s_error_hand_book_not_exist");
                string box = "box_" + c.Str("box_type") + "_";
                int need = Player.GetInt(hb, box + "need_kinds");
                if (need <= 0) throw new RouteError("s_error_hand_book_not_exist");
                var kinds = ((JsonObject)c.Actor["items"]).Select(kv => kv.Value as JsonObject)
                    .Where(o => Player.GetInt(o, "count") > 0 && Player.GetStr(Player.Row("item", Player.GetStr(o, "id")), "hand_book_id") == c.Str("hand_book_id")
                        && Player.GetInt(Player.Row("item", Player.GetStr(o, "id")), "type") == 6)
                    .Select(o => Player.GetStr(o, "id")).Distinct().ToList();
                if (kinds.Count < need) throw new RouteError("s_error_findings_not_enough");
                foreach (var id in kinds.Take(need)) Player.TakeItem(c, id, 1);
                return new JsonObject { ["rewards"] = DailyGive(c, hb, box) };
            };
        }

        static DateTime DailyTime(Ctx c, string path) =>
            DateTime.TryParseExact(Player.GetStr(c.Actor, path), "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out var t) ? t : DateTime.MinValue;

        // The sign-in row's reward ([item, count]) as the client lists it: {items: {id: count}}.
        static JsonObject DailySignInReward(Ctx c, JsonObject row)
        {
            var r = row?["rewards"] as JsonArray;
            if (r == null || r.Count < 2) return new JsonObject();
            string id = r[0].ToString();
            int n = int.Parse(r[1].ToString());
            Player.GiveItem(c, id, n);
            return new JsonObject { ["items"] = new JsonObject { [id] = n } };
        }

        // Gives <prefix>money/diamond/exp/honor/energy/stamina/e_medal and <prefix>item_list [id, count, ...]; returns them unprefixed.
        JsonObject DailyGive(Ctx c, JsonObject cfg, string prefix)
        {
            var got = new JsonObject();
            foreach (var k in new[] { "money", "diamond", "honor", "energy", "stamina", "e_medal", "exp" })
            {
                int n = Player.GetInt(cfg, prefix + k);
                if (n == 0) continue;
                got[k] = n;
                if (k == "exp") ActorAddExp(c, n); else c.Add(k, n);
            }
            if (cfg[prefix + "item_list"] is JsonArray list)
            {
                for (int i = 0; i + 1 < list.Count; i += 2) Player.GiveItem(c, list[i].ToString(), int.Parse(list[i + 1].ToString()));
                got["item_list"] = list.DeepClone();
            }
            return got;
        }

        // Actor exp (every route that gives it): levels up by actor_grow[level].need_exp while a next level row exists;
        // each level gained gives the stamina_recover of the level left.
        void ActorAddExp(Ctx c, int n)
        {
            int level = c.Get("level"), exp = c.Get("exp") + n, stamina = 0;
            for (int need; (need = Player.GetInt(Player.Row("actor_grow", level.ToString()), "need_exp")) > 0 && exp >= need
                && Player.Row("actor_grow", (level + 1).ToString()) != null; level++) { exp -= need; stamina += Player.GetInt(Player.Row("actor_grow", level.ToString()), "stamina_recover"); }
            c.Set("exp", exp);
            if (level == c.Get("level")) return;
            c.Add("stamina", stamina);
            c.Set("level", level);
            foreach (var kv in c.Actor["tasks"] as JsonObject ?? new JsonObject())
                if (Player.GetStr(Player.Row("task_type", kv.Key), "value_of") == "level") c.Set("tasks." + kv.Key + ".value", level);
        }

        // Adds to the value of an open task of the type.
        static void DailyProgress(Ctx c, string type, int n)
        {
            var t = c.Actor["tasks"]?[type] as JsonObject;
            if (t != null && Player.GetStr(t, "status") == "open") c.Set("tasks." + type + ".value", Player.GetInt(t, "value") + n);
        }

        // Missing task types are added at their first task; daily ones (category 1) start again on a new day.
        void DailyTasks(JsonObject a)
        {
            if (a["tasks"] is not JsonObject tasks) a["tasks"] = tasks = new JsonObject();
            string today = DateTime.Now.ToString("yyyy-MM-dd");
            foreach (var kv in Player.Table("task_type") ?? new JsonObject())
            {
                var cfg = kv.Value as JsonObject;
                var t = tasks[kv.Key] as JsonObject;
                bool daily = Player.GetInt(cfg, "category") == 1;
                if (t != null && (!daily || Player.GetStr(t, "day") == today)) continue;
                tasks[kv.Key] = new JsonObject { ["type"] = kv.Key, ["cur_task"] = Player.GetStr(cfg, "first_task"), ["value"] = 0, ["status"] = "open",
                    ["avail_times"] = Player.GetInt(cfg, "max_avail_times"), ["day"] = today };
            }
            // A task counting an actor property (task_type value_of) shows that property.
            foreach (var kv in tasks)
                if (Player.GetStr(Player.Row("task_type", kv.Key), "value_of") is var of && of != "") ((JsonObject)kv.Value)["value"] = Player.GetInt(a, of);
        }
    }
}
