/*
 * Names the game events that can carry a sound, from combat, pickups and boss events to tutorial
 * steps, level-finish rewards and skin counters. No values are given, so each member is numbered
 * from zero in declaration order. Inserting or reordering members changes the numbers of all later
 * ones.
 */
namespace Audio
{
    public enum AudioGameCategory
    {
        Spawn,
        Hit,
        Attack,
        Revive,
        Down,
        Idle,
        Dying,
        PowerAction,
        PickUp,
        Hud,
        BossEntered,
        BossDied,
        EnemyEntered,
        EnemyRunAwayStarted,
        PowerUpPicked,
        PowerModeNotReady,
        Fear,
        PlayerDying,
        PlayerDown,
        GameOver,
        RunAway,
        BabaKaram,
        BigKaftarRidan,
        SmalKaftarRidan,
        TutorialMove,
        TutorialTotalMoveCompleted,
        TutorialAttack,
        TutorialTimer,
        TutorialHealth,
        TutorialWeapon,
        TutorialPowerMode,
        TutorialAttackCompleted,
        TutorialSkip,
        AchievementClaimed,
        CoinPicked,
        GameFinished,
        LevelFinishScorePicked,
        LevelFinishCoinPicked,
        LevelFinishedStar1Picked,
        LevelFinishedStar2Picked,
        LevelFinishedStar3Picked,
        LevelFinishedStar1Kory,
        LevelFinishedStar2Kory,
        LevelFinishedStar3Kory,

        /// <summary>
        /// The blank line above leaves no gap: this member is numbered directly after
        /// LevelFinishedStar3Kory.
        /// </summary>
        HeshmatGhazabBabakaramLastScene,
        FreeSkinnerExists,
        SkinnerCounter1,
        SkinnerCounter2,
        SkinnerCounter3,
        SkinnerOnReward
    }
}
