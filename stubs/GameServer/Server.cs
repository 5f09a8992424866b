// Stand-in for the game server: HTTP on 127.0.0.1, the client's request cipher, the {errorCode, body} envelope, and the download files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;

namespace GameServer
{
    // A route refusing the request: errorCode is the client's localization key.
    public class RouteError : Exception
    {
        public RouteError(string code) : base(code) { }
    }

    // One request being answered: the decrypted request, the caller's account, and the change_set being built.
    public class Ctx
    {
        public string Route;
        public JsonObject Req;
        public Account Account;
        public Player Player;
        public JsonObject ChangeSet = new JsonObject();
        public JsonObject Actor => Account?.Actor;

        public string Str(string key) => Req[key]?.ToString() ?? "";
        public int Int(string key) => Req[key] == null ? 0 : int.TryParse(Req[key].ToString(), out int v) ? v : 0;

        // Sets a dot path in the actor and records it in the change_set the client merges (null removes it).
        public void Set(string path, JsonNode value)
        {
            Player.SetPath(Actor, path, value?.DeepClone());
            // One entry per subtree: a change inside a subtree already in the set goes into that entry.
            string parent = ChangeSet.Select(kv => kv.Key).FirstOrDefault(k => path.StartsWith(k + ".") && ChangeSet[k] is JsonObject);
            if (parent != null) { Player.SetPath((JsonObject)ChangeSet[parent], path.Substring(parent.Length + 1), value?.DeepClone()); return; }
            foreach (var k in ChangeSet.Select(kv => kv.Key).Where(k => k.StartsWith(path + ".")).ToList()) ChangeSet.Remove(k);
            ChangeSet[path] = value?.DeepClone();
        }

        public int Get(string path) => Player.GetInt(Actor, path);
        public void Add(string path, int delta) => Set(path, Get(path) + delta);

        // Spends a top-level currency (money, diamond, skill_points ...); refuses with the client's key when short.
        public void Spend(string prop, int amount, string error)
        {
            if (amount <= 0) return;
            if (Get(prop) < amount) throw new RouteError(error);
            Add(prop, -amount);
        }
    }

    public delegate JsonObject Handler(Ctx c);

    public partial class Server
    {
        public static string AesKey = "YOUR_AES_KEY_PLACEHOLDER_32CHARS", AesIv = "YOUR_AES_IV_16CH", DesKey = "YOUR_DES";

        public readonly Player Player;
        public readonly Dictionary<string, Handler> Routes = new Dictionary<string, Handler>();
        public string WwwDir;
        public int Port { get; private set; }
        public Action<string> Log = s => Console.WriteLine(s);
        // The notice file's status line and text (status other than "ok" = maintenance).
        // NoticeVersion null = the version the client asks with (no core update).
        public string NoticeStatus = "ok", NoticeTitle = "", NoticeContent = "", NoticeVersion;

        HttpListener m_listener;
        Thread m_thread;
        readonly object m_lock = new object();

        public Server(string configDir = null, string wwwDir = null)
        {
            Player = new Player(configDir);
            WwwDir = wwwDir;
            AddLoginRoutes();
            AddHeroRoutes();
            AddShopRoutes();
            AddDailyRoutes();
            AddSocialRoutes();
            AddMainlineRoutes();
            AddPvpRoutes();
            AddModeRoutes();
            AddTestRoutes();
        }

        // The actor of the account that entered the world last (null before).
        public JsonObject State => Player.Current?.Actor;

        public void Start(int port)
        {
            Port = port;
            m_listener = new HttpListener();
            m_listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            m_listener.Start();
            m_thread = new Thread(Loop) { IsBackground = true };
            m_thread.Start();
        }

        public void Stop()
        {
            m_listener?.Stop();
            m_listener?.Close();
            m_listener = null;
        }

        void Loop()
        {
            var listener = m_listener;
            while (listener.IsListening)
            {
                HttpListenerContext hc;
                try { hc = listener.GetContext(); } catch { return; }
                try { Serve(hc); }
                catch (Exception e) { Log("error " + e); hc.Response.StatusCode = 500; }
                try { hc.Response.Close(); } catch { }
            }
        }

        void Serve(HttpListenerContext hc)
        {
            string path = Uri.UnescapeDataString(hc.Request.Url.AbsolutePath);
            string text;
            if (hc.Request.HttpMethod == "POST")
            {
                using (var r = new StreamReader(hc.Request.InputStream, Encoding.UTF8)) text = r.ReadToEnd();
                lock (m_lock) text = HandlePost(path.TrimStart('/'), text, hc.Request.Headers["dataVer"]);
            }
            else
            {
                byte[] file;
                lock (m_lock) file = HandleGet(path, "http://" + hc.Request.Url.Authority);
                Log("GET " + path + (file == null ? " 404" : ""));
                if (file == null) { hc.Response.StatusCode = 404; return; }
                hc.Response.OutputStream.Write(file, 0, file.Length);
                return;
            }
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            hc.Response.ContentType = "application/json";
            hc.Response.OutputStream.Write(bytes, 0, bytes.Length);
        }

        // Decrypts the body the client's way (dataVer 2 = AES, 1 = DES, plain JSON accepted), answers the envelope encrypted alike.
        public string HandlePost(string route, string body, string dataVer)
        {
            string ver = body.TrimStart().StartsWith("{") ? "0" : (dataVer ?? "2");
            JsonObject req = JsonNode.Parse(Decipher(body, ver)) as JsonObject ?? new JsonObject();
            var env = Dispatch(route, req);
            return Cipher(env.ToJsonString(), ver);
        }

