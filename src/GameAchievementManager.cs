/*
 * Tracks play to award achievements, combining per-run counters kept in fields with persistent
 * counters held in the stat service. Event methods called from outside update counters and
 * immediately check the matching achievement. Tick advances timers and distance every frame and,
 * on even frames, runs the hold-down-timer check plus one entry of a rotating list of periodic
 * checks. Each check fetches the next claimable level of one achievement, compares its threshold
 * with the tracked value and claims it when reached. BeginPlay must run before Tick or any event
 * method, since it resolves the services they use.
 */
using System;
using Info;
using PowerUp;
using Stat;
using UnityEngine;
using UserManagement;
using UserProfile;
using System.Collections.Generic;
using System.Linq;

public class GameAchievementManager : Actor
{
    #region Inner Classes

    /// <summary>
    /// Records the player's alive time when a power mode killed a batch of enemies, and the batch
    /// size.
    /// </summary>
    private class EnemyKillPowerInfo
    {
        #region Instance Members

        public float Time { get; set; }
        public int EnemyCount { get; set; }

        #endregion
    }

    #endregion

    #region Instance Members

    /// <summary>
    /// Seconds accumulated every tick, reset to zero whenever a hold-time-up check finds the game
    /// timer below the level's Timer, so it approximates how long the timer has stayed at or above
    /// that threshold.
    /// </summary>
    private float _holdTimerUpperDuration;
    /// <summary>
    /// Latch set when the game timer drops below the hold-down threshold, so one drop counts once;
    /// cleared when the timer climbs back to or above it.
    /// </summary>
    private bool _isTimeBelowN;
    /// <summary>
    /// Part of _maxDistance already added to MeterMovedStat; each check adds only the difference,
    /// so distance is never counted twice.
    /// </summary>
    private float _lastMaxDistanceSavedToStat;
    /// <summary>
    /// Furthest rightward x offset from _startPosition reached so far; it only grows and is not
    /// reset on player death.
    /// </summary>
    private float _maxDistance;
    /// <summary>
    /// Seconds the player pawn has existed since the last PlayerDied; also the time base stored in
    /// _bossKilleds.
    /// </summary>
    private float _playerAliveDuration;

    /// <summary>
    /// Advances only while a power action type is set, and resets when a power mode triggers or the
    /// player dies.
    /// </summary>
    private float _powerModeNotUsedDuration;
    private float _startPosition;
    private bool _startPositionResolved;
    private IStatService _statService;
    private ThugInfo _thugInfo;
    private IUserProfileService _userProfileService;
    private int _powerModeCount;
    private float _holdHealthDuration;
    private int _enemyKillWithoutTakeDamageCount;
    /// <summary>
    /// Alive time of each boss kill in the current life, appended in increasing order, which the
    /// backward scan in CheckKillBossesInSpecificTimeAchievement relies on.
    /// </summary>
    private readonly List<float> _bossKilleds = new List<float>();
    private readonly List<EnemyKillPowerInfo> _enemyKillPowerInfos = new List<EnemyKillPowerInfo>();
    /// <summary>
    /// Periodic checks run one per even frame in rotation; with eight entries each runs once every
    /// eight even frames, about every sixteen frames.
    /// </summary>
    private System.Action[] _checkActions;
    /// <summary>
    /// Next entry of _checkActions to run; wraps back to 0 past the end.
    /// </summary>
    private int _actionCallIndex;

    public GameAchievementManager()
    {
        _checkActions = new System.Action[]
        {
            CheckTotalMoveAchievement, CheckOneRoundMoveAchievment, CheckHoldTimeUpAchievement,
            CheckStayAliveAchievement, CheckDontUsePowerModeAchievement, CheckHoldHealthInSpecificTimeAchievement,
            CheckTotalPlayGameAchievement, CheckScoreAchievement
        };
    }

    #endregion

    #region Instance Methods

    /// <summary>
    /// Resets per-life counters; _maxDistance, the hold durations and the kill-without-damage count
    /// survive a death.
    /// </summary>
    public void PlayerDied()
    {
        _playerAliveDuration = 0;
        _enemyKillPowerInfos.Clear();
        _bossKilleds.Clear();
        _powerModeNotUsedDuration = 0;
        _powerModeCount = 0;
    }

