// Stand-in for the Google Analytics v4 Unity plugin: a scene component (instance set on Awake) whose Log* calls
// log the built hits instead of sending them.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class GoogleAnalyticsV4 : MonoBehaviour
{
    public static GoogleAnalyticsV4 instance;

    void Awake() => instance = this;
    void OnDestroy() { if (instance == this) instance = null; }

    public void LogItem(ItemHitBuilder builder) => Debug.Log("GoogleAnalytics " + builder);
    public void LogTransaction(TransactionHitBuilder builder) => Debug.Log("GoogleAnalytics " + builder);
    public void LogEvent(EventHitBuilder builder) => Debug.Log("GoogleAnalytics " + builder);
}

// The plugin's builders keep a hit's fields by name; ToString lists them.
public abstract class HitBuilder<T> where T : HitBuilder<T>
{
    readonly Dictionary<string, object> fields = new Dictionary<string, object>();
    protected T Set(string field, object value) { fields[field] = value; return (T)this; }
    public override string ToString() => GetType().Name + " " + string.Join(", ", fields.Select(f => f.Key + "=" + f.Value));
}

public class ItemHitBuilder : HitBuilder<ItemHitBuilder>
{
    public ItemHitBuilder SetCategory(string v) => Set("Category", v);
    public ItemHitBuilder SetPrice(double v) => Set("Price", v);
    public ItemHitBuilder SetQuantity(long v) => Set("Quantity", v);
    public ItemHitBuilder SetName(string v) => Set("Name", v);
    public ItemHitBuilder SetSKU(string v) => Set("SKU", v);
}

public class TransactionHitBuilder : HitBuilder<TransactionHitBuilder>
{
    public TransactionHitBuilder SetTransactionID(string v) => Set("TransactionID", v);
    public TransactionHitBuilder SetAffiliation(string v) => Set("Affiliation", v);
    public TransactionHitBuilder SetCurrencyCode(string v) => Set("CurrencyCode", v);
    public TransactionHitBuilder SetTax(double v) => Set("Tax", v);
    public TransactionHitBuilder SetShipping(double v) => Set("Shipping", v);
    public TransactionHitBuilder SetRevenue(double v) => Set("Revenue", v);
}

public class EventHitBuilder : HitBuilder<EventHitBuilder>
{
    public EventHitBuilder SetEventCategory(string v) => Set("EventCategory", v);
    public EventHitBuilder SetEventLabel(string v) => Set("EventLabel", v);
}
