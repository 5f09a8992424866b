/*
 * Drives each economy scenario end to end through the host. Every test builds a fresh GameRun and
 * adds the account directly to the server's player store, then sends the shared login script
 * followed by its own clicks and waits. The test then checks both the printed screens and the
 * server-side actor JSON. Screen text appears in the output only where a "screen" command is
 * placed, so each text assertion needs a screen step after the action it checks. Edits made to the
 * returned actor before Play become the player's starting state, and the same object is read back
 * after play.
 */
using System.Linq;
using System.Text.Json.Nodes;
using Xunit;

// Shops, VIP purchases, recharge and pay, lottery, activities and gift codes, played from the host's start.
public class EconomyTests
{
    /// <summary>
    /// Adds 10 seconds of host time after the shared login script, so every economy script begins
    /// after that pause; HeroTests uses GameRun.Login without it.
    /// </summary>
    static readonly string[] Login = GameRun.Login.Concat(new[] { "wait 10" }).ToArray();
    /// <summary>
    /// Prefix of the shop's item grid; appending a slot index such as 0 or 3 addresses that slot,
    /// both in clicks and in the screen lines matched below.
    /// </summary>
    const string Inv = "/Desktop/ShopUI/UI/inventory_panel/inventory/";
    /// <summary>
    /// Same idea for the recharge shop's purchasable entries: the index appended is the entry
    /// clicked.
    /// </summary>
    const string Sku = "/Desktop/RechargeShopUI/UI/switch/inventory_area/inventory_panel/inventory/";

    /// <summary>
    /// The account "player"/"123456" matches the credentials typed by GameRun.Login, and the
    /// asserts read the returned Actor after Play, where they expect the host's purchases to show.
    /// </summary>
    static GameRun NewRun(out JsonObject actor)
    {
        var run = new GameRun();
        actor = run.Server.Player.AddAccount("player", "123456", "sy", true).Actor;
        return run;
    }

    static string Play(GameRun run, params string[] cmds) => run.Play(Login.Concat(cmds).ToArray());
    /// <summary>
    /// Dotted paths such as shop.goblin_1.restock_times reach nested fields of the actor.
    /// </summary>
    static int Int(JsonObject a, string path) => GameServer.Player.GetInt(a, path);
    static int Items(JsonObject a, string id) => GameServer.Player.ItemCount(a, id);

    [Fact]
    public void GoblinShopSellsAnItemForItsPrice()
    {
        using (var run = NewRun(out var a))
        {
            // The first screen is taken with BuyUI open so its total price is printed, and the
            // second is taken after buying so the slot's sold_out label shows.
            string o = Play(run, "click /zhucheng_logic/goblin", "wait 4", "click " + Inv + "0", "wait 1", "screen", "click /Desktop/BuyUI/UI/buy", "wait 2", "screen");
            Assert.Contains("/Desktop/BuyUI/UI/price_area/total_price: X 3000", o);
            Assert.Contains(Inv + "0/sold_out/Label: Sold out", o);
            // Worked numbers: the 10000 gold these tests expect an untouched account to hold, less
            // the 3000 price, gives 7000.
            Assert.Equal(7000, Int(a, "money"));
            Assert.Equal(1, Items(a, "5001"));
        }
    }

    [Fact]
    public void ShopRefusesShortCurrencyAndLockedTabAndRestockCostsDiamonds()
    {
        using (var run = NewRun(out var a))
        {
            // Three outcomes in one script: buying slot 3 is refused for diamonds, the second
            // goblin tab is refused as locked, and the restock is confirmed through MessageBox
            // button 0.
            string o = Play(run, "click /zhucheng_logic/goblin", "wait 4", "click " + Inv + "3", "wait 1", "click /Desktop/BuyUI/UI/buy", "wait 0.5", "screen",
                "click /Desktop/ShopUI/UI/shop_tab/goblin_2", "wait 0.5", "screen",
                "click /Desktop/ShopUI/UI/restock", "wait 0.5", "click /Desktop/MessageBox/UI/btnList/0", "wait 2", "screen");
            Assert.Contains("Label: Not enough Diamonds.", o);
            Assert.Contains("Label: Opens at level 30 or VIP 2.", o);
            Assert.Contains("Label: The stock has been refreshed.", o);
            // The refused purchase adds nothing, and the one restock takes 10 of the 500 diamonds,
            // leaving 490.
            Assert.Equal(0, Items(a, "5004"));
            Assert.Equal(490, Int(a, "diamond"));
            Assert.Equal(1, Int(a, "shop.goblin_1.restock_times"));
        }
    }

