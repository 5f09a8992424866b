/*
 * Plays hero and item scenarios through the host, each on a fresh GameRun whose server holds one
 * account plus the items the test passes in. The asserts read screen dumps and run.Server.State,
 * the server's copy of the player after play, through Player's path helpers. A test that needs a
 * changed hero edits the actor returned by NewPlayer before Play. Hero picks a hero by its id
 * field among the actor's hero entries.
 */
using System.Linq;
using System.Text.Json.Nodes;
using GameServer;
using Xunit;

// Heroes and items: hero list, summon from stones, EXP items, memories, skills, the bag and selling.
public class HeroTests
{
    /// <summary>
    /// This is the plain login script, without EconomyTests' extra wait.
    /// </summary>
    static readonly string[] Login = GameRun.Login;
    const string Skills = "/Desktop/SkillUI/UI/Scroll/skill_list/";

    /// <summary>
    /// Each item is stored in the actor's items object under "i"+id, which also serves as its uid;
    /// calling with no items leaves the account's items as they were.
    /// </summary>
    static JsonObject NewPlayer(GameRun run, params (string id, int count)[] items)
    {
        var a = run.Server.Player.AddAccount("player", "123456", "sy", true).Actor;
        foreach (var (id, count) in items) ((JsonObject)a["items"])["i" + id] = new JsonObject { ["uid"] = "i" + id, ["id"] = id, ["count"] = count };
        return a;
    }

    static string Play(GameRun run, params string[] commands) => run.Play(Login.Concat(commands).ToArray());

    /// <summary>
    /// First throws if no hero has that id, so a missing hero fails the test right there.
    /// </summary>
    static JsonObject Hero(JsonObject actor, string id) => ((JsonObject)actor["hero"]).Select(kv => (JsonObject)kv.Value).First(h => Player.GetStr(h, "id") == id);

    [Fact]
    public void SkillLevelsUpAndANewSkillActivatesWithPoints()
    {
        using (var run = new GameRun())
        {
            NewPlayer(run);
            // Skill 0 is levelled once, and skill 1's AddPoint is clicked three times before the
            // final screen shows it activated.
            string o = Play(run, "click /Desktop/MainUI/UI/Hero", "wait 1", "click /Desktop/HeroListUI/UI/FuncTab/Detail", "wait 1", "screen",
                "click /Desktop/HeroListUI/UI/FuncTab/Skill", "wait 1", "click " + Skills + "0/HadActivate/CanAdd/level_up", "wait 1",
                "click " + Skills + "1/NotActivate/CanAdd/AddPoint", "wait 1", "click " + Skills + "1/NotActivate/CanAdd/AddPoint", "wait 1",
                "click " + Skills + "1/NotActivate/CanAdd/AddPoint", "wait 1", "screen");
            Assert.Contains("/Desktop/HeroListUI/UI/hero_count: 1/2", o);
            Assert.Contains("/Desktop/HeroListUI/UI/FuncTab/Skill/point: [point]", o);
            Assert.Contains("/Desktop/HeroDetailUI/UI/hero_intro: A steady front-line fighter.", o);
            Assert.Contains(Skills + "0/HadActivate/level: Lv.2", o);
            Assert.Contains("/Desktop/NewSkillActivateUI/UI/Name: Fireball", o);
            var h = Hero(run.Server.State, "10001");
            Assert.Equal(2, Player.GetInt(h, "skill.1000101.level"));
            Assert.True(Player.IsTrue(Player.GetPath(h, "skill.1000102.usable")));
            // Trace: the level-up takes 100 of the 10000 gold, and 6 skill points remain after the
            // level-up and the three AddPoint clicks.
            Assert.Equal(9900, Player.GetInt(run.Server.State, "money"));
            Assert.Equal(6, Player.GetInt(run.Server.State, "skill_points"));
        }
    }

