// Stand-in for the Bazaar in-app billing SDK. It never charges anyone: every purchase fails with a reason
// ("unpaid"). Only a test's own call to PayNextPurchaseForTest makes the single next purchase succeed.
using System;
using System.Collections.Generic;
using UnityEngine;

public class BazaarPurchase
{
    public string Sku, Payload, PurchaseToken;
}

public static class BazaarBilling
{
    public const string NotInitialized = "billing not initialized", Unpaid = "unpaid";
    static string _nextToken;
    static readonly HashSet<string> Unconsumed = new HashSet<string>();
    public static bool IsInitialized { get; private set; }

    public static void Initialize(string publicKey) { IsInitialized = true; Debug.Log("Bazaar initialize"); }

    public static void Purchase(string sku, string payload, Action<BazaarPurchase> onSuccess, Action<string> onFailed)
    {
        Debug.Log("Bazaar purchase " + sku);
        var token = _nextToken;
        _nextToken = null;
        if (!IsInitialized) onFailed?.Invoke(NotInitialized);
        else if (token == null) onFailed?.Invoke(Unpaid);
        else
        {
            Unconsumed.Add(token);
            onSuccess?.Invoke(new BazaarPurchase { Sku = sku, Payload = payload, PurchaseToken = token });
        }
    }

    /// <summary>True only for the token of a paid purchase not consumed yet.</summary>
    public static bool Consume(string purchaseToken) { Debug.Log("Bazaar consume " + purchaseToken); return purchaseToken != null && Unconsumed.Remove(purchaseToken); }

    public static void PayNextPurchaseForTest(string purchaseToken) => _nextToken = purchaseToken;
}
