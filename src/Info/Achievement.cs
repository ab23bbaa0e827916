/*
 * Declares the serializable achievement definitions. Each class sets its AchievementId in its
 * constructor. The level-based ones pair with a level-info class, and its array holds one entry
 * per achievement level with the target values, such as a count, a duration or a meter distance.
 * Classes derived from NoneLevelBaseAchievementInfo have no level array and only set their id.
 * Fields marked with AchievementLevelParameter are tagged as Duration or Distance, while plain
 * Count fields carry no tag. The ids set here are distinct multiples of 100, from 1200 to 3700.
 */
namespace Info
{
    /// <summary>
    /// Serializable so Unity can store it inside an asset and show its fields in the Inspector; the
    /// same holds for every class below.
    /// </summary>
    [System.Serializable]
    public class KillEnemyInSpecificTimeWithPowerModeAchievement : LevelBaseAchievementInfo
    {
        /// <summary>
        /// Each element describes one level of this achievement; every level-based class here names
        /// this array exactly AchivementLevelInfos, so keep that name when adding one.
        /// </summary>
        public KillEnemyInSpecificTimeWithPowerModeAchievementLevelInfo[] AchivementLevelInfos;

        public KillEnemyInSpecificTimeWithPowerModeAchievement()
        {
            // Each new instance starts with this id; ids in this file are unique, so a new
            // achievement needs one not already taken.
            this.AchievementId = 1200;
        }
    }

    [System.Serializable]
    public class KillEnemyInSpecificTimeWithPowerModeAchievementLevelInfo : AchivementLevelInfo
    {
        /// <summary>
        /// Count and Duration together describe one level's target; only Duration is tagged as a
        /// level parameter.
        /// </summary>
        public int Count;
        [AchievementLevelParameter(AchievementLevelParameterType.Duration)]
        public float Duration;
    }

    [System.Serializable]
    public class KillEnemyWithoutAttackAchievement : LevelBaseAchievementInfo
    {
        /// <summary>
        /// Same array-per-level layout as above, with a single Count target per level.
        /// </summary>
        public KillEnemyWithoutAttackAchievementLevelInfo[] AchivementLevelInfos;

        public KillEnemyWithoutAttackAchievement()
        {
            this.AchievementId = 1300;
        }
    }

    [System.Serializable]
    public class KillEnemyWithoutAttackAchievementLevelInfo : AchivementLevelInfo
    {
        /// <summary>
        /// Only a Count per level; it carries no AchievementLevelParameter tag, unlike the Duration
        /// and Meter fields elsewhere.
        /// </summary>
        public int Count;
    }

    /// <summary>
    /// This and the next three KillSpecificWith classes differ only in type name and id (1400 to
    /// 1700); each level holds a single Count.
    /// </summary>
    [System.Serializable]
    public class KillSpecificWithCleaverAchievement : LevelBaseAchievementInfo
    {
        public KillSpecificWithCleaverAchievementLevelInfo[] AchivementLevelInfos;

        public KillSpecificWithCleaverAchievement()
        {
            this.AchievementId = 1400;
        }
    }

    [System.Serializable]
    public class KillSpecificWithCleaverAchievementLevelInfo : AchivementLevelInfo
    {
        public int Count;
    }

    [System.Serializable]
    public class KillSpecificWithDastalYazdiAchievement : LevelBaseAchievementInfo
    {
        public KillSpecificWithDastalYazdiAchievementLevelInfo[] AchivementLevelInfos;

        public KillSpecificWithDastalYazdiAchievement()
        {
            this.AchievementId = 1500;
        }
    }

    [System.Serializable]
    public class KillSpecificWithDastalYazdiAchievementLevelInfo : AchivementLevelInfo
    {
        public int Count;
    }

    [System.Serializable]
    public class KillSpecificWithKnifeAchievement : LevelBaseAchievementInfo
    {
        public KillSpecificWithKnifeAchievementLevelInfo[] AchivementLevelInfos;

        public KillSpecificWithKnifeAchievement()
        {
            this.AchievementId = 1600;
        }
    }

    [System.Serializable]
    public class KillSpecificWithKnifeAchievementLevelInfo : AchivementLevelInfo
    {
        public int Count;
    }

    [System.Serializable]
    public class KillSpecificWithMachetesAchievement : LevelBaseAchievementInfo
    {
        public KillSpecificWithMachetesAchievementLevelInfo[] AchivementLevelInfos;

        public KillSpecificWithMachetesAchievement()
        {
            this.AchievementId = 1700;
        }
    }

    [System.Serializable]
    public class KillSpecificWithMachetesAchievementLevelInfo : AchivementLevelInfo
    {
        public int Count;
    }

    [System.Serializable]
    public class KillWithoutTakeDamageAchievement : LevelBaseAchievementInfo
    {
        public KillWithoutTakeDamageAchievementLevelInfo[] AchivementLevelInfos;

