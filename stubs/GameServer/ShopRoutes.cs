// Stand-in for the game server's economy routes: malls, VIP purchases with diamonds, recharge orders (billing answers unpaid), lottery, activities and gift codes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
    // A recharge order placed through quavenorUserMgr/pay; Paid only when the billing said so.
    public class PayOrder
    {
        public Account Account;
        public string OrderID, RechargeID;
        public bool Paid, Delivered;
    }

    public partial class Server
    {
        // The billing stand-in: every order is unpaid unless a test sets this itself.
        public bool BillingPaid;
        public readonly List<PayOrder> Orders = new List<PayOrder>();
        readonly Random m_ecoRand = new Random();

        static List<string> EcoStrs(JsonNode n) => n is JsonArray a ? a.Select(x => x?.ToString()).ToList() : new List<string>();

        void AddShopRoutes()
        {
            // Stocks every shop of the mall that has no stock yet: shop.<id> = {restock_times, items {n: {id, count, currency, total_price, sold}}}.
            Routes["shop/openShop"] = c =>
            {
                var mall = Player.Row("mall", c.Str("mall")) ?? throw new RouteError("s_error_shop_not_exist");
                foreach (var id in EcoStrs(mall["shop_list"]))
                    if (Player.GetPath(c.Actor, "shop." + id + ".items") == null) EcoStock(c, id, 0);
                return null;
            };
            // Costs the stocked item's total_price in its currency's property; the item goes to the bag.
            Routes["shop/buyItem"] = c =>
            {
                string shop = c.Str("shop_id");
                if (!EcoStrs(Player.Row("mall", c.Str("mall"))?["shop_list"]).Contains(shop)) throw new RouteError("s_error_shop_not_exist");
                var cfg = Player.Row("shop", shop);
                if (c.Get("level") < Player.GetInt(cfg, "open_level") && c.Get("vip_level") < Player.GetInt(cfg, "vip_open_level")) throw new RouteError("s_shop_not_open");
                var items = Player.GetPath(c.Actor, "shop." + shop + ".items") as JsonObject ?? throw new RouteError("s_error_shop_not_exist");
                var kv = items.FirstOrDefault(p => Player.GetStr(p.Value as JsonObject, "id") == c.Str("item_id") && !Player.IsTrue(p.Value["sold"]));
                if (kv.Value == null) throw new RouteError("s_shop_item_sold_out");
                var it = (JsonObject)kv.Value;
                var cur = Player.Row("currency", Player.GetStr(it, "currency"));
                c.Spend(Player.GetStr(cur, "property"), Player.GetInt(it, "total_price"), "s_no_enough_currency");
                Player.GiveItem(c, Player.GetStr(it, "id"), Player.GetInt(it, "count"));
                c.Set("shop." + shop + ".items." + kv.Key + ".sold", true);
                return new JsonObject { ["result"] = true };
            };
            // New stock for refresh_cost[min(restock_times, last)] of refresh_currency.
            Routes["shop/restock"] = c =>
            {
                string shop = c.Str("shop_id");
                var cfg = Player.Row("shop", shop) ?? throw new RouteError("s_error_shop_not_exist");
                int times = c.Get("shop." + shop + ".restock_times");
                var cost = EcoStrs(cfg["refresh_cost"]);
                int price = cost.Count == 0 ? 0 : int.Parse(cost[Math.Min(times, cost.Count - 1)]);
                c.Spend(Player.GetStr(Player.Row("currency", Player.GetStr(cfg, "refresh_currency")), "property"), price, "s_no_enough_currency");
                EcoStock(c, shop, times + 1);
                return null;
            };

            Routes["vip/buyStamina"] = c => { EcoBuy(c, "stamina", "buy_stamina", Player.GetInt(EcoBuyCfg(c, "stamina"), "buy_stamina_count")); return null; };
            Routes["vip/buyEnergy"] = c => { EcoBuy(c, "energy", "buy_energy", Player.GetInt(EcoBuyCfg(c, "energy"), "buy_energy_count")); return null; };
            // formula: buy_money_factor_1 * (1 + level / f2) * (1 + times / f3).
            Routes["vip/buyMoney"] = c =>
            {
                var f = Player.Table("formula");
                double money = EcoF(f, "buy_money_factor_1") * (1.0 + c.Get("level") / EcoF(f, "buy_money_factor_2")) * (1.0 + c.Get("vip.buy_money_times") / EcoF(f, "buy_money_factor_3"));
                EcoBuy(c, "money", "buy_money", (int)Math.Round(money, MidpointRounding.ToEven));
                return new JsonObject { ["factor"] = 1 };
            };
            // The bundle of a VIP level reached: package_cur_price diamonds for package_item_list (+ package_hero_id).
            Routes["vip/buyVipPackage"] = c =>
            {
                string lv = c.Int("vip_level").ToString();
                var cfg = Player.Row("vip", lv);
                if (cfg == null || EcoStrs(cfg["package_item_list"]).Count == 0) throw new RouteError("s_vip_package_not_exist");
                if (c.Get("vip_level") < c.Int("vip_level")) throw new RouteError("s_vip_level_not_enough");
                if (Player.GetPath(c.Actor, "vip.package." + lv) != null) throw new RouteError("s_vip_package_bought");
                c.Spend("diamond", Player.GetInt(cfg, "package_cur_price"), "s_error_no_enough_diamond");
                var list = EcoStrs(cfg["package_item_list"]);
                for (int i = 0; i + 1 < list.Count; i += 2) Player.GiveItem(c, list[i], int.Parse(list[i + 1]));
                var rewards = new JsonObject { ["item_list"] = new JsonArray(list.Select(s => (JsonNode)s).ToArray()) };
                string hero = Player.GetStr(cfg, "package_hero_id");
                if (hero != "" && !((JsonObject)c.Actor["hero"]).Any(h => Player.GetStr(h.Value as JsonObject, "id") == hero))
                {
                    var h = Player.NewHero(c.Player.NewUid(), hero);
                    c.Set("hero." + Player.GetStr(h, "uid"), h);
                    rewards["hero"] = new JsonObject { ["id"] = hero };
                }
                c.Set("vip.package." + lv, new JsonObject { ["time"] = Player.Now() });
                return new JsonObject { ["rewards"] = rewards };
            };

            // The quavenor pay platform: the order is recorded and billed; the billing stand-in answers unpaid.
            Routes["quavenorUserMgr/pay"] = c =>
            {
                if (Player.Row("recharge", c.Str("recharge_id")) == null) throw new RouteError("s_recharge_not_exist");
                var o = new PayOrder { Account = c.Account, OrderID = c.Str("c_order_id"), RechargeID = c.Str("recharge_id"), Paid = BillingPaid };
                Orders.Add(o);
                if (!o.Paid) throw new RouteError("s_pay_not_paid");
                return null;
            };
            // Delivers the caller's paid orders: diamonds (+ first-time gift_diamond), recharge_diamond, VIP level, gift plan days.
            Routes["pay/queryOrderResult"] = c =>
            {
                var paid = Orders.Where(o => o.Account == c.Account && o.Paid && !o.Delivered).ToList();
                if (paid.Count == 0) throw new RouteError("s_pay_order_not_paid");
                var rewards = new JsonArray();
                foreach (var o in paid)
                {
                    o.Delivered = true;
                    var sku = Player.Row("recharge", o.RechargeID);
                    int times = c.Get("pay.history." + o.RechargeID + ".times"), d = Player.GetInt(sku, "diamond");
                    int gift = times == 0 ? Player.GetInt(sku, "gift_diamond") : 0;
                    c.Add("diamond", d + gift);
                    c.Add("recharge_diamond", d);
                    c.Set("pay.history." + o.RechargeID + ".times", times + 1);
                    string plan = Player.GetStr(sku, "gift_plan");
                    if (Player.Row("gift_plan", plan) is JsonObject gp) c.Set("gift_plan." + plan + ".days", Player.GetInt(gp, "days"));
                    rewards.Add(new JsonObject { ["diamond"] = d + gift });
                }
                int level = c.Get("vip_level");
                foreach (var kv in Player.Table("vip") ?? new JsonObject())
                    if (int.TryParse(kv.Key, out int lv) && lv > level && Player.GetInt(kv.Value as JsonObject, "diamond") <= c.Get("recharge_diamond")) level = lv;
                if (level != c.Get("vip_level")) c.Set("vip_level", level);
                return new JsonObject { ["rewards"] = rewards };
            };

            // lottery.money {free_times, free_lottery_time}, lottery.diamond {times, free_lottery_time}; a free single draw when off cooldown.
            Routes["lottery/drop"] = c =>
            {
                string id = c.Str("lottery_id");
                var cfg = Player.Row("lottery", id) ?? throw new RouteError("s_lottery_not_exist");
                bool ten = Player.IsTrue(c.Req["consec_ten"]);
                if (c.Get("vip_level") < Player.GetInt(cfg, "vip_level")) throw new RouteError("s_vip_level_not_enough");
                string state = id == "1" ? "lottery.money" : id == "2" ? "lottery.diamond" : "lottery.l" + id;
                bool cdOver = !DateTime.TryParse(Player.GetStr(c.Actor, state + ".free_lottery_time"), out DateTime last)
                    || (DateTime.Now - last).TotalMinutes >= Player.GetInt(cfg, "free_cd");
                bool free = !ten && Player.GetInt(cfg, "free_cd") > 0 && cdOver && (id != "1" || c.Get(state + ".free_times") > 0);
                if (free)
                {
                    c.Set(state + ".free_lottery_time", Player.Now());
                    if (id == "1") c.Add(state + ".free_times", -1);
                }
                else
                {
                    Func<string, int> cost = k => ten ? (int)Math.Round(10 * EcoF(cfg, "consec_discount") * Player.GetInt(cfg, k)) : Player.GetInt(cfg, k);
                    c.Spend("money", cost("need_money"), "s_error_no_enough_money");
                    c.Spend("diamond", cost("need_diamond"), "s_error_no_enough_diamond");
                }
                c.Add(state + ".times", ten ? 10 : 1);
                // drop_list [[item_id, count, weight], ...]
                var pool = (cfg["drop_list"] as JsonArray)?.Select(n => EcoStrs(n)).Where(e => e.Count >= 2).ToList() ?? new List<List<string>>();
                var drops = new JsonArray();
                for (int i = 0; i < (ten ? 10 : 1) && pool.Count > 0; i++)
                {
                    int total = pool.Sum(e => e.Count > 2 ? int.Parse(e[2]) : 1), r = m_ecoRand.Next(total);
                    var e = pool.First(x => (r -= x.Count > 2 ? int.Parse(x[2]) : 1) < 0);
                    Player.GiveItem(c, e[0], int.Parse(e[1]));
                    drops.Add(new JsonObject { ["id"] = e[0], ["count"] = int.Parse(e[1]) });
                }
                return new JsonObject { ["drops"] = drops, ["gifts"] = new JsonArray() };
            };

            // The activity table's rows not yet over; status running between start_time and end_time (gift codes left out).
            Routes["activity/getActivityShowList"] = c =>
            {
                var list = new JsonArray();
                foreach (var kv in Player.Table("activity") ?? new JsonObject())
                {
                    var a = (JsonObject)kv.Value.DeepClone();
                    DateTime now = DateTime.Now, s = EcoTime(a, "start_time"), e = EcoTime(a, "end_time");
                    a.Remove("codes");
                    a["status"] = now < s ? "not_start" : now > e ? "over" : "running";
                    if (now <= e) list.Add(a);
                }
                return new JsonObject { ["alist"] = list };
            };
            // A gift code of a running type "9" activity (codes {code: mail_template}); once per player.
            Routes["activity/redeem"] = c =>
            {
                string code = c.Str("code").Trim().ToUpperInvariant();
                var act = (Player.Table("activity") ?? new JsonObject()).Select(kv => kv.Value as JsonObject)
                    .FirstOrDefault(a => Player.GetStr(a, "type") == "9" && (a["codes"] as JsonObject)?.ContainsKey(code) == true);
                if (code == "" || act == null || DateTime.Now > EcoTime(act, "end_time") || DateTime.Now < EcoTime(act, "start_time")) throw new RouteError("s_redeem_code_invalid");
                if (Player.GetPath(c.Actor, "activity.redeemed." + code) != null) throw new RouteError("s_redeem_code_used");
                var mail = Player.Row("mail_template", act["codes"][code].ToString());
                var rewards = new JsonObject();
                foreach (var p in new[] { "diamond", "money", "honor" })
                    if (Player.GetInt(mail, p) > 0) { c.Add(p, Player.GetInt(mail, p)); rewards[p] = Player.GetInt(mail, p); }
                var items = EcoStrs(mail?["item_list"]);
                for (int i = 0; i + 1 < items.Count; i += 2) Player.GiveItem(c, items[i], int.Parse(items[i + 1]));
                if (items.Count > 0) rewards["item_list"] = new JsonArray(items.Select(s => (JsonNode)s).ToArray());
                c.Set("activity.redeemed." + code, Player.Now());
                return new JsonObject { ["rewards"] = rewards };
            };
        }

        static double EcoF(JsonObject o, string key) => double.TryParse(Player.GetStr(o, key), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double v) ? v : 0;
        static DateTime EcoTime(JsonObject o, string key) => DateTime.TryParse(Player.GetStr(o, key), out DateTime t) ? t : DateTime.MinValue;

        // shop.goods [[item_id, count, currency, price], ...] -> the stock, all unsold.
        void EcoStock(Ctx c, string shop, int restockTimes)
        {
            var items = new JsonObject();
            int n = 0;
            foreach (var g in (Player.Row("shop", shop)?["goods"] as JsonArray ?? new JsonArray()).Select(EcoStrs).Where(g => g.Count >= 4))
                items[(n++).ToString()] = new JsonObject { ["id"] = g[0], ["count"] = int.Parse(g[1]), ["currency"] = g[2], ["total_price"] = int.Parse(g[3]), ["sold"] = false };
            c.Set("shop." + shop, new JsonObject { ["id"] = shop, ["restock_times"] = restockTimes, ["items"] = items });
        }

        // buy_resource row for the purchases made so far (the last row past the table's end), as the client reads it.
        JsonObject EcoBuyCfg(Ctx c, string what)
        {
            int times = c.Get("vip.buy_" + what + "_times");
            JsonObject row = null;
            while (row == null && times >= 0) row = Player.Row("buy_resource", (times--).ToString());
            return row;
        }

        // One purchase of prop: limit vip[vip_level].<buy>_times, price buy_resource[times].<buy> diamonds.
        void EcoBuy(Ctx c, string prop, string buy, int amount)
        {
            int times = c.Get("vip." + buy + "_times");
            if (times >= Player.GetInt(Player.Row("vip", c.Get("vip_level").ToString()), buy + "_times")) throw new RouteError("s_buy_times_used_up");
            c.Spend("diamond", Player.GetInt(EcoBuyCfg(c, prop), buy), "s_error_no_enough_diamond");
            // The nation bonus: nation_grow[level of the actor's nation].<prop> as a fraction of the amount.
            var nation = Nations().FirstOrDefault(n => Player.GetStr(n, "nation_id") == Player.GetStr(c.Actor, "nation_id"));
            c.Add(prop, amount + Convert.ToInt32(EcoF(Player.Row("nation_grow", Player.GetInt(nation, "level", 1).ToString()), prop) * amount));
            c.Set("vip." + buy + "_times", times + 1);
        }
    }
}