    /// <summary>
    /// The boss time check runs before the kill is recorded in _bossKilleds, and the specific-time
    /// check then sees the new kill at distance zero. The counters below run for every pawn, boss
    /// or not.
    /// </summary>
    public void AiDied(BasePawn pawn, float lifeTime)
    {
        if (pawn is BaseBossPawn)
        {
            CkeckKillBossLessThanTimeAchievement((BaseBossPawn) pawn, lifeTime);
            _bossKilleds.Add(_playerAliveDuration);
            CheckKillBossesInSpecificTimeAchievement();
        }

        CheckTotalKillEnemyAchievement();
        CheckKillWithoutTakeDamageAchievement();
        CheckKillAllEnemyTypesAchievement(pawn.CharacterInfo.Code);
    }

    /// <summary>
    /// Counts every trigger toward both power-mode achievements, whatever the mode.
    /// </summary>
    public void PowerModeTriggered(string powerModeName)
    {
        _powerModeNotUsedDuration = 0;
        _powerModeCount++;
        CheckUseSpecificPowerModeInOneRoundAchievement();
        CheckTotalUseSpecificPowerModeAchievement();
    }

    public void EnemiesKilledByPowerMode(int enemyCount, string powerModeName)
    {
        _enemyKillPowerInfos.Add(new EnemyKillPowerInfo {Time = _playerAliveDuration, EnemyCount = enemyCount});
        CheckTotalKillEnemyWithPowerModeAchievement(enemyCount, powerModeName);
    }

    public void PowerUpPicked(IPowerUp powerUp)
    {
        CheckPickSpecificPowerUpAchievement();
    }

    /// <summary>
    /// Only resets the kill streak; the health-hold timer is handled separately by its periodic
    /// check.
    /// </summary>
    public void PlayerTakeDamage()
    {
        _enemyKillWithoutTakeDamageCount = 0;
    }

    /// <summary>
    /// Each call increments one weapon counter, so the counts grow per damage application. Both
    /// machete weapon types feed the same counter, and other weapons count nothing.
    /// </summary>
    public void DamageAppliedOnEnemyByWeapon(Pawn enemy, Weapon weapon)
    {
        if (weapon is DastmalYazdiWeapon)
            CheckKillSpecificWithDastalYazdiAchievement();
        else if (weapon is CleaverWeapon)
            CheckKillSpecificWithCleaverAchievement();
        else if (weapon is LongMachetesWeapon)
            CheckKillSpecificWithMachetesAchievement();
        else if (weapon is ShortMachetesWeapon)
            CheckKillSpecificWithMachetesAchievement();
        else if (weapon is KnifeWeapon) CheckKillSpecificWithKnifeAchievement();
    }

    /// <summary>
    /// Reads the threshold straight from the config's combo level list at the claimable index
    /// rather than through GetLevelInfo; for example, a level Count of 20 is claimed once
    /// comboCount reaches 20.
    /// </summary>
    public void ComboCountChanged(int comboCount)
    {
        var nextClaimableAchievement = _userProfileService.GetNextClaimableAchievement<ComboAchievement>();
        if (nextClaimableAchievement == null)
            return;
        if (InfoResolver.ThugInfo.AchivementConfig.ComboAchievement.AchivementLevelInfos[nextClaimableAchievement
                .AchievmentIndex].Count <= comboCount)
        {
            _userProfileService.ClaimAchievement<ComboAchievement>(nextClaimableAchievement.AchievmentIndex);
        }
    }

    /// <summary>
    /// Resolves services and config before any tick or event method uses them, then schedules a
    /// stats save after five seconds.
    /// </summary>
    protected override void BeginPlay()
    {
        base.BeginPlay();

        _statService = ServiceLocator.Resolve<IStatService>();
        _userProfileService = ServiceLocator.Resolve<IUserProfileService>();
        _thugInfo = InfoResolver.ThugInfo;

        SetTimer(TimeSpan.FromSeconds(5), () => { _statService.SaveStats(); }, false);
    }

