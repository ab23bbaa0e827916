using Info;

namespace UserProfile
{
    /// <summary>
    /// An achievement and a level index of it (the claimed or the next claimable one).
    /// </summary>
    public class ClaimedAchievment
    {
        public AchievementInfo AchievementInfo { get; set; }
        public int AchievmentIndex { get; set; }
    }
}
