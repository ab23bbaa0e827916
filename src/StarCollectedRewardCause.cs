/// <summary>
/// Holds a collected-star count as the cause of a reward, always reporting the StarCollected type.
/// </summary>
public class StarCollectedRewardCause : RewardCause
{
	public StarCollectedRewardCause(int starCollected)
	{
		StarCollected = starCollected;
	}

	public int StarCollected { get; private set; }

	public override RewardCauseType RewardCauseType
	{
		get { return RewardCauseType.StarCollected; }
	}
}