    /// <summary>
    /// Time counters accumulate on every frame, whether or not the related check runs this frame.
    /// </summary>
    protected override void Tick()
    {
        base.Tick();
        if (GameInfo.PlayerController != null && GameInfo.PlayerController.Pawn != null)
            _playerAliveDuration += Time.deltaTime;

        _holdTimerUpperDuration += Time.deltaTime;

        if (((BaseGameInfo) GameInfo).PowerActionType != null)
            _powerModeNotUsedDuration += Time.deltaTime;

        _holdHealthDuration += Time.deltaTime;

        // The play-time stat is incremented every frame but only pushed with UpdateStat when
        // CheckTotalPlayGameAchievement takes its turn.
        var timePlayedStat = _statService.GetStat<TimePlayedStat>();
        timePlayedStat.Duration += Time.deltaTime;

        CalculateMeterMoved();

        // Example: frame 2 runs index 0, frame 4 index 1, and so on up to frame 16 with index 7;
        // frame 18 wraps to index 0 again.
        if (Time.frameCount % 2 == 0)
        {
            CheckHoldDownTimerAchievement();
            _checkActions[_actionCallIndex]();
            _actionCallIndex++;
            if (_actionCallIndex >= _checkActions.Length)
                _actionCallIndex = 0;
        }
    }

    #endregion

    #region Event Handlers

    /// <summary>
    /// Unity lifecycle callbacks forward to the Actor methods so the manager runs as an ordinary
    /// component.
    /// </summary>
    private void Start()
    {
        BeginPlay();
    }

    private void Update()
    {
        InternalTick();
    }

    private void OnDestroy()
    {
        EndPlay();
    }

    #endregion

    #region Methods

    /// <summary>
    /// Example: with _maxDistance 120 and 100 already saved, 20 metres are added to the stat and
    /// 120 becomes the saved mark. When nothing changed, there is no stat write and no check.
    /// </summary>
    private void CheckTotalMoveAchievement()
    {
        var metreMoved = _maxDistance - _lastMaxDistanceSavedToStat;
        if (metreMoved > 0)
        {
            _lastMaxDistanceSavedToStat = _maxDistance;
            var meterMovedStat = _statService.GetStat<MeterMovedStat>();
            meterMovedStat.MeterMoved += metreMoved;
            _statService.UpdateStat(meterMovedStat);

            var nextClaimableAchievement = _userProfileService.GetNextClaimableAchievement<TotalMoveAchievement>();
            if (nextClaimableAchievement == null)
                return;
            var totalMoveAchievementLevelInfo =
                (TotalMoveAchievementLevelInfo) nextClaimableAchievement.GetLevelInfo();
            if (totalMoveAchievementLevelInfo.Meter > meterMovedStat.MeterMoved)
                return;
            nextClaimableAchievement.Claim();
            _statService.SaveStats();
        }
    }


    /// <summary>
    /// Compares the level's Meter with _maxDistance, so only the furthest point reached counts, not
    /// total back-and-forth movement.
    /// </summary>
    private void CheckOneRoundMoveAchievment()
    {
        var nextClaimableAchievement = _userProfileService.GetNextClaimableAchievement<OneRoundMoveAchievment>();
        if (nextClaimableAchievement == null)
            return;

        var oneRoundMoveAchievmentLevelInfo =
            (OneRoundMoveAchievmentLevelInfo) nextClaimableAchievement.GetLevelInfo();
        if (oneRoundMoveAchievmentLevelInfo.Meter > _maxDistance)
            return;
        nextClaimableAchievement.Claim();
    }

