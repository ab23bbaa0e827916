/*
 * What a reward item grants: a purchasable item or coins.
 */
namespace Info
{
    public enum RewardItemType
    {
        PurchasableItem, Coin
    }
}
