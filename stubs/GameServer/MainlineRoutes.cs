// Stand-in for the game server's mainline routes: team, entering a level (unlock and stamina rules), leaving it (stars, rewards).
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
                if (c.Req["team"] is JsonObject team && team.Count > 0) c.Set("mainline.team", team);
                m_inLevel[c.Account] = id;
                return new JsonObject { ["drop_info"] = new JsonObject { ["common_drop_items"] = new JsonObject(), ["boss_drop_items"] = new JsonObject() } };
            };
            // A win costs the stamina and gives stars (3 less one per dead hero), money, actor and hero exp from the level row.
            Routes["mainline/leave"] = c =>
            {
                string id = c.Str("level_id");
                if (!m_inLevel.TryGetValue(c.Account, out string entered) || entered != id) return new JsonObject { ["repeat_request"] = true };
                m_inLevel.Remove(c.Account);
                if (c.Str("result") != "success") return new JsonObject { ["rewards"] = new JsonObject() };
                var cfg = Player.Row("levels", id);
                string path = "mainline.areas." + Player.GetStr(cfg, "area_id") + ".dungeons." + Player.GetStr(cfg, "dungeon_id") + ".levels." + id;
                int stars = Math.Max(1, 3 - c.Int("dead_count"));
                c.Spend("stamina", Player.GetInt(cfg, "need_stamina"), "s_stamina_not_enough");
                c.Set(path + ".pass", true);
                c.Set(path + ".star_level", Math.Max(stars, c.Get(path + ".star_level")));
                c.Add(path + ".pass_count", 1);
                int money = Player.GetInt(cfg, "money"), actorExp = Player.GetInt(cfg, "actor_exp"), heroExp = Player.GetInt(cfg, "hero_exp");
                c.Add("money", money);
                ActorAddExp(c, actorExp);
                var levelUp = new JsonObject();
                foreach (var kv in (c.Actor["mainline"]?["team"] as JsonObject ?? new JsonObject()).ToList())
                {
                    var h = Hero(c, kv.Key);
                    int level = Player.GetInt(h, "level"), e = Player.GetInt(h, "exp") + heroExp;
                    while (NeedExp(level) > 0 && e >= NeedExp(level)) { e -= NeedExp(level); level++; levelUp[kv.Key] = true; }
                    c.Set("hero." + kv.Key + ".level", level);
                    c.Set("hero." + kv.Key + ".exp", e);
                }
                return new JsonObject { ["rewards"] = new JsonObject { ["star_level"] = stars, ["money"] = money, ["actor_exp"] = actorExp,
                    ["drop_items"] = new JsonObject(), ["level_up_heros"] = levelUp } };
            };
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