    /// <summary>
    /// The first frame with a player pawn only records its x position; later frames measure the
    /// offset from it. Moving left gives negative offsets, which never raise _maxDistance.
    /// </summary>
    private void CalculateMeterMoved()
    {
        if (GameInfo != null && GameInfo.PlayerController != null && GameInfo.PlayerController.Pawn != null &&
            !_startPositionResolved)
        {
            _startPosition = GameInfo.PlayerController.Pawn.transform.position.x;
            _startPositionResolved = true;
        }
        else if (GameInfo != null && GameInfo.PlayerController != null && GameInfo.PlayerController.Pawn != null)
        {
            var meterMoved = GameInfo.PlayerController.Pawn.transform.position.x - _startPosition;
            if (meterMoved > _maxDistance)
                _maxDistance = meterMoved;
        }
    }

    /// <summary>
    /// The empty branch keeps the accumulated time while the game timer is at or above the level's
    /// Timer; otherwise the duration restarts from zero. The claim happens once it reaches the
    /// level's Duration.
    /// </summary>
    private void CheckHoldTimeUpAchievement()
    {
        var nextClaimableAchievement = _userProfileService.GetNextClaimableAchievement<HoldTimeUpAchievement>();
        if (nextClaimableAchievement == null)
            return;

        var holdTimeUpAchievementLevelInfo =
            (HoldTimeUpAchievementLevelInfo) nextClaimableAchievement.GetLevelInfo();
        if (holdTimeUpAchievementLevelInfo.Timer <= ((BaseGameInfo) GameInfo).Timer)
        {
        }
        else
            _holdTimerUpperDuration = 0;

        if (_holdTimerUpperDuration < holdTimeUpAchievementLevelInfo.Duration)
            return;
        nextClaimableAchievement.Claim();
    }


    private void CheckStayAliveAchievement()
    {
        // Skipped while no player pawn exists, for example between death and respawn.
        if (GameInfo.PlayerController == null || GameInfo.PlayerController.Pawn == null)
            return;

        var nextClaimableAchievement = _userProfileService.GetNextClaimableAchievement<StayAliveAchievement>();
        if (nextClaimableAchievement == null)
            return;

        var stayAliveAchievementLevelInfo =
            (StayAliveAchievementLevelInfo) nextClaimableAchievement.GetLevelInfo();
        if (stayAliveAchievementLevelInfo.Duration > _playerAliveDuration)
            return;
        nextClaimableAchievement.Claim();
    }


    /// <summary>
    /// Runs every even frame so a brief dip below the threshold is caught. Each downward crossing
    /// increments TimeBelowN once, and the latch prevents recounting until the timer rises back.
    /// The threshold Timer comes from the achievement info itself, while the required crossing
    /// count comes from the level info.
    /// </summary>
    private void CheckHoldDownTimerAchievement()
    {
        var nextClaimableAchievement =
            _userProfileService.GetNextClaimableAchievement<HoldDownTimerAchievement>();
        if (nextClaimableAchievement == null)
            return;

        if (!_isTimeBelowN)
        {
            if (((BaseGameInfo) GameInfo).Timer < nextClaimableAchievement.AchievementInfo.Timer)
            {
                _isTimeBelowN = true;

                var timeBelowNStat = _statService.GetStat<TimeBelowN>();
                timeBelowNStat.TimeBelowNCount++;
                _statService.UpdateStat(timeBelowNStat);

                // Fetched again so the crossing count is compared against the current level's
                // Count.
                var claimNextHoldDownTimerAchievement =
                    _userProfileService.GetNextClaimableAchievement<HoldDownTimerAchievement>();
                if (claimNextHoldDownTimerAchievement == null)
                    return;

                var holdDownTimerAchievementLevel =
                    (HoldDownTimerAchievementLevelInfo) claimNextHoldDownTimerAchievement.GetLevelInfo();
                if (holdDownTimerAchievementLevel.Count > timeBelowNStat.TimeBelowNCount)
                    return;
                claimNextHoldDownTimerAchievement.Claim();
                _statService.SaveStats();
            }
        }
        else
        {
            if (((BaseGameInfo) GameInfo).Timer >= nextClaimableAchievement.AchievementInfo.Timer)
                _isTimeBelowN = false;
        }
    }


