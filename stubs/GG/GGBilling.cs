// Stand-in for the GG payment, wallet, profile and "platform" web hosts that GGPay calls: one HTTP server on 127.0.0.1 answering their paths from the apps and accounts GG registered; it never makes a payment (wallets start empty, DLP orders are never paid).
// A profile picture (/avatar/<uid>.png) of an account signed in here is a blank placeholder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;

public static class GGBilling
{
    public static string BaseUrl;
    public static readonly Dictionary<string, string> apps = new Dictionary<string, string>();      // app_id -> app_secret
    public static readonly Dictionary<string, string> tokens = new Dictionary<string, string>();    // token -> uid
    public static readonly Dictionary<string, string> names = new Dictionary<string, string>();     // uid -> user name
    public static readonly Dictionary<string, int> coins = new Dictionary<string, int>();           // uid -> coin balance
    public static readonly Dictionary<string, string> deducted = new Dictionary<string, string>(); // coin deductions made: transaction -> data
    public static readonly HashSet<string> orders = new HashSet<string>();                          // DLP transactions opened (none paid)
    // The price plan of payment_code GGCOIN: coins for a game money amount.
    public static readonly int[][] plan = { new[] { 10, 100 }, new[] { 50, 550 }, new[] { 100, 1200 } };
    static HttpListener s_listener;
    static byte[] s_avatar;
    static int s_txn = 1000;

    // Starts the server on a free port (once) and returns its base address.
    public static string Start()
    {
        if (s_listener != null) return BaseUrl;
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        BaseUrl = "http://127.0.0.1:" + port;
        s_avatar = new Texture2D(8, 8).EncodeToPNG();
        s_listener = new HttpListener();
        s_listener.Prefixes.Add(BaseUrl + "/");
        s_listener.Start();
        new Thread(() =>
        {
            while (s_listener.IsListening)
            {
                HttpListenerContext c;
                try { c = s_listener.GetContext(); } catch { return; }
                string text;
                try { lock (apps) text = Answer(c.Request); } catch (Exception e) { text = "{\"result\":\"false\",\"remark\":\"" + e.Message + "\"}"; }
                byte[] b = text == null ? s_avatar : Encoding.UTF8.GetBytes(text);
                try { c.Response.OutputStream.Write(b, 0, b.Length); c.Response.Close(); } catch { }
            }
        }) { IsBackground = true }.Start();
        return BaseUrl;
    }

    static string Md5(params string[] parts) { return GG.GetMD5(string.Join("|", parts)); }
    static string Fail(string remark) { return "{\"result\":\"false\",\"remark\":\"" + remark + "\"}"; }
    static string Uid(string token) { string u; return token != null && tokens.TryGetValue(token, out u) ? u : null; }
    static int Coins(string uid) { int n; return uid != null && coins.TryGetValue(uid, out n) ? n : 0; }

    static string Answer(HttpListenerRequest r)
    {
        var q = r.QueryString;
        string path = r.Url.AbsolutePath, app = q["app_id"], ts = q["unixtimestamp"], secret;
        if (path.StartsWith("/avatar/")) return names.ContainsKey(Path.GetFileNameWithoutExtension(path)) ? null : Fail("Unknown uid"); // null: the picture
        if (path.EndsWith("/getip.php")) return r.RemoteEndPoint.Address.ToString();
        if (path.EndsWith("/hash.php")) { using (var s = new StreamReader(r.InputStream)) return GG.GetMD5(WWW.UnEscapeURL(s.ReadToEnd().Replace("param=", ""))); }
        if (path.EndsWith("/get_PublicProfile_by_UID"))
        {
            string n;
            return names.TryGetValue(q["UID"] ?? "", out n) ? "{\"response\":{\"result\":\"true\"},\"Data\":{\"Username\":\"" + n + "\",\"CodeName\":\"CusNo" + q["UID"] + "\"}}" : "{\"response\":{\"result\":\"false\"}}";
        }
        if (path.EndsWith("/GetCoinBalanceAPI"))
        {
            var j = JSONNode.Parse(new StreamReader(r.InputStream).ReadToEnd());
            if (!apps.TryGetValue(j["app_id"].Value, out secret) || Md5(j["token"].Value, j["app_id"].Value, secret) != j["hash_value"].Value) return "{\"resp_msg\":\"invalid hash\"}";
            return "{\"resp_msg\":\"success\",\"coin_balance\":" + Coins(Uid(j["token"].Value)) + "}";
        }
        if (app == null || !apps.TryGetValue(app, out secret)) return Fail("Invalid app_id");
        if (path.EndsWith("/getpriceplan.ashx"))
        {
            if (Md5(app, q["payment_code"], ts, secret) != q["hash_value"]) return Fail("Invalid hash");
            var sb = new StringBuilder();
            foreach (var p in plan) sb.Append(sb.Length > 0 ? "," : "").Append("{\"amount\":" + p[0] + ",\"currency\":\"GGCOIN\",\"game_money_amount\":" + p[1] + ",\"game_currency\":\"Diamond\"}");
            return "{\"result\":\"true\",\"remark\":\"\",\"data\":[" + sb + "]}";
        }
        if (path.EndsWith("/deductcoinapi.ashx"))
        {
            if (Md5(q["token"], app, q["reference_id"], q["charge_amount"], q["game_money_amount"], q["game_currency"], q["other"], ts, q["ipaddress"], secret) != q["hash_value"]) return Fail("Invalid hash");
            string uid = Uid(q["token"]);
            if (uid == null) return Fail("Invalid token");
            int amount;
            if (!int.TryParse(q["charge_amount"], out amount) || amount <= 0) return Fail("Invalid charge amount");
            if (Coins(uid) < amount) return Fail("Insufficient coin balance");
            coins[uid] = Coins(uid) - amount;
            string t = "T" + (++s_txn);
            deducted[t] = "{\"transaction_id\":\"" + t + "\",\"reference_id\":\"" + q["reference_id"] + "\",\"charged_amount\":\"" + amount + "\",\"coin_balance\":\"" + coins[uid]
                + "\",\"game_money_amount\":\"" + q["game_money_amount"] + "\",\"game_currency\":\"" + q["game_currency"] + "\",\"other\":\"" + q["other"] + "\",\"unixtimestamp\":\"" + ts + "\"}";
            return "{\"result\":\"true\",\"remark\":\"\",\"data\":{\"transaction_id\":\"" + t + "\"}}";
        }
        if (path.EndsWith("/getdeductresultAPI.ashx") || path.EndsWith("/RequestDLPResult.ashx"))
        {
            if (Md5(app, q["transaction_id"], ts, secret) != q["hash_value"]) return Fail("Invalid hash");
            string d;
            return path.EndsWith("/getdeductresultAPI.ashx") && deducted.TryGetValue(q["transaction_id"] ?? "", out d) ? "{\"result\":\"true\",\"remark\":\"Success\",\"data\":" + d + "}" : Fail("Data not found");
        }
        if (path.EndsWith("/RequestDLPtransactionID.ashx"))
        {
            if (Md5(app, q["reference_id"], q["other"], ts, q["ipaddress"], secret) != q["hash_value"]) return Fail("Invalid hash");
            string id = "T" + (++s_txn);
            orders.Add(id);
            return "{\"result\":\"true\",\"remark\":\"\",\"data\":{\"transaction_id\":\"" + id + "\"}}";
        }
        if (path.EndsWith("/requestdlp.php"))
            return orders.Contains(q["transaction_id"] ?? "") ? "<html><body>Order " + q["transaction_id"] + ": choose a payment channel.</body></html>" : "<html><body>Order not found.</body></html>";
        return Fail("Not found");
    }
}