    [Fact]
    public void SkillLevelUpWithTooLittleGoldOrNoPointsAsks()
    {
        using (var run = new GameRun())
        {
            var a = NewPlayer(run);
            // 50 gold and no skill points make both actions ask; max_skill_points 10 is the refill
            // size shown in the prompt.
            a["money"] = 50;
            a["skill_points"] = 0;
            a["max_skill_points"] = 10;
            // MessageBox button 1 turns down the gold offer, and button 0 accepts the refill.
            string o = Play(run, "click /Desktop/MainUI/UI/Hero", "wait 1", "click /Desktop/HeroListUI/UI/FuncTab/Detail", "wait 1", "screen",
                "click /Desktop/HeroListUI/UI/FuncTab/Skill", "wait 1", "click " + Skills + "0/HadActivate/CanAdd/level_up", "wait 1", "screen", "click /Desktop/MessageBox/UI/btnList/1", "wait 1",
                "click " + Skills + "1/NotActivate/CanAdd/AddPoint", "wait 1", "screen", "click /Desktop/MessageBox/UI/btnList/0", "wait 1", "screen");
            Assert.Contains("/Desktop/MessageBox/UI/Message: Not enough gold. Buy gold now?", o);
            Assert.Contains("/Desktop/MessageBox/UI/Message: Spend 20 diamonds to refill 10 skill points? (bought 0 times today)", o);
            Assert.Contains("/Desktop/SkillUI/UI/skill_points: 10/10", o);
            // The refill takes 20 of the 500 diamonds, and the declined gold leaves the skill at
            // level 1.
            Assert.Equal(480, Player.GetInt(run.Server.State, "diamond"));
            Assert.Equal(1, Player.GetInt(Hero(run.Server.State, "10001"), "skill.1000101.level"));
        }
    }

    [Fact]
    public void MemoryActivationRaisesTheHerosQuality()
    {
        using (var run = new GameRun())
        {
            // Two 4001 items are exactly what the memory needs, as the (2/2) line shows.
            NewPlayer(run, ("4001", 2));
            string o = Play(run, "click /Desktop/MainUI/UI/Hero", "wait 1", "click /Desktop/HeroListUI/UI/FuncTab/Memory", "wait 1", "screen",
                "click /Desktop/MemoryUI/UI/activate", "wait 2", "screen");
            Assert.Contains("/Desktop/MemoryUI/UI/consume_info/XLayout/XLayout/item_need_style/value: (2/2)", o);
            Assert.Contains("/Desktop/HeroQualityLevelupUI/UI/lbl_next_quality: Green", o);
            var h = Hero(run.Server.State, "10001");
            Assert.Equal(2, Player.GetInt(h, "quality"));
            // Activation takes 500 of the 10000 gold and both items.
            Assert.Equal(9500, Player.GetInt(run.Server.State, "money"));
            Assert.Equal(0, Player.ItemCount(run.Server.State, "4001"));
        }
    }

    // Something new for a hero (a memory that can be activated) shows the guide points of MainUI's Heroes and Basic buttons.
    [Fact]
    public void MainUIGuidePointShowsWhenAHeroHasSomethingNew()
    {
        using (var run = new GameRun())
        {
            // The same two 4001 items are enough for the points to appear before anything is
            // clicked.
            NewPlayer(run, ("4001", 2));
            string o = Play(run, "screen");
            Assert.Contains("/Desktop/MainUI/UI/Hero/point: [point]", o);
            Assert.Contains("/Desktop/MainUI/UI/Basic/point: [point]", o);
            Assert.DoesNotContain("/Desktop/MainUI/UI/Item/point", o);
        }
    }

    // The hero list's way out (its back and the system bar's) returns to MainUI from the soul equip and skill tabs.
    [Fact]
    public void HeroListGoesBackToMainUIFromAnyTab()
    {
        using (var run = new GameRun())
        {
            NewPlayer(run);
            // There are two returns to MainUI: one by HeroListUI's back from the default tab, and
            // one by SystemBar's back from the skill tab.
            string o = Play(run, "click /Desktop/MainUI/UI/Hero", "wait 1", "screen", "click /Desktop/HeroListUI/UI/BackToLastUI", "wait 1", "screen",
                "click /Desktop/MainUI/UI/Hero", "wait 1", "click /Desktop/HeroListUI/UI/FuncTab/Skill", "wait 1", "click /Desktop/SystemBar/UI/back", "wait 1", "screen");
            // The line appears twice, so the output splits into three pieces. The first piece
            // holds the hero list screen, whose default tab is the soul equip compound page; each
            // later piece follows a MainUI screen.
            var screens = o.Split("/Desktop/MainUI/UI/portrait_area: [button]");
            Assert.Contains("/Desktop/SoulEquipCompoundUI/", screens[0]);
            Assert.Equal(3, screens.Length);
            // None of the hero pages may remain after either return.
            foreach (var ui in new[] { "/Desktop/HeroListUI", "/Desktop/SoulEquip", "/Desktop/SkillUI" })
                Assert.All(screens.Skip(1), s => Assert.DoesNotContain(ui, s));
        }
    }

