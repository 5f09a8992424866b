// Stand-in for the game server's start routes: accounts, enter world, new role, global data, sync, client log.
using System;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
    public partial class Server
    {
        static readonly string[] s_names = { "Aldric", "Brenna", "Corvin", "Daela", "Edric", "Fenna", "Garrick", "Helia" };
        int m_nameSeq;

        void AddLoginRoutes()
        {
            Routes["quavenorUserMgr/login"] = c =>
            {
                if (c.Str("username") == "") throw new RouteError("s_username_can_not_empty");
                var a = Player.ByName(c.Str("username"));
                if (a == null) throw new RouteError("s_error_user_not_exist");
                if (a.Password != c.Str("password")) throw new RouteError("s_error_wrong_password");
                a.Token = Guid.NewGuid().ToString("N");
                return new JsonObject { ["userID"] = a.UserID, ["token"] = a.Token };
            };
            // login_mode "guest": the server makes the name and password and returns them; "sy": the player's own.
            Routes["quavenorUserMgr/register"] = c =>
            {
                string mode = c.Str("login_mode"), name = c.Str("username"), pw = c.Str("password");
                if (mode == "guest") { name = "guest" + Player.NewUid(); pw = Guid.NewGuid().ToString("N").Substring(0, 8); }
                else if (name == "" || pw == "") throw new RouteError(name == "" ? "s_username_can_not_empty" : "s_password_can_not_empty");
                else if (Player.ByName(name) != null) throw new RouteError("s_error_user_exists");
                var a = Player.AddAccount(name, pw, mode);
                return new JsonObject { ["userID"] = a.UserID, ["token"] = a.Token, ["username"] = name, ["password"] = pw };
            };
            // Reply = the actor tree plus session_id, node_id, login_time; uid "" sends the client to the new-player path.
            Routes["userMgr/enterWorld"] = c =>
            {
                string userID = c.Str("userID");
                var a = Player.ByUserID(userID);
                if (a == null) { a = new Account { UserID = userID, UserName = c.Str("user_name"), Token = c.Str("token"), LoginMode = c.Str("login_platform_id") }; Player.Accounts.Add(a); }
                else if (a.Token != c.Str("token")) throw new RouteError("s_error_session_expired");
                a.SessionID = Guid.NewGuid().ToString("N");
                Player.Current = a;
                return Enter(a);
            };
            Routes["userMgr/getRandomActorName"] = c => new JsonObject { ["name"] = s_names[m_nameSeq++ % s_names.Length] + Player.NextUid % 1000 };
            Routes["nationMgr/isCanEnterNation"] = c =>
            {
                if (Nations().All(n => n["nation_id"].ToString() != c.Str("nation_id"))) throw new RouteError("s_error_nation_not_open");
                return null;
            };
            Routes["userMgr/newRole"] = c =>
            {
                var a = Player.ByUserID(c.Str("userID")) ?? throw new RouteError("s_error_session_expired");
                if (a.Actor != null) throw new RouteError("s_error_role_exists");
                if (c.Str("name").Trim() == "") throw new RouteError("s_error_name_empty");
                if (Player.Accounts.Any(o => o.Actor != null && Player.GetStr(o.Actor, "name") == c.Str("name"))) throw new RouteError("s_error_name_exists");
                a.Actor = Player.NewActor(c.Str("name"), c.Str("nation_id"), c.Str("mainland_id"));
                if (a.SessionID == null) a.SessionID = Guid.NewGuid().ToString("N");
                Player.Current = a;
                return Enter(a);
            };
            // data_type "global": nations (and other world records); "actor": records owned by the actor (none kept).
            Routes["globalDataMgr/getAllDataList"] = c =>
            {
                var data = new JsonObject();
                if (c.Str("data_type") == "global") data["nation"] = new JsonArray(Nations().Select(n => (JsonNode)n).ToArray());
                return new JsonObject { ["data"] = data };
            };
            Routes["globalDataMgr/syncAllDataList"] = c => new JsonObject { ["data"] = new JsonObject() };
            Routes["sync/quickSync"] = c => new JsonObject { ["sync"] = new JsonObject() };
            Routes["sync/slowSync"] = c => new JsonObject { ["server_time"] = Player.Now(), ["server_utc_offset"] = (int)TimeZoneInfo.Local.GetUtcOffset(DateTime.Now).TotalSeconds, ["sync"] = new JsonObject() };
            Routes["sync/syncActorData"] = c => new JsonObject { ["actor_data"] = c.Actor?.DeepClone(), ["server_time"] = Player.Now() };
            // Restores stamina (and energy when actor_grow has max_energy) one point per <prop>_cd seconds up to max_<prop>.
            Routes["property_cd/sync"] = c =>
            {
                var grow = Player.Row("actor_grow", c.Get("level").ToString());
                foreach (var prop in new[] { "stamina", "energy" })
                {
                    int max = Player.GetInt(grow, "max_" + prop, prop == "stamina" ? 100 : 0), cd = Player.GetInt(grow, prop + "_cd", 360), cur = c.Get(prop);
                    if (max <= 0 || cd <= 0) continue;
                    // A full property starts a new timer at the sync that sees it below max.
                    DateTime now = DateTime.Now, since = !Player.IsTrue(Player.GetPath(c.Actor, "property_cd." + prop + ".full_state"))
                        && DateTime.TryParse(Player.GetStr(c.Actor, "property_cd." + prop + ".restore_time"), out DateTime t) ? t : now;
                    int n = cur >= max ? 0 : Math.Min(max - cur, (int)((now - since).TotalSeconds / cd));
                    if (n > 0) c.Set(prop, cur + n);
                    var restore = cur + n >= max ? now : since.AddSeconds(n * cd);
                    c.Set("property_cd." + prop, new JsonObject { ["property"] = prop, ["max_value"] = max, ["cd"] = cd,
                        ["restore_time"] = restore.ToString("yyyy-MM-dd HH:mm:ss"), ["full_state"] = cur + n >= max });
                }
                return new JsonObject { ["server_time"] = Player.Now() };
            };
            Routes["guide/setFinishFlag"] = c => { c.Set("guide." + c.Str("type_id"), true); return null; };
            Routes["logMgr/writeClientLog"] = c => { Log("client log [" + c.Str("type") + "] " + c.Str("log")); return null; };
        }

        JsonObject Enter(Account a)
        {
            var r = a.Actor == null ? new JsonObject { ["uid"] = "" } : (JsonObject)a.Actor.DeepClone();
            r["session_id"] = a.SessionID;
            r["node_id"] = "1";
            r["login_time"] = Player.Now();
            return r;
        }

        // Nation records from the "nation" table (rows {name, nation_power, ...}), or one open nation without tables.
        JsonObject[] Nations()
        {
            var t = Player.Table("nation");
            if (t == null) return new[] { Nation("1", "1", "s_nation_1", 0) };
            return t.Where(kv => kv.Value is JsonObject).Select(kv => Nation(kv.Key, Player.GetStr((JsonObject)kv.Value, "mainland_id") is var m && m != "" ? m : "1",
                Player.GetStr((JsonObject)kv.Value, "name"), Player.GetInt((JsonObject)kv.Value, "nation_power"))).ToArray();
        }

        static JsonObject Nation(string id, string mainland, string name, int power) => new JsonObject
        {
            ["uid"] = id, ["version"] = 1, ["nation_id"] = id, ["mainland_id"] = mainland, ["name"] = name, ["is_open"] = true,
            ["open_time"] = "2000-01-01 00:00:00", ["pre_show_time"] = "2000-01-01 00:00:00", ["status"] = "open", ["order"] = int.TryParse(id, out int o) ? o : 0,
            ["level"] = 1, ["nation_power"] = power, ["icon"] = "", ["border"] = "", ["font_color"] = "", ["king_name"] = "",
        };
    }
}
