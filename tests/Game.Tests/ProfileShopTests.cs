/*
 * Drives the profile, store, reward, skinner-box, level and stat services through a
 * GameServerSession, whose static Get, Register, Settle and Until helpers are imported above. Each
 * test opens its own session and disposes of it at the end. EngineLoop.Frame advances the engine,
 * and EngineLoop.Reset is used before assertions that check what was persisted. Settle turns a
 * promise into a value by returning whatever reached its ok or fail callback, so error results can
 * be compared just like successes.
 */
using System;
using System.Linq;
using System.Threading;
using Info;
using Stat;
using UnityEngine;
using UserProfile;
using Xunit;
using static GameServerSession;

public class ProfileShopTests
{
    /// <summary>
    /// Looks up the character whose code is Kerim in the current profile. Single throws if there is
    /// none or more than one, and each call re-reads the live config.
    /// </summary>
    static CharacterConfig Kerim() => Get<IUserProfileService>().ResolveCharactersConfig().Single(c => c.CharacterCode == "Kerim");

    [Fact]
    public void BuyingAndRentingWithCoinsChargesThePriceAndOwnsUntilTheRentEnds()
    {
        using var session = new GameServerSession();
        var store = Get<IThugStoreService>();
        var profile = Get<IUserProfileService>();
        // The expected balance below only works out if a fresh session starts with zero coins, so
        // this gives exactly 1000.
        profile.AddScoreAndCoin(0, 1000);
        store.PurchaseItem(4000001, 450, false);
        CharacterConfigHelper.ConfigPurchasableItemOnCharacter(profile, 4000001);
        // The set and the item are rented for 300 ms, short enough that the sleep further down
        // outlasts both rents.
        store.RentSet(1, 300, false, TimeSpan.FromMilliseconds(300));
        CharacterConfigHelper.ConfigPurchasableSetOnCharacter(profile, InfoResolver.ThugInfo.PurchasableItemConfig.PurchasableSetInfos[0]);
        store.RentItem(2001, 100, false, TimeSpan.FromMilliseconds(300));
        // Worked through: 1000 - 450 = 550, plus 20 is 570, minus the 300 set rent is 270, and
        // minus the 100 item rent leaves 170.
        Assert.Equal(1000 - 450 + 20 - 300 - 100, store.Balance); // +20: first-purchase achievement
        Assert.Equal(1, profile.GetLevelBasePurchasableItemLevel<KnifePurchasableItem>());
        Assert.True(profile.IsGearNoneLevelBasePurchaseItemPurchased(2001));
        // After the two config calls above, Kerim carries the knife at level 1 and exactly one
        // purchasable id, 1001.
        Assert.Equal(("KnifePurchasableItem", 1, 1001L), (Kerim().PurchasableWeaponTypeName, Kerim().PurchasableWeaponLevel, Kerim().PurchasableIds.Single()));
        Assert.Contains(UnityEngine.Analytics.Analytics.Sent, s => (string)s.args[0] == "ItemPurchase");

        // Sleeping 400 ms passes the 300 ms rents. PurgeCharacterConfig then strips the expired
        // rentals, so item 2001 is no longer owned and Kerim's id list empties, while the bought
        // weapon choice stays.
        Thread.Sleep(400);
        profile.PurgeCharacterConfig();
        Assert.False(profile.IsGearNoneLevelBasePurchaseItemPurchased(2001));
        Assert.Empty(Kerim().PurchasableIds);
        Assert.Equal("KnifePurchasableItem", Kerim().PurchasableWeaponTypeName);
    }

    [Fact]
    public void CoinPackIsAddedOnlyWhenBazaarPaysAndItsTokenIsNew()
    {
        using var session = new GameServerSession();
        Register("ali");
        var store = Get<IThugStoreService>();
        // The market has to be started before a coin pack can be bought; Settle yields "ok" only
        // if StartMarket resolves.
        Assert.Equal("ok", Settle((ok, fail) => store.StartMarket().Then(() => ok("ok"), () => fail("no"))));
        var before = store.Balance;
        // With no payment queued in the test billing, the purchase rejects with Failed and the
        // balance stays where it was.
        Assert.Equal(PurchaseCoinErrorResult.Failed, Settle((ok, fail) => store.PurchaseCoinPack("coin_500").Then(() => ok("ok"), e => fail(e))));
        Assert.Equal(before, store.Balance);

        // Queues a payment token that the next coin-pack purchase receives.
        BazaarBilling.PayNextPurchaseForTest("TOKEN-0001");
        Assert.Equal("ok", Settle((ok, fail) => store.PurchaseCoinPack("coin_500").Then(() => ok("ok"), e => fail(e))));
        // coin_500 adds 500 to the balance measured before the purchase.
        Assert.Equal(before + 500, store.Balance);
        // The Transaction analytics event carries the payment token as its fourth argument.
        Assert.Contains(UnityEngine.Analytics.Analytics.Sent, s => s.call == "Transaction" && (string)s.args[3] == "TOKEN-0001");
        // Once the coins are credited, the single stored purchase record is marked Applied.
        Assert.Equal(PurchaseDataStatus.Applied, Get<IStorageService>().ResolveData<PurchaseDataList>().PurchaseDatas.Single().Status);
        // Reporting the same token again is refused as TokenUsed, so one token credits coins at
        // most once.
        Assert.Equal(ReportPurchaseResult.TokenUsed, Settle((ok, fail) => store.ReportPurchaseCoinPack("coin_500", "TOKEN-0001").Then(() => ok("ok"), e => fail(e))));
        Assert.Empty(Debug.Exceptions); // the package list was stored
    }