        public KillWithoutTakeDamageAchievement()
        {
            this.AchievementId = 1800;
        }
    }

    [System.Serializable]
    public class KillWithoutTakeDamageAchievementLevelInfo : AchivementLevelInfo
    {
        public int Count;
    }

    [System.Serializable]
    public class MoveInSpecificTimeAchievement : LevelBaseAchievementInfo
    {
        public MoveInSpecificTimeAchievementLevelInfo[] AchivementLevelInfos;

        public MoveInSpecificTimeAchievement()
        {
            this.AchievementId = 1900;
        }
    }

    [System.Serializable]
    public class MoveInSpecificTimeAchievementLevelInfo : AchivementLevelInfo
    {
        /// <summary>
        /// Each level pairs a Meter target with a Duration; here only Duration is tagged, while
        /// OneRoundMove and TotalMove tag their Meter as Distance.
        /// </summary>
        public int Meter;
        [AchievementLevelParameter(AchievementLevelParameterType.Duration)]
        public float Duration;
    }

    [System.Serializable]
    public class OneRoundMoveAchievment : LevelBaseAchievementInfo
    {
        public OneRoundMoveAchievmentLevelInfo[] AchivementLevelInfos;

        public OneRoundMoveAchievment()
        {
            this.AchievementId = 2000;
        }
    }

    [System.Serializable]
    public class OneRoundMoveAchievmentLevelInfo : AchivementLevelInfo
    {
        /// <summary>
        /// Meter is an int tagged as Distance, so targets are whole meters only.
        /// </summary>
        [AchievementLevelParameter(AchievementLevelParameterType.Distance)]
        public int Meter;
    }

    [System.Serializable]
    public class OpenAllPowerModesAchievement : NoneLevelBaseAchievementInfo
    {
        public OpenAllPowerModesAchievement()
        {
            this.AchievementId = 2100;
        }
    }

    [System.Serializable]
    public class PickSpecificPowerUpAchievement : LevelBaseAchievementInfo
    {
        public PickSpecificPowerUpAchievementLevelInfo[] AchivementLevelInfos;

        public PickSpecificPowerUpAchievement()
        {
            this.AchievementId = 2200;
        }
    }

    [System.Serializable]
    public class PickSpecificPowerUpAchievementLevelInfo : AchivementLevelInfo
    {
        public int Count;
    }

    /// <summary>
    /// Its id, 3700, is the highest in this file, though the class sits between 2200 and 2300 in
    /// source order; ids are not assigned by position.
    /// </summary>
    [System.Serializable]
    public class PlayGheisarDialogAchievement : NoneLevelBaseAchievementInfo
    {
        public PlayGheisarDialogAchievement()
        {
            this.AchievementId = 3700;
        }
    }

    /// <summary>
    /// Purchase, revive and pick-up achievements here each use a one-field Count level info.
    /// </summary>
    [System.Serializable]
    public class PurchaseFromMarketAchievement : LevelBaseAchievementInfo
    {
        public PurchaseFromMarketAchievementLevelInfo[] AchivementLevelInfos;

        public PurchaseFromMarketAchievement()
        {
            this.AchievementId = 2300;
        }
    }

    [System.Serializable]
    public class PurchaseFromMarketAchievementLevelInfo : AchivementLevelInfo
    {
        public int Count;
    }

    /// <summary>
    /// Carries no target values, only the id.
    /// </summary>
    [System.Serializable]
    public class RankUsAchievement : NoneLevelBaseAchievementInfo
    {
        public RankUsAchievement()
        {
            this.AchievementId = 2400;
        }
    }

    [System.Serializable]
    public class ReviveAchievement : LevelBaseAchievementInfo
    {
        public ReviveAchievementLevelInfo[] AchivementLevelInfos;

        public ReviveAchievement()
        {
            this.AchievementId = 2500;
        }
    }

    [System.Serializable]
    public class ReviveAchievementLevelInfo : AchivementLevelInfo
    {
        public int Count;
    }

    [System.Serializable]
    public class ScoreAchievement : LevelBaseAchievementInfo
    {
        public ScoreAchievementLevelInfo[] AchivementLevelInfos;

        public ScoreAchievement()
        {
            this.AchievementId = 3600;
        }
    }

    [System.Serializable]
    public class ScoreAchievementLevelInfo : AchivementLevelInfo
    {
        public int Count;
    }

    /// <summary>
    /// Level targets are float Durations, one per entry of AchivementLevelInfos.
    /// </summary>
    [System.Serializable]
    public class StayAliveAchievement : LevelBaseAchievementInfo
    {
        public StayAliveAchievementLevelInfo[] AchivementLevelInfos;

        public StayAliveAchievement()
        {
            this.AchievementId = 2600;
        }
    }

