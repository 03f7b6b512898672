/*
 * Plays the game end to end under xUnit, checking daily rewards, value-pack rotation and A/B
 * tests, purchases, wants and hunt data. The constructor points console output at a per-test
 * buffer, clears the store's paid flag and rebuilds the scene, so each test starts from a new
 * game. Helpers write remote settings to a temporary JSON file, serve it and advance the engine
 * one step. Tests then read state through the collection or the logged lines. Parallel runs are
 * switched off because the tests share the console, the store flag and singleton instances.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test plays a new game in the scene that the example builds, and reads what the views show.
/// </summary>
public class GameTests
{
    /// <summary>
    /// xUnit makes a new instance for each test, so each test gets its own buffer; Lines searches
    /// only this test's output.
    /// </summary>
    StringWriter log = new StringWriter();

    public GameTests()
    {
        // Redirecting before Build means anything logged while the scene is built also lands in
        // the buffer.
        Console.SetOut(log);
        // One test sets Paid to true, so it is cleared here before the scene is rebuilt.
        Store.Paid = false;
        Program.Build();
    }

    /// <summary>
    /// Takes alternating keys and values: ("a", "1", "b", "2") gives {"a":"1","b":"2"}. A repeated
    /// key keeps its last value, and the count must be even or pairs[i + 1] runs past the array.
    /// </summary>
    static string Settings(params string[] pairs)
    {
        var values = new Dictionary<string, string>();
        for (int i = 0; i < pairs.Length; i += 2)
        {
            values[pairs[i]] = pairs[i + 1];
        }
        var path = Path.GetTempFileName();
        File.WriteAllText(path, JsonConvert.SerializeObject(values));
        return path;
    }

    /// <summary>
    /// The single engine step lets the served settings be handled before the test asserts anything;
    /// Serve() with no pairs serves an empty object.
    /// </summary>
    static void Serve(params string[] pairs)
    {
        RemoteConfig.Serve(Settings(pairs));
        Engine.Step(1);
    }

    /// <summary>
    /// The same set is added twice, so both entries give a chance of 1 and an amount of 2 only on
    /// the resource item.
    /// </summary>
    static string Rewards(string order)
    {
        var set = new DailyRewardSet();
        set.Resource = new DailyRewardItem() { Chance = 1, Amount = 2 };
        var content = new DailyRewardContent() { Order = order };
        content.Rewards.Add(set);
        content.Rewards.Add(set);
        return JsonUtility.ToJson(content);
    }

    static DailyRewardSet Chances(int resource, int gem, int essence)
    {
        var set = new DailyRewardSet();
        set.Resource.Chance = resource;
        set.Gem.Chance = gem;
        set.Essence.Chance = essence;
        return set;
    }

    static ValuePackData Pack(string name)
    {
        return ValuePackManager.instance.GetValuePackByName(name);
    }

    /// <summary>
    /// Reads the current amount of any collection object by id, whether it is a resource, gem or
    /// want.
    /// </summary>
    static float Held(string id)
    {
        return Collection.GetObject<Base>(id).Amount.Current;
    }

    /// <summary>
    /// Splits the whole log into lines and keeps those with the prefix, in the order they were
    /// written.
    /// </summary>
    string[] Lines(string start)
    {
        return log.ToString().Split(Environment.NewLine).Where(l => l.StartsWith(start)).ToArray();
    }

    [Fact]
    public void DailyRewardOpensForANewIdAndCollectAddsTheRoll()
    {
        Serve("dailyRewardId", "1", "dailyRewardContent", Rewards("01"));
        Assert.True(DailyRewardView.instance.gameObject.activeSelf);
        Assert.Equal(new[] { "Daily reward: day 0, today NORMAL, tomorrow SPECIAL" }, Lines("Daily reward: day"));

        DailyRewardView.instance.Collect();
        // Max x Amount / 100 x weight: wood 200 x 2 / 100 x 1.5, stone 100 x 2 / 100 x 1.
        Assert.Contains(Held("resource_wood") + Held("resource_stone"), new[] { 6f, 2f });
        // Together with the line above, this allows only wood 6 with stone 0, or wood 0 with stone
        // 2.
        Assert.Equal(Held("resource_wood") == 6f, Held("resource_stone") == 0f);

        // Serving the same id again must leave the view closed.
        Serve("dailyRewardId", "1", "dailyRewardContent", Rewards("01"));
        Assert.False(DailyRewardView.instance.gameObject.activeSelf);
    }

    [Fact]
    public void DailyRewardStaysClosedInTheTutorialAndWhileTheWoodsAreSealed()
    {
        Collection.Tutorial.Enabled = true;
        Serve("dailyRewardId", "1", "dailyRewardContent", Rewards("01"));
        Assert.False(DailyRewardView.instance.gameObject.activeSelf);

        Collection.Tutorial.Enabled = false;
        // The tutorial is switched off first, so only the sealed woods can keep the view closed
        // here.
        Collection.GetObject<Explore>("explore_woods").Discover.Sealed = true;
        Serve("dailyRewardId", "1", "dailyRewardContent", Rewards("01"));
        Assert.False(DailyRewardView.instance.gameObject.activeSelf);
    }

    [Fact]
    public void DailyStreakGrowsDayByDayAndBreaksOnASkippedDay()
    {
        foreach (var id in new[] { "5", "6", "7", "8" })
        {
            // Ids 5 to 8 follow one another, so the stored count reaches 4.
            Program.Play(Settings("dailyRewardId", id, "dailyRewardContent", Rewards("x01")));
        }
        string info;
        Collection.TryGetString("dailyReward", out info);
        Assert.Equal("{\"Count\":4,\"Collected\":[6,7,8]}", info);
        // Ids 7 and 8 add no log line. Id 10 skips 9, so the last expected line starts again at
        // day 0.
        foreach (var id in new[] { "7", "8", "10" })
        {
            Program.Play(Settings("dailyRewardId", id, "dailyRewardContent", Rewards("x01")));
        }
        Assert.Equal(new[]
        {
            "Daily reward: day 0, today NORMAL, tomorrow NORMAL",
            "Daily reward: day 1, today NORMAL, tomorrow SPECIAL",
            "Daily reward: day 2, today SPECIAL, tomorrow SPECIAL",
            "Daily reward: day 3, today SPECIAL, tomorrow SPECIAL",
            "Daily reward: day 0, today NORMAL, tomorrow NORMAL",
        }, Lines("Daily reward: day"));
    }

    [Fact]
    public void RewardRollsFollowTheChances()
    {
        Assert.Contains(Chances(1, 0, 0).Random().Id, new[] { "resource_wood", "resource_stone" });
        Assert.Equal("resource_gem", Chances(0, 1, 0).Random().Id);
        Assert.Equal("resource_essence", Chances(0, 0, 1).Random().Id);
        // With essence off, an essence-only set must roll one of the two resources.
        Collection.World.UseEssence = false;
        Assert.Contains(Chances(0, 0, 1).Random().Id, new[] { "resource_wood", "resource_stone" });
    }

    [Fact]
    public void ValuePacksRotateEndToEndWithTheButtonAndShopItems()
    {
        Serve("VALUE_PACK_DISCOUNT_DELAY", "3600");
        string first;
        Assert.True(Collection.TryGetString("vpTestTwo", out first));
        Assert.Contains(first, new[] { "bp", "bp_weak" });
        Assert.False(Collection.TryGetInt("valuePackABTest", out _));
        var names = new[] { first, "vp2", "vp3", "vp4", "vp5", "vp6", "vp7", "vp8" };
        for (int k = 0; k < names.Length; k++)
        {
            // Pack k starts k days plus k delays from now: for k = 2 that is 2 × (86400 + 3600) =
            // 180000 seconds.
            Assert.Equal(Hourglass.ProjectedNow.AddSeconds(k * (86400 + 3600)), Pack(names[k]).settings.start);
        }
        Assert.Equal(8, Program.Shop.childCount);
        Assert.Equal(new[] { "Value pack button: " + first }, Lines("Value pack button"));
        Assert.True(Program.View.gameObject.activeSelf);

        // After one day of running, two popup lines are expected.
        Program.Run(86400);
        Assert.Equal(2, Lines("Value pack popup").Length);
    }

    [Fact]
    public void RotationRestartsOnceItsEndAndTheRepeatDelayHavePassed()
    {
        Serve("VALUE_PACK_DISCOUNT_DURATION", "60", "VALUE_PACK_REPEAT_CYCLE_DELAY", "60");
        var start = Pack("vp2").settings.start;
        // After 8 × 60 seconds the rotation has only reached its end, so resetting must leave
        // vp2's start as it was.
        Program.Run(8 * 60);
        ValuePackManager.instance.ResetTimers();
        Assert.Equal(start, Pack("vp2").settings.start);

        // Another 121 seconds passes the 60-second repeat delay as well, so vp2 is expected to
        // restart 60 seconds ahead and be marked reset.
        Program.Run(121);
        ValuePackManager.instance.ResetTimers();
        Assert.Equal(Hourglass.ProjectedNow.AddSeconds(60), Pack("vp2").settings.start);
        Assert.True(Pack("vp2").settings.isReset);
    }

    [Fact]
    public void ABTestStoresTheRolledPackAndTheSelectedOne()
    {
        // "roll" has chances [0, 1], so it must store the second pack. "chosen" must store its
        // selectedPack and not roll.
        var tests = "{\"Tests\":[{\"name\":\"roll\",\"packs\":[\"vp9\",\"vp9_weak\"],\"chances\":[0,1]},"
            + "{\"name\":\"chosen\",\"selectedPack\":\"vp9\",\"packs\":[\"bp\"],\"chances\":[1]},"
            + "{\"name\":\"none\",\"defaultPack\":\"vp9\",\"packs\":[\"bp\"],\"chances\":[0]}]}";
        Serve("valuePackTest", tests);
        string rolled, chosen;
        Collection.TryGetString("roll", out rolled);
        Collection.TryGetString("chosen", out chosen);
        Assert.Equal(new[] { "vp9_weak", "vp9" }, new[] { rolled, chosen });
        Assert.Equal(new[] { "Value pack button: vp9_weak" }, Lines("Value pack button"));
    }

    [Fact]
    public void BadABTestSettingsFallBackToTheDefaults()
    {
        // Malformed JSON must still leave a stored pack and one button line.
        Serve("valuePackTest", "{bad");
        string first;
        Assert.True(Collection.TryGetString("vpTestTwo", out first));
        Assert.Equal(new[] { "Value pack button: " + first }, Lines("Value pack button"));
    }

    [Fact]
    public void BuyingIsPaidOnlyWhenTheStoreSaysSo()
    {
        Store.Paid = true;
        BillingManager.instance.Purchase("sku_vp8");
        // The flag is cleared before serving, so the vp8 purchase made while it was true is the
        // only paid one.
        Store.Paid = false;
        Serve();
        Assert.True(Pack("vp8").settings.isBought);
        // An unpaid Buy keeps seven shop items and logs no purchase line.
        Program.View.Buy();
        Assert.Equal(7, Program.Shop.childCount);
        Assert.Empty(Lines("Value pack popup: bought"));

        Store.Paid = true;
        Program.View.Buy();
        Assert.Equal(6, Program.Shop.childCount);
        // The paid purchase removes one more item and moves vp2's start to now.
        Assert.Equal(Hourglass.ProjectedNow, Pack("vp2").settings.start);
        Assert.Equal(new[] { "Value pack popup: bought by person_trader" }, Lines("Value pack popup: bought"));

        Pack("vp2").shopItem.Buy();
        Assert.True(Pack("vp2").settings.isBought);
        Assert.Equal(new[] { "Shop item: vp2 bought by person_trader" }, Lines("Shop item: vp2 bought"));
    }

    [Fact]
    public void PacksAreFoundBySkuAndByName()
    {
        // In this data each sku is "sku_" plus the bundle name, and an unknown sku or name gives
        // null.
        Assert.Equal("vp9_weak", ValuePackManager.instance.GetValuePackBySku("sku_vp9_weak").BundleName);
        Assert.Same(Pack("bp_weak"), ValuePackManager.instance.GetValuePackBySku("sku_bp_weak"));
        Assert.Null(ValuePackManager.instance.GetValuePackBySku("sku_none"));
        Assert.Null(Pack("none"));
    }

    [Fact]
    public void WantFiresWhileItsCostsAreHeldUntilItRunsOut()
    {
        var wood = Collection.GetObject<Resource>("resource_wood");
        // With 5 wood the want must not fire, and its count stays at 3.
        wood.Amount.Current = 5;
        WantManager.Instance.TriggerWants(wood);
        Assert.Equal(new[] { 5f, 0f, 3f }, new[] { Held("resource_wood"), Held("resource_gem"), Held("want_wood_for_gems") });

        wood.Amount.Current = 35;
        WantManager.Instance.TriggerWants(wood);
        // From 35 wood, 30 is spent for 3 gems, the want's count falls to 0, and its wood trigger
        // is dropped.
        Assert.Equal(new[] { 5f, 3f, 0f }, new[] { Held("resource_wood"), Held("resource_gem"), Held("want_wood_for_gems") });
        Assert.Empty(Collection.GetWantsFromTrigger("resource_wood"));
    }

    [Fact]
    public void CleanUpDropsTheTriggersOfARunOutWant()
    {
        // Setting the want's amount to 0 by hand shows that CleanUpWants alone removes its
        // trigger.
        Collection.GetObject<Want>("want_wood_for_gems").Amount.Current = 0;
        WantManager.CleanUpWants();
        Assert.Empty(Collection.GetWantsFromTrigger("resource_wood"));
    }

    [Fact]
    public void HuntDataShowsLevelAndTier()
    {
        Assert.Equal("[HuntData] = Level: 1,Tier: 1", new HuntData().ToString());
    }
}
