using System;

namespace UserProfile
{
    /// <summary>
    /// Reply of achievements/user-achievements: the ids of the user's claimed achievement levels.
    /// </summary>
    [Serializable]
    public class UserAchievements
    {
        public long[] achievements;
    }
}
