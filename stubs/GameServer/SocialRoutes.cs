// Stand-in for the game server's social routes: friends (with a few generated players who answer at the sync), chat, mail, nation strength and corps.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
    public partial class Server
    {
        static readonly string[] s_otherPlayers = { "Roderick", "Isolde", "Tamsin", "Bertram", "Wilhelmina", "Osric" };
        static readonly string[] s_friendLists = { "friends", "requests", "my_requests", "hire_hero_list", "give_stamina_list", "refused" };
        readonly HashSet<string> m_online = new HashSet<string>();          // generated players who answer (actor uids)
        readonly Dictionary<string, HashSet<string>> m_pending = new Dictionary<string, HashSet<string>>(); // paths other players changed, per actor uid
        readonly List<JsonObject> m_chat = new List<JsonObject>();
        readonly Dictionary<string, int> m_chatSeen = new Dictionary<string, int>();
        readonly Dictionary<string, List<JsonObject>> m_mails = new Dictionary<string, List<JsonObject>>();

        void AddSocialRoutes()
        {
            // Every actor carries the friend lists the client reads (an absent list would be null there).
            foreach (var r in new[] { "userMgr/enterWorld", "userMgr/newRole" })
            {
                var inner = Routes[r];
                Routes[r] = c =>
                {
                    var a = Player.ByUserID(c.Str("userID"));
                    if (a?.Actor != null) SocialInit(a.Actor);
                    var reply = inner(c);
                    if (reply != null && Player.GetStr(reply, "uid") != "") { SocialInit(reply); SocialInit(Player.Current.Actor); }
                    return reply;
                };
            }
            var quick = Routes["sync/quickSync"];
            Routes["sync/quickSync"] = c =>
            {
                var reply = quick(c) ?? new JsonObject();
                if (c.Actor == null) return reply;
                SocialInit(c.Actor);
                if (m_pending.TryGetValue(Uid(c.Actor), out var paths)) { foreach (var p in paths) c.Set(p, Player.GetPath(c.Actor, p)); paths.Clear(); }
                OthersAnswer(c);
                if (Player.GetStr(c.Actor, "chat.free_times_date") != Today())
                {
                    c.Set("chat.world_chat_free_times", Misc("world_chat_free_times"));
                    c.Set("chat.free_times_date", Today());
                }
                DeliverSystemMails(c);
                var sync = reply["sync"] as JsonObject ?? new JsonObject();
                sync["chat"] = ChatFor(c.Actor);
                reply["sync"] = sync;
                return reply;
            };

            // ---- friends ----
            Routes["friend/searchFriend"] = c =>
            {
                Others();
                string key = c.Str("name");
                var a = Player.Accounts.FirstOrDefault(o => o.Actor != null && o.Actor != c.Actor && (Player.GetStr(o.Actor, "name") == key || Uid(o.Actor) == key));
                return a == null ? new JsonObject() : new JsonObject { ["info"] = Info(a.Actor) };
            };
            Routes["friend/requestAddFriend"] = c =>
            {
                var o = Other(c);
                string me = Uid(c.Actor), uid = Uid(o);
                if (Player.GetPath(c.Actor, "friend.friends." + uid) != null) throw new RouteError("s_error_is_your_friend");
                if (Count(c.Actor, "friends") + Count(c.Actor, "my_requests") >= MaxFriends(c.Actor)) throw new RouteError("s_error_request_friend_count_is_max");
                if (Count(o, "friends") >= MaxFriends(o)) throw new RouteError("s_error_friend_count_is_max");
                c.Set("friend.my_requests." + uid, Info(o));
                SetOn(c, o, "friend.requests." + me, Info(c.Actor));
                SetOn(c, o, "friend.refused." + me, null);
                return null;
            };
            Routes["friend/cancelRequestAddFriend"] = c =>
            {
                var o = Other(c);
                c.Set("friend.my_requests." + Uid(o), null);
                SetOn(c, o, "friend.requests." + Uid(c.Actor), null);
                return null;
            };
            Routes["friend/agreeAddFriend"] = c =>
            {
                var o = Other(c);
                if (Player.GetPath(c.Actor, "friend.requests." + Uid(o)) == null) throw new RouteError("s_error_friend_request_not_exist");
                if (Count(c.Actor, "friends") >= MaxFriends(c.Actor)) throw new RouteError("s_error_friend_count_is_max");
                MakeFriends(c, c.Actor, o);
                return null;
            };
            Routes["friend/refuseAddFriend"] = c => { Refuse(c, Other(c)); return null; };
            Routes["friend/clearAllAddFriendRequest"] = c =>
            {
                foreach (var uid in Keys(c.Actor, "requests")) { var o = ActorByUid(uid); if (o != null) Refuse(c, o); else c.Set("friend.requests." + uid, null); }
                return null;
            };
            Routes["friend/delFriend"] = c =>
            {
                var o = Other(c);
                if (Player.GetPath(c.Actor, "friend.friends." + Uid(o)) == null) throw new RouteError("s_error_not_your_friend");
                c.Set("friend.friends." + Uid(o), null);
                SetOn(c, o, "friend.friends." + Uid(c.Actor), null);
                return null;
            };
            Routes["friend/giveStamina"] = c =>
            {
                var o = Other(c);
                if (Player.GetPath(c.Actor, "friend.friends." + Uid(o)) == null) throw new RouteError("s_error_not_your_friend");
                if (!GiveStamina(c, c.Actor, o)) throw new RouteError("s_error_give_stamina_tomorrow");
                return null;
            };
            Routes["friend/giveAllStamina"] = c =>
            {
                if (c.Get("vip_level") < Misc("friend_give_all_stamina_vip_level")) throw new RouteError("s_error_vip_level_not_enough");
                int n = Keys(c.Actor, "friends").Select(ActorByUid).Count(o => o != null && GiveStamina(c, c.Actor, o));
                return new JsonObject { ["count"] = n };
            };
            Routes["friend/takeStamina"] = c =>
            {
                var o = Other(c);
                if (Player.GetInt(c.Actor, "friend.friends." + Uid(o) + ".stamina") <= 0) throw new RouteError("s_error_stamina_had_get");
                TakeStamina(c, Uid(o));
                return null;
            };
            Routes["friend/takeAllStamina"] = c =>
            {
                if (c.Get("vip_level") < Misc("friend_take_all_stamina_vip_level")) throw new RouteError("s_error_vip_level_not_enough");
                int n = 0;
                foreach (var uid in Keys(c.Actor, "friends").Where(u => c.Get("friend.friends." + u + ".stamina") > 0)) { TakeStamina(c, uid); n++; }
                return new JsonObject { ["count"] = n };
            };
            // Up to four players who are neither friends nor asked, the next ones after the last list.
            Routes["friend/refreshSuggestFriends"] = c =>
            {
                Others();
                if (DateTime.TryParse(Player.GetStr(c.Actor, "friend.suggest_friend.refresh_time"), out var last)
                    && (DateTime.Now - last).TotalSeconds <= Misc("friend_suggest_refresh_min_second")) throw new RouteError("s_error_refresh_later");
                var known = new HashSet<string>(new[] { "friends", "requests", "my_requests" }.SelectMany(l => Keys(c.Actor, l))) { Uid(c.Actor) };
                var all = Player.Accounts.Where(a => a.Actor != null && !known.Contains(Uid(a.Actor))).ToList();
                int from = c.Get("friend.suggest_friend.next");
                var list = new JsonObject();
                for (int i = 0; i < Math.Min(4, all.Count); i++) { var a = all[(from + i) % all.Count].Actor; list[Uid(a)] = Info(a); }
                c.Set("friend.suggest_friend.friends", list);
                c.Set("friend.suggest_friend.refresh_time", Player.Now());
                c.Set("friend.suggest_friend.next", all.Count == 0 ? 0 : (from + 4) % all.Count);
                return null;
            };
            Routes["friend/takeBrokerage"] = c =>
            {
                int money = c.Get("friend.brokerage");
                if (money <= 0) throw new RouteError("s_error_no_brokerage");
                c.Add("money", money);
                c.Set("friend.brokerage", 0);
                return null;
            };

            // ---- chat ----
            Routes["chat/speak"] = c => new JsonObject { ["msg"] = Speak(c, c.Actor, c.Str("channel"), c.Str("words"), c.Str("target_uid")) };

            // ---- mail ----
            Routes["mail/getMails"] = c => new JsonObject { ["mails"] = new JsonArray(Mails(c.Actor).Select(m => (JsonNode)m.DeepClone()).ToArray()) };
            Routes["mail/takeMail"] = c =>
            {
                var list = Mails(c.Actor);
                var m = list.FirstOrDefault(x => Player.GetStr(x, "uid") == c.Str("mail_uid")) ?? throw new RouteError("s_error_mail_not_exist");
                var t = Player.Row("mail_template", Player.GetStr(m, "id"));
                int Amount(string k) => m[k] != null ? Player.GetInt(m, k) : Player.GetInt(t, k);
                foreach (var k in new[] { "diamond", "money", "honor", "max_skill_points" }) if (Amount(k) != 0) c.Add(k, Amount(k));
                if (Amount("tw") != 0) c.Add("twm.tw", Amount("tw"));
                var items = (m["item_list"] ?? t?["item_list"]) as JsonArray ?? new JsonArray();
                for (int i = 0; i + 1 < items.Count; i += 2) Player.GiveItem(c, items[i].ToString(), int.Parse(items[i + 1].ToString()));
                list.Remove(m);
                c.Set("mail_count", list.Count);
                return null;
            };

            // ---- nation ----
            Routes["corps/join"] = c =>
            {
                if (c.Get("corps_level") > 0) throw new RouteError("s_error_corps_joined");
                c.Set("corps_level", 1);
                return null;
            };
            // Counted over the players of the caller's nation: corps, hero qualities, nobility categories, corps levels with their tw ranges.
            Routes["nation/getNationStrength"] = c =>
            {
                Others();
                var members = Player.Accounts.Where(a => a.Actor != null && Player.GetStr(a.Actor, "nation_id") == Player.GetStr(c.Actor, "nation_id")).Select(a => a.Actor).ToList();
                var quality = new JsonObject();
                foreach (var g in members.SelectMany(a => ((JsonObject)a["hero"]).Select(kv => Player.GetInt(kv.Value as JsonObject, "quality", 1))).GroupBy(q => q))
                    quality[g.Key.ToString()] = g.Count();
                var nobility = new JsonObject();
                foreach (var kv in Player.Table("nobility_category") ?? new JsonObject())
                {
                    var range = kv.Value?["nobility"] as JsonArray;
                    nobility[kv.Key] = range == null ? 0 : members.Count(a => Player.GetInt(a, "arena.nobility", 1) is int n && n >= (int)range[0] && n <= (int)range[1]);
                }
                JsonObject info = new JsonObject(), ranges = new JsonObject();
                for (int i = 1; i <= 4; i++)
                {
                    var tw = members.Where(a => Player.GetInt(a, "corps_level") == i).Select(a => Player.GetInt(a, "twm.tw")).ToList();
                    info[i.ToString()] = tw.Count;
                    ranges[i.ToString()] = new JsonArray(tw.Count == 0 ? 0 : tw.Min(), tw.Count == 0 ? 0 : tw.Max());
                }
                return new JsonObject { ["corps_count"] = members.Count(a => Player.GetInt(a, "corps_level") > 0), ["hero_quality"] = quality,
                    ["nobility"] = nobility, ["corps_info"] = info, ["corps_range"] = ranges };
            };
        }

        // ---- generated players ----

        // Made on first need: levels 4, 8 ... up to actor_grow's last in nation 1, assessed in twm with their challenge times;
        // every third one is online and answers at the caller's sync.
        public List<Account> Others()
        {
            var list = Player.Accounts.Where(a => a.LoginMode == "generated").ToList();
            if (list.Count > 0) return list;
            for (int i = 0; i < s_otherPlayers.Length; i++)
            {
                var a = Player.AddAccount(s_otherPlayers[i], Guid.NewGuid().ToString("N"), "generated", true);
                int level = Math.Min(4 + i * 4, Player.TopLevel());
                a.Actor["level"] = level;
                a.Actor["corps_level"] = 1 + i % 4;
                Player.SetPath(a.Actor, "arena.nobility", 1 + i % 2);
                Player.SetPath(a.Actor, "twm.tw", 100 * level);
                foreach (var h in ((JsonObject)a.Actor["hero"]).Select(kv => (JsonObject)kv.Value)) { h["level"] = level; h["quality"] = 1 + i % 3; }
                SocialInit(a.Actor);
                if (i % 3 == 0) m_online.Add(Uid(a.Actor));
                list.Add(a);
            }
            foreach (var a in list.Select(x => x.Actor))
            {
                var twm = (JsonObject)a["twm"];
                int tw = Player.GetInt(twm, "tw"), rank = TwmRank(tw, a);
                twm["max_tw"] = tw;
                twm["rank"] = rank;
                twm["best_rank"] = rank;
                twm["challenge_times"] = Misc("twm_max_challenge_times");
            }
            return list;
        }

        // What an online generated player does for the caller at the sync: agrees to its request, asks to be
        // friends (once; not after a refusal), gives stamina once a day, hires the caller's best hero once a day.
        void OthersAnswer(Ctx c)
        {
            string me = Uid(c.Actor);
            foreach (var o in Others().Select(a => a.Actor).Where(a => m_online.Contains(Uid(a))))
            {
                string uid = Uid(o);
                bool friends = Player.GetPath(c.Actor, "friend.friends." + uid) != null;
                if (!friends && Player.GetPath(o, "friend.requests." + me) != null && Count(o, "friends") < MaxFriends(o)) { MakeFriends(c, o, c.Actor); friends = true; }
                else if (!friends && Player.GetPath(c.Actor, "friend.requests." + uid) == null && Player.GetPath(o, "friend.refused." + me) == null
                    && Player.GetPath(c.Actor, "friend.my_requests." + uid) == null)
                {
                    c.Set("friend.requests." + uid, Info(o));
                    Player.SetPath(o, "friend.my_requests." + me, Info(c.Actor));
                }
                if (!friends) continue;
                GiveStamina(c, o, c.Actor);
                if (Player.GetStr(c.Actor, "friend.hire_date") != Today()) { c.Set("friend.hire_date", Today()); c.Set("friend.hire_hero_list", new JsonObject()); }
                var best = ((JsonObject)c.Actor["hero"]).Select(kv => kv.Value as JsonObject).OrderByDescending(h => Player.GetInt(h, "level")).FirstOrDefault();
                if (best != null && Player.GetPath(c.Actor, "friend.hire_hero_list." + uid) == null && Count(c.Actor, "hire_hero_list") < Misc("friend_brokerage_daily_count"))
                {
                    int money = Player.GetInt(best, "level") * Misc("friend_brokerage_per_hero_level");
                    c.Set("friend.hire_hero_list." + uid, new JsonObject { ["uid"] = Player.GetStr(best, "uid"), ["brokerage"] = money, ["friend_uid"] = uid, ["time"] = Player.Now() });
                    c.Add("friend.brokerage", money);
                }
            }
        }

        void MakeFriends(Ctx c, JsonObject a, JsonObject b)
        {
            foreach (var (x, y) in new[] { (a, b), (b, a) })
            {
                SetOn(c, x, "friend.requests." + Uid(y), null);
                SetOn(c, x, "friend.my_requests." + Uid(y), null);
                SetOn(c, x, "friend.friends." + Uid(y), Friend(y));
            }
        }

        void Refuse(Ctx c, JsonObject o)
        {
            c.Set("friend.requests." + Uid(o), null);
            SetOn(c, o, "friend.my_requests." + Uid(c.Actor), null);
            SetOn(c, o, "friend.refused." + Uid(c.Actor), true);
        }

        // from gives to: once in 24 hours, misc.friend_give_stamina waits in to's entry for from until taken.
        bool GiveStamina(Ctx c, JsonObject from, JsonObject to)
        {
            string path = "friend.give_stamina_list." + Uid(to) + ".give_stamina_time";
            if (DateTime.TryParse(Player.GetStr(from, path), out var last) && (DateTime.Now - last).TotalHours <= 24) return false;
            SetOn(c, from, path, Player.Now());
            SetOn(c, to, "friend.friends." + Uid(from) + ".stamina", Misc("friend_give_stamina"));
            return true;
        }

        // At most max_friend takes a day (the day starting at misc.friend_give_stamina_reset_time).
        void TakeStamina(Ctx c, string uid)
        {
            var reset = (Player.Table("misc")?["friend_give_stamina_reset_time"] as JsonArray)?.Select(n => (int)n).ToArray() ?? new[] { 0, 0 };
            var day = DateTime.Now.AddHours(-reset[0]).AddMinutes(-reset[1]).ToString("yyyy-MM-dd");
            int taken = Player.GetStr(c.Actor, "friend.take_stamina_date") == day ? c.Get("friend.take_stamina_count") : 0;
            if (taken >= MaxFriends(c.Actor)) throw new RouteError("s_error_take_stamina_tomorrow");
            c.Add("stamina", c.Get("friend.friends." + uid + ".stamina"));
            c.Set("friend.friends." + uid + ".stamina", 0);
            c.Set("friend.take_stamina_date", day);
            c.Set("friend.take_stamina_count", taken + 1);
        }

        // ---- chat ----

        // Keeps the message in the server's log (sn order); it reaches the players who may read it at their sync.
        JsonObject Speak(Ctx c, JsonObject from, string channel, string words, string target)
        {
            if (words.Trim() == "") throw new RouteError("s_input_is_empty");
            if (channel == "private" && Player.GetPath(from, "friend.friends." + target) == null) throw new RouteError("s_error_private_chat_not_friend");
            if (channel == "world")
            {
                if (Player.GetInt(from, "chat.world_chat_free_times") > 0) SetOn(c, from, "chat.world_chat_free_times", Player.GetInt(from, "chat.world_chat_free_times") - 1);
                else if (Player.GetInt(from, "diamond") < Misc("world_chat_cost_diamond")) throw new RouteError("s_error_no_enough_diamond");
                else SetOn(c, from, "diamond", Player.GetInt(from, "diamond") - Misc("world_chat_cost_diamond"));
                SetOn(c, from, "chat.last_world_chat_time", Player.Now());
            }
            else if (channel != "nation" && channel != "private") throw new RouteError("s_error_unknown_channel");
            var msg = new JsonObject { ["sn"] = m_chat.Count + 1, ["channel"] = channel, ["uid"] = Uid(from), ["name"] = Player.GetStr(from, "name"),
                ["nobility"] = Player.GetInt(from, "arena.nobility", 1), ["nation_id"] = Player.GetStr(from, "nation_id"), ["words"] = words, ["time"] = Player.Now() };
            if (channel == "private") msg["target_uid"] = target;
            m_chat.Add(msg);
            return (JsonObject)msg.DeepClone();
        }

        // The messages since the reader's last sync that it may read, per channel, newest first (as the client lists them).
        JsonObject ChatFor(JsonObject reader)
        {
            string me = Uid(reader);
            m_chatSeen.TryGetValue(me, out int seen);
            var chat = new JsonObject { ["world"] = new JsonArray(), ["nation"] = new JsonArray(), ["private"] = new JsonArray() };
            foreach (var m in m_chat.Skip(seen).Reverse())
            {
                string ch = Player.GetStr(m, "channel");
                if (ch == "nation" && Player.GetStr(m, "nation_id") != Player.GetStr(reader, "nation_id")) continue;
                if (ch == "private" && Player.GetStr(m, "uid") != me && Player.GetStr(m, "target_uid") != me) continue;
                ((JsonArray)chat[ch]).Add(m.DeepClone());
            }
            m_chatSeen[me] = m_chat.Count;
            return chat;
        }

        // ---- mail ----

        List<JsonObject> Mails(JsonObject actor)
        {
            if (!m_mails.TryGetValue(Uid(actor), out var l)) m_mails[Uid(actor)] = l = new List<JsonObject>();
            return l;
        }

        // Sends a mail of a mail_template row (its rewards, or the ones given here) to the actor.
        void SendMail(JsonObject actor, string templateId, JsonObject fields = null)
        {
            var m = fields ?? new JsonObject();
            m["uid"] = Player.NewUid();
            m["id"] = templateId;
            m["time"] = Player.Now();
            Mails(actor).Add(m);
            actor["mail_count"] = Mails(actor).Count;
        }

        // mail_template rows with "auto": true go to every player once.
        void DeliverSystemMails(Ctx c)
        {
            foreach (var kv in Player.Table("mail_template") ?? new JsonObject())
                if (Player.IsTrue(kv.Value?["auto"]) && Player.GetPath(c.Actor, "mail_sent." + kv.Key) == null)
                {
                    SendMail(c.Actor, kv.Key);
                    c.Set("mail_sent." + kv.Key, true);
                    c.Set("mail_count", Mails(c.Actor).Count);
                }
        }

        // ---- helpers ----

        static string Uid(JsonObject a) => Player.GetStr(a, "uid");
        static string Today() => DateTime.Now.ToString("yyyy-MM-dd");
        int Misc(string key) => Player.GetInt(Player.Table("misc"), key);
        int MaxFriends(JsonObject a) => Player.GetInt(Player.Row("actor_grow", Player.GetStr(a, "level")), "max_friend", 20);
        static int Count(JsonObject a, string list) => (Player.GetPath(a, "friend." + list) as JsonObject)?.Count ?? 0;
        static List<string> Keys(JsonObject a, string list) => ((Player.GetPath(a, "friend." + list) as JsonObject)?.Select(kv => kv.Key) ?? Enumerable.Empty<string>()).ToList();
        JsonObject ActorByUid(string uid) => Player.Accounts.FirstOrDefault(a => a.Actor != null && Uid(a.Actor) == uid)?.Actor;
        JsonObject Other(Ctx c) => ActorByUid(c.Str("uid")) is JsonObject o && o != c.Actor ? o : throw new RouteError("s_error_user_not_exist");

        static void SocialInit(JsonObject a)
        {
            foreach (var l in s_friendLists) if (Player.GetPath(a, "friend." + l) == null) Player.SetPath(a, "friend." + l, new JsonObject());
            if (Player.GetPath(a, "friend.suggest_friend.friends") == null) Player.SetPath(a, "friend.suggest_friend.friends", new JsonObject());
            if (a["chat"] == null) a["chat"] = new JsonObject();
        }

        // A change to another player's state: kept there, and sent to that player at its next sync.
        void SetOn(Ctx c, JsonObject a, string path, JsonNode v)
        {
            if (a == c.Actor) { c.Set(path, v); return; }
            Player.SetPath(a, path, v?.DeepClone());
            if (!m_pending.TryGetValue(Uid(a), out var s)) m_pending[Uid(a)] = s = new HashSet<string>();
            s.Add(path);
        }

        int CombatPower(JsonObject a) => TeamPower(a, (JsonObject)a["hero"]);

        // The power of the player's heroes named by a team's keys: level x quality x 10 each.
        int TeamPower(JsonObject a, JsonObject team) => team.Sum(kv => Player.GetInt(a, "hero." + kv.Key + ".level") * Player.GetInt(a, "hero." + kv.Key + ".quality", 1) * 10);

        JsonObject Info(JsonObject a) => new JsonObject { ["uid"] = Uid(a), ["name"] = Player.GetStr(a, "name"), ["level"] = Player.GetInt(a, "level"),
            ["nobility"] = Player.GetInt(a, "arena.nobility", 1), ["combat_power"] = CombatPower(a), ["nation_id"] = Player.GetStr(a, "nation_id") };

        // A friend entry: the player's card, the stamina waiting from it, and its best hero (the one others may hire).
        JsonObject Friend(JsonObject a)
        {
            var f = Info(a);
            f["stamina"] = 0;
            var best = ((JsonObject)a["hero"]).Select(kv => kv.Value as JsonObject).OrderByDescending(h => Player.GetInt(h, "level")).FirstOrDefault();
            if (best != null) f["hero"] = best.DeepClone();
            return f;
        }
    }
}
