/// <summary>
/// Reward kinds: none, a discount, or an item.
/// </summary>
public enum RewardType
{
    None,
	Discount,
    Item
}