    [System.Serializable]
    public class StayAliveAchievementLevelInfo : AchivementLevelInfo
    {
        /// <summary>
        /// A float Duration is the only per-level value, and it is tagged as a Duration parameter.
        /// </summary>
        [AchievementLevelParameter(AchievementLevelParameterType.Duration)]
        public float Duration;
    }

    [System.Serializable]
    public class TelegramAchievement : NoneLevelBaseAchievementInfo
    {
        public TelegramAchievement()
        {
            this.AchievementId = 2700;
        }
    }

    /// <summary>
    /// Per-level Count of kills; its power-mode counterpart below adds a PowerMode string to each
    /// level.
    /// </summary>
    [System.Serializable]
    public class TotalKillEnemyAchievement : LevelBaseAchievementInfo
    {
        public TotalKillEnemyAchievementLevelInfo[] AchivementLevelInfos;

        public TotalKillEnemyAchievement()
        {
            this.AchievementId = 2800;
        }
    }

    [System.Serializable]
    public class TotalKillEnemyAchievementLevelInfo : AchivementLevelInfo
    {
        public int Count;
    }

    [System.Serializable]
    public class TotalKillEnemyWithPowerModeAchievement : LevelBaseAchievementInfo
    {
        public TotalKillEnemyWithPowerModeAchievementLevelInfo[] AchivementLevelInfos;

        public TotalKillEnemyWithPowerModeAchievement()
        {
            this.AchievementId = 2900;
        }
    }

    [System.Serializable]
    public class TotalKillEnemyWithPowerModeAchievementLevelInfo : AchivementLevelInfo
    {
        public int Count;
        /// <summary>
        /// The only level info here that carries a string, so different levels may hold different
        /// PowerMode values.
        /// </summary>
        public string PowerMode;
    }

    /// <summary>
    /// Per-level Meter target, an int tagged as Distance, the same as in OneRoundMove.
    /// </summary>
    [System.Serializable]
    public class TotalMoveAchievement : LevelBaseAchievementInfo
    {
        public TotalMoveAchievementLevelInfo[] AchivementLevelInfos;

        public TotalMoveAchievement()
        {
            this.AchievementId = 3000;
        }
    }

    [System.Serializable]
    public class TotalMoveAchievementLevelInfo : AchivementLevelInfo
    {
        [AchievementLevelParameter(AchievementLevelParameterType.Distance)]
        public int Meter;
    }

    [System.Serializable]
    public class TotalPlayGameAchievement : LevelBaseAchievementInfo
    {
        public TotalPlayGameAchievementLevelInfo[] AchivementLevelInfos;

        public TotalPlayGameAchievement()
        {
            this.AchievementId = 3100;
        }
    }

    [System.Serializable]
    public class TotalPlayGameAchievementLevelInfo : AchivementLevelInfo
    {
        /// <summary>
        /// Duration is an int here, unlike the float Duration fields in the other level infos, so
        /// values are whole units.
        /// </summary>
        [AchievementLevelParameter(AchievementLevelParameterType.Duration)]
        public int Duration;
    }

    /// <summary>
    /// Like UseSpecificPowerModeInOneRound (3400), each level is just a Count; no power mode is
    /// stored in these level fields.
    /// </summary>
    [System.Serializable]
    public class TotalUseSpecificPowerModeAchievement : LevelBaseAchievementInfo
    {
        public TotalUseSpecificPowerModeAchievementLevelInfo[] AchivementLevelInfos;

        public TotalUseSpecificPowerModeAchievement()
        {
            this.AchievementId = 3200;
        }
    }

    [System.Serializable]
    public class TotalUseSpecificPowerModeAchievementLevelInfo : AchivementLevelInfo
    {
        public int Count;
    }

    /// <summary>
    /// UpgradeAllPowerModeToEnd is given 3500 and UpgradeAnyPowerModeToEnd, just below, 3300;
    /// neither has levels.
    /// </summary>
    [System.Serializable]
    public class UpgradeAllPowerModeToEndAchievement : NoneLevelBaseAchievementInfo
    {
        public UpgradeAllPowerModeToEndAchievement()
        {
            this.AchievementId = 3500;
        }
    }

    [System.Serializable]
    public class UpgradeAnyPowerModeToEndAchievement : NoneLevelBaseAchievementInfo
    {
        public UpgradeAnyPowerModeToEndAchievement()
        {
            this.AchievementId = 3300;
        }
    }

    [System.Serializable]
    public class UseSpecificPowerModeInOneRoundAchievement : LevelBaseAchievementInfo
    {
        public UseSpecificPowerModeInOneRoundAchievementLevelInfo[] AchivementLevelInfos;

        public UseSpecificPowerModeInOneRoundAchievement()
        {
            this.AchievementId = 3400;
        }
    }

    [System.Serializable]
    public class UseSpecificPowerModeInOneRoundAchievementLevelInfo : AchivementLevelInfo
    {
        public int Count;
    }
}
