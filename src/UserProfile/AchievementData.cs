using System;

namespace UserProfile
{
    /// <summary>
    /// One claimed achievement level; IsUploaded is false while the server does not know it.
    /// </summary>
    [Serializable]
    public class AchievementData
    {
        public string Name;
        public int AchievementLevelIndex;
        public bool IsUploaded;
    }
}