    // Each page's way out returns to the page before: the shop to the arena, the arena to its entry, the entry and the lottery to MainUI.
    [Fact]
    public void ArenaAndBloodBattleMallsTakeTheirOwnCurrencies()
    {
        using (var run = NewRun(out var a))
        {
            // Set before Play so the host loads them: honor 300 and b_score 150 are what the two
            // malls' purchases are paid from.
            a["level"] = 10;
            a["honor"] = 300;
            a["b_score"] = 150;
            string o = Play(run, "click /zhucheng_logic/arena", "wait 4", "click /Desktop/ArenaEntryUI/UI/arena/join", "wait 2", "click /Desktop/ArenaUI/UI/shop", "wait 2",
                "click " + Inv + "0", "wait 1", "click /Desktop/BuyUI/UI/buy", "wait 2", "screen", "click /Desktop/ShopUI/UI/BackToLastUI", "wait 1", "screen",
                "click /Desktop/ArenaUI/UI/BackToLastUI", "wait 1", "screen", "click /Desktop/ArenaEntryUI/UI/BackToLastUI", "wait 1",
                "click /Desktop/MainUI/UI/Lottery", "wait 1", "screen", "click /Desktop/LotteryUI/UI/BackToLastUI", "wait 1", "screen",
                "click /zhucheng_logic/blood_battle", "wait 4", "click /Desktop/BloodBattleUI/UI/Shop", "wait 2",
                "click " + Inv + "0", "wait 1", "click /Desktop/BuyUI/UI/buy", "wait 2", "screen");
            // Screen lines are searched in the whole output, so these asserts show each page
            // appeared at some point, not the order of the pages.
            Assert.Contains("/Desktop/ShopUI/UI/Title: Honor Shop", o);
            Assert.Contains("/Desktop/ShopUI/UI/currency_count/value: 100", o);
            Assert.Contains("/Desktop/ArenaUI/UI/shop: [button]", o);
            Assert.Contains("/Desktop/ArenaEntryUI/UI/arena/join: [button]", o);
            Assert.Contains("/Desktop/LotteryUI/UI/BackToLastUI: [button]", o);
            Assert.Contains("/Desktop/MainUI/UI/Hero: [button]", o);
            Assert.Contains("/Desktop/ShopUI/UI/Title: Blood Battle Shop", o);
            Assert.Contains("/Desktop/ShopUI/UI/currency_count/value: 50", o);
            // Trace: 300 honor less the honor slot's 200 leaves 100, and 150 b_score less the
            // blood battle slot's 100 leaves 50; gold stays at 10000.
            Assert.Equal(100, Int(a, "honor"));
            Assert.Equal(50, Int(a, "b_score"));
            Assert.Equal(10000, Int(a, "money"));
            Assert.Equal(1, Items(a, "5003"));
            Assert.Equal(2, Items(a, "5002"));
        }
    }

    [Fact]
    public void VipBuysMoneyAndStaminaWithDiamonds()
    {
        using (var run = NewRun(out var a))
        {
            // The gold purchase uses BuyMoneyUI's own buy button, while the stamina purchase is
            // confirmed through MessageBox button 0.
            string o = Play(run, "click /Desktop/MainUI/UI/ResourceBar/MoneyBar", "wait 1", "click /Desktop/BuyMoneyUI/UI/buy", "wait 2", "screen",
                "click /Desktop/BuyMoneyUI/UI/Close", "wait 1", "click /Desktop/MainUI/UI/ResourceBar/StaminaBar", "wait 1", "click /Desktop/MessageBox/UI/btnList/0", "wait 2", "screen");
            Assert.Contains("/Desktop/BuyMoneyUI/UI/buy_times: 1/3", o);
            // Trace: 10 diamonds buy 1210 gold and 50 diamonds buy 126 stamina, so 440 of the 500
            // diamonds remain.
            Assert.Equal(10000 + 1210, Int(a, "money"));
            Assert.Equal(100 + 126, Int(a, "stamina"));
            Assert.Equal(500 - 10 - 50, Int(a, "diamond"));
            // Stamina may stand above the bar's shown maximum of 100.
            Assert.Contains("StaminaBar/value: 226/100", o);
        }
    }