    [Fact]
    public void AchievementPaysOnceAndItsScoreIsUploaded()
    {
        using var session = new GameServerSession();
        Register("ali");
        var profile = (UserProfileService)Get<IUserProfileService>();
        // One engine frame runs before the achievement is claimed.
        EngineLoop.Frame();
        profile.ClaimAchievement<RankUsAchievement>();
        // The second claim adds nothing: the totals stay at the 10 score and 50 coins from a
        // single claim.
        profile.ClaimAchievement<RankUsAchievement>();
        Assert.True(profile.IsAchievementClaimed<RankUsAchievement>());
        Assert.Equal((10, 50), (profile.GetAddedScore(), profile.GetAddedCoin()));

        // After ReclaimAllAchievements resolves, the local added score drops to 0 and the user
        // service's Score reads 10, so the points have moved from local to uploaded.
        Assert.Equal("ok", Settle((ok, fail) => profile.ReclaimAllAchievements().Then(() => ok("ok"), () => fail("no"))));
        Assert.Equal((0, 10), (profile.GetAddedScore(), Get<UserManagement.IUserManagementService>().Score));
    }

    [Fact]
    public void ProfileKeepsCharactersAndGiftAndRanksByScore()
    {
        using var session = new GameServerSession();
        var profile = Get<IUserProfileService>();
        // A character with one purchasable id and a power mode, together with the last-character
        // and post-process choices, all of which are read back after the reset below.
        profile.UpdateCharacter(new CharacterConfig { CharacterCode = "Kerim", PurchasableIds = new long[] { 1001 }, PurchasablePowerModeTypeName = "OochPurchasableItem" });
        profile.SetLastCharacter("Kerim");
        profile.SetActivePostProcessId(2001);
        // With no score yet, the user sits at rank id 1.
        Assert.Equal(1, profile.GetUserRankId());
        // The gift is requested twice. After the reset IsEidiTaken holds and the balance is 2000,
        // which can only come from the gift, since AddScoreAndCoin below adds no coins.
        profile.GetEidi();
        profile.GetEidi();
        profile.AddScoreAndCoin(5000, 0);

        EngineLoop.Reset(); // same data folder, new services
        profile = Get<IUserProfileService>();
        Assert.Equal(("Kerim", "OochPurchasableItem", 1001L, 2001L), (profile.ResolveLastCharactar(), Kerim().PurchasablePowerModeTypeName, Kerim().PurchasableIds.Single(), profile.GetActivePostProcessId()));
        Assert.True(profile.IsEidiTaken());
        Assert.Equal(2000, Get<IThugStoreService>().Balance);
        // 5000 score reads back as level rank 500 and lifts the rank id from 1 to 2.
        Assert.Equal((500, 2), (profile.GetUserLevelRank(), profile.GetUserRankId()));
    }

    [Fact]
    public void RewardIsGivenOnceForEachRankStarAndLevelMilestone()
    {
        using var session = new GameServerSession();
        var rewards = Get<IRewardService>();
        var levels = Get<ILevelManagementService>();
        // Check runs CheckForReward to completion and returns its RewardResult; a rejection yields
        // null.
        RewardResult Check() => (RewardResult)Settle((ok, fail) => rewards.CheckForReward().Then(r => ok(r), () => fail(null)));
        // Later moves the stored last reward time back two hours, so the wait between rewards
        // counts as passed without any real waiting.
        void Later() => Get<IStorageService>().ResolveData<RewardData>().LastRewardDate -= TimeSpan.FromHours(2);
        // A fresh profile earns nothing.
        Assert.Equal(RewardType.None, Check().RewardType);

        Get<IUserProfileService>().AddScoreAndCoin(5000, 0);
        var rank = Check();
        // Reaching rank 2 with 5000 score gives a rank reward: a discount with ratio 10.
        Assert.Equal((RewardType.Discount, 2, 10), (rank.RewardType, ((UserRankRewardCause)rank.RewardCause).UserRankId, rewards.GetDiscount().DiscountRatio));
        Assert.Equal(RewardType.None, Check().RewardType); // within the delay
        Later();
        Assert.Equal(RewardType.None, Check().RewardType); // nothing new

        var data = levels.ResolveGameSavedData();
        // Three collected stars give an item reward, 1001, which is owned at once and added to
        // Kerim's purchasable ids.
        data.TotalStars = 3;
        levels.SaveGameSavedData(data);
        var star = Check();
        Assert.Equal((RewardType.Item, 3, 1001L), (star.RewardType, ((StarCollectedRewardCause)star.RewardCause).StarCollected, star.RewardItemInfo.PurchaseItemId));
        Assert.True(Get<IUserProfileService>().IsGearNoneLevelBasePurchaseItemPurchased(1001));
        Assert.Equal(new long[] { 1001 }, Kerim().PurchasableIds);

        Later();
        // After another simulated two hours, finishing level 2 gives a level reward whose discount
        // ratio rises to 20.
        data.GameLevelSavedDatas[2] = new GameLevelSavedData { Finished = true };
        levels.SaveGameSavedData(data);
        var level = Check();
        Assert.Equal((RewardType.Discount, 2L, 20), (level.RewardType, ((GameLevelRewardCause)level.RewardCause).GameLevelId, rewards.GetDiscount().DiscountRatio));
    }

