/*
 * Drives the player's pawn each frame: it picks up power-ups and coin packs lying within a set box
 * around it, adds up the distance moved, and shapes incoming and outgoing damage. Timed power-ups
 * live in a type-keyed set plus a map of timeout tokens. The timeout service's callback removes
 * both entries and calls PowerUpFinished, while EndPlay cancels any timeouts still pending.
 * Instant power-ups (free super, health, life) run PowerUpStarted and PowerUpFinished back to
 * back. Game events such as a boss entering or dying play a randomly chosen clip from
 * PlayerAudioInfo, filtered by boss code or power-up name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Audio;
using Info;
using UnityEngine;

public class PlayerPawn : BasePawn
{
    #region Fields

    /// <summary>
    /// Deferred created on each revive request; ReviveAfterDie resolves it at once with false.
    /// </summary>
    Task.ComplitionDeferred<bool> _lastReviveDeferred;

    /// <summary>
    /// Last XY position used to accumulate TotalMoveSize. It stays null, and no movement is
    /// counted, until StateChanged sets it when the pawn leaves its spawn state.
    /// </summary>
    Vector3? _lastPosition;

    public PlayerPawnAudioInfo PlayerAudioInfo;

    private GameObject _doubleDamageAttachment;
    private GameObject _shieldAttachment;

    /// <summary>
    /// Set of running timed power-ups, keyed and valued by the same power-up type; instant
    /// power-ups are never added.
    /// </summary>
    readonly Dictionary<Type, Type> _powerUps = new Dictionary<Type, Type>();
    /// <summary>
    /// Timeout-service token for each running timed power-up type, used to query, rearrange and
    /// cancel its timeout.
    /// </summary>
    readonly Dictionary<Type, object> _powerUpTimeOutTokens = new Dictionary<Type, object>();

    #endregion

    #region Instances

    #endregion

    #region Methods

    #region Audio Callbacks

    public void OnBossEntered(AiController bossController)
    {
       // Keeps clips with no boss code, which suit any boss, plus those whose code matches the
       // entering boss's character code. One of them is picked at random, and nothing plays if
       // none match.
       var audioData= PlayerAudioInfo.BossEntered.Where(data =>
        string.IsNullOrEmpty(data.BossCode)||data.BossCode==bossController.Pawn.Cast<BasePawn>().CharacterInfo.Code).ToArray();

        if (audioData.Length == 0)
        {
            return;
        }
        ServiceLocator.Resolve<IAudioService>().Play(new GameAudioPlayBackInfo()
        {
            Actor = this,
            AudioData = this.Random(audioData),
            GameCategory = AudioGameCategory.BossEntered
        });
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// True only while a timed power-up of this exact type is running.
    /// </summary>
    bool IsPowerUpActive(Type powerUpType)
    {
        return _powerUps.ContainsKey(powerUpType);
    }

    #endregion

    #region Virtual Methods

    /// <summary>
    /// Adds Score To Score while Playing
    /// </summary>
    /// <param name="score">Score to add</param>

    public void AddScore(int score)
    {
        // Double score applies before the combo multiplier: 10 points with double score and a
        // combo multiplier of 3 adds 60.
        if (_powerUps.ContainsKey(typeof (DoubleScorePowerUp)))
        {
            score *= 2;
        }
        var comboScoreMultiplier = Controller.Cast<BasePlayerController>().GetComboScoreMultiplier();
        if(comboScoreMultiplier!=null)
        {
            score *= comboScoreMultiplier.Value;
        }

        GameInfo.Cast<BaseGameInfo>().ScoreWhilePlaying += score;
    }


    public override void ApplyDamage(DamageInfo damageInfo)
    {
        // A shield or god mode drops the hit entirely, so neither achievements nor the HUD hear of
        // it and base damage handling is skipped.
        if (_powerUps.ContainsKey(typeof (ShieldPowerUp)) || InfoResolver.ThugInfo.Debug.GodMode)
        {
            return;
        }
        GameInfo.Cast<BaseGameInfo>().GameAchievementManager.PlayerTakeDamage();
		Controller.Cast<PlayerController>().HUD.Cast<BaseHUD>().OnPlayerGetDamage();

        base.ApplyDamage(damageInfo);
    }

    /// <summary>
    /// Returns null when no token is stored for that type, which includes instant power-ups because
    /// they never get one.
    /// </summary>
    public TimeoutInfo GetPowerupTimeoutInfo(Type powerupType)
    {
        if (!_powerUpTimeOutTokens.ContainsKey(powerupType))
        {
            return null;
        }
        return ServiceLocator.Resolve<ITimeOutService>().ResolveTimeoutInfo(_powerUpTimeOutTokens[powerupType]);
    }

    protected override bool TriggerDeathFlicker()
    {
        return false;
    }

    /// <summary>
    /// Returns a promise already resolved with false, so the player is not revived here.
    /// </summary>
    protected override Task.ComplitionPromise<bool> ReviveAfterDie()
    {
        _lastReviveDeferred = new Task.ComplitionDeferred<bool>();
        _lastReviveDeferred.Resolve(false);
        return _lastReviveDeferred.Promise();
    }

    protected override void Tick()
    {
        // Loops over an array copy, so the spawner's collection may change as items are picked
        // without breaking the loop. An item is picked when it lies strictly inside
        // PowerUpPickDistance on both x and y.
        foreach (var powerUp in SceneCutSpawner.PowerUps.ToArray())
        {
            var powerUpBehaviour = (MonoBehaviour) powerUp;
            if (Math.Abs(powerUpBehaviour.transform.position.x - transform.position.x) < InfoResolver.ThugInfo.PowerUps.PowerUpPickDistance.x)
            {
                if (Math.Abs(powerUpBehaviour.transform.position.y - transform.position.y) < InfoResolver.ThugInfo.PowerUps.PowerUpPickDistance.y)
                {
                    PowerUpPicked(powerUp);
                    SceneCutSpawner.PickPowerUp(powerUp);
                }
            }
        }


        // Coin packs use the same pick box as power-ups; a picked pack adds its coins, plays one
        // of its sounds and is destroyed.
        foreach (var coinPack in SceneCutSpawner.CoinPacks.ToArray())
        {
            if (Math.Abs(coinPack.transform.position.x - transform.position.x) < InfoResolver.ThugInfo.PowerUps.PowerUpPickDistance.x)
            {
                if (Math.Abs(coinPack.transform.position.y - transform.position.y) < InfoResolver.ThugInfo.PowerUps.PowerUpPickDistance.y)
                {
                    GameInfo.Cast<BaseGameInfo>().CoinWhilePlaying += coinPack.CoinCount;
                    ServiceLocator.Resolve<IAudioService>().Play(new GameAudioPlayBackInfo()
                    {
                        Actor = GameInfo,
                        AudioData = this.Random(coinPack.PickedSound),
						GameCategory = AudioGameCategory.CoinPicked
                    });
                    DestroyObject(coinPack.gameObject);
                }
            }
        }

        // Adds the Manhattan distance in the XY plane: moving from (0,0) to (3,-4) adds 7.
        if (_lastPosition != null)
        {
            var delta = transform.position.ZeroZ() - _lastPosition.Value.ZeroZ();

            TotalMoveSize += Math.Abs(delta.x) + Math.Abs(delta.y);

            _lastPosition = transform.position.ZeroZ();
        }
        base.Tick();
    }

	protected override BaseDamageInfo GetBaseDamageInfo(AttackInfo attackInfo, Controller causeBy, Pawn applyOn, Actor causeWith)
	{
		// Only the player's own attacks get bonuses; damage caused with any other actor keeps a
		// multiplier of 1.
		var damageMultiplier = 1f;

		if (causeWith == this && Controller.Cast<BasePlayerController>().IsMultipleDamageByCombo())
		{
			// A combo replaces the base 1 with the configured combo multiplier, and the rank bonus
			// is then added on top.
			damageMultiplier = CharacterInfo.ComboConfig.ComboDamageMultiplier;
		}

		if (causeWith == this)
		{
			var rank = ServiceLocator.Resolve<UserProfile.IUserProfileService>().GetUserLevelRank();

			// Rank bonus example: rank 5000 gives 50, then 50/200 = 0.25, which adds 0.5. The
			// judge value is capped at 1, so this bonus never exceeds 2.
			var additonalDamage = rank/100;

			var judgeValue = additonalDamage/200f;

			if (judgeValue > 1f)
			{
				judgeValue = 1f;
			}

			damageMultiplier += judgeValue*2;
		}

	    // Amount is worked out later from these fields. With insta-kill it is the target's health,
	    // as read here, times the multiplier. Otherwise it is the attack damage, doubled under
	    // double damage, times the multiplier.
	    return new PlayerDamageInfo()
	    {
	        AttackInfo = attackInfo,
	        CauseBy = causeBy,
	        DoubleDamage = IsPowerUpActive(typeof (DoubleDamagePowerUp)),
	        InstaKill = _powerUps.ContainsKey(typeof (InstaKillPowerUp)),
	        TargetHealth = applyOn.Health,
	        CauseWith = causeWith,
			DamageMultiplier = damageMultiplier
	    };
	}

    /// <summary>
    /// Announces a new power-up to the HUD and makes it the HUD's current one. Freeze also switches
    /// the game into freeze mode and slows audio by the configured scales.
    /// </summary>
    protected virtual void PowerUpStarted(PowerUp.IPowerUp powerUp)
    {
        GameInfo.PlayerController.HUD.Cast<BaseHUD>().PowerUpStarted(powerUp);

        Debug.Log("Power Up Achieved:" + powerUp.GetType());

        Controller.Cast<PlayerController>().HUD.Cast<BaseHUD>().PowerUp = powerUp.PowerUpInfo;

        if (powerUp is FreezPowerUp)
        {
            GameInfo.Cast<BaseGameInfo>().IsInFreezMode = true;
            GameInfo.Cast<BaseGameInfo>().FreezSpeedScale = InfoResolver.ThugInfo.PowerUps.
                FreezPowerUpInfo.SpeedScale;
            ServiceLocator.Resolve<IAudioService>().Speed = InfoResolver.ThugInfo.PowerUps.FreezPowerUpInfo.AudioSpeedScale;
        }
        
    }

    /// <summary>
    /// Clears the HUD's current power-up only if its info has the same type, so a different
    /// power-up shown since then is kept. Ending freeze restores game and audio speed to 1.
    /// </summary>
    protected virtual void PowerUpFinished(Type powerUpType, PowerUpInfo powerUpInfo)
    {
        Debug.Log("Power Up Finished:" + powerUpType);

        GameInfo.PlayerController.HUD.Cast<BaseHUD>().PowerUpFinished(powerUpType, powerUpInfo);

        var hud = Controller.Cast<PlayerController>().HUD.Cast<BaseHUD>();

        if (hud.PowerUp != null && hud.PowerUp.GetType() == powerUpInfo.GetType())
        {
            hud.PowerUp = null;
        }

        if (powerUpType == typeof (FreezPowerUp))
        {
            GameInfo.Cast<BaseGameInfo>().IsInFreezMode = false;
            GameInfo.Cast<BaseGameInfo>().FreezSpeedScale = 1f;
            ServiceLocator.Resolve<IAudioService>().Speed = 1f;
        }
    }

    /// <summary>
    /// Left empty, so freeze scaling does not slow the player pawn.
    /// </summary>
    protected override void ApplyFreez(float scale)
    {
    }

    #endregion

    #region Behaviour Codes

    /// <summary>
    /// Unity's Start, Update and OnDestroy messages map to the pawn's BeginPlay, per-frame tick and
    /// EndPlay.
    /// </summary>
    void Start()
    {
        BeginPlay();
    }

    void Update()
    {
        InternalTick();
    }

    void OnDestroy()
    {
        EndPlay();
    }

    #endregion

    #region Behaviour Overrides

    /// <summary>
    /// Power-ups still running end with the pawn, so their timeouts do not fire on a pawn (or a level) that is gone.
    /// </summary>
    protected override void EndPlay()
    {
        foreach (var token in _powerUpTimeOutTokens.Values)
            ServiceLocator.Resolve<ITimeOutService>().RemoveTimeOut(token);
        base.EndPlay();
    }

    protected override bool DestroyControllerOnDie()
    {
        return false;
    }

    #endregion

    public void SceneChanged()
    {
        ServiceLocator.Resolve<IAudioService>().Play(new GameAudioPlayBackInfo()
        {
            Actor = this,
            AudioData = this.Random(PlayerAudioInfo.SceneSwitched),
            GameCategory = AudioGameCategory.EnemyEntered
        });
    }

    #region Audio Callbacks

    public void BossDied(AiController bossController)
    {
        // Same filtering as OnBossEntered: clips without a boss code or matching the dead boss's
        // code; nothing plays if none match.
        var audioData = PlayerAudioInfo.BossDied.Where(data =>
         string.IsNullOrEmpty(data.BossCode) || data.BossCode == bossController.Pawn.Cast<BasePawn>().CharacterInfo.Code).ToArray();

        if (audioData.Length == 0)
        {
            return;
        }

        ServiceLocator.Resolve<IAudioService>().Play(new GameAudioPlayBackInfo()
        {
            Actor = this,
            AudioData = this.Random(audioData),
            GameCategory = AudioGameCategory.BossDied
        });
    }

    public void AiRunawayStarted()
    {
        ServiceLocator.Resolve<IAudioService>().Play(new GameAudioPlayBackInfo()
        {
            Actor = this,
            AudioData = this.Random(PlayerAudioInfo.RunAwayStarted),
            GameCategory = AudioGameCategory.EnemyRunAwayStarted
        });
    }

    public void PowerModeNotReady()
    {
        ServiceLocator.Resolve<IAudioService>().Play(new GameAudioPlayBackInfo()
        {
            Actor = this,
            AudioData = this.Random(PlayerAudioInfo.PowerModeNotReady),
            GameCategory = AudioGameCategory.PowerModeNotReady
        });
    }

    #endregion

    private void PowerUpPicked(PowerUp.IPowerUp powerUp)
    {
        // Clips with no power-up name suit any power-up; the rest must match the power-up's class
        // name.
        var powerUpAudioData = PlayerAudioInfo.PowerUpPicked.Where(
            data => string.IsNullOrEmpty(data.PowerUpName) || data.PowerUpName == powerUp.GetType().Name).ToArray();
        if (powerUpAudioData.Length > 0)
        {
            ServiceLocator.Resolve<IAudioService>().Play(new GameAudioPlayBackInfo()
            {
                Actor = this,
                AudioData = this.Random(powerUpAudioData),
                GameCategory = AudioGameCategory.PowerUpPicked
            });
        }
        var powerUpType = powerUp.GetType();

        var powerUpInfo = powerUp.PowerUpInfo;

        GameInfo.Cast<BaseGameInfo>().GameAchievementManager.PowerUpPicked(powerUp);

        // Instant power-ups run start and finish back to back and never enter the running set.
        // Free super refills the power mode cooldown to its maximum.
        if (powerUp is FreeSuperPowerUp)
        {
            GameInfo.Cast<BaseGameInfo>().PowerModeCoolDown = GameInfo.Cast<BaseGameInfo>().PowerModeCoolDownMax;
            PowerUpStarted(powerUp);

            PowerUpFinished(powerUpType, powerUpInfo);

            return;
        }

        if (powerUp is HealthPowerUp)
        {
            // Heals by a share of max health, capped: max 100, share 0.25 and health 90 give 115,
            // clamped to 100.
            var newHealth = MaxHealth*((HealthPowerUpInfo) powerUp.PowerUpInfo).HealthPersent + Health;

            Health = newHealth > MaxHealth ? MaxHealth : newHealth;

            PowerUpStarted(powerUp);

            PowerUpFinished(powerUpType, powerUpInfo);

            return;
        }

        if (powerUp is LifePowerUp)
        {
            // Lives go up by one unless they are already 3.
            GameInfo.Cast<BaseGameInfo>().Lifes = GameInfo.Cast<BaseGameInfo>().Lifes == 3
                ? 3
                : GameInfo.Cast<BaseGameInfo>().Lifes + 1;
            PowerUpStarted(powerUp);
            PowerUpFinished(powerUpType, powerUpInfo);
            return;
        }

        // Picking a timed power-up that is already running does not stack. The HUD is told to
        // reset it, and its timeout is rearranged to the power-up's active duration.
        if (_powerUps.ContainsKey(powerUp.GetType()))
        {
            GameInfo.PlayerController.HUD.Cast<BaseHUD>().PowerUpReset(powerUp);

            if (_powerUpTimeOutTokens.ContainsKey(powerUp.GetType()))
            {
                ServiceLocator.Resolve<ITimeOutService>().Rearange(powerUp.GetActiveDuration(),
                    _powerUpTimeOutTokens[powerUp.GetType()]);
            }
            return;
        }

        PowerUpStarted(powerUp);

        _powerUps.Add(powerUp.GetType(), powerUp.GetType());

        object token;
        // When the timeout fires, the callback drops both entries and finishes the power-up, using
        // the type and info captured earlier.
        ServiceLocator.Resolve<ITimeOutService>().TimeOut(powerUp.GetActiveDuration(), out token).Then(() =>
        {
            _powerUps.Remove(powerUp.GetType());

            _powerUpTimeOutTokens.Remove(powerUp.GetType());

            PowerUpFinished(powerUpType, powerUpInfo);
        });

        // The token is stored only if the entry is still present, so a timeout whose callback has
        // already run leaves no token behind.
        if (_powerUps.ContainsKey(powerUp.GetType()))
        {
            _powerUpTimeOutTokens[powerUp.GetType()] = token;
        }
    }

    protected override void StateChanged(State oldState, State newState, StateMachine stateMachine)
    {
        // Leaving the spawn state while a tutorial manager is present notifies it and starts
        // movement tracking from the current position.
        if (GameInfo.ControlTutorialManager != null && oldState != null && oldState == SpawnState)
        {
            GameInfo.ControlTutorialManager.OnPlayerSpawned();
            _lastPosition = transform.position.ZeroZ();
        }
        base.StateChanged(oldState, newState, stateMachine);
    }

    #endregion

    /// <summary>
    /// Accumulated XY Manhattan distance moved since tracking began; only Tick adds to it.
    /// </summary>
    public float TotalMoveSize { get; private set; }
}
