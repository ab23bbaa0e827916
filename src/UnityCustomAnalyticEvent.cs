/// <summary>
/// Custom analytics events for item and set purchases, and for video requests and results.
/// </summary>
public enum UnityCustomAnalyticEvent
{
	ItemPurchase,
	SetPurchase,
	VideoRequested,
	VideoResult
}
