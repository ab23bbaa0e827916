/*
 * Pairs a typed AchievementInfo subtype with an achievement level index.
 */
using Info;

namespace UserProfile
{
    public class ClaimedAchievment<T> where T : AchievementInfo
    {
        public T AchievementInfo { get; set; }
        public int AchievmentIndex { get; set; }
    }
}
