// Stand-in for the Google Analytics v4 Unity plugin: a scene component (instance set on Awake) whose Log* calls
// record the built hits in GoogleAnalyticsV4.Hits instead of sending them.
using System.Collections.Generic;
using UnityEngine;

public class GoogleAnalyticsV4 : MonoBehaviour
{
    public static GoogleAnalyticsV4 instance;
    public static readonly List<object> Hits = new List<object>();

    void Awake() => instance = this;
    void OnDestroy() { if (instance == this) instance = null; }

    public void LogItem(ItemHitBuilder builder) => Hits.Add(builder);
    public void LogTransaction(TransactionHitBuilder builder) => Hits.Add(builder);
    public void LogEvent(EventHitBuilder builder) => Hits.Add(builder);
}

public class ItemHitBuilder
{
    public string Category, Name, SKU;
    public double Price;
    public long Quantity;
    public ItemHitBuilder SetCategory(string v) { Category = v; return this; }
    public ItemHitBuilder SetPrice(double v) { Price = v; return this; }
    public ItemHitBuilder SetQuantity(long v) { Quantity = v; return this; }
    public ItemHitBuilder SetName(string v) { Name = v; return this; }
    public ItemHitBuilder SetSKU(string v) { SKU = v; return this; }
}

public class TransactionHitBuilder
{
    public string TransactionID, Affiliation, CurrencyCode;
    public double Tax, Shipping, Revenue;
    public TransactionHitBuilder SetTransactionID(string v) { TransactionID = v; return this; }
    public TransactionHitBuilder SetAffiliation(string v) { Affiliation = v; return this; }
    public TransactionHitBuilder SetCurrencyCode(string v) { CurrencyCode = v; return this; }
    public TransactionHitBuilder SetTax(double v) { Tax = v; return this; }
    public TransactionHitBuilder SetShipping(double v) { Shipping = v; return this; }
    public TransactionHitBuilder SetRevenue(double v) { Revenue = v; return this; }
}

public class EventHitBuilder
{
    public string EventCategory, EventLabel;
    public EventHitBuilder SetEventCategory(string v) { EventCategory = v; return this; }
    public EventHitBuilder SetEventLabel(string v) { EventLabel = v; return this; }
}
