// Stand-in for the game server's player store: accounts, sessions, the actor property tree and the config tables it reads.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
    public class Account
    {
        public string UserName, Password, UserID, Token, LoginMode, SessionID;
        public JsonObject Actor;   // null until the player creates a role
    }

    public class Player
    {
        public static readonly HashSet<string> NoSessionRoutes = new HashSet<string> {
            "quavenorUserMgr/login", "quavenorUserMgr/register", "userMgr/enterWorld", "logMgr/writeClientLog",
            "globalDataMgr/getAllDataList", "userMgr/getRandomActorName", "nationMgr/isCanEnterNation", "userMgr/newRole" };

        public readonly List<Account> Accounts = new List<Account>();
        public Account Current;
        public string ConfigDir;
        public int NextUid = 1000;
        readonly Dictionary<string, JsonObject> m_tables = new Dictionary<string, JsonObject>();

        public Player(string configDir) { ConfigDir = configDir; }

        public string NewUid() => (++NextUid).ToString();
        public static string Now() => DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

        public Account ByName(string name) => Accounts.FirstOrDefault(a => a.UserName == name);
        public Account ByUserID(string id) => Accounts.FirstOrDefault(a => a.UserID == id);
        public Account BySession(string s) => string.IsNullOrEmpty(s) ? null : Accounts.FirstOrDefault(a => a.SessionID == s);

        public Account AddAccount(string userName, string password, string loginMode = "sy", bool withActor = false)
        {
            var a = new Account { UserName = userName, Password = password, LoginMode = loginMode, UserID = NewUid(), Token = Guid.NewGuid().ToString("N") };
            Accounts.Add(a);
            if (withActor) a.Actor = NewActor(userName, "1", "1");
            return a;
        }

        // A tester (is_tester opens the test panel) at the top of actor_grow with the nobility that TWM needs, its first hero in its arena team,
        // and hero 125, which the skill test controller takes from the main actor.
        public Account AddTester(string userName, string password)
        {
            var a = AddAccount(userName, password, "sy", true);
            a.Actor["is_tester"] = true;
            a.Actor["level"] = TopLevel();
            a.Actor["stamina"] = GetInt(Row("actor_grow", TopLevel().ToString()), "max_stamina", 100);
            a.Actor["arena"]["nobility"] = GetInt(Table("misc"), "twm_need_nobility", 1);
            foreach (var h in ((JsonObject)a.Actor["hero"]).Take(1)) a.Actor["arena"]["team"][h.Key] = new JsonObject();
            if (Row("object", "125") != null) { var h = NewHero(NewUid(), "125"); a.Actor["hero"][GetStr(h, "uid")] = h; }
            return a;
        }

        // The last level of actor_grow.
        public int TopLevel() => (Table("actor_grow") ?? new JsonObject()).Select(kv => GetInt(kv.Value as JsonObject, "level")).DefaultIfEmpty(1).Max();

        // Config table <ConfigDir>/<name>.json ({rowId: row}), the same files the client reads; null when absent.
        public JsonObject Table(string name)
        {
            if (!m_tables.TryGetValue(name, out JsonObject t))
            {
                string f = ConfigDir == null ? null : Path.Combine(ConfigDir, name + ".json");
                t = f != null && File.Exists(f) ? JsonNode.Parse(File.ReadAllText(f)) as JsonObject : null;
                m_tables[name] = t;
            }
            return t;
        }

        public JsonObject Row(string table, string id) => Table(table)?[id ?? ""] as JsonObject;

        // The starting actor: what the client reads from the main actor's properties when entering the city.
        public JsonObject NewActor(string name, string nationId, string mainlandId)
        {
            var grow = Row("actor_grow", "1");
            var a = new JsonObject
            {
                ["uid"] = NewUid(), ["id"] = "main_actor", ["name"] = name, ["level"] = 1, ["exp"] = 0,
                ["money"] = 10000, ["diamond"] = 500, ["honor"] = 0, ["stamina"] = GetInt(grow, "max_stamina", 100), ["energy"] = 50,
                ["skill_points"] = 10, ["max_skill_points"] = 10, ["wml_power"] = 0, ["vip_level"] = 0, ["mail_count"] = 0, ["is_tester"] = false,
                ["nation_id"] = nationId, ["mainland_id"] = mainlandId, ["create_time"] = Now(),
                ["hero"] = new JsonObject(), ["items"] = new JsonObject(),
                ["vip"] = new JsonObject { ["package"] = new JsonObject() }, ["recharge_diamond"] = 0, ["arena"] = new JsonObject { ["nobility"] = 1, ["rank"] = -1, ["team"] = new JsonObject(), ["challenge_times"] = GetInt(Row("nobility", "1"), "max_challenge_times"), ["match_times"] = GetInt(Table("misc"), "max_match_times"), ["stars"] = 0, ["stars_weekly"] = 0, ["consec_wins"] = 0, ["hero_cd"] = new JsonObject() },
                ["twm"] = new JsonObject { ["team"] = new JsonObject(), ["challenge_cd"] = "2000-01-01 00:00:00" }, ["wml"] = new JsonObject(), ["mainline"] = new JsonObject { ["team"] = new JsonObject() },
                ["explore"] = new JsonObject(), ["cave"] = new JsonObject(), ["chat"] = new JsonObject(), ["guide"] = new JsonObject(),
                ["tasks"] = new JsonObject(), ["signin"] = new JsonObject(), ["friend"] = new JsonObject(), ["blood_battle"] = new JsonObject { ["current_challenge_level"] = 1, ["team"] = new JsonObject(), ["hero_state"] = new JsonObject(), ["hired_friends"] = new JsonObject(), ["reset_times"] = GetInt(Table("misc"), "blood_battle_max_reset_times") },
                ["property_cd"] = new JsonObject(), ["lottery"] = new JsonObject { ["money"] = new JsonObject { ["free_times"] = GetInt(Table("misc"), "max_lottery_money_free_times"), ["free_lottery_time"] = "2000-01-01 00:00:00" }, ["diamond"] = new JsonObject { ["times"] = 0, ["free_lottery_time"] = "2000-01-01 00:00:00" } }, ["shop"] = new JsonObject(),
            };
            // One starting hero: the first open main-actor hero of the "object" table when the tables are given.
            var first = Table("object")?.FirstOrDefault(kv => kv.Value is JsonObject o && IsTrue(o["main_actor"])
                && GetStr(o, "type") == "hero" && GetStr(o, "open") != "false" && GetStr(o, "open") != "0");
            if (first?.Value != null) { var h = NewHero(NewUid(), first.Value.Key); ((JsonObject)a["hero"])[GetStr(h, "uid")] = h; }
            return a;
        }

        // A new hero: skills from its object row's "skill" list (ids or {id: ...}), usable when they need no activation points.
        public JsonObject NewHero(string uid, string heroId)
        {
            var skills = new JsonObject();
            JsonNode list = Row("object", heroId)?["skill"];
            var ids = list is JsonArray arr ? arr.Select(n => n?.ToString()) : list is JsonObject o ? o.Select(kv => kv.Key) : Enumerable.Empty<string>();
            foreach (var id in ids.Where(i => Row("skill", i) != null).Distinct())
            {
                var cfg = Row("skill", id);
                bool usable = GetInt(cfg, "activate_need_point") == 0 && GetInt(cfg, "activate_level") <= 1;
                skills[id] = new JsonObject { ["id"] = id, ["level"] = Math.Max(1, GetInt(cfg, "init_skill_level")), ["usable"] = usable, ["activate_skill_point"] = 0 };
            }
            return new JsonObject { ["uid"] = uid, ["id"] = heroId, ["level"] = 1, ["exp"] = 0, ["quality"] = 1, ["sub_quality"] = 0,
                ["skill"] = skills, ["soul_equips"] = SoulEquips(heroId, 1) };
        }

        // The hero's soul equips (object row soul_equip_ids) that its level has opened: {id: {id, activate, star_level, equips}}.
        public JsonObject SoulEquips(string heroId, int level)
        {
            var r = new JsonObject();
            foreach (var id in (Row("object", heroId)?["soul_equip_ids"] as JsonArray ?? new JsonArray()).Select(n => n?.ToString()))
                if (Row("soul_equip", id) != null && GetInt(Row("soul_equip", id), "activate_level") <= level)
                    r[id] = new JsonObject { ["id"] = id, ["activate"] = true, ["star_level"] = 0, ["equips"] = new JsonObject() };
            return r;
        }

        // Dot-path access with the client's ChangeSet semantics (JsonTree.SetObject / Remove).
        public static JsonNode GetPath(JsonObject root, string path)
        {
            JsonNode n = root;
            foreach (var k in path.Split('.'))
            {
                n = n is JsonArray a ? (int.TryParse(k, out int i) && i >= 0 && i < a.Count ? a[i] : null) : (n as JsonObject)?[k];
                if (n == null) return null;
            }
            return n;
        }

        public static void SetPath(JsonObject root, string path, JsonNode value)
        {
            string[] p = path.Split('.');
            JsonObject o = root;
            for (int i = 0; i < p.Length - 1; i++)
            {
                if (o[p[i]] == null) o[p[i]] = new JsonObject();
                o = o[p[i]] as JsonObject;
                if (o == null) return;
            }
            if (value == null) o.Remove(p[p.Length - 1]); else o[p[p.Length - 1]] = value;
        }

        public static int GetInt(JsonObject root, string path, int def = 0)
        {
            var n = root == null ? null : GetPath(root, path);
            return n != null && double.TryParse(n.ToString(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double v) ? (int)v : def;
        }

        public static bool IsTrue(JsonNode n) => n?.ToString() is "true" or "True" or "1";

        public static string GetStr(JsonObject root, string path) => root == null ? "" : GetPath(root, path)?.ToString() ?? "";

        // Items are {uid: {uid, id, count}}; one id may span several entries.
        public static int ItemCount(JsonObject actor, string id) =>
            ((JsonObject)actor["items"]).Sum(kv => GetStr(kv.Value as JsonObject, "id") == id ? GetInt(kv.Value as JsonObject, "count") : 0);

        // Takes count of item id from the entries (refusing with the client's key when short); records the change.
        public static void TakeItem(Ctx c, string id, int count, string error = "s_not_enough_items")
        {
            if (count <= 0) return;
            if (ItemCount(c.Actor, id) < count) throw new RouteError(error);
            foreach (var kv in ((JsonObject)c.Actor["items"]).ToList())
            {
                var it = kv.Value as JsonObject;
                if (count == 0 || GetStr(it, "id") != id) continue;
                int n = Math.Min(count, GetInt(it, "count"));
                count -= n;
                if (GetInt(it, "count") == n) c.Set("items." + kv.Key, null); else c.Set("items." + kv.Key + ".count", GetInt(it, "count") - n);
            }
        }

        public static void GiveItem(Ctx c, string id, int count)
        {
            var it = ((JsonObject)c.Actor["items"]).Select(kv => kv.Value as JsonObject).FirstOrDefault(o => GetStr(o, "id") == id);
            if (it != null) { c.Set("items." + GetStr(it, "uid") + ".count", GetInt(it, "count") + count); return; }
            string uid = c.Player.NewUid();
            c.Set("items." + uid, new JsonObject { ["uid"] = uid, ["id"] = id, ["count"] = count });
        }
    }
}
