/*
 * Declares the store contract: a coin balance, buying and then reporting coin packs, renting or
 * buying items and sets for a cost, and resolving item and package catalogs, each answered through
 * a promise object.
 */
using System;
using UnityEngine;

public interface IThugStoreService
{
    int Balance { get; }

    Task.ErrorPromise<PurchaseCoinErrorResult> PurchaseCoinPack(string packageId);
    /// <summary>
    /// Takes the purchase token in addition to the package id passed to PurchaseCoinPack.
    /// </summary>
    Task.ErrorPromise<ReportPurchaseResult> ReportPurchaseCoinPack(string packageId, string purchaseToken);

    /// <summary>
    /// Rentals differ from purchases only by the added rentDuration.
    /// </summary>
    Task.Promise RentItem(long itemId, long cost, bool free, TimeSpan rentDuration);
    Task.Promise RentSet(long setId, long cost, bool free, TimeSpan rentDuration);
    Task.Promise PurchaseItem(long itemId, long cost, bool free);
    Task.Promise PurchaseSet(long setId, long cost, bool free);

    Task.ComplitionPromise<ServerPurchaseItemCollection> ResolvePurchaseItemInfoes();

    Task.ComplitionPromise<PackageInfo[]> ResolveCoinPackageInfoes();
    Task.Promise StartMarket();
    
    Info.DiscountInfo GetCointPurchaseDiscount();
}
