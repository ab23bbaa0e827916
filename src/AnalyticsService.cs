/*
 * Reports purchases, coin transactions, video requests and video outcomes to Unity Analytics on
 * every call. It also reports them to the GoogleAnalyticsV4 plugin when that instance exists. At
 * Start it sets the Unity user id for registered users and logs one startup event. The Service
 * attribute marks the component for automatic loading.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

using UnityEngine.Analytics;
using Object = System.Object;
using UserProfile;

[Service(AutoLoad = true)]
public class AnalyticsService : MonoBehaviour,IAnalyticsService{

    private enum EventCategory {ApplicationStartUp};

    /// <summary>
    /// Read anew on each use. The value can be null, which is why each Google call is guarded while
    /// the Unity call after it runs regardless.
    /// </summary>
    private GoogleAnalyticsV4 AnalyticsV4
    {
        get
        {
            return GoogleAnalyticsV4.instance;
        }
    }

    public void StatItemPurchase(string itemName, string category, long cost, string sku)
    {
        if(AnalyticsV4 != null)
        {
            // Quantity is fixed at 1, so each call records one unit at the given cost; set
            // purchases below do the same.
            AnalyticsV4.LogItem(new ItemHitBuilder()
                                    .SetCategory(category)
                                    .SetPrice(cost)
                                    .SetQuantity(1)
                                    .SetName(itemName)
                                    .SetSKU(sku));
        }

        Analytics.CustomEvent(UnityCustomAnalyticEvent.ItemPurchase.ToString(), new Dictionary<string, object>()
            {
                {"ItemName",itemName},
                {"Category",category},
                {"Cost",cost},
                {"Sku",sku}
            });
    }

    public void StatSetPurchase(string setName, string category, long cost, string sku)
    {
        if (AnalyticsV4 != null)
        {
            AnalyticsV4.LogItem(new ItemHitBuilder()
                                    .SetCategory(category)
                                    .SetPrice(cost)
                                    .SetQuantity(1)
                                    .SetName(setName)
                                    .SetSKU(sku));
        }

        Analytics.CustomEvent(UnityCustomAnalyticEvent.SetPurchase.ToString(), new Dictionary<string, object>()
            {
                {"SetName",setName},
                {"Category",category},
                {"Cost",cost},
                {"Sku",sku}
            });
    }

    public void StatCoinPurchase(string affiliation, string transactionId, double revenue)
    {
        if (AnalyticsV4 != null)
        {
            // Both sinks use the currency code RLS. Tax is revenue times 0.3, so revenue 1000
            // gives tax 300, and shipping is 0.
            AnalyticsV4.LogTransaction(new TransactionHitBuilder()
                .SetTransactionID(transactionId)
                .SetAffiliation(affiliation)
                .SetCurrencyCode("RLS")
                .SetTax(revenue * 0.3)
                .SetShipping(0)
                .SetRevenue(revenue));
        }

        // The double revenue is converted to decimal for the Unity transaction call.
        Analytics.Transaction(affiliation,(decimal) revenue, "RLS", transactionId);
    }

    public void VideoSeenRequested()
    {
        Analytics.CustomEvent(UnityCustomAnalyticEvent.VideoRequested.ToString(),new Dictionary<string, object>(){});
    }

    public void VideoResult(VideoSeenResult result)
    {
        // The dictionary holds the boxed enum value under the key Result.
        Analytics.CustomEvent(UnityCustomAnalyticEvent.VideoResult.ToString(), new Dictionary<string, object>()
            {
                {"Result",result}
            });
    }

    void Start ()
    {
        // The user id is set only for registered users, so unregistered sessions send no id from
        // here.
        if (ServiceLocator.Resolve<UserManagement.IUserManagementService>().IsRegistered)
        {
            Analytics.SetUserId(ServiceLocator.Resolve<UserManagement.IUserManagementService>().UserId.ToString());
        }
        if (AnalyticsV4 != null)
        {
            // The label is the enum name ApplicationStartUp, sent under a fixed category string.
            AnalyticsV4.LogEvent(new EventHitBuilder().SetEventLabel(EventCategory.ApplicationStartUp.ToString())
                                        .SetEventCategory("Thugs"));
        }
    }
	
	void Update () {
	
	}
}

/// <summary>
/// This attribute can be applied only to class types.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public class AnalyticPurchasableAttribute : Attribute
{
    public String Category { get; set; }
}
