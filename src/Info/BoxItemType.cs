/*
 * What a box item holds: a purchasable item or coins.
 */
namespace Info
{
    public enum BoxItemType
    {
        PurchasableItem, Coin
    }
}
