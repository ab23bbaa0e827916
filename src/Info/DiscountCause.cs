/*
 * Reasons for a discount. Reward is the only member.
 */
namespace Info
{
	public enum DiscountCause
	{
		Reward
	}
}
