/// <summary>
/// Places where a video can be offered, such as adding coins or reviving.
/// </summary>
public enum VideoZone
{
    AddCoin, Revive, PurchaseDiscount, ShiedInGear, ShieldInLevelFinish
}