    /// <summary>
    /// Skipped entirely until some power has been purchased in this game.
    /// </summary>
    private void CheckDontUsePowerModeAchievement()
    {
        if (!((BaseGameInfo) GameInfo).AnyPowerPurchased)
            return;

        var nextClaimableAchievement =
            _userProfileService.GetNextClaimableAchievement<DontUsePowerModeAchievement>();
        if (nextClaimableAchievement == null)
            return;

        var dontUsePowerModeAchievementLevelInfo =
            (DontUsePowerModeAchievementLevelInfo) nextClaimableAchievement.GetLevelInfo();
        if (_powerModeNotUsedDuration >= dontUsePowerModeAchievementLevelInfo.Duration)
            nextClaimableAchievement.Claim();
    }

    /// <summary>
    /// Claims only when the killed boss matches the level's BossCode and its lifeTime is within
    /// Duration; for example, Duration 30 accepts a boss killed at 29.5 seconds but not at 31.
    /// </summary>
    private void CkeckKillBossLessThanTimeAchievement(BaseBossPawn pawn, float lifeTime)
    {
        var nextClaimableAchievement =
            _userProfileService.GetNextClaimableAchievement<KillBossLessThanTimeAchievement>();
        if (nextClaimableAchievement == null)
            return;

        var killBossLessThanTimeAchievementLevelInfo =
            (KillBossLessThanTimeAchievementLevelInfo) nextClaimableAchievement.GetLevelInfo();

        if (killBossLessThanTimeAchievementLevelInfo.BossCode != pawn.CharacterInfo.Code)
            return;

        if (lifeTime > killBossLessThanTimeAchievementLevelInfo.Duration)
            return;

        nextClaimableAchievement.Claim();
    }

    private void CheckKillBossesInSpecificTimeAchievement()
    {
        var nextClaimableAchievement =
            _userProfileService.GetNextClaimableAchievement<KillBossesInSpecificTimeAchievement>();
        if (nextClaimableAchievement == null)
            return;

        var killBossesInSpecificTimeAchievementLevelInfo =
            (KillBossesInSpecificTimeAchievementLevelInfo) nextClaimableAchievement.GetLevelInfo();

        // Scans newest first and stops at the first kill older than Duration. Example: kills at
        // 10, 50 and 55 seconds, now 58, Duration 10: 55 and 50 count, 10 breaks the loop, giving
        // 2.
        var bossKilledCountInRange = 0;
        for (var i = _bossKilleds.Count - 1; i >= 0; i--)
            if (_playerAliveDuration - _bossKilleds[i] <= killBossesInSpecificTimeAchievementLevelInfo.Duration)
                bossKilledCountInRange++;
            else
                break;
        if (bossKilledCountInRange >= killBossesInSpecificTimeAchievementLevelInfo.Count)
        {
            nextClaimableAchievement.Claim();
            // Clearing keeps kills counted for this level from being reused toward the next one.
            _bossKilleds.Clear();
        }
    }

    /// <summary>
    /// Counts every pickup whatever its type, then compares the total with the level's Count.
    /// </summary>
    private void CheckPickSpecificPowerUpAchievement()
    {
        var powerUpPickedStat = _statService.GetStat<PowerUpPickedStat>();
        powerUpPickedStat.PowerUpPickCount++;
        _statService.UpdateStat(powerUpPickedStat);

        var nextClaimableAchievement =
            _userProfileService.GetNextClaimableAchievement<PickSpecificPowerUpAchievement>();
        if (nextClaimableAchievement == null)
            return;

        var pickSpecificPowerUpAchievementLevelInfo =
            (PickSpecificPowerUpAchievementLevelInfo) nextClaimableAchievement.GetLevelInfo();

        if (powerUpPickedStat.PowerUpPickCount < pickSpecificPowerUpAchievementLevelInfo.Count)
            return;
        nextClaimableAchievement.Claim();
        _statService.SaveStats();
    }