    [Fact]
    public void MemoryWithTooFewItemsCannotBeActivated()
    {
        using (var run = new GameRun())
        {
            // One of the two needed items: activation is refused, and quality and items are
            // unchanged.
            NewPlayer(run, ("4001", 1));
            string o = Play(run, "click /Desktop/MainUI/UI/Hero", "wait 1", "click /Desktop/HeroListUI/UI/FuncTab/Memory", "wait 1",
                "click /Desktop/MemoryUI/UI/activate", "wait 2", "screen");
            Assert.Contains("/Desktop/MemoryUI/UI/consume_info/XLayout/XLayout/item_need_style/value: (1/2)", o);
            Assert.Equal(1, Player.GetInt(Hero(run.Server.State, "10001"), "quality"));
            Assert.Equal(1, Player.ItemCount(run.Server.State, "4001"));
        }
    }

    [Fact]
    public void HeroIsSummonedFromItsStones()
    {
        using (var run = new GameRun())
        {
            NewPlayer(run, ("6002", 10));
            // Hero 10002 is not owned, so it is listed in OtherHeroList; its 10 stones meet the
            // 10/10 need.
            string o = Play(run, "click /Desktop/MainUI/UI/Hero", "wait 1", "click /Desktop/HeroListUI/UI/XScrollView/heroListWidget/OtherHeroList/10002/vb", "wait 1", "screen",
                "click /Desktop/HeroIntroUI/UI/activate_hero", "wait 4", "screen");
            Assert.Contains("/Desktop/HeroIntroUI/UI/gather/gather_progress/value: 10/10", o);
            Assert.Contains("/Desktop/GetHeroUI/UI/Content/HeroName: Mage(Mage)", o);
            Assert.Equal("10002", Player.GetStr(Hero(run.Server.State, "10002"), "id"));
            Assert.Equal(0, Player.ItemCount(run.Server.State, "6002"));
        }
    }

    [Fact]
    public void HeroWithTooFewStonesCannotBeSummoned()
    {
        using (var run = new GameRun())
        {
            NewPlayer(run, ("6002", 9));
            string o = Play(run, "click /Desktop/MainUI/UI/Hero", "wait 1", "click /Desktop/HeroListUI/UI/XScrollView/heroListWidget/OtherHeroList/10002/vb", "wait 1",
                "click /Desktop/HeroIntroUI/UI/activate_hero", "wait 2", "screen");
            Assert.Contains("/Desktop/HeroIntroUI/UI/gather/gather_progress/value: 9/10", o);
            // Only the starting hero is present.
            Assert.Equal(1, ((JsonObject)run.Server.State["hero"]).Count);
        }
    }

    [Fact]
    public void ExpItemFromTheBagLevelsAHero()
    {
        using (var run = new GameRun())
        {
            NewPlayer(run, ("2001", 2));
            // 2001 is the bag's first item. Its FuncBtn opens AddHeroExpUI, and clicking hero 0
            // uses one potion.
            string o = Play(run, "click /Desktop/MainUI/UI/Item", "wait 1", "click /Desktop/PacketUI/UI/Packet/list/0/vb", "wait 1", "screen",
                "click /Desktop/ItemDetailUI/UI/FuncBtn", "wait 1", "click /Desktop/AddHeroExpUI/UI/Scroll/HeroList/0", "wait 1", "screen",
                "click /Desktop/AddHeroExpUI/UI/Close", "wait 2", "screen");
            Assert.Contains("/Desktop/ItemDetailUI/UI/EquipName: EXP potion", o);
            Assert.Contains("/Desktop/AddHeroExpUI/UI/Scroll/HeroList/0/Level: Lv.2", o);
            var h = Hero(run.Server.State, "10001");
            Assert.Equal(2, Player.GetInt(h, "level"));
            Assert.Equal(1, Player.ItemCount(run.Server.State, "2001"));
        }
    }

