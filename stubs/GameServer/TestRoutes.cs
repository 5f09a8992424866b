// Stand-in for the game server's developer command route /test/execCmd (the test panel): each named command changes the player's state.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
    public partial class Server
    {
        void AddTestRoutes()
        {
            Routes["test/execCmd"] = c =>
            {
                var heros = ((JsonObject)c.Actor["hero"]).Select(kv => kv.Key).ToList();
                switch (c.Str("name"))
                {
                    case "activateAllHeros":
                        foreach (var kv in Player.Table("object") ?? new JsonObject())
                            if (Player.GetStr(kv.Value as JsonObject, "type") == "hero" && Player.IsTrue(kv.Value["main_actor"])
                                && !((JsonObject)c.Actor["hero"]).Any(h => Player.GetStr(h.Value as JsonObject, "id") == kv.Key))
                            {
                                var h = Player.NewHero(c.Player.NewUid(), kv.Key);
                                c.Set("hero." + Player.GetStr(h, "uid"), h);
                            }
                        break;
                    case "setHeroLevel":
                        if (c.Int("level") < 1) throw new RouteError("s_error_param");
                        foreach (var u in heros) { c.Set("hero." + u + ".level", c.Int("level")); c.Set("hero." + u + ".exp", 0); }
                        break;
                    case "setHeroQuality":
                        foreach (var u in heros) { c.Set("hero." + u + ".quality", c.Int("quality")); c.Set("hero." + u + ".sub_quality", c.Int("sub_quality")); }
                        break;
                    case "activateAllSoulEquips":
                        foreach (var u in heros)
                            foreach (var id in (Player.Row("object", Player.GetStr(c.Actor, "hero." + u + ".id"))?["soul_equip_ids"] as JsonArray ?? new JsonArray()).Select(n => n?.ToString()))
                                c.Set("hero." + u + ".soul_equips." + id, new JsonObject { ["id"] = id, ["activate"] = true, ["star_level"] = Math.Min(c.Int("star_level"), (Player.Row("soul_equip", id)?["star_level_ids"] as JsonArray)?.Count ?? 0), ["equips"] = new JsonObject() });
                        break;
                    case "activateAllSkills":
                        foreach (var u in heros)
                            foreach (var s in ((c.Actor["hero"][u]["skill"] as JsonObject) ?? new JsonObject()).Select(kv => kv.Key).ToList())
                            { c.Set("hero." + u + ".skill." + s + ".usable", true); c.Set("hero." + u + ".skill." + s + ".level", Math.Max(1, c.Int("level"))); }
                        break;
                    case "addItem":
                        if (Player.Row("item", c.Str("id")) == null || c.Int("count") <= 0) throw new RouteError("s_error_param");
                        Player.GiveItem(c, c.Str("id"), c.Int("count"));
                        break;
                    case "activateAllMainline":
                        foreach (var kv in Player.Table("levels") ?? new JsonObject())
                        {
                            string path = "mainline.areas." + Player.GetStr(kv.Value as JsonObject, "area_id") + ".dungeons." + Player.GetStr(kv.Value as JsonObject, "dungeon_id") + ".levels." + kv.Key;
                            c.Set(path + ".pass", true);
                            c.Set(path + ".star_level", 3);
                        }
                        break;
                    case "resetAllTreasureLevel":
                        foreach (var d in Player.Table("dungeons") ?? new JsonObject())
                            foreach (var id in (d.Value?["treasure_level_ids"] as JsonArray ?? new JsonArray()).Select(n => n?.ToString()))
                            {
                                var cfg = Player.Row("levels", id);
                                string path = "mainline.areas." + Player.GetStr(cfg, "area_id") + ".dungeons." + Player.GetStr(cfg, "dungeon_id") + ".levels." + id;
                                if (Player.GetPath(c.Actor, path) != null) c.Set(path, null);
                            }
                        break;
                    case "forceAddFriend":
                        foreach (var o in Player.Accounts.Where(a => a.Actor != null && a.Actor != c.Actor).Select(a => a.Actor))
                        {
                            c.Set("friend.friends." + Uid(o), Info(o));
                            SetOn(c, o, "friend.friends." + Uid(c.Actor), Info(c.Actor));
                        }
                        break;
                    case "setBloodBattleCondition":
                        foreach (var kv in (c.Req["ps"] as JsonObject ?? new JsonObject()).ToList()) c.Set("blood_battle." + kv.Key, kv.Value);
                        break;
                    case "delActor":
                        c.Account.Actor = null;
                        c.ChangeSet.Clear();
                        break;
                    case "rebindActorUID":
                        {
                            var other = Player.Accounts.FirstOrDefault(a => a != c.Account && a.Actor != null && Player.GetStr(a.Actor, "name") == c.Str("actor_name"))
                                ?? throw new RouteError("s_error_actor_not_found");
                            (c.Account.Actor, other.Actor) = (other.Actor, c.Account.Actor);
                            c.ChangeSet.Clear();
                            break;
                        }
                    default:
                        throw new RouteError("s_error_param");
                }
                return null;
            };
        }
    }
}