    private void CheckTotalKillEnemyAchievement()
    {
        var totalEnemyKillCountStat = _statService.GetStat<TotalEnemyKillCountStat>();
        // The kill count is written with UpdateStat before the check, so it keeps growing even
        // when no level is left to claim.
        totalEnemyKillCountStat.TotalEnemyCount++;
        _statService.UpdateStat(totalEnemyKillCountStat);

        var nextClaimableAchievement =
            _userProfileService.GetNextClaimableAchievement<TotalKillEnemyAchievement>();
        if (nextClaimableAchievement == null)
            return;

        var totalKillEnemyAchievementLevelInfo =
            (TotalKillEnemyAchievementLevelInfo) nextClaimableAchievement.GetLevelInfo();
        if (totalEnemyKillCountStat.TotalEnemyCount < totalKillEnemyAchievementLevelInfo.Count)
            return;
        nextClaimableAchievement.Claim();
        _statService.SaveStats();
    }

    /// <summary>
    /// Uses _powerModeCount, which PlayerDied resets, so the Count must be reached within one life.
    /// </summary>
    private void CheckUseSpecificPowerModeInOneRoundAchievement()
    {
        var nextClaimableAchievement =
            _userProfileService.GetNextClaimableAchievement<UseSpecificPowerModeInOneRoundAchievement>();
        if (nextClaimableAchievement == null)
            return;
        var useSpecificPowerModeInOneRoundAchievementLevelInfo =
            (UseSpecificPowerModeInOneRoundAchievementLevelInfo) nextClaimableAchievement.GetLevelInfo();

        if (_powerModeCount < useSpecificPowerModeInOneRoundAchievementLevelInfo.Count)
            return;
        nextClaimableAchievement.Claim();
    }


    private void CheckTotalUseSpecificPowerModeAchievement()
    {
        // Persistent counterpart of _powerModeCount, not reset on death.
        var powerModeTriggerStat = _statService.GetStat<PowerModeTriggerStat>();
        powerModeTriggerStat.TriggerCount++;
        _statService.UpdateStat(powerModeTriggerStat);

        var nextClaimableAchievement =
            _userProfileService.GetNextClaimableAchievement<TotalUseSpecificPowerModeAchievement>();
        if (nextClaimableAchievement == null)
            return;
        var totalUseSpecificPowerModeAchievementLevelInfo =
            (TotalUseSpecificPowerModeAchievementLevelInfo) nextClaimableAchievement.GetLevelInfo();
        if (powerModeTriggerStat.TriggerCount < totalUseSpecificPowerModeAchievementLevelInfo.Count)
            return;
        nextClaimableAchievement.Claim();
        _statService.SaveStats();
    }

    /// <summary>
    /// _holdHealthDuration grows every frame and resets whenever a check finds health below the
    /// level's Health, and also after a claim, so the next level must be held from scratch.
    /// </summary>
    private void CheckHoldHealthInSpecificTimeAchievement()
    {
        if (GameInfo.PlayerController == null || GameInfo.PlayerController.Pawn == null)
            return;

        var nextClaimableAchievement =
            _userProfileService.GetNextClaimableAchievement<HoldHealthInSpecificTimeAchievement>();
        if (nextClaimableAchievement == null)
            return;

        var holdHealthInSpecificTimeAchievementLevelInfo =
            (HoldHealthInSpecificTimeAchievementLevelInfo) nextClaimableAchievement.GetLevelInfo();
        if (GameInfo.PlayerController.Pawn.Health >= holdHealthInSpecificTimeAchievementLevelInfo.Health)
        {
            if (_holdHealthDuration < holdHealthInSpecificTimeAchievementLevelInfo.Duration)
                return;
            nextClaimableAchievement.Claim();
            _holdHealthDuration = 0;
        }
        else
        {
            _holdHealthDuration = 0;
        }
    }

    /// <summary>
    /// Duration was already increased in Tick; this only writes the stat back and tests it against
    /// the level's Duration.
    /// </summary>
    private void CheckTotalPlayGameAchievement()
    {
        var timePlayedStat = _statService.GetStat<TimePlayedStat>();
        _statService.UpdateStat(timePlayedStat);

        var nextClaimableAchievement =
            _userProfileService.GetNextClaimableAchievement<TotalPlayGameAchievement>();
        if (nextClaimableAchievement == null)
            return;
        var totalPlayGameAchievementLevelInfo =
            (TotalPlayGameAchievementLevelInfo) nextClaimableAchievement.GetLevelInfo();

        if (timePlayedStat.Duration < totalPlayGameAchievementLevelInfo.Duration)
            return;
        nextClaimableAchievement.Claim();
        _statService.SaveStats();
    }

