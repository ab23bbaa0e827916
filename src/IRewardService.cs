/// <summary>
/// Checks for rewards asynchronously, clears login rewards and returns the current discount.
/// </summary>
public interface IRewardService
{
    Task.ComplitionPromise<RewardResult> CheckForReward();
    void ClearRewardForLogin();
    Info.DiscountInfo GetDiscount();
    void StatPurchase();
}
