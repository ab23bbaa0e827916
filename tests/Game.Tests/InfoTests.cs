/*
 * Checks the game info reached through InfoResolver.ThugInfo: how many achievements and
 * purchasable items it builds, how item IDs map to item levels, how placeholders in achievement
 * titles are filled, and how an inverted stat bar resolves. Each test reads the same shared
 * ThugInfo instance and sets nothing up of its own.
 */
using System;
using System.Linq;
using Info;
using Xunit;

public class InfoTests
{
    [Fact]
    public void ConfigLoadsAndInitializeBuildsAchievementAndItemLists()
    {
        var info = InfoResolver.ThugInfo;
        Assert.Equal(32, info.Achievements.Length);
        // The array must have its full length with no slot left null.
        Assert.DoesNotContain(null, info.Achievements);
        Assert.Equal(14, info.GetPurchasableItemInfos().Length);
        // The generic lookup by type must return the configured instance itself, so Same is used
        // rather than Equal.
        Assert.Same(info.PurchasableItemConfig.KnifePurchasableItem, info.GetLevelBasePurchasableItemInfo<KnifePurchasableItem>());
    }

    [Fact]
    public void LeveledItemOwnsOneIdPerLevel()
    {
        var info = InfoResolver.ThugInfo;
        // A leveled item takes one consecutive ID per level: 4000001 resolves to the knife's level
        // 2 name.
        Assert.Equal("چاقو 2".Persian(), info.GetPurchaseItemInfoName(4000001));
        Assert.Equal("کلاه شاپو".Persian(), info.GetPurchaseItemInfoName(1001));
        // 4000002 lies past the knife's last level; Assert.Throws matches the exact type, so the
        // lookup must throw System.Exception itself and not a subclass.
        Assert.Throws<Exception>(() => info.GetPurchaseItemInfoName(4000002));
    }

    [Fact]
    public void LeveledAchievementTitleTakesTierFieldsThenItsOwn()
    {
        var timer = InfoResolver.ThugInfo.AchivementConfig.HoldDownTimerAchievement;
        Assert.Equal(2, timer.GetAchivementLevelInfos().Length);
        // Level index 1 fills {Count} from that tier's fields, giving 3, while index -1 picks no
        // tier and leaves the placeholder unfilled.
        Assert.Equal("3 بار وقت رو زیر 5 نگه دار".Persian(), timer.GetDisplayName(1));
        Assert.Equal("{Count} بار وقت رو زیر 5 نگه دار".Persian(), timer.GetDisplayName(-1));
        // With no tiers, the achievement's own fields fill the placeholders: Coin 50 replaces
        // {Coin}.
        Assert.Equal("50 coins", new TelegramAchievement { DisplayName = "{Coin} coins", Coin = 50 }.GetDisplayName());
    }

    [Fact]
    public void ReverseStatBarIsFullAtTheLowestValue()
    {
        var info = InfoResolver.ThugInfo;
        var powerModes = info.GetPurchasableItemInfos().OfType<PowerModePurchasableItem>().ToArray<LevelBasePurchasableItem>();
        // The brick's attributes are resolved for level 1 against the power-mode items found
        // above.
        var coolDown = info.PurchasableItemConfig.BrickPurchasableItem.ResolveLevelBaseAttributes(powerModes, 1)
            .Single(attribute => attribute.Name == "CoolDownTime");
        Assert.True(coolDown.Invert);
        // CoolDownTime is inverted, so its lowest value gives a full bar of 1.
        Assert.Equal(1f, coolDown.ResolveFloatValue());
    }
}