    [Fact]
    public void ExpItemOnAHeroAtTheLevelLimitShowsTheMessage()
    {
        using (var run = new GameRun())
        {
            var a = NewPlayer(run, ("2001", 2));
            var h = Hero(a, "10001");
            // The hero is set to level 10 with 550 EXP before Play; the potion is refused with the
            // level-limit message and both items remain.
            h["level"] = 10;
            h["exp"] = 550;
            string o = Play(run, "click /Desktop/MainUI/UI/Item", "wait 1", "click /Desktop/PacketUI/UI/Packet/list/0/vb", "wait 1",
                "click /Desktop/ItemDetailUI/UI/FuncBtn", "wait 1", "click /Desktop/AddHeroExpUI/UI/Scroll/HeroList/0", "wait 1", "screen");
            Assert.Contains("/Desktop/AutoHiddenMessageUI/UI/Label: This hero has reached the level limit.", o);
            Assert.Equal(2, Player.ItemCount(run.Server.State, "2001"));
        }
    }

    [Fact]
    public void ItemsAreSoldFromTheBag()
    {
        using (var run = new GameRun())
        {
            NewPlayer(run, ("4001", 3));
            // After one AddBtn click the count reads 2. Selling that count leaves one of the three
            // and adds 100 gold.
            string o = Play(run, "click /Desktop/MainUI/UI/Item", "wait 1", "click /Desktop/PacketUI/UI/Category/material", "wait 1",
                "click /Desktop/PacketUI/UI/Packet/list/0/vb", "wait 1", "click /Desktop/ItemDetailUI/UI/SaleBtn", "wait 1",
                "click /Desktop/SaleItemUI/UI/SelectNum/AddBtn", "wait 1", "screen", "click /Desktop/SaleItemUI/UI/SaleBtn", "wait 2", "screen");
            Assert.Contains("/Desktop/SaleItemUI/UI/SelectNum/Label: 2", o);
            Assert.Equal(10100, Player.GetInt(run.Server.State, "money"));
            Assert.Equal(1, Player.ItemCount(run.Server.State, "4001"));
        }
    }

    const string Compound = "/Desktop/SoulEquipCompoundUI/UI/SEquipCompoundPanel/";

    [Fact]
    public void SoulEquipSlotsAreFilledAndItsStarLevelRaised()
    {
        using (var run = new GameRun())
        {
            // One each of 7101 and 7102 fill slots 0 and 1; ActivateStarLevel then raises
            // star_level to 1 and uses up the 7101.
            NewPlayer(run, ("7101", 1), ("7102", 1));
            string o = Play(run, "click /Desktop/MainUI/UI/Hero", "wait 1", "screen", "click " + Compound + "NeedEquip/0", "wait 1", "screen",
                "click /Desktop/EquipUI/UI/FuncBtns/EquipOnBtn", "wait 2", "click " + Compound + "NeedEquip/1", "wait 1",
                "click /Desktop/EquipUI/UI/FuncBtns/EquipOnBtn", "wait 2", "screen", "click " + Compound + "ActivateStarLevel", "wait 3", "screen");
            Assert.Contains(Compound + "SEquipName: Warrior's Blade", o);
            Assert.Contains("/Desktop/SoulEquipStarLevelUpUI/UI/Content/XLayout/XLayout/soulEquipLevelUpPanel/cur_soul_equip_quality: 1 star", o);
            var h = Hero(run.Server.State, "10001");
            Assert.Equal(1, Player.GetInt(h, "soul_equips.1001.star_level"));
            Assert.Equal(0, Player.ItemCount(run.Server.State, "7101"));
        }
    }

