using System;
using System.Collections.Generic;

namespace UserProfile
{
    /// <summary>
    /// The stored claimed achievements.
    /// </summary>
    [Serializable]
    public class UserAchivementConfig
    {
        public List<AchievementData> Achievements = new List<AchievementData>();
    }
}
