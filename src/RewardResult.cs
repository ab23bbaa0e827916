/*
 * Outcome of one reward check: its cause, fixed at construction, plus the reward kind and its item
 * or offer details.
 */
using Info;

public class RewardResult
{
    public RewardResult(RewardCause rewardCause)
    {
        RewardCause = rewardCause;
    }

    public RewardCause RewardCause { get; private set; }
    public RewardType RewardType { get; set; }
    public RewardItemInfo RewardItemInfo { get; set; }
    public RewardOfferInfo RewardOfferInfo { get; set; }
}