    [Fact]
    public void VipPurchaseLimitAndShortDiamondsShowTheGamesMessages()
    {
        using (var run = NewRun(out var a))
        {
            // 60 diamonds pay for one 50-diamond stamina buy and leave 10 for the energy attempt.
            a["diamond"] = 60;
            // The second StaminaBar click reaches the daily limit after a single purchase and
            // prints the limit message directly.
            string o = Play(run, "click /Desktop/MainUI/UI/ResourceBar/StaminaBar", "wait 1", "click /Desktop/MessageBox/UI/btnList/0", "wait 2",
                "click /Desktop/MainUI/UI/ResourceBar/StaminaBar", "wait 0.5", "screen",
                "click /Desktop/MainUI/UI/ResourceBar/EnergyBar", "wait 1", "click /Desktop/MessageBox/UI/btnList/0", "wait 1", "screen");
            Assert.Contains("Label: No purchases left today.", o);
            Assert.Contains("Not enough diamonds.", o);
            // The refused energy buy spends nothing: diamonds stay at 10, energy at 50, and its
            // buy counter at 0.
            Assert.Equal(10, Int(a, "diamond"));
            Assert.Equal(50, Int(a, "energy"));
            Assert.Equal(0, Int(a, "vip.buy_energy_times"));
        }
    }

    // The message that the order is unpaid hides itself after its few seconds.
    [Fact]
    public void RechargeOrderEndsUnpaid()
    {
        using (var run = NewRun(out var a))
        {
            // The first screen shows the order's result shortly after the click, and the second
            // comes after 8 more seconds of host time.
            string o = Play(run, "click /Desktop/MainUI/UI/ResourceBar/DiamondBar", "wait 1", "click " + Sku + "0", "wait 2", "screen", "wait 8", "screen");
            const string Unpaid = "Label: The payment was not completed. The order is unpaid.";
            Assert.Contains(Unpaid, o);
            // The output is cut at its last "ok" followed by a /Desktop line, so the message must
            // be missing from that final part while present earlier.
            Assert.DoesNotContain(Unpaid, o.Substring(o.LastIndexOf("ok\n/Desktop")));
            // The order is recorded on the server even though it is unpaid, and diamonds and VIP
            // level are left as they were.
            Assert.Single(run.Server.Orders);
            Assert.False(run.Server.Orders[0].Paid);
            Assert.Equal(500, Int(a, "diamond"));
            Assert.Equal(0, Int(a, "vip_level"));
        }
    }

    [Fact]
    public void PaidOrderGivesDiamondsVipLevelAndItsBundle()
    {
        using (var run = NewRun(out var a))
        {
            // Set before Play so this run's order comes back paid, unlike in
            // RechargeOrderEndsUnpaid.
            run.Server.BillingPaid = true;
            // The ScreenModalShade click closes the level-up popup so the recharge shop's package
            // list can be clicked.
            string o = Play(run, "click /Desktop/MainUI/UI/ResourceBar/DiamondBar", "wait 1", "click " + Sku + "0", "wait 6", "screen",
                "click /Desktop/VIPLevelUpUI/ScreenModalShade", "wait 1",
                "click /Desktop/RechargeShopUI/UI/switch/inventory_area/package_ui/package_list/0", "wait 1", "click /Desktop/BuyVipPackageUI/UI/buy", "wait 2", "screen");
            Assert.Contains("/Desktop/VIPLevelUpUI/UI/curVip: 1", o);
            Assert.Equal(1, Int(a, "vip_level"));
            Assert.Equal(60, Int(a, "recharge_diamond"));
            // Trace: 500 + 60 + 60 - 100 = 520. The recharge adds 120 diamonds in all, of which
            // recharge_diamond counts 60, and the package costs 100.
            Assert.Equal(500 + 60 + 60 - 100, Int(a, "diamond"));
            Assert.Equal(2, Items(a, "5001"));
            Assert.Contains("/Desktop/RechargeShopUI/UI/cur_vip: 1", o);
        }
    }