    /// <summary>
    /// Counts kills since the last damage taken; PlayerTakeDamage resets the count.
    /// </summary>
    private void CheckKillWithoutTakeDamageAchievement()
    {
        _enemyKillWithoutTakeDamageCount++;
        var nextClaimableAchievement =
            _userProfileService.GetNextClaimableAchievement<KillWithoutTakeDamageAchievement>();
        if (nextClaimableAchievement == null)
            return;
        var killEnemyWithoutTakeDamageAchievementLevelInfo =
            (KillWithoutTakeDamageAchievementLevelInfo) nextClaimableAchievement.GetLevelInfo();
        if (_enemyKillWithoutTakeDamageCount < killEnemyWithoutTakeDamageAchievementLevelInfo.Count)
            return;
        nextClaimableAchievement.Claim();
    }

    /// <summary>
    /// The stat's dictionary maps each killed code to itself and serves as a set. The claim happens
    /// once every Enemy-type code in the config appears in it; with no Enemy entries, All is true
    /// and the first kill claims.
    /// </summary>
    private void CheckKillAllEnemyTypesAchievement(string code)
    {
        if (_userProfileService.IsAchievementClaimed<KillAllEnemyTypesAchievement>())
            return;

        var enemyTypeKillStat = _statService.GetStat<EnemyTypeKillStat>();
        enemyTypeKillStat.EnemiesCode[code] = code;
        _statService.UpdateStat(enemyTypeKillStat);

        if (_thugInfo.AiCharacterInfo.Where(info => info.CharacterType == AiCharacterType.Enemy).Select(info => info.Code)
            .All(s => enemyTypeKillStat.EnemiesCode.ContainsKey(s)))
            _userProfileService.ClaimAchievement<KillAllEnemyTypesAchievement>();
    }

    /// <summary>
    /// Increments this weapon's counter in WeaponKillStat, then claims and saves once it reaches
    /// the level's Count; the other weapon checks follow the same steps.
    /// </summary>
    private void CheckKillSpecificWithDastalYazdiAchievement()
    {
        var weaponKillStat = _statService.GetStat<WeaponKillStat>();
        weaponKillStat.DastmalYazdiKillCount++;
        _statService.UpdateStat(weaponKillStat);

        var nextClaimableAchievement =
            _userProfileService.GetNextClaimableAchievement<KillSpecificWithDastalYazdiAchievement>();
        if (nextClaimableAchievement == null)
            return;
        var weaponKilledWithClaimAchievement =
            (KillSpecificWithDastalYazdiAchievementLevelInfo) nextClaimableAchievement.GetLevelInfo();
        if (weaponKillStat.DastmalYazdiKillCount < weaponKilledWithClaimAchievement.Count)
            return;
        nextClaimableAchievement.Claim();
        _statService.SaveStats();
    }


    private void CheckKillSpecificWithCleaverAchievement()
    {
        var weaponKillStat = _statService.GetStat<WeaponKillStat>();
        weaponKillStat.CleaverKillCount++;
        _statService.UpdateStat(weaponKillStat);
        var nextClaimableAchievement =
            _userProfileService.GetNextClaimableAchievement<KillSpecificWithCleaverAchievement>();
        if (nextClaimableAchievement == null)
            return;
        var weaponKilledWithClaimAchievement =
            (KillSpecificWithCleaverAchievementLevelInfo) nextClaimableAchievement.GetLevelInfo();
        if (weaponKillStat.CleaverKillCount < weaponKilledWithClaimAchievement.Count)
            return;
        nextClaimableAchievement.Claim();
        _statService.SaveStats();
    }


