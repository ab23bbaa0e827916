/*
 * Outcome of a store purchase: succeeded, canceled or error.
 */
namespace Purchase
{
    public enum BazzarPurchaseResult
    {
        Succeded, Canceled, Error
    }
}
