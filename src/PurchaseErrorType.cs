/// <summary>
/// Purchase errors: a server failure or not enough cash.
/// </summary>
public enum PurchaseErrorType
{
	ServerError, InsufficientCash
}
