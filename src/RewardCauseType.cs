/// <summary>
/// Causes of a reward: user rank, game level, or stars collected.
/// </summary>
public enum RewardCauseType
{
	UserRank,
	GameLevel,
	StarCollected
}