        public JsonObject Dispatch(string route, JsonObject req)
        {
            route = route.TrimStart('/');
            var c = new Ctx { Route = route, Req = req, Player = Player };
            string error = "ok";
            JsonObject body;
            JsonNode snap = null;
            try
            {
                if (!Routes.TryGetValue(route, out Handler h)) throw new RouteError("s_error_unknown_route");
                c.Account = Player.BySession(c.Str("session_id"));
                if (c.Account == null && !Player.NoSessionRoutes.Contains(route)) throw new RouteError("s_error_session_expired");
                snap = c.Actor?.DeepClone();
                body = h(c) ?? new JsonObject();
                if (c.ChangeSet.Count > 0) body["change_set"] = c.ChangeSet;
            }
            catch (RouteError e)
            {
                error = e.Message;
                body = new JsonObject();
                if (snap != null) Restore(c.Actor, (JsonObject)snap);
            }
            Log("POST /" + route + " " + error);
            return new JsonObject { ["errorCode"] = error, ["body"] = body };
        }

        // Puts the actor back as it was before a refused request, in place (holders of State keep a live reference).
        static void Restore(JsonObject actor, JsonObject snap)
        {
            actor.Clear();
            foreach (var kv in snap.ToList()) { snap.Remove(kv.Key); actor[kv.Key] = kv.Value; }
        }

        // GET files under down_url: <platform>/<ver>/<ver>_update.json, notice_<lang>.txt, server.json, <platform>/bundles/<file>, ping.
        byte[] HandleGet(string path, string self)
        {
            string[] p = path.Trim('/').Split('/');
            string name = p[p.Length - 1];
            if (WwwDir != null && !path.Contains("..") && File.Exists(Path.Combine(WwwDir, path.TrimStart('/'))))
                return File.ReadAllBytes(Path.Combine(WwwDir, path.TrimStart('/')));
            string text = null;
            if (name == "ping") text = "pong";
            else if (p.Length == 3 && name == p[1] + "_update.json") text = UpdateIndex().ToJsonString();
            // No notice to give (no text, status ok, no newer version) = no notice file (404).
            else if (p.Length == 3 && name.StartsWith("notice_") && name.EndsWith(".txt") && (NoticeTitle + NoticeContent != "" || NoticeStatus != "ok" || NoticeVersion != null))
                text = new JsonObject { ["status"] = NoticeStatus, ["version"] = NoticeVersion ?? p[1], ["force_update"] = false, ["url"] = "" }.ToJsonString()
                    + "\n" + NoticeTitle + "\n" + NoticeContent;
            else if (name == "server.json") text = new JsonObject { ["server_url"] = self, ["down_url"] = self }.ToJsonString();
            else if (p.Length == 3 && p[1] == "bundles") text = Bundle(name)?.ToJsonString();
            return text == null ? null : Encoding.UTF8.GetBytes(text);
        }

        // Bundle = JSON {assetName: text} built from the files of <www>/bundles/<name>/ (empty without them).
        JsonObject Bundle(string name)
        {
            if (name != "script" && name != "localization") return null;
            var b = new JsonObject();
            string dir = WwwDir == null ? null : Path.Combine(WwwDir, "bundles", name);
            if (dir != null && Directory.Exists(dir))
                foreach (var f in Directory.GetFiles(dir).OrderBy(f => f))
                    b[Path.GetFileNameWithoutExtension(f)] = File.ReadAllText(f);
            return b;
        }

        JsonObject UpdateIndex()
        {
            var index = new JsonObject();
            var bundles = new JsonObject();
            foreach (var name in new[] { "script", "localization" })
            {
                var b = Bundle(name);
                foreach (var kv in b) index[kv.Key] = name;
                string s = b.ToJsonString();
                bundles[name] = new JsonObject { ["name"] = name, ["file"] = name, ["version"] = Hash(s), ["size"] = Encoding.UTF8.GetByteCount(s) };
            }
            return new JsonObject { ["index"] = index, ["bundles"] = bundles };
        }

        static int Hash(string s)
        {
            uint h = 2166136261;
            foreach (char ch in s) h = (h ^ ch) * 16777619;
            return (int)(h & 0x7fffffff) | 1;
        }

        public static string Cipher(string text, string ver)
        {
            if (ver == "0") return text;
            using (SymmetricAlgorithm alg = Alg(ver))
            {
                byte[] data = Encoding.UTF8.GetBytes(text);
                return Convert.ToBase64String(alg.CreateEncryptor().TransformFinalBlock(data, 0, data.Length));
            }
        }

        public static string Decipher(string text, string ver)
        {
            if (ver == "0") return text;
            using (SymmetricAlgorithm alg = Alg(ver))
            {
                byte[] data = Convert.FromBase64String(text.Trim());
                return Encoding.UTF8.GetString(alg.CreateDecryptor().TransformFinalBlock(data, 0, data.Length));
            }
        }

        // AES-256-CBC (dataVer 2) or DES-CBC (dataVer 1), PKCS7, key and IV are the UTF-8 bytes of the client's strings.
        static SymmetricAlgorithm Alg(string ver)
        {
            SymmetricAlgorithm a = ver == "1" ? DES.Create() : Aes.Create();
            a.Mode = CipherMode.CBC;
            a.Padding = PaddingMode.PKCS7;
            a.Key = Encoding.UTF8.GetBytes(ver == "1" ? DesKey : AesKey);
            a.IV = Encoding.UTF8.GetBytes(ver == "1" ? DesKey : AesIv);
            return a;
        }
    }
}