    /// <summary>
    /// Shared by long and short machetes.
    /// </summary>
    private void CheckKillSpecificWithMachetesAchievement()
    {
        var weaponKillStat = _statService.GetStat<WeaponKillStat>();
        weaponKillStat.MachetesKillCount++;
        _statService.UpdateStat(weaponKillStat);
        var nextClaimableAchievement =
            _userProfileService.GetNextClaimableAchievement<KillSpecificWithMachetesAchievement>();
        if (nextClaimableAchievement == null)
            return;
        var weaponKilledWithClaimAchievement =
            (KillSpecificWithMachetesAchievementLevelInfo) nextClaimableAchievement.GetLevelInfo();
        if (weaponKillStat.MachetesKillCount < weaponKilledWithClaimAchievement.Count)
            return;
        nextClaimableAchievement.Claim();
        _statService.SaveStats();
    }

    private void CheckKillSpecificWithKnifeAchievement()
    {
        var weaponKillStat = _statService.GetStat<WeaponKillStat>();
        weaponKillStat.KnifeKillCount++;
        _statService.UpdateStat(weaponKillStat);
        var nextClaimableAchievement =
            _userProfileService.GetNextClaimableAchievement<KillSpecificWithKnifeAchievement>();
        if (nextClaimableAchievement == null)
            return;
        var weaponKilledWithClaimAchievement =
            (KillSpecificWithKnifeAchievementLevelInfo) nextClaimableAchievement.GetLevelInfo();
        if (weaponKillStat.KnifeKillCount < weaponKilledWithClaimAchievement.Count)
            return;
        nextClaimableAchievement.Claim();
        _statService.SaveStats();
    }

    /// <summary>
    /// Adds enemyCount to the per-mode total under powerModeName, creating the entry on first use.
    /// Each level names one PowerMode, so kills with other modes accumulate but never satisfy it.
    /// </summary>
    private void CheckTotalKillEnemyWithPowerModeAchievement(int enemyCount, string powerModeName)
    {
        var enemyKilledWithPowerModeStat = _statService.GetStat<EnemyKilledWithPowerModeStat>();
        if (enemyKilledWithPowerModeStat.PowerEnemyKillCount.ContainsKey(powerModeName))
            enemyKilledWithPowerModeStat.PowerEnemyKillCount[powerModeName] += enemyCount;
        else
            enemyKilledWithPowerModeStat.PowerEnemyKillCount[powerModeName] = enemyCount;
        _statService.UpdateStat(enemyKilledWithPowerModeStat);

        var nextClaimableAchievement =
            _userProfileService.GetNextClaimableAchievement<TotalKillEnemyWithPowerModeAchievement>();
        if (nextClaimableAchievement == null)
            return;
        var totalKillEnemyWithPowerModeAchievementLevelInfo =
            (TotalKillEnemyWithPowerModeAchievementLevelInfo) nextClaimableAchievement.GetLevelInfo();
        if (enemyKilledWithPowerModeStat.PowerEnemyKillCount.ContainsKey(
                totalKillEnemyWithPowerModeAchievementLevelInfo.PowerMode) &&
            enemyKilledWithPowerModeStat.PowerEnemyKillCount[
                totalKillEnemyWithPowerModeAchievementLevelInfo.PowerMode] >=
            totalKillEnemyWithPowerModeAchievementLevelInfo.Count)
        {
            nextClaimableAchievement.Claim();
            _statService.SaveStats();
        }
    }

    /// <summary>
    /// Compares the current game's score plus the stored user score with the level's Count; the
    /// null check covers an achievement with no level entries.
    /// </summary>
    private void CheckScoreAchievement()
    {
        var nextClaimableAchievement = _userProfileService.GetNextClaimableAchievement<ScoreAchievement>();
        if (nextClaimableAchievement == null)
            return;

        var scoreAchievementLevelInfo = (ScoreAchievementLevelInfo) nextClaimableAchievement.GetLevelInfo();
        if (scoreAchievementLevelInfo == null)
            return;
        if (GameInfo.Cast<BaseGameInfo>().ScoreWhilePlaying +
            ServiceLocator.Resolve<IUserManagementService>().Score >= scoreAchievementLevelInfo.Count)
            nextClaimableAchievement.Claim();
    }

    #endregion
}
