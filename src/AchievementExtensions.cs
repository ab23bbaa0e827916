/*
 * Extension helpers let a claimed-achievement wrapper look up its current level data and claim
 * itself through the user profile service. They pick the level-based or the non-level service call
 * by the runtime type of the wrapped info.
 */
using Info;
using UserProfile;

public static class AchievementExtensions
{
    /// <summary>
    /// Shouldn't be on NoneLevelBaseAchievementInfo
    /// </summary>
    public static AchivementLevelInfo GetLevelInfo<T>(this ClaimedAchievment<T> claimedAchievment) where T : AchievementInfo
    {
        // Returns null when the level list is empty; otherwise AchievmentIndex selects the entry.
        var achievementInfo = (LevelBaseAchievementInfo)(object) claimedAchievment.AchievementInfo;
        var achievementLevelInfos = achievementInfo.GetAchivementLevelInfos();
        if (achievementLevelInfos.Length == 0)
            return null;
        return achievementLevelInfos[claimedAchievment.AchievmentIndex];
    }
    
    public static void Claim<T>(this ClaimedAchievment<T> claimedAchievment) where T : AchievementInfo
    {
        if (claimedAchievment.AchievementInfo is NoneLevelBaseAchievementInfo)
        {
            ServiceLocator.Resolve<IUserProfileService>().ClaimAchievement((NoneLevelBaseAchievementInfo)(object)claimedAchievment.AchievementInfo);
        }
        else
        {
            ServiceLocator.Resolve<IUserProfileService>().ClaimAchievement((LevelBaseAchievementInfo)(object)claimedAchievment.AchievementInfo, claimedAchievment.AchievmentIndex);
        }
    }
}
