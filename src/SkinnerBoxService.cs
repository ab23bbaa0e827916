/*
 * Tracks loot boxes: a count per bought box and a next-open time per free box, both kept in one
 * persisted SkinnerBoxSavedData. OpenBox draws one item by weight and grants it as coins, a rental
 * or a purchase, putting items on the character. It then uses up the box, either by lowering its
 * count or by scheduling the next free opening with a local notification. Each change is saved
 * right away.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Info;
using UnityEngine;
using UserProfile;

public class SkinnerBoxService : MonoBehaviour, ISkinnerBoxService
{
    private SkinnerBoxSavedData _skinnerBoxSavedData;

    public void PurchaseBox(int boxId, PackageInfo packageInfo)
    {
        LoadData();
        if(!_skinnerBoxSavedData.BoxPurchases.ContainsKey(boxId))
            _skinnerBoxSavedData.BoxPurchases[boxId] = 0;

        // Adds the package's SkinnerBoxCount; two packages of 5 boxes leave a count of 10.
        _skinnerBoxSavedData.BoxPurchases[boxId] += packageInfo.info.SkinnerBoxCount;
        SaveData();
    }

    public int BoxCount(int boxId)
    {
        LoadData();
        var boxInfo = InfoResolver.ThugInfo.SkinnerBoxInfo.GetBoxInfo(boxId);
        // A free box counts as 1 when it has never been opened or its open time has passed, and as
        // 0 otherwise.
        if (boxInfo is FreeBoxInfo)
        {
            if (!_skinnerBoxSavedData.FreeItemOpenTime.ContainsKey(boxId))
                return 1;
            if (_skinnerBoxSavedData.FreeItemOpenTime[boxId] <= DateTime.Now)
                return 1;
            return 0;
        }
        if (!_skinnerBoxSavedData.BoxPurchases.ContainsKey(boxId))
            return 0;
        return _skinnerBoxSavedData.BoxPurchases[boxId];
    }

    public BoxItemInfo OpenBox(int boxId)
    {
        var boxInfo = InfoResolver.ThugInfo.SkinnerBoxInfo.GetBoxInfo(boxId);
        var boxUnits = boxInfo.Items;
        // Weighted draw in which a Chance of 0 counts as weight 1. Example: chances {0, 3} sum to
        // 4; a pick of 0 is below the first running total of 1 and selects the first item, while
        // picks 1 to 3 select the second.
        var sum = boxUnits.Sum(info => info.Chance == 0 ? 1 : info.Chance);
        var random = new System.Random();
        var pick = random.Next(sum);
        var totalChance = 0;
        // A box needs at least one item, or First throws.
        var result = boxUnits.First(); 
        foreach (var boxItemInfo in boxUnits)
        {
            totalChance += boxItemInfo.Chance == 0 ? 1 : boxItemInfo.Chance;
            if (pick >= totalChance) continue;
            result = boxItemInfo;
            break;
        }

        LoadData();

        if (result.BoxItemType == BoxItemType.Coin)
        {
            ServiceLocator.Resolve<IUserProfileService>().AddScoreAndCoin(0, result.CoinCount);
        }
        else
        {
            // Rent grants the item for RentDuration seconds; otherwise it is bought outright. Both
            // cost 0.
            if (result.Rent)
            {
                if(result.IsSet)
                    ServiceLocator.Resolve<IThugStoreService>().RentSet(result.PurchaseItemId, 0, true, TimeSpan.FromSeconds(result.RentDuration));
                else
                    ServiceLocator.Resolve<IThugStoreService>().RentItem(result.PurchaseItemId, 0, true, TimeSpan.FromSeconds(result.RentDuration));
            }
            else
            {
                if (result.IsSet)
                    ServiceLocator.Resolve<IThugStoreService>().PurchaseSet(result.PurchaseItemId, 0, true);
                else
                    ServiceLocator.Resolve<IThugStoreService>().PurchaseItem(result.PurchaseItemId, 0, true);
            }

            if (result.IsSet)
            {
                var purchasableSetInfo = InfoResolver.ThugInfo.PurchasableItemConfig.PurchasableSetInfos.First(info => info.Id == result.PurchaseItemId);
                CharacterConfigHelper.ConfigPurchasableSetOnCharacter(ServiceLocator.Resolve<IUserProfileService>(), purchasableSetInfo);
            }
            else
            {
                CharacterConfigHelper.ConfigPurchasableItemOnCharacter(ServiceLocator.Resolve<IUserProfileService>(), result.PurchaseItemId);
            }
        }

        var freeBoxInfo = boxInfo as FreeBoxInfo;
        if (freeBoxInfo != null)
        {
            // The next free opening is UseDelay seconds from now, and a local notification is
            // scheduled for the same moment.
            _skinnerBoxSavedData.FreeItemOpenTime[boxId] = DateTime.Now + TimeSpan.FromSeconds(freeBoxInfo.UseDelay);
            ServiceLocator.Resolve<ILocalNotificationService>().Notify("بقچه جدید", "بقچه جدید", "بدو بدو که بقچه جدید رسید",
                                                                       TimeSpan.FromSeconds(freeBoxInfo.UseDelay));
        }
        else
        {
            // Any box that is not free must be a PurchasableBoxInfo, or the cast throws. It must
            // also have a BoxPurchases entry, or the decrement throws.
            var purchasableBoxInfo = (PurchasableBoxInfo) boxInfo;
            _skinnerBoxSavedData.BoxPurchases[boxId]--;
        }

        SaveData();

        return result;
    }

    /// <summary>
    /// Negative once the free open time has passed; zero if the box has never been opened.
    /// </summary>
    public TimeSpan GetBoxActivityDelay(int boxId)
    {
        LoadData();
        if (!_skinnerBoxSavedData.FreeItemOpenTime.ContainsKey(boxId))
            return TimeSpan.Zero;
        return _skinnerBoxSavedData.FreeItemOpenTime[boxId] - DateTime.Now;
    }
    
    /// <summary>
    /// Cached after the first load. When storage has nothing, a new empty record is created and
    /// saved at once.
    /// </summary>
    private void LoadData()
    {
        if (_skinnerBoxSavedData != null) return;

        _skinnerBoxSavedData = ServiceLocator.Resolve<IStorageService>().ResolveData<SkinnerBoxSavedData>();
        if (_skinnerBoxSavedData == null)
        {
            _skinnerBoxSavedData = new SkinnerBoxSavedData();
            SaveData();
        }
    }

    private void SaveData()
    {
        ServiceLocator.Resolve<IStorageService>().UpdateData(_skinnerBoxSavedData);
    }
}

[Serializable]
public class SkinnerBoxSavedData
{
    public SkinnerBoxSavedData()
    {
        BoxPurchases = new Dictionary<int, int>();
        FreeItemOpenTime = new Dictionary<int, DateTime>();
    }

    public Dictionary<int, int> BoxPurchases { get; set; }
    public Dictionary<int, DateTime> FreeItemOpenTime { get; set; }
}
