/// <summary>
/// Failure outcomes when reporting a purchase, including an invalid or already used token.
/// </summary>
public enum ReportPurchaseResult
{
    Failed, InvalidPurchaseToken, TokenUsed
}
