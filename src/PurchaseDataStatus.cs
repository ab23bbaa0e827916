/// <summary>
/// State of purchase data: not applied, applied, or holding an invalid token.
/// </summary>
public enum PurchaseDataStatus
{
    NotApplied, Applied, InvalidPurchaseToken
}
