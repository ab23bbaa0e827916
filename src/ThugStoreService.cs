/*
 * Sells coin packs through an in-app store provider, spends the player's coins on items and sets,
 * and builds the catalog the market shows. A coin purchase goes through the provider first and is
 * saved locally as not applied. It is then reported to the server and marked applied or invalid,
 * and CheckFailedPurchased resends any record still not applied. StartMarket must succeed before
 * coin-pack reporting, because it loads the package list those methods search. Item and set
 * spending changes the balance and ownership in the user profile service, then runs the
 * achievement checks and sends analytics.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Info;
using Purchase;
using Stat;
using Task;
using UnityEngine;
using UserManagement;
using UserProfile;
using Object = UnityEngine.Object;

public class ThugStoreService : MonoBehaviour, IThugStoreService {
    private const bool PurchaseFromClient = true;

    /// <summary>
    /// The store provider is created when the field is initialised, and Update calls its Refresh
    /// every frame.
    /// </summary>
    private IPurchaseProvider _purchaseProvider = new BazzarPurchaseProvider();
    /// <summary>
    /// Guards CacheServerItems so the item and set list requests are started at most once per
    /// instance, even if they fail.
    /// </summary>
    private bool _isServerPriceChached;
    /// <summary>
    /// Static, so it is shared by every instance of this component; the first Start sets it.
    /// </summary>
    private static bool _isInitialized;
    private bool _isMarketStarted;

	[Dependent] private IConnectionService _connectionService;
    [Dependent] private IStorageService _storageService;
	[Dependent] private IUserManagementService _userManagementService;
    [Dependent] private IUserProfileService _userProfileService;

    /// <summary>
    /// Filled by StartMarket. ReportPurchaseCoinPack searches it with First, so it needs a
    /// successful StartMarket. InternalPurchaseCoinPack skips its analytics while it is null.
    /// </summary>
    private PackageInfo[] _packageInfoes;
	/// <summary>
	/// Static list that every instance adds itself to in Start.
	/// </summary>
	private static readonly List<object> items = new List<object> ();

    /// <summary>
    /// The shown balance is the stored UserData balance plus the coins the profile service reports
    /// as added. With no UserData, only the added coins count.
    /// </summary>
    public int Balance {
        get {
            UserData u = _storageService.ResolveData<UserData> ();
            if (u != null) {
                return u.balance + ((UserProfileService) ServiceLocator.Resolve<IUserProfileService> ()).GetAddedCoin ();
            } else {
                return ((UserProfileService) ServiceLocator.Resolve<IUserProfileService> ()).GetAddedCoin ();
            }
        }
    }

    public ErrorPromise<PurchaseCoinErrorResult> PurchaseCoinPack (string packageId) {
        return InternalPurchaseCoinPack (packageId);
    }

    /// <summary>
    /// Reports a purchase token to the server without making a new purchase. Non-base packages are
    /// reported once. A base package, or one whose info is null, is tried first, followed by each
    /// package whose BasePackage names it, in array order. The first success resolves the result.
    /// </summary>
    public ErrorPromise<ReportPurchaseResult> ReportPurchaseCoinPack(string packageId, string purchaseToken) {
        // First throws when the id is not in the loaded package list.
        var package = _packageInfoes.First(info => info.id == packageId);
        if (package.info != null && package.info.PackageType != PackageType.Base) {
            return InternalReportPurchaseCoinPack(packageId, purchaseToken);
        } else {
            // Example: base "A" with variants "B" and "C" gives [A, B, C]. If A fails with
            // InvalidPurchaseToken, B is tried. If B succeeds, the result resolves and C is never
            // sent.
            var packages = new[] { package }.Concat(_packageInfoes.Where(info => info.info.BasePackage == packageId)).ToArray();
            var counter = 0;
            var lastResult = ReportPurchaseResult.Failed;
            var deferred = new ErrorDeferred<ReportPurchaseResult>();
            // Declared as null before it is assigned, so the lambda can call itself to move on to
            // the next package.
            Action callReport = null;

            callReport = () => {
                // All packages were tried, so the result is rejected with the error of the last
                // attempt. With [A, B, C] all failing, that is C's result.
                if (counter >= packages.Length) {
                    deferred.Reject(lastResult);
                } else {
                    InternalReportPurchaseCoinPack(packages[counter].id, purchaseToken).Then(() => {
                        deferred.Resolve();
                    }, result => {
                        switch (result) {
                            case ReportPurchaseResult.Failed:
                            case ReportPurchaseResult.InvalidPurchaseToken:
                                // Failed and InvalidPurchaseToken let the next package be tried.
                                lastResult = result;
                                counter++;
                                callReport();
                                break;
                            // TokenUsed stops the chain at once, since the token was already
                            // consumed.
                            case ReportPurchaseResult.TokenUsed:
                                deferred.Reject(ReportPurchaseResult.TokenUsed);
                                break;
                            default:
                                throw new ArgumentOutOfRangeException("result", result, null);
                        }
                    });
                }
            };

            callReport();

            return deferred.Promise();
        }
    }

    /// <summary>
    /// Sends one package-sold report and turns the web outcome into a ReportPurchaseResult. A fresh
    /// GUID is used as the payload on each call.
    /// </summary>
    private ErrorPromise<ReportPurchaseResult> InternalReportPurchaseCoinPack(string packageId, string purchaseToken) {
        var deferred = new ErrorDeferred<ReportPurchaseResult>();
        _connectionService.Post<UserData>(new MethodData() {
            PersistType = PersistType.SaveNotLoad,
            ServiceAddress = "purchase/package-sold"
        }, new Dictionary<string, object>() {
            { "packageId",  packageId },
            { "purchaseToken",  purchaseToken },
            { "payload",  Guid.NewGuid ().ToString () },
            { "userId", _storageService.ResolveData<UserData>().userId }
        })
        .Then(data => {
            deferred.Resolve();
        }, webError => {
            // Only HTTP status errors are sorted: 500 means an invalid token and 403 means the
            // token was used. Every other error, including non-status errors, becomes Failed.
            if (webError.WebErrorType == WebErrorType.StatusError && webError.Status == 500) {
                deferred.Reject(ReportPurchaseResult.InvalidPurchaseToken);
            } else if (webError.WebErrorType == WebErrorType.StatusError && webError.Status == 403) {
                deferred.Reject(ReportPurchaseResult.TokenUsed);
            } else {
                deferred.Reject(ReportPurchaseResult.Failed);
            }
        });
        return deferred.Promise();
    }

    /// <summary>
    /// Order of steps: reclaim achievements, require a logged-in user, buy through the provider,
    /// save the purchase locally, then report it to the server. The returned promise resolves only
    /// after the server accepts the report.
    /// </summary>
    private ErrorPromise<PurchaseCoinErrorResult> InternalPurchaseCoinPack(string packageId) {
        ErrorDeferred<PurchaseCoinErrorResult> deferred = new ErrorDeferred<PurchaseCoinErrorResult> ();
        try {
            // This GUID goes to the provider as the payload. The payload stored and sent later is
            // the one the provider hands back.
            var payload = Guid.NewGuid().ToString();

            // If reclaiming achievements fails, the purchase is rejected as Failed before the
            // provider is contacted.
            _userProfileService.ReclaimAllAchievements().Then(() => {
                if (!ServiceLocator.Resolve<IUserManagementService>().IsLoggedIn) {
                    deferred.Reject(PurchaseCoinErrorResult.NotRegisterdUser);
                } else {
                    _purchaseProvider.Purchase (packageId, payload).Then (succeded => {
                        // The purchase is saved as NotApplied before the server call. If the
                        // report fails or the app stops, the record stays and CheckFailedPurchased
                        // can resend it.
                        var datas = _storageService.ResolveData<PurchaseDataList> ();
                        if (datas == null) {
                            datas = new PurchaseDataList();
                        }
                        datas.PurchaseDatas.Add(new PurchaseData() {
                            PurchaseTokenData = succeded.Token,
                            PurchasePayload = succeded.Payload,
                            Status = PurchaseDataStatus.NotApplied,
                            PackageId = succeded.PackageId
                        });
                        _storageService.UpdateData (datas);
                        var methodData = new MethodData () {
                            PersistType = PersistType.SaveNotLoad,
                            ServiceAddress = "purchase/package-sold"
                        };
                        _connectionService.Post<UserData> (methodData, new Dictionary<string, object>{
                            { "packageId", succeded.PackageId },
                            { "purchaseToken", succeded.Token },
                            { "payload", succeded.Payload },
                            { "userId", _storageService.ResolveData<UserData>().userId }
                        }).Then (data => {
                            var datas1 = _storageService.ResolveData<PurchaseDataList> ();
                            // Records are matched by purchase token, not by package id, so two
                            // purchases of the same pack are kept apart.
                            var purcData = datas1.PurchaseDatas.FirstOrDefault (data1 => data1.PurchaseTokenData == succeded.Token);
                            if (purcData != null) {
                                purcData.Status = PurchaseDataStatus.Applied;
                            }
                            _storageService.UpdateData (datas1);
                            if (_packageInfoes != null) {
                                // First throws if the bought package is missing from the loaded
                                // list. The price for analytics comes from that list.
                                var info = _packageInfoes.First (info1 => info1.id == succeded.PackageId);
                                ServiceLocator.Resolve<IAnalyticsService> ().StatCoinPurchase (info.id, succeded.Token, info.price);
                            }
                            ServiceLocator.Resolve<IRewardService>().StatPurchase();
                            deferred.Resolve();
                        }, webError => {
                            // Only a 500 marks the record InvalidPurchaseToken, so it is never
                            // resent. Other errors leave it NotApplied for a retry, yet the caller
                            // still gets Failed.
                            if (webError.WebErrorType == WebErrorType.StatusError && webError.Status == 500) {
                                var datas1 = _storageService.ResolveData<PurchaseDataList> ();
                                var purcData = datas1.PurchaseDatas.FirstOrDefault (data => data.PurchaseTokenData == succeded.Token);
                                if (purcData != null) {
                                    purcData.Status = PurchaseDataStatus.InvalidPurchaseToken;
                                }
                                _storageService.UpdateData (datas1);
                            }

                            deferred.Reject (PurchaseCoinErrorResult.Failed);
                        });
                    }, failed => {
                        // A cancel by the player is kept apart from other provider failures.
                        deferred.Reject (failed.Canceled ? PurchaseCoinErrorResult.Canceled : PurchaseCoinErrorResult.Failed);

                    });
                }
            }, () => {
                deferred.Reject (PurchaseCoinErrorResult.Failed);
            });
            return deferred.Promise (); 
        } catch (Exception e) {
            deferred.Reject (PurchaseCoinErrorResult.Failed);
            return deferred.Promise (); 
        }
    }

    /// <summary>
    /// Reads AnalyticPurchasableAttribute from the runtime type of the info, inherited ones
    /// included, and falls back to "Other" when the type has none.
    /// </summary>
    private string GetPurchaseItemCategory (PurchasableItemInfo purchasableItemInfo) {
        var analyticCategory = purchasableItemInfo.GetType ().GetCustomAttributes (typeof(AnalyticPurchasableAttribute), true).OfType<AnalyticPurchasableAttribute> ().FirstOrDefault ();
        return analyticCategory != null ? analyticCategory.Category : "Other";
    }

    /// <summary>
    /// Marks the item owned. Unless it is free, the cost is taken off as negative coins and the
    /// achievement checks run. The analytics that follow cannot fail the call, and the promise is
    /// always resolved before it is returned.
    /// </summary>
    public Promise PurchaseItem (long itemId, long cost, bool free) {
        Deferred deferred = new Deferred ();
        ServiceLocator.Resolve<IUserProfileService> ().ItemPurchased (itemId);
        if (!free) {
            // The long cost is cast to int before it is negated.
            ServiceLocator.Resolve<IUserProfileService> ().AddScoreAndCoin (0, - (int) cost);
        }
        if (!free) {
            CheckPurchaseForMarketAchievement (itemId, true);
        }
        //Analytics
        try {
            foreach (var itemInfo in InfoResolver.ThugInfo.GetPurchasableItemInfos ()) {
                // Plain items are matched by their own id. The break here leaves the outer loop,
                // so scanning stops at the first match.
                if (itemInfo is NoneLevelBasePurchasableItem) {
                    if (itemInfo.Id == itemId) {
                        ServiceLocator.Resolve<IAnalyticsService> ().StatItemPurchase (itemInfo.GetName (), GetPurchaseItemCategory (itemInfo), cost, itemInfo.GetName ());
                        break;
                    }
                } else {
                    // Every info that is not a NoneLevelBasePurchasableItem is cast to
                    // LevelBasePurchasableItem. A cast failure is swallowed by the catch below.
                    var levelBasePurchasableItem = (LevelBasePurchasableItem) itemInfo;
                    var index = 0;
                    foreach (var levelInfo in levelBasePurchasableItem.GetPurchasableLevelInfos ()) {
                        // Each level has the id Id + index, as in ResolveLocalItemId. Example: Id
                        // 200 with 3 levels covers 200, 201 and 202, so id 202 is reported as
                        // "Name_2".
                        if (itemId == levelBasePurchasableItem.Id + index) {
                            ServiceLocator.Resolve<IAnalyticsService> ().StatItemPurchase (itemInfo.GetName () + "_" + index, GetPurchaseItemCategory (itemInfo), cost, itemInfo.GetName () + "_" + index);
                            // This break leaves only the inner level loop, so the outer scan goes
                            // on through the remaining infos.
                            break;
                        }
                        index++;
                    }
                }
            }
        } catch (Exception e) {
        }
        deferred.Resolve ();
        return deferred.Promise ();
    }

    /// <summary>
    /// The set is marked owned and the coins are taken before the set config is searched. If setId
    /// is missing from the config, First throws after those changes are already made.
    /// </summary>
    public Promise PurchaseSet (long setId, long cost, bool free) {
        Deferred deferred = new Deferred ();
        ServiceLocator.Resolve<IUserProfileService> ().SetPurchased (setId);
        if (!free) {
            ServiceLocator.Resolve<IUserProfileService> ().AddScoreAndCoin (0, - (int) cost);
        }
        var infoCorrespondingSet = InfoResolver.ThugInfo.PurchasableItemConfig.PurchasableSetInfos.First (info => info.Id == setId);
        // Example: set id 7 gives the analytics event name "Set_7".
        var eventName = "Set_" + infoCorrespondingSet.Id;
        ServiceLocator.Resolve<IAnalyticsService> ().StatSetPurchase (eventName, "CustomSet", cost, eventName);
        if (!free) {
            CheckPurchaseForMarketAchievement (setId, false);
        }
        deferred.Resolve ();
        return deferred.Promise ();
    }


    /// <summary>
    /// Renting charges the cost unless it is free and records the rental with its duration. No
    /// analytics or achievement checks run.
    /// </summary>
    public Promise RentItem (long itemId, long cost, bool free, TimeSpan rentDuration) {
        var deferred = new Deferred ();
        if (!free) {
            ServiceLocator.Resolve<IUserProfileService> ().AddScoreAndCoin (0, - (int) cost);
        }
        ServiceLocator.Resolve<IUserProfileService> ().ItemRented (itemId, rentDuration);
        deferred.Resolve ();
        return deferred.Promise ();
    }

    public Promise RentSet (long setId, long cost, bool free, TimeSpan rentDuration) {
        var deferred = new Deferred ();
        if (!free) {
            ServiceLocator.Resolve<IUserProfileService> ().AddScoreAndCoin (0, - (int) cost);
        }
        ServiceLocator.Resolve<IUserProfileService> ().SetRented (setId, rentDuration);
        deferred.Resolve ();
        return deferred.Promise ();
    }

    /// <summary>
    /// Runs the four market achievement checks on every paid purchase. The first one also raises
    /// the stored buy count, so each paid purchase is counted once.
    /// </summary>
    private void CheckPurchaseForMarketAchievement (long setOrItemId, bool item) {
        CheckForPurchaseFromMarketAchievement ();
        CheckForOpenAllPowerModesAchievement ();
        CheckForUpgradeAnyPowerModeToEndAchievement ();
        CheckForUpgradeAllPowerModeToEndAchievement ();
    }

    /// <summary>
    /// The highest level of a power mode is its level count minus one; with 4 levels that is level
    /// 3. All returns true when no power modes are configured, so the achievement is then claimed.
    /// </summary>
    private void CheckForUpgradeAllPowerModeToEndAchievement () {
        if (ServiceLocator.Resolve<IUserProfileService> ().IsAchievementClaimed<UpgradeAllPowerModeToEndAchievement> ()) {
            return;
        }
        var all = InfoResolver.ThugInfo.GetPurchasableItemInfos ().OfType<PowerModePurchasableItem> ().All (info => {
            var levelBasePurchasableItemLevel = ServiceLocator.Resolve<IUserProfileService> ().GetLevelBasePurchasableItemLevel (info.GetType ());
            return levelBasePurchasableItemLevel.HasValue && levelBasePurchasableItemLevel.Value == info.GetPurchasableLevelInfos().Length - 1;
        });
        if (all) {
            ServiceLocator.Resolve<IUserProfileService> ().ClaimAchievement<UpgradeAllPowerModeToEndAchievement> ();
        }
    }

    /// <summary>
    /// Same test as above with Any, so one power mode at its highest level is enough. An empty list
    /// gives false.
    /// </summary>
    private static void CheckForUpgradeAnyPowerModeToEndAchievement () {
        if (ServiceLocator.Resolve<IUserProfileService> ().IsAchievementClaimed<UpgradeAnyPowerModeToEndAchievement> ()) {
            return;
        }
        var any = InfoResolver.ThugInfo.GetPurchasableItemInfos ().OfType<PowerModePurchasableItem> ().Any (info => {
            var levelBasePurchasableItemLevel = ServiceLocator.Resolve<IUserProfileService> ().GetLevelBasePurchasableItemLevel (info.GetType ());
            return levelBasePurchasableItemLevel.HasValue && levelBasePurchasableItemLevel.Value == info.GetPurchasableLevelInfos().Length - 1;
        });
        if (any) {
            ServiceLocator.Resolve<IUserProfileService> ().ClaimAchievement<UpgradeAnyPowerModeToEndAchievement> ();
        }
    }

    /// <summary>
    /// Counts a power mode as opened when the profile holds any level for its type.
    /// </summary>
    private static void CheckForOpenAllPowerModesAchievement () {
        if (ServiceLocator.Resolve<IUserProfileService> ().IsAchievementClaimed<OpenAllPowerModesAchievement> ()) {
            return;
        }
        var all = InfoResolver.ThugInfo.GetPurchasableItemInfos ().OfType<PowerModePurchasableItem> ().All (info => ServiceLocator.Resolve<IUserProfileService> ().GetLevelBasePurchasableItemLevel (info.GetType ()).HasValue);
        if (all) {
            ServiceLocator.Resolve<IUserProfileService> ().ClaimAchievement<OpenAllPowerModesAchievement> ();
        }
    }

    /// <summary>
    /// The buy count is raised and saved before the achievement is checked, so the count grows even
    /// when no level can be claimed.
    /// </summary>
    private static void CheckForPurchaseFromMarketAchievement () {
        var statService = ServiceLocator.Resolve<IStatService> ();
        var purchaseCountStat = statService.GetStat<PurchaseCountStat> ();
        purchaseCountStat.BuyCount++;
        statService.UpdateStat (purchaseCountStat);
        statService.SaveStats ();

        // Only the next claimable level is tested, so one call claims at most one level, even when
        // the count already meets several.
        var claimableAchievement = ServiceLocator.Resolve<IUserProfileService>().GetNextClaimableAchievement<PurchaseFromMarketAchievement>();
        if (claimableAchievement == null) {
            return;
        }
        var levelInfo = (PurchaseFromMarketAchievementLevelInfo) claimableAchievement.GetLevelInfo ();
        if (purchaseCountStat.BuyCount >= levelInfo.Count) {
            claimableAchievement.Claim ();
        }
    }

    /// <summary>
    /// Flattens the purchasable config into one ItemInfo list. A level-based item gives one entry
    /// per level, with id Id + level index, name "Name_index" and set 0, matching the ids
    /// PurchaseItem searches for.
    /// </summary>
    private ItemData ResolveLocalItemId () {
        var itemData = new ItemData ();
        List<ItemInfo> list = new List<ItemInfo> ();
        foreach (var purchasableItemInfo in InfoResolver.ThugInfo.GetPurchasableItemInfos ()) {
            if (purchasableItemInfo is NoneLevelBasePurchasableItem) {
                var noneLevelPurchasable = ((NoneLevelBasePurchasableItem) purchasableItemInfo);
                list.Add (new ItemInfo () {
                    cost = noneLevelPurchasable.Cost,
                    id = noneLevelPurchasable.Id,
                    name = noneLevelPurchasable.GetName (),
                    set = noneLevelPurchasable.SetId
                });
            } else {
                var levelBasePurchasable = ((LevelBasePurchasableItem) purchasableItemInfo);
                var counter = 0;
                foreach (var purchasableLevelInfo in levelBasePurchasable.GetPurchasableLevelInfos()) {
                    list.Add(new ItemInfo() {
                        cost = purchasableLevelInfo.Cost,
                        id = levelBasePurchasable.Id + counter,
                        name = string.Format("{0}_{1}", purchasableItemInfo.GetName(), counter),
                        set = 0
                    });
                    counter++;
                }
            }
        }
        itemData.items = list.ToArray ();
        return itemData;
    }

    /// <summary>
    /// Builds the set list from local config and casts each long id to int.
    /// </summary>
    private SetData ResolveLocalSetData () {
        var setData = new SetData ();
        var sets = new List<SetInfo> ();
        foreach (var info in InfoResolver.ThugInfo.PurchasableItemConfig.PurchasableSetInfos) {
            sets.Add (new SetInfo () {
                cost = info.Cost,
                id = (int) info.Id,
                name = info.Name
            });
        }
        setData.sets = sets.ToArray ();
        return setData;
    }

    /// <summary>
    /// Encodes ownership in one array: owned items have setId 0 and owned sets have itemId 0.
    /// </summary>
    private ItemIdData ResolveLocalItemIdData() {
        var itemIdData = new ItemIdData();
        var items = new List<UserItemInfo>();
        foreach (var purchasableItemId in ServiceLocator.Resolve<IUserProfileService>().GetPurchasableItemIds()) {
            items.Add(new UserItemInfo() {
                itemId = (int) purchasableItemId,
                setId = 0
            });
        }
        foreach (var purchasableSetId in ServiceLocator.Resolve<IUserProfileService>().GetPurchasableSetIds()) {
            items.Add(new UserItemInfo() {
                itemId = 0,
                setId = (int)purchasableSetId
            });
        }
        itemIdData.items = items.ToArray();
        return itemIdData;
    }

    /// <summary>
    /// این متد لیست آیتم هایی که برای خرید قابل دسترس هستند را از سرور دریافت میکند
    /// </summary>
    private void CacheServerItems () {
        if (_isServerPriceChached) {
            return;
        }
        _isServerPriceChached = true;
        // The set list is requested only after the item list request succeeds. Neither result is
        // read here.
        _connectionService.Get<ItemData> (new MethodData () {
            PersistType = PersistType.Save,
            ServiceAddress = "asset/item-list"
        }, new Dictionary<string, object> ())
                .Then (itemData => {
                    _connectionService.Get<SetData> (new MethodData () {
                        PersistType = PersistType.Save,
                        ServiceAddress = "asset/set-list",
                        ContainLoginInfo = true
                    }, new Dictionary<string, object> ())
                                      .Then (setData => {

                        });
                });
    }

    /// <summary>
    /// Builds the market catalog from local config, not from the server lists. It resolves before
    /// returning and does not wait for the requests started by CacheServerItems.
    /// </summary>
    public ComplitionPromise<ServerPurchaseItemCollection> ResolvePurchaseItemInfoes () {
        CacheServerItems ();
        var deferred = new ComplitionDeferred<ServerPurchaseItemCollection> ();
        ItemData itemData = ResolveLocalItemId ();

        // A stored ItemData, when present, replaces the cost of each configured item with the same
        // id. Stored entries with no configured match are ignored.
        if (ServiceLocator.Resolve<IStorageService> ().ContainsData<ItemData> ()) {
            var itemDataLocal = ServiceLocator.Resolve<IStorageService> ().ResolveData<ItemData> ();
            foreach (var itemInfo in itemData.items) {
                // Copies the loop variable so that the lambda captures this iteration's item.
                var itemInfo1 = itemInfo;
                var infoLocal = itemDataLocal.items.FirstOrDefault (info => info.id == itemInfo1.id);
                if (infoLocal != null) {
                    itemInfo.cost = infoLocal.cost;
                }
            }
        }

        SetData setData = ResolveLocalSetData ();

        // Same cost override for sets, using stored SetData matched by id.
        if (ServiceLocator.Resolve<IStorageService> ().ContainsData<SetData> ()) {
            var setDataLocal = ServiceLocator.Resolve<IStorageService> ().ResolveData<SetData> ();
            foreach (var info in setData.sets) {
                var info1 = info;
                var localInfo = setDataLocal.sets.FirstOrDefault (info2 => info2.id == info1.id);
                if (localInfo != null) {
                    info.cost = localInfo.cost;
                }
            }
        }

        ItemIdData itemIdData = ResolveLocalItemIdData ();

        var setInfoes = setData.sets.Select (info => new PurchaseSetInfo () {
            Category = info.category,
            CorespondingSetInfo = info,
            Cost = info.cost,
            Id = info.id,
            ImageBundle = info.imageBundle,
            Name = info.name
        }).ToArray ();

        var purchaseItemInfoes = itemData.items.Select (info => new PurchaseItemInfo () {
            Category = info.category,
            Cost = info.cost,
            Id = info.id,
            ImageBundle = info.imageBundle,
            Name = info.name,
            CorrespondingItemInfo = info
        }).ToArray ();
        foreach (var hitemInfo in purchaseItemInfoes) {
            // An item counts as owned when its id appears as an itemId in the profile's ownership
            // list.
            if (itemIdData.items.Any (info => info.itemId == hitemInfo.Id)) {
                hitemInfo.OwendByUser = true;
            }
            // Links each item to the set whose id equals the item's set field. Level entries have
            // set 0 and get a set only if a set uses id 0.
            hitemInfo.PurchaseSetInfo = setInfoes.FirstOrDefault (info => info.Id == hitemInfo.CorrespondingItemInfo.set);
        }
        foreach (var info in setInfoes) {
            if (itemIdData.items.Any (inf => inf.setId == info.Id)) {
                info.OwendByUser = true;
            }
        }
        // Sends the owned item and set ids found above back to the profile service.
        ServiceLocator.Resolve<IUserProfileService> ().UpdateItemPurchased (purchaseItemInfoes.Where (info => info.OwendByUser).Select (info => info.Id).ToArray ());
        ServiceLocator.Resolve<IUserProfileService> ().UpdateSetPurchased (setInfoes.Where (info => info.OwendByUser).Select (info => info.Id).ToArray ());
        // ToDictionary throws if two entries share an id.
        deferred.Resolve (new ServerPurchaseItemCollection () {
            PurchaseItemInfos = purchaseItemInfoes.ToDictionary (info => info.Id, info => info),
            PurchaseSetInfos = setInfoes.ToDictionary (info => info.Id, info => info)
        });
        return deferred.Promise ();
    }

    /// <summary>
    /// Asks the server for coin packs with version 1. Any web error rejects with no detail.
    /// </summary>
    public ComplitionPromise<PackageInfo[]> ResolveCoinPackageInfoes () {
        var result = new ComplitionDeferred<PackageInfo[]> ();
        _connectionService.Get<PackageData> (new MethodData () {
            ServiceAddress = "asset/package-list",
            PersistType = PersistType.Save,
            ContainLoginInfo = true
        }, new Dictionary<string, object> {
            { "version", 1 }
        }).Then (packageData => {
            result.Resolve (packageData.packages);
        }, webError => {
            result.Reject ();
        });
        return result.Promise ();
    }

    /// <summary>
    /// Resolves at once when _isMarketStarted is set. Otherwise it loads the coin packages into
    /// _packageInfoes, and resolves or rejects with that request.
    /// </summary>
    public Promise StartMarket () {
        Deferred deferred = new Deferred ();
        if (_isMarketStarted) {
            deferred.Resolve ();
            return deferred.Promise ();
        }
        ResolveCoinPackageInfoes ().Then (infos => {
            _packageInfoes = infos;
            deferred.Resolve ();
        }, () => {
            deferred.Reject ();
        });
        return deferred.Promise ();
    }

    /// <summary>
    /// Passes the discount straight through from the reward service.
    /// </summary>
    public DiscountInfo GetCointPurchaseDiscount () {
        return ServiceLocator.Resolve<IRewardService> ().GetDiscount ();
    }

    /// <summary>
    /// Resends every saved purchase still NotApplied. It does nothing when no purchase list is
    /// stored. The reports are sent without waiting for each other, and nothing is returned to tell
    /// the caller when they finish.
    /// </summary>
    public void CheckFailedPurchased () {
        var purchaseDataList = _storageService.ResolveData<PurchaseDataList> ();
        if (purchaseDataList == null) {
            return;
        }
        // ToArray takes a fixed snapshot of the pending records before any report is sent.
        foreach (var purcData in purchaseDataList.PurchaseDatas.Where (data => data.Status == PurchaseDataStatus.NotApplied).ToArray ()) {
            _connectionService.Post<UserData> (new MethodData () {
                PersistType = PersistType.Save,
                ServiceAddress = "purchase/package-sold"
            }, new Dictionary<string, object> () {
                { "packageId", purcData.PackageId },
                { "purchaseToken", purcData.PurchaseTokenData },
                { "payload", purcData.PurchasePayload },
                { "userId", _storageService.ResolveData<UserData>().userId }
            })
            .Then (data => {
                    // Reads the list from storage again when the reply arrives and finds the
                    // record by token, since storage may have changed after the snapshot.
                    var datas = _storageService.ResolveData<PurchaseDataList> ();
                    var purcData1 = datas.PurchaseDatas.FirstOrDefault (data1 => data1.PurchaseTokenData == purcData.PurchaseTokenData);
                    if (purcData1 != null) {
                        purcData1.Status = PurchaseDataStatus.Applied;
                    }
                    _storageService.UpdateData (datas);
                }, webError => {
                    // Only a 500 marks the record invalid; any other error leaves it NotApplied
                    // for the next call.
                    if (webError.WebErrorType == WebErrorType.StatusError && webError.Status == 500) {
                        var datas = _storageService.ResolveData<PurchaseDataList> ();
                        var purcData1 = datas.PurchaseDatas.FirstOrDefault (data => data.PurchaseTokenData == purcData.PurchaseTokenData);
                        if (purcData1 != null) {
                            purcData1.Status = PurchaseDataStatus.InvalidPurchaseToken;
                        }
                        _storageService.UpdateData (datas);
                    }
                });
        }
    }

    /// <summary>
    /// Each instance adds itself to the static list. Only the first Start across all instances sets
    /// the static flag.
    /// </summary>
    private void Start () {
        items.Add (this);
        if (_isInitialized) {
            return;
        }
        _isInitialized = true;
    }

    void Update () {
        _purchaseProvider.Refresh ();
    }
}
