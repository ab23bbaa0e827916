/*
 * Store provider contract: refresh, or buy a package with a payload string, with the result
 * settled through a promise.
 */
using Task;

namespace Purchase
{
    public interface IPurchaseProvider
    {
        void Refresh();
        Promise<PurchaseSucceded, PurchaseFailed> Purchase(string packageId, string payload);
    }
}
