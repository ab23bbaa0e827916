/// <summary>
/// Records why a reward was granted. Each subclass returns a fixed RewardCauseType and carries the
/// id that triggered the reward: a user rank id or a game level id.
/// </summary>
public abstract class RewardCause
{
    public abstract RewardCauseType RewardCauseType { get; }
}

public class UserRankRewardCause : RewardCause
{
    public UserRankRewardCause(int userRankId)
    {
        UserRankId = userRankId;
    }

    public int UserRankId { get; private set; }

    public override RewardCauseType RewardCauseType
    {
        get { return RewardCauseType.UserRank; }
    }
}

public class GameLevelRewardCause : RewardCause
{
    public GameLevelRewardCause(long gameLevelId)
    {
        GameLevelId = gameLevelId;
    }

    public long GameLevelId { get; private set; }

    public override RewardCauseType RewardCauseType
    {
        get { return RewardCauseType.GameLevel; }
    }
}