    // MainUI, left open, shows the Lottery point of the free draws.
    [Fact]
    public void LotteryFreeDrawShowsTheDrop()
    {
        using (var run = NewRun(out var a))
        {
            // The first screen is taken at MainUI before the lottery opens.
            string o = Play(run, "screen", "click /Desktop/MainUI/UI/Lottery", "wait 1", "click /Desktop/LotteryUI/UI/lottery_money/buy", "wait 3", "screen");
            Assert.Contains("/Desktop/MainUI/UI/Lottery/point: [point]", o);
            Assert.Contains("/Desktop/BoxRewardUI/UI/Title: Gold Draw", o);
            Assert.Contains("/Desktop/BoxRewardUI/UI/ItemScrollPanel/scroll/ItemList/0/Info:", o);
            // A free draw spends no gold, leaves free_times at 4, and drops exactly one of the
            // three listed items.
            Assert.Equal(10000, Int(a, "money"));
            Assert.Equal(4, Int(a, "lottery.money.free_times"));
            Assert.Equal(1, new[] { "5001", "5002", "5003" }.Count(id => Items(a, id) > 0));
        }
    }

    [Fact]
    public void LotteryChargesAfterTheFreeDrawAndRefusesShortDiamonds()
    {
        using (var run = NewRun(out var a))
        {
            // The first gold draw is free and the second is paid; the ten-draw with diamonds is
            // then attempted with only 500 diamonds.
            string o = Play(run, "click /Desktop/MainUI/UI/Lottery", "wait 1", "click /Desktop/LotteryUI/UI/lottery_money/buy", "wait 3",
                "click /Desktop/BoxRewardUI/UI/FuncBtn/OK", "wait 1", "click /Desktop/LotteryUI/UI/lottery_money/buy", "wait 3",
                "click /Desktop/BoxRewardUI/UI/FuncBtn/OK", "wait 1", "click /Desktop/LotteryUI/UI/lottery_diamond/buy_ten", "wait 0.5", "screen");
            Assert.Contains("Label: Not enough diamonds.", o);
            // Trace: the paid draw takes the 10000 gold to 0, times counts both draws, and the
            // refused ten-draw leaves diamonds at 500.
            Assert.Equal(0, Int(a, "money"));
            Assert.Equal(500, Int(a, "diamond"));
            Assert.Equal(2, Int(a, "lottery.money.times"));
        }
    }

    [Fact]
    public void ActivityListOpensRedeemAndAGiftCodeGivesItsRewards()
    {
        using (var run = NewRun(out var a))
        {
            // Activity list entry 1 opens RedeemUI, and the unknown code is tried before welcome,
            // each followed by a screen.
            string o = Play(run, "click /Desktop/MainUI/UI/Activity", "wait 1", "screen", "click /Desktop/ActivityUI/UI/list_panel/activity_list/1", "wait 1",
                "input /Desktop/RedeemUI/UI/code NOPE", "click /Desktop/RedeemUI/UI/redeem", "wait 1", "screen",
                "input /Desktop/RedeemUI/UI/code welcome", "click /Desktop/RedeemUI/UI/redeem", "wait 0.5", "screen");
            Assert.Contains("/Desktop/ActivityUI/UI/list_panel/activity_list/0/name: First recharge", o);
            Assert.Contains("/Desktop/ActivityUI/UI/content_area/time_desc: Always open", o);
            Assert.Contains("Label: This gift code is not valid.", o);
            // The flow tip's money_count reads 50, the same as the diamonds added, while gold
            // rises by 1000 and one 5001 arrives.
            Assert.Contains("/Desktop/FlowTipUI/flow_resource_tip/money_count/value: 50", o);
            Assert.Equal(550, Int(a, "diamond"));
            Assert.Equal(11000, Int(a, "money"));
            Assert.Equal(1, Items(a, "5001"));
        }
    }
}
