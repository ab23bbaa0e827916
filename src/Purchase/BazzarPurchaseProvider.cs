using Task;

namespace Purchase
{
    /// <summary>
    /// Buys a coin package through the Bazaar billing SDK and consumes it, so the package can be bought again.
    /// </summary>
    public class BazzarPurchaseProvider : IPurchaseProvider
    {
        private const string PublicKey = "";

        public void Refresh()
        {
            if (!BazaarBilling.IsInitialized)
                BazaarBilling.Initialize(PublicKey);
        }

        public Promise<PurchaseSucceded, PurchaseFailed> Purchase(string packageId, string payload)
        {
            var deferred = new Deferred<PurchaseSucceded, PurchaseFailed>();
            Refresh();
            BazaarBilling.Purchase(packageId, payload, purchase =>
            {
                BazaarBilling.Consume(purchase.PurchaseToken);
                deferred.Resolve(new PurchaseSucceded {Token = purchase.PurchaseToken, PackageId = purchase.Sku, Payload = purchase.Payload});
            }, reason => deferred.Reject(new PurchaseFailed {PackageId = packageId, Payload = payload}));
            return deferred.Promise();
        }
    }
}
