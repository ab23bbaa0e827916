using System;

namespace UserProfile
{
    /// <summary>
    /// Coins and score earned locally (in play and from achievements) and not yet sent to the server.
    /// </summary>
    [Serializable]
    public class UserCoinScoreConfig : ICloneable
    {
        public int AddedScore;
        public int AddedCoin;
        public int AddedAchievementScore;
        public int AddedAchievmentCoin;

        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
