/*
 * Decides and grants rewards from player progress. A check does nothing during the cooldown after
 * the last reward. Otherwise it looks, in order, for a newly reached reward rank, a newly passed
 * star threshold and a newly unlocked reward level, and it stops at the first hit. Rewards
 * alternate between a growing store discount and a rented item or coins. Progress markers, dates
 * and the last reward kind are kept in one persisted RewardData. The grant methods resolve the
 * check's promise through the shared _lastCheckDeferred.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Info;
using Newtonsoft.Json.Utilities;
using UnityEngine;
using UserProfile;

public class RewardService : MonoBehaviour, IRewardService
{
    private RewardData _rewardData;
    /// <summary>
    /// Replaced at the start of every check. GetDiscountReward and GetItemReward resolve it, so
    /// they only work after InternalCheckForReward has set it.
    /// </summary>
    private Task.ComplitionDeferred<RewardResult> _lastCheckDeferred;

    public Task.ComplitionPromise<RewardResult> CheckForReward()
    {
        return InternalCheckForReward(true);
    }

    /// <summary>
    /// With getReward false, a matched marker is advanced and saved but nothing is granted, and the
    /// returned promise stays unresolved.
    /// </summary>
    private Task.ComplitionPromise<RewardResult> InternalCheckForReward(bool getReward)
    {
        _lastCheckDeferred = new Task.ComplitionDeferred<RewardResult>();
        LoadRewardData();

        // Cooldown example: with a RewardDelay of 3600 and a last reward at 10:00, any check
        // before 11:00 resolves with RewardType.None and changes nothing.
        if (_rewardData.LastRewardDate != null && _rewardData.LastRewardDate.Value +
            TimeSpan.FromSeconds(InfoResolver.ThugInfo.RewardInfo.RewardDelay) > DateTime.Now)
        {
            _lastCheckDeferred.Resolve(new RewardResult(null) { RewardType = RewardType.None});
            return _lastCheckDeferred.Promise();
        }
        
        // Collects every configured rank up to and including the current one. If the current id is
        // not in the list, every rank is collected.
        var rankId = ServiceLocator.Resolve<IUserProfileService>().GetUserRankId();
        var ranksToCheck = new List<int>();
        foreach (var info in InfoResolver.ThugInfo.UserRankInfo.Ranks)
        {
            if(info.Id != rankId)
                ranksToCheck.Add(info.Id);
            else 
                break;
        }
        ranksToCheck.Add(rankId);

        var rankRewardIds = new List<int>();

        // Reward ranks are listed newest first, ending before the last rewarded one, so the first
        // reached entry is the highest reward rank attained. Example: UserRankIds {1,3,5}, last
        // rewarded 1, player at rank 4: the candidates are 5 and 3; 5 is not reached, so 3 is
        // rewarded.
        if (_rewardData.LastUserRankId == null)
        {
            rankRewardIds.AddRange(InfoResolver.ThugInfo.RewardInfo.UserRankIds.Reverse());
        }
        else
        {
            for (var i = InfoResolver.ThugInfo.RewardInfo.UserRankIds.Length - 1; i >= 0; i--)
            {
                // Stops at the last rewarded rank, so only ranks configured after it are
                // candidates.
                if (InfoResolver.ThugInfo.RewardInfo.UserRankIds[i] == _rewardData.LastUserRankId.Value)
                    break;
                rankRewardIds.Add(InfoResolver.ThugInfo.RewardInfo.UserRankIds[i]);
            }
        }
        
        int? rankReward = null;

        foreach (var i in rankRewardIds)
        {
            if (ranksToCheck.Contains(i))
            {
                rankReward = i;
                break;
            }
        }
        
        // One reward per check: reward ranks skipped over are marked done and never rewarded on
        // their own.
        if (rankReward != null)
        {
            _rewardData.LastUserRankId = rankReward;
            SaveRewardData();
            if(getReward)
                RewardAchieved(new UserRankRewardCause(rankReward.Value));
            return _lastCheckDeferred.Promise();
        }

        // A missing LastStarCount counts as 0. Example: thresholds {10,20,30}, last 5, stars 25:
        // 30 fails, 20 matches and LastStarCount becomes 25, so threshold 10 gets no reward of its
        // own.
        var starCount = ServiceLocator.Resolve<ILevelManagementService>().ResolveGameSavedData().TotalStars;
        var lastStarCount = (_rewardData.LastStarCount == null) ? 0 : _rewardData.LastStarCount.Value;
        for (int i = InfoResolver.ThugInfo.RewardInfo.StarsCollected.Length - 1; i >= 0; i--)
        {
            if (InfoResolver.ThugInfo.RewardInfo.StarsCollected[i] <= starCount &&
                InfoResolver.ThugInfo.RewardInfo.StarsCollected[i] > lastStarCount)
            {
                _rewardData.LastStarCount = starCount;
                SaveRewardData();
                if(getReward)
                    RewardAchieved(new StarCollectedRewardCause(InfoResolver.ThugInfo.RewardInfo.StarsCollected[i]));
                return _lastCheckDeferred.Promise();
            }
        }
        
        // Levels use the same newest-first walk as ranks, stopping at LastLevelId; the first
        // unlocked candidate wins.
        var unlockedLevelIds = ServiceLocator.Resolve<ILevelManagementService>().GetUnlockedLevelIds();

        var levelRewardIds = new List<long>();
        if (_rewardData.LastLevelId == null)
        {
            levelRewardIds.AddRange(InfoResolver.ThugInfo.RewardInfo.LevelIds.Reverse());
        }
        else
        {
            for (var i = InfoResolver.ThugInfo.RewardInfo.LevelIds.Length - 1; i >= 0; i--)
            {
                if (InfoResolver.ThugInfo.RewardInfo.LevelIds[i] ==
                    _rewardData.LastLevelId.Value) 
                    break;
                levelRewardIds.Add(InfoResolver.ThugInfo.RewardInfo.LevelIds[i]);
            }
        }

        foreach (var l in levelRewardIds)
        {
            if (unlockedLevelIds.Contains(l))
            {
                _rewardData.LastLevelId = l;
                SaveRewardData();
                if(getReward)
                    RewardAchieved(new GameLevelRewardCause(l));
                return _lastCheckDeferred.Promise();
            }
        }

        // No cause matched, so the promise completes with RewardType.None.
        _lastCheckDeferred.Resolve(new RewardResult(null){RewardType = RewardType.None});
        return _lastCheckDeferred.Promise();
    }

    /// <summary>
    /// Each call advances at most one marker, ranks first, and grants nothing. LastRewardDate is
    /// untouched, so the cooldown check still applies to all three calls.
    /// </summary>
    public void ClearRewardForLogin()
    {
        InternalCheckForReward(false);
        InternalCheckForReward(false);
        InternalCheckForReward(false);
    }

    /// <summary>
    /// Expired discounts give null. A new RewardData has the default DateTime as its expiry, which
    /// is earlier than now, so it gives no discount.
    /// </summary>
    public DiscountInfo GetDiscount()
    {
        LoadRewardData();
        if (_rewardData.LastDiscountExpireTime < DateTime.Now)
        {
            return null;
        }

        return new DiscountInfo
                   {
                       Cause = DiscountCause.Reward,
                       DiscountRatio = _rewardData.LastDiscount,
                       ExpireTime = _rewardData.LastDiscountExpireTime
                   };
    }

    /// <summary>
    /// A purchase made after a discount makes RewardAchieved grant another discount instead of an
    /// item.
    /// </summary>
    public void StatPurchase()
    {
        LoadRewardData();
        _rewardData.LastPurchaseDate = DateTime.Now;
        SaveRewardData();
    }

    private void SaveRewardData()
    {
        ServiceLocator.Resolve<IStorageService>().UpdateData(_rewardData);
    }

    /// <summary>
    /// Loads once and then keeps the in-memory copy; later changes in storage are not reread. When
    /// nothing is stored, it starts from a new RewardData.
    /// </summary>
    private void LoadRewardData()
    {
        if (_rewardData != null) return;

        _rewardData = ServiceLocator.Resolve<IStorageService>().ResolveData<RewardData>() ?? new RewardData();
    }

    /// <summary>
    /// After None or Item comes a discount. After a Discount comes an item, unless a purchase
    /// happened after that discount was given, in which case another discount follows.
    /// </summary>
    private void RewardAchieved(RewardCause rewardCause)
    {
        LoadRewardData();
        switch (_rewardData.LastRewardType)
        {
            case RewardType.None:
                GetDiscountReward(rewardCause);
                break;
            case RewardType.Discount:
                if (_rewardData.LastRewardDate != null)
                {
                    if (_rewardData.LastPurchaseDate != null)
                    {
                        if (_rewardData.LastPurchaseDate.Value > _rewardData.LastRewardDate.Value)
                        {
                            GetDiscountReward(rewardCause);
                        }
                        else
                        {
                            GetItemReward(rewardCause);
                        }
                    }
                    else
                    {
                        GetItemReward(rewardCause);
                    }
                }
                else
                {
                    GetItemReward(rewardCause);
                }
                break;
            case RewardType.Item:
                GetDiscountReward(rewardCause);
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    private void GetDiscountReward(RewardCause rewardCause)
    {
        _rewardData.LastRewardDate = DateTime.Now;
        _rewardData.LastRewardType = RewardType.Discount;      

        // Example: with offers of 10, 20 and 30 and a last discount of 20, the next offer is 30.
        // With a last discount of 30 no offer is higher, so the last offer, 30, is kept.
        var rewardOfferInfo = InfoResolver.ThugInfo.RewardInfo.RewardOfferInfos.FirstOrDefault(info => info.Discount > _rewardData.LastDiscount);
        if (rewardOfferInfo == null)
        {
            rewardOfferInfo = InfoResolver.ThugInfo.RewardInfo.RewardOfferInfos.Last();
        }

        _rewardData.LastDiscount = rewardOfferInfo.Discount;
        // An ActiveDuration of 86400 keeps the discount valid for one day from now.
        _rewardData.LastDiscountExpireTime = DateTime.Now + TimeSpan.FromSeconds(rewardOfferInfo.ActiveDuration);
        _lastCheckDeferred.Resolve(new RewardResult(rewardCause)
        {
            RewardType = RewardType.Discount,
            RewardOfferInfo = rewardOfferInfo
        });
        SaveRewardData();
    }

    private void GetItemReward(RewardCause rewardCause)
    {
        _rewardData.LastRewardDate = DateTime.Now;
        _rewardData.LastRewardType = RewardType.Item;

        // Candidates are non-coin items the player has not yet bought, in config order; ownership
        // is checked at call time.
        var rewardItemInfos =
            InfoResolver.ThugInfo.RewardInfo.RewardItemInfos
                        .Where(info => info.RewardItemType != RewardItemType.Coin &&
                                       !ServiceLocator.Resolve<IUserProfileService>()
                                                      .IsGearNoneLevelBasePurchaseItemPurchased(
                                                          info.PurchaseItemId)).ToArray();

        var coinRewardInfos = InfoResolver.ThugInfo.RewardInfo.RewardItemInfos
                        .Where(info => info.RewardItemType == RewardItemType.Coin).ToArray();

        RewardItemInfo resultInfo;

        // Items are given in sequence: first the first candidate, then the one after
        // LastRewardItemId. When no candidate follows, the last id is not found, or there are no
        // candidates, a random coin entry is chosen, so the config needs at least one. Example:
        // with candidates A, B and C, a last reward of B gives C, and a last reward of C gives
        // coins.
        if (_rewardData.LastRewardItemId == null)
        {
            if (rewardItemInfos.Length == 0)
            {
                var random = new System.Random();
                resultInfo = coinRewardInfos[random.Next(coinRewardInfos.Length)];
                
            }
            else
            {
                resultInfo = rewardItemInfos.First();
            }
        }
        else
        {
            var indexOf = rewardItemInfos.IndexOf(info => info.RewardId == _rewardData.LastRewardItemId.Value);
            if (indexOf < 0 || indexOf == rewardItemInfos.Length - 1)
            {
                var random = new System.Random();
                resultInfo = coinRewardInfos[random.Next(coinRewardInfos.Length)];
            }
            else
            {
                resultInfo = rewardItemInfos[indexOf + 1];
            }   
        }

        // When a coin reward's id is stored here, the next item reward finds no match among the
        // candidates and gives coins again.
        _rewardData.LastRewardItemId = resultInfo.RewardId;

        // Items and sets are rented at price 0 for RentDuration seconds and then put on the
        // character. A set must exist in PurchasableSetInfos, or First throws.
        if (resultInfo.RewardItemType != RewardItemType.Coin)
        {
            if (resultInfo.IsSet)
            {
                ServiceLocator.Resolve<IThugStoreService>().RentSet(resultInfo.PurchaseItemId, 0, true, TimeSpan.FromSeconds(resultInfo.RentDuration));
                CharacterConfigHelper.ConfigPurchasableSetOnCharacter(ServiceLocator.Resolve<IUserProfileService>(), InfoResolver.ThugInfo.PurchasableItemConfig.PurchasableSetInfos.First(info => info.Id == resultInfo.PurchaseItemId));   
            }
            else
            {
                ServiceLocator.Resolve<IThugStoreService>().RentItem(resultInfo.PurchaseItemId, 0, true, TimeSpan.FromSeconds(resultInfo.RentDuration));
                CharacterConfigHelper.ConfigPurchasableItemOnCharacter(ServiceLocator.Resolve<IUserProfileService>(), resultInfo.PurchaseItemId);
            }
        }
        else
        {
            ServiceLocator.Resolve<IUserProfileService>().AddScoreAndCoin(0, resultInfo.CoinCount);
        }

        _lastCheckDeferred.Resolve(new RewardResult(rewardCause)
        {
            RewardType = RewardType.Item,
            RewardItemInfo = resultInfo
        });

        SaveRewardData();
    }
}

/// <summary>
/// Persisted reward state. A null marker means nothing of that kind has been rewarded yet.
/// LastRewardType starts as None, so the first reward is a discount.
/// </summary>
[Serializable]
public class RewardData
{
    public RewardData()
    {
        LastRewardType = RewardType.None;
    }

    public int? LastUserRankId { get; set; }
    public long? LastLevelId { get; set; }
    public int? LastStarCount { get; set; }

    public DateTime? LastRewardDate { get; set; }
    public DateTime? LastPurchaseDate { get; set; }

    public RewardType LastRewardType { get; set; }

    public int LastDiscount { get; set; }
    public long? LastRewardItemId { get; set; }
    public DateTime LastDiscountExpireTime { get; set; }
}