    // A second item click goes past what may be picked: at hero level 5 past the one item owned; at hero level 1 past the level's
    // enchant limit (the enchant rows are walked in level order, so level 1's first enchant level can be filled).
    [Theory]
    [InlineData(5, "Not enough enchant items.")]
    [InlineData(1, "Hero level 5 opens Enchant +2")]
    public void FullStarSoulEquipIsEnchantedWithItsItems(int level, string message)
    {
        using (var run = new GameRun())
        {
            var h = Hero(NewPlayer(run, ("7201", 1)), "10001");
            h["level"] = level;
            // Soul equip 1001 is given as already activated at star level 2 with no slots filled,
            // so the compound page offers GoEnchant.
            h["soul_equips"] = new JsonObject { ["1001"] = new JsonObject { ["id"] = "1001", ["activate"] = true, ["star_level"] = 2, ["equips"] = new JsonObject() } };
            const string Items = "/Desktop/SoulEquipEnchantUI/UI/SEquipEnchantPanel/EnchantItems/0/vb";
            // The enchant item is clicked twice with no wait; the second click shows the theory's
            // message, and the one picked item is then enchanted.
            string o = Play(run, "click /Desktop/MainUI/UI/Hero", "wait 1", "click " + Compound + "SEquipFuncBtns/GoEnchant", "wait 1",
                "click " + Items, "click " + Items, "wait 1", "screen", "click /Desktop/SoulEquipEnchantUI/UI/Enchant", "wait 2", "screen");
            Assert.Contains("/Desktop/AutoHiddenMessageUI/UI/Label: " + message, o);
            Assert.Contains("/Desktop/EnchantLevelUpUI/", o);
            h = Hero(run.Server.State, "10001");
            // Either way the single item is used, giving enchant level 1 with 10 enchant energy.
            Assert.Equal(1, Player.GetInt(h, "soul_equips.1001.enchant_level"));
            Assert.Equal(10, Player.GetInt(h, "soul_equips.1001.enchant_energy"));
            Assert.Equal(0, Player.ItemCount(run.Server.State, "7201"));
        }
    }

    // at: the Steel Guard's place in the equipment list (items owned first, then those that can be compounded).
    static string[] Compound7103(int at) => new[] { "click /Desktop/MainUI/UI/Item", "wait 1", "click /Desktop/PacketUI/UI/Category/equip", "wait 1",
        "click /Desktop/PacketUI/UI/Packet/list/" + at + "/vb", "wait 1", "click /Desktop/ItemDetailUI/UI/FuncBtn", "wait 1",
        "click /Desktop/EquipCompoundUI/UI/CompoundContent/CompoundBtn", "wait 2", "screen" };

    [Fact]
    public void EquipmentIsCompoundedFromItsMaterials()
    {
        using (var run = new GameRun())
        {
            NewPlayer(run, ("7101", 2));
            // The owned 7101 takes list slot 0, so the Steel Guard is at 1. The compound uses both
            // 7101 and 100 of the 10000 gold.
            string o = Play(run, Compound7103(1));
            Assert.Contains("/Desktop/AutoHiddenMessageUI/UI/Label: Compounded.", o);
            Assert.Contains("/Desktop/EquipCompoundUI/UI/CompoundContent/MaterialItemList/0/num: 0/2", o);
            Assert.Equal(1, Player.ItemCount(run.Server.State, "7103"));
            Assert.Equal(0, Player.ItemCount(run.Server.State, "7101"));
            Assert.Equal(9900, Player.GetInt(run.Server.State, "money"));
        }
    }

    [Fact]
    public void CompoundWithTooFewMaterialsShowsTheMessage()
    {
        using (var run = new GameRun())
        {
            NewPlayer(run, ("7101", 1));
            string o = Play(run, Compound7103(2));
            // The refused compound keeps the single 7101.
            Assert.Contains("/Desktop/AutoHiddenMessageUI/UI/Label: Not enough items.", o);
            Assert.Equal(1, Player.ItemCount(run.Server.State, "7101"));
        }
    }

    [Fact]
    public void RandomBoxFromTheBagGivesOneOfItsItems()
    {
        using (var run = new GameRun())
        {
            NewPlayer(run, ("2101", 1));
            string o = Play(run, "click /Desktop/MainUI/UI/Item", "wait 1", "click /Desktop/PacketUI/UI/Packet/list/0/vb", "wait 1",
                "click /Desktop/ItemDetailUI/UI/SaleBtn", "wait 1", "click /Desktop/SaleItemUI/UI/SaleBtn", "wait 1", "screen");
            Assert.Equal(0, Player.ItemCount(run.Server.State, "2101"));
            // Either drop is accepted: the line to look for is chosen from whether two 4001
            // arrived.
            Assert.Contains(Player.ItemCount(run.Server.State, "4001") == 2 ? "/name: Memory crystal X 2" : "/name: Enchant Stone X 1", o);
        }
    }
}