    [Fact]
    public void FreeBoxOpensOnceThenWaitsAndBoughtBoxesCountDown()
    {
        using var session = new GameServerSession();
        var boxes = Get<ISkinnerBoxService>();
        var profile = Get<IUserProfileService>();
        // AssertGranted checks the grant that matches the item's type: coins add CoinCount to the
        // balance, a set joins the set ids, and any other item becomes owned.
        void AssertGranted(BoxItemInfo item, int coinsBefore)
        {
            if (item.BoxItemType == BoxItemType.Coin)
                Assert.Equal(coinsBefore + item.CoinCount, Get<IThugStoreService>().Balance);
            else if (item.IsSet)
                Assert.Contains(item.PurchaseItemId, profile.GetPurchasableSetIds());
            else
                Assert.True(profile.IsGearNoneLevelBasePurchaseItemPurchased(item.PurchaseItemId));
        }

        // Box 1 starts with one box; opening it grants from a zero balance and leaves none.
        Assert.Equal(1, boxes.BoxCount(1));
        AssertGranted(boxes.OpenBox(1), 0);
        Assert.Equal(0, boxes.BoxCount(1));
        // The opened free box then waits about four hours, and the scheduled notification uses
        // 14400 seconds, that is 4 × 3600.
        Assert.InRange(boxes.GetBoxActivityDelay(1).TotalHours, 3.9, 4);
        Assert.Contains(Debug.Logs, l => l.Contains("sendNotification") && l.Contains("14400"));

        // Buying box 2 adds three boxes from the package's SkinnerBoxCount, so opening one leaves
        // 2.
        boxes.PurchaseBox(2, new PackageInfo { info = new CoinPackageInfo { SkinnerBoxCount = 3 } });
        var coins = Get<IThugStoreService>().Balance;
        AssertGranted(boxes.OpenBox(2), coins);
        Assert.Equal(2, boxes.BoxCount(2));
    }

    [Fact]
    public void LevelUnlocksWhenThePreviousIsFinishedAndStarsAreKept()
    {
        using var session = new GameServerSession();
        var levels = Get<ILevelManagementService>();
        // On a new profile, level 1 is open, level 2 is locked, and level 1 is the last playable
        // level.
        Assert.Equal((false, true, 1), (levels.IsLevelLocked(1), levels.IsLevelLocked(2), levels.GetLastPlayableGameLevelId()));
        var data = levels.ResolveGameSavedData();
        // Finishing level 1 and adding two stars, then saving, must survive the reset: level 2
        // opens, becomes the last playable level, and the star total reads 0 + 2 = 2.
        data.GameLevelSavedDatas[1] = new GameLevelSavedData { Finished = true };
        data.TotalStars += 2;
        levels.SaveGameSavedData(data);

        EngineLoop.Reset();
        levels = Get<ILevelManagementService>();
        Assert.Equal((false, 2, 2), (levels.IsLevelLocked(2), levels.GetLastPlayableGameLevelId(), levels.ResolveGameSavedData().TotalStars));
    }

    [Fact]
    public void SavedStatIsReadBackAndUnsavedIsNot()
    {
        using var session = new GameServerSession();
        var stats = Get<IStatService>();
        // A stat saved with SaveStats is read back after the reset with MeterMoved 12.
        stats.UpdateStat(new MeterMovedStat { MeterMoved = 12 });
        stats.SaveStats();
        EngineLoop.Frame();
        // TimePlayedStat is updated and frames run, but without SaveStats it never reaches
        // storage.
        stats.UpdateStat(new TimePlayedStat());
        EngineLoop.Frame();

        EngineLoop.Reset();
        Assert.Equal(12, Get<IStatService>().GetStat<MeterMovedStat>().MeterMoved);
        Assert.False(Get<IStorageService>().ContainsData<TimePlayedStat>());
    }
}
