/*
 * Drives a side-view fighting character through a named state machine. Incoming damage becomes
 * guard and health loss, floating damage numbers and delayed impact particles. Melee hits are
 * resolved against other live pawns in a horizontal band. Each animation state plays its audio and
 * clip. Unity calls Start, Update and OnDestroy, which forward to BeginPlay, InternalTick and
 * EndPlay. BeginPlay must run first: it adds the animation helper and inventory manager, fetches
 * the states by name and records the highest transform. Facing is stored in the sign of the
 * controller rotation's x, which Tick copies into the sign of localScale.x each frame; accepted
 * Attack and TriggerWeapon promises are resolved by StateChanged when Attacking is left.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Audio;
using Info;
using UnityEngine;
using Task;
using UserProfile;
using Random = UnityEngine.Random;

/// <summary>
/// BasePawn
/// </summary>
public abstract class BasePawn : Pawn
{
    #region state
    /// <summary>
    /// Public state handles are fetched by name in BeginPlay and stay null until it runs; they are
    /// compared by reference against the current state in AddForce, Tick and StateChanged.
    /// </summary>
    public State StandState { get; private set; }
    public State SpawnState { get; private set; }
    public State AttackingState { get; private set; }
    public State UnderAttackState { get; private set; }
    public State RevivingState { get; private set; }
    public State PoweModeState { get; private set; }
    /// <summary>
    /// Private handles for the remaining states; DyingState exposes the same object as _dyingState.
    /// </summary>
    private State _deathState;
    private State _downState;
    private State _dyingState;
    private State _idleState;
    private State _movingState;
    private State _pickingState;
    public State DyingState { get; private set; }
    #endregion

    /// <summary>
    /// IdleDuration is in seconds, and a _frenzeScaleSpeed of 1 leaves GetMaxSpeed equal to
    /// MaxSpeed until ApplyFreez changes it.
    /// </summary>
    public BasePawn()
    {
        FaceOnVelocity = true;
        RootBoneName = "b_root";
        IdleDuration = 5f;
        _frenzeScaleSpeed = 1f;
    }

    /// <summary>
    /// When true, Tick turns the controller toward the sign of horizontal velocity each frame; when
    /// false, facing changes only through the damage reaction in ApplyDamage and the melee
    /// turn-around in CalculateMeleeDamage.
    /// </summary>
    public bool FaceOnVelocity { get; set; }
    /// <summary>
    /// Multiplier GetMaxSpeed applies to MaxSpeed; only ApplyFreez changes it.
    /// </summary>
    private float _frenzeScaleSpeed;
    /// <summary>
    /// Freeze mode as seen on the previous Tick, so ApplyFreez runs only when the mode changes and
    /// not every frame.
    /// </summary>
    private bool _lastFrenze;

    /// <summary>
    /// One floating damage number over a non-player pawn: an empty mover object rises each frame,
    /// the label is anchored to it, and both objects are destroyed once Timer passes Duration.
    /// </summary>
    private class DamageData
    {
        /// <summary>
        /// Transform
        /// </summary>
        /// <value>
        /// The transform.
        /// </value>
        public Transform Transform { get; set; }
        /// <summary>
        /// Gets or sets the label.
        /// </summary>
        /// <value>
        /// The label.
        /// </value>
        public UILabel Label { get; set; }
        /// <summary>
        /// Gets or sets the game object.
        /// </summary>
        /// <value>
        /// The game object.
        /// </value>
        public GameObject GameObject { get; set; }
        /// <summary>
        /// Gets or sets the mover game object.
        /// </summary>
        /// <value>
        /// The mover game object.
        /// </value>
        public GameObject MoverGameObject { get; set; }
        /// <summary>
        /// Gets or sets the timer.
        /// </summary>
        /// <value>
        /// The timer.
        /// </value>
        public float Timer { get; set; }
        /// <summary>
        /// Gets or sets the damage amount.
        /// </summary>
        /// <value>
        /// The damage amount.
        /// </value>
        public float DamageAmount { get; set; }
        /// <summary>
        /// Gets or sets the duration.
        /// </summary>
        /// <value>
        /// The duration.
        /// </value>
        public float Duration { get; set; }
    }
    /// <summary>
    /// Live damage numbers: added in ApplyDamage, advanced and pruned in Tick, and any still
    /// present destroyed in EndPlay.
    /// </summary>
    private readonly List<DamageData> _damageDatas = new List<DamageData>();
    /// <summary>
    /// Type name resolved with Type.GetType in BeginPlay; when not empty, it is passed with this
    /// pawn to Controller.CreateControllerAndPosse.
    /// </summary>
    public string AiControllerClass;

    public string DeathAnimation;
    public string DownAnimation;
    public string DyingAnimation;

    /// <summary>
    /// Candidates for the Idle state, one picked at random unless the active inventory names an
    /// override; a null or empty array makes Idle finish at once.
    /// </summary>
    public string[] IdleAnimations;
    /// <summary>
    /// Seconds spent in Stand before Tick raises IdleStarted.
    /// </summary>
    public float IdleDuration;

    public string MovingAnimation;

    /// <summary>
    /// Played by moving AI pawns whose facing is against their motion; when empty, MovingAnimation
    /// is used instead.
    /// </summary>
    public string ReverseMovingAnimation;

    public string PickingAnimation;

    public string ReviveAnimation;

    public string RootBoneName;

    public string SpawnAnimation;

    public string StandAnimation;

    public string UnderAttackAnimation;

    public string FearAnimation;

    public string RunAnimation;
    /// <summary>
    /// Default audio set; GetAudioInfo returns it unless the character info names another character
    /// whose audio is borrowed. Idle weapon clips are always read from this field.
    /// </summary>
    public PawnAudioInfo AudioInfo;
   
    /// <summary>
    /// Created in BeginPlay; every animation here plays through it, and its LastAnimationName stops
    /// the moving clip from restarting.
    /// </summary>
    private AnimationHelper _animationHelper;
    private int _attackCounter;
    /// <summary>
    /// CharacterInfo
    /// </summary>
    /// <value>
    /// The character info.
    /// </value>
    private Info.CharacterInfo _characterInfo;

    /// <summary>
    /// Setting a non-null value also resets health and may change speed, so it is meant to run
    /// before the pawn takes damage.
    /// </summary>
    public Info.CharacterInfo CharacterInfo
    {
        get { return _characterInfo; }
        set
        {
            _characterInfo = value;
            if (_characterInfo != null)
            {
                // Profile level of the health upgrade, used as an index into the configured level
                // table; null means no level is recorded.
                int? healthPurchasableItemId =
                    ServiceLocator.Resolve<IUserProfileService>().GetLevelBasePurchasableItemLevel<HealthPurchasableItem>();
                // AI pawns always use the character's own health, even when the profile holds an
                // upgrade level; Health is then refilled to the new maximum.
                if (healthPurchasableItemId == null || this is BaseAiPawn)
                    MaxHealth = _characterInfo.Health;
                else
                    MaxHealth =
                        InfoResolver.ThugInfo.PurchasableItemConfig.HealthPurchasableItem.PurchasableLevelInfos[
                            healthPurchasableItemId.Value].MaxHealth;

                Health = MaxHealth;
                // A MaxSpeed of 0 in the info keeps the current speed: info 0 with current 3
                // leaves 3, info 5 sets 5.
                MaxSpeed = value.MaxSpeed == 0 ? MaxSpeed : value.MaxSpeed;
            }
        }
    }

    /// <summary>
    /// Gets or sets the gaurd.
    /// </summary>
    /// <value>
    /// The gaurd.
    /// </value>
    public float Gaurd { get; set; }
    /// <summary>
    /// Gets or sets the maximum gaurd.
    /// </summary>
    /// <value>
    /// The maximum gaurd.
    /// </value>
    public float MaxGaurd { get; set; }

    /// <summary>
    /// Runs the power mode.
    /// </summary>
    /// <param name="powerAction">The power action.</param>
    public void RunPowerMode(BasePowerAction powerAction)
    {
        // Dead pawns ignore power mode.
        if (Health <= 0)
        {
            return;
        }
        // The player goes through the PowerModeStarted event, so the state machine's transitions
        // decide whether it starts; other pawns are forced straight into the PowerMode state.
        if (this is PlayerPawn)
        {
            CallStateEvent("PowerModeStarted");
        }
        else
        {
            DirectSetState("PowerMode");
        }
    }

    /// <summary>
    /// Finishes the power mode.
    /// </summary>
    public void FinishPowerMode()
    {
        if (Health <= 0)
        {
            return;
        }
        // Ending is event driven for every pawn, unlike the start for non-player pawns.
        CallStateEvent("PowerModeFinished");
    }

    /// <summary>
    /// Applies the damage health reduction.
    /// </summary>
    /// <param name="damageAmount">The damage amount.</param>
    protected override float ApplyDamageHealthReduction(float damageAmount)
    {
        // Without guard the base reduction applies unchanged.
        if (Gaurd <= 0)
        {
            return base.ApplyDamageHealthReduction(damageAmount);
        }
        // The result is the health actually lost, so damage fully absorbed by guard reports 0.
        var oldHealth = Health;
        // Damage at or above the guard spends all of it and the rest hits health, clamped at 0:
        // guard 10, health 50, damage 25 leaves health 35, guard 0 and returns 15.
        if (damageAmount >= Gaurd)
        {
            damageAmount = damageAmount - Gaurd;
            Health -= damageAmount;
            if (Health < 0) Health = 0;
            Gaurd = 0;
        }
        else
        {
            // Smaller damage only reduces guard, with the fraction dropped: guard 10 and damage
            // 3.7 leave guard 7 and health unchanged.
            Gaurd -= (int)damageAmount;
        }
        return (oldHealth - Health);
    }

    /// <summary>
    /// Entry point for every hit. It notifies the player controller and shows a damage number for
    /// non-player pawns. It schedules an impact particle for pawn or weapon hits and turns the pawn
    /// when the attacker faces the same way. It then reduces guard and health, updates statistics
    /// and raises Attacked.
    /// </summary>
    public override void ApplyDamage(DamageInfo damageInfo)
    {
        if (!(this is PlayerPawn))
        {
            // Controller callbacks are skipped while the player controller has no pawn.
            if (GameInfo.PlayerController.Pawn != null)
                (GameInfo.PlayerController as BasePlayerController).OnAttackedOnAi(this, damageInfo);
            // The popup starts invisible at the pawn's highest transform; Tick positions, fills
            // and fades it from the next frame on.
            GameObject damageGameObject = ServiceLocator.Resolve<IAssetBundleManager>().ResolveObject<GameObject>("ui_items", "DecreasedHealth");
            GameObject moverGameObject = new GameObject("Mover");
            moverGameObject.transform.position = _topTransform.position;
            UILabel label= damageGameObject.GetComponent<UILabel>();
            // Colour is chosen from health before this hit is applied: health 30 with damage 30
            // gets the death colour, health 31 the regular one.
            label.color = Health > damageInfo.Amount
                ? InfoResolver.ThugInfo.DamageHitDisplayInfo.RegularColor
                : InfoResolver.ThugInfo.DamageHitDisplayInfo.DeathColor;
            label.alpha = 0;
            // The shown number is scaled and truncated: damage 12.5 with a ratio of 8 shows 100.
            _damageDatas.Add(new DamageData
            {
                MoverGameObject = moverGameObject,
                GameObject = damageGameObject,
                Label = label,
                Duration = InfoResolver.ThugInfo.DamageHitDisplayInfo.Duration,
                Timer = 0,
                Transform = moverGameObject.transform,
                DamageAmount = (int)(damageInfo.Amount * InfoResolver.ThugInfo.DamageHitDisplayInfo.DamageRatio)
            });
        }
        else
        if (GameInfo.PlayerController.Pawn != null)
            (GameInfo.PlayerController as BasePlayerController).OnPlayerAttacked(damageInfo);

        // Impact particles only appear for hits caused by a pawn or weapon whose damage info is a
        // BaseDamageInfo carrying attack info.
        if (damageInfo.CauseWith is BasePawn || damageInfo.CauseWith is Weapon)
        {
            var baseDamageInfo = damageInfo as BaseDamageInfo;
            if (baseDamageInfo != null)
            {
                var attackInfo = baseDamageInfo.AttackInfo;
                if (attackInfo != null)
                {
                    string impactParticleBoneName;
                    // Picks which configured bone hosts the particle; any ImpactPosition other
                    // than Up, Middle or Down throws.
                    switch (attackInfo.ImpactPosition)
                    {
                        case ImpactPosition.Up:
                            impactParticleBoneName = CharacterInfo.UpImpactParticleBoneName;
                            break;
                        case ImpactPosition.Middle:
                            impactParticleBoneName = CharacterInfo.MiddleImpactParticleBoneName;
                            break;
                        case ImpactPosition.Down:
                            impactParticleBoneName = CharacterInfo.DownImpactParticleBoneName;
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }


                    // An empty bone name, or no matching child transform, means no particle.
                    if (!string.IsNullOrEmpty(impactParticleBoneName))
                    {
                        var impactTransform = transform.FindChildStartWithRecursive(impactParticleBoneName);
                        if (impactTransform != null)
                        {
                            var impactParticle = attackInfo.ImpactParticle;
                            if (!impactParticle.IsEmpty())
                            {
                                // After ImpactParticleDelay seconds the particle loads
                                // asynchronously and is placed where the bone is at that later
                                // moment, since the position is read inside the callback.
                                ServiceLocator.Resolve<ITimeOutService>().TimeOut(TimeSpan.FromSeconds(attackInfo.ImpactParticleDelay)).Then(() =>
                                {
                                    ServiceLocator.Resolve<IAssetBundleManager>().ResolveObjectAsync<GameObject>(impactParticle).Then(particle =>
                                    {
                                        particle = Instantiate(particle);
                                        particle.transform.position = impactTransform.position;
                                        // Only the direct children of the instantiated particle
                                        // are moved to the particles sorting layer; deeper
                                        // descendants keep theirs.
                                        for (var i = 0; i < particle.transform.childCount; i++)
                                        {
                                            particle.transform.GetChild(i).GetComponent<Renderer>().sortingLayerName =
                                                "particles";
                                        }
                                    });
                                });
                            }
                        }
                    }
                }
            }
        }
        // The scene cut spawner is told of every hit before any health is removed.
        LevelInfo.SceneCutSpawner.PawnAttacked(this);
        _lasDamager = damageInfo.CauseBy;
        // When attacker and this pawn have localScale.x of the same sign they face the same way;
        // negating the controller rotation's x reverses this pawn, and the next Tick applies the
        // matching scale.
        if (_lasDamager != null && (_lasDamager.Pawn != null))
        {
            if (_lasDamager.Pawn.gameObject.transform.localScale.x*transform.localScale.x > 0)
        {
            Controller.transform.rotation=new Quaternion(-Controller.transform.rotation.x,0,0,0);
        }
        }

        // Kept for the UnderAttack finish, which checks ForcePawnToDown.
        _lastDamageInfo = damageInfo;

        // Guard absorbs first through the override above, and the health actually lost feeds the
        // player's damage totals.
        var impactedDamage = ApplyDamageHealthReduction(damageInfo.Amount);

        if (this is PlayerPawn)
        {
            GameInfo.Cast<BaseGameInfo>().TotalDamageImpactedOnPlayer += impactedDamage;
            GameInfo.Cast<BaseGameInfo>().TotalDamageCountImpactedOnPlayer+=1;
        }
        // The achievement manager hears only of non-player pawns whose health reached 0 from a
        // weapon hit.
        if (this.Health <= 0 && !(this is PlayerPawn) && GameInfo.GameAchievementManager!=null && damageInfo.CauseWith is Weapon)
        {
            GameInfo.GameAchievementManager.DamageAppliedOnEnemyByWeapon(this,damageInfo.CauseWith as Weapon);
        }

        // Raised last, so the state reaction sees the updated health.
        CallStateEvent("Attacked");
    }

    /// <summary>
    /// Adds the force.
    /// </summary>
    /// <param name="direction">The direction.</param>
    public override void AddForce(Vector3 direction)
    {
        // Knockback applies only in Idle, Stand and Moving; during attacks, hits, downs, power
        // mode and the death states the force is ignored.
        if (GetCurrentState() == _idleState
            || GetCurrentState() == StandState
            || GetCurrentState() == _movingState)
            base.AddForce(direction);
    }

    /// <summary>
    /// Determines whether [is calling attack applicable].
    /// </summary>
    public bool IsCallingAttackApplicable()
    {
        // True when the state machine would accept AttackingStarted now; Attack and TriggerWeapon
        // run the same check.
        return IsCallingEventApplicabale("AttackingStarted");
    }

    /// <summary>
    /// Determines whether [is calling under attack applicable].
    /// </summary>
    public bool IsCallingUnderAttackApplicable()
    {
        // Same check for the Attacked event that ApplyDamage raises.
        return IsCallingEventApplicabale("Attacked");
    }

    /// <summary>
    /// Determines whether [is calling power mode applicable].
    /// </summary>
    public bool IsCallingPowerModeApplicable()
    {
        // Same check for PowerModeStarted, the event RunPowerMode raises for the player.
        return IsCallingEventApplicabale("PowerModeStarted");
    }
    /// <summary>
    /// Promise of the current attack, resolved and cleared in StateChanged when the Attacking state
    /// is left.
    /// </summary>
    private Deferred _attackDeferred;

    /// <summary>
    /// Attacks the specified attack information.
    /// </summary>
    /// <param name="attackInfo">The attack information.</param>
    public Task.Promise Attack(AttackInfo attackInfo, bool breakAttack = false)
    {
        // Rejected at once unless AttackingStarted is accepted; breakAttack skips that check.
        var deferred = new Task.Deferred();

        if (!IsCallingEventApplicabale("AttackingStarted") && !breakAttack)
        {
            deferred.Reject();
            return deferred.Promise();
        }
        // Records what the Attacking state needs to choose its animation: not a weapon attack,
        // with this attack info.
        _attackDeferred = deferred;
        _attackCounter++;
        _lastAttackIsWeapon = false;
        _lastAttackingInfo = attackInfo;
        // Melee damage lands now, at the start of the attack, and its hit list picks the sound: a
        // hit, or PlayAudioOnNotAffectedAttack, plays the attack's own clips or else the profile's
        // attack clips, while a miss plays the no-effect clips. Zero damage hits nobody and plays
        // neither.
        if (attackInfo.DamgeAmount > 0)
        {
            if (ApplyMeleeDamage(attackInfo, this).Length > 0 ||
                attackInfo.PlayAudioOnNotAffectedAttack)
            {
                var attackAudio = attackInfo.AttackAudio != null && attackInfo.AttackAudio.Length > 0
                    ? this.Random(attackInfo.AttackAudio)
                    : this.Random(GetAudioInfo().Attack);
                ServiceLocator.Resolve<IAudioService>()
                    .Play(new GameAudioPlayBackInfo
                    {
                        Actor = Controller,
                        AudioData = attackAudio,
                        GameCategory = AudioGameCategory.Attack
                    });
            }
            else
            {
                ServiceLocator.Resolve<IAudioService>()
                    .Play(new GameAudioPlayBackInfo
                    {
                        Actor = Controller,
                        AudioData = this.Random(GetAudioInfo().NoneAffectedAttack),
                        GameCategory = AudioGameCategory.Attack
                    });
            }
        }
        // breakAttack sets the first state machine straight to Attacking, bypassing the event
        // transitions.
        if (breakAttack)
        {
            StateMachines[0].DirectSetState(AttackingState);
        }
        else
        {
            CallStateEvent("AttackingStarted");
        }
        return deferred.Promise();
    }

    /// <summary>
    /// Weapon counterpart of Attack: same acceptance check, plus rejection when no inventory is
    /// active. It fires the weapon at inventoryIndex and records that index and the trigger for the
    /// Attacking animation override. breakAttack raises BreakUnderAttack rather than setting the
    /// state directly.
    /// </summary>
    public Task.Promise TriggerWeapon(int triggerIndex,int inventoryIndex=0, bool breakAttack=false)
    {
        var deferred = new Task.Deferred();

        if(!IsCallingEventApplicabale("AttackingStarted") && !breakAttack)
        {
            deferred.Reject();
            return deferred.Promise();
        }
        if (InventoryManager.ActiveInventory==null)
        {
            deferred.Reject();
            return deferred.Promise();
        }
        _lastInventoryIndex=inventoryIndex;
        _attackDeferred = deferred;
        _lastAttackIsWeapon = true;
        _lastWeaponTriggerIndex = triggerIndex;
        InventoryManager.Inventories[inventoryIndex].Cast<Weapon>().Trigger(triggerIndex);
        if (breakAttack)
        {
            CallStateEvent("BreakUnderAttack");
        }
        else
        {
            CallStateEvent("AttackingStarted");
        }
        return deferred.Promise();
    }
    /// <summary>
    /// Applies the melee damage.
    /// </summary>
    /// <param name="attackInfo">The attack information.</param>
    /// <param name="causeWith">The cause with.</param>
    /// <param name="direct">if set to <c>true</c> [direct].</param>
    public Controller[] ApplyMeleeDamage(AttackInfo attackInfo, Actor causeWith, bool direct = false)
    {
        // Each target's ApplyDamage runs its own guard, popup and state logic with info from
        // GetBaseDamageInfo; the returned array is empty on a miss, which Attack uses to choose
        // its sound.
        var controllers = CalculateMeleeDamage(attackInfo, causeWith, direct);

        foreach (var controller in controllers)
        {
            var pawn = controller.Pawn;
            pawn.ApplyDamage(GetBaseDamageInfo(attackInfo, Controller, pawn, causeWith));
        }
        return controllers;
    }

    /// <summary>
    /// Calculates the melee damage.
    /// </summary>
    /// <param name="attackInfo">The attack information.</param>
    /// <param name="causeWith">The cause with.</param>
    /// <param name="direct">if set to <c>true</c> [direct].</param>
    public Controller[] CalculateMeleeDamage(AttackInfo attackInfo, Actor causeWith, bool direct = false)
    {
        // Targets are live pawns other than this one, within 0.6 vertically and strictly under
        // attackInfo.Distance horizontally. Only player-against-AI pairs count. Because Tick gives
        // a negative localScale.x to rightward motion, a pawn at larger x is in front when scale
        // is negative; pawns behind are not hit but set oppositeExists.
        var oppositeExists = false;
        var exists = false;
        var controllers = new List<Controller>();

        // Pawns at health 0 or below and this pawn's own object are excluded.
        var pawnObjects = FindObjectsOfType(typeof(BasePawn))
            .Where(o => ((BasePawn)o).Health > 0f)
            .Select(o => ((BasePawn)o).gameObject)
            .Except(new[] { gameObject }).ToArray();

        foreach (var pawnObject in pawnObjects)
        {
            if (IsInYDistance(pawnObject.transform.position.y, transform.position.y))
            {
                if (Mathf.Abs(pawnObject.transform.position.x - transform.position.x) < attackInfo.Distance)
                {
                    var otherPawn = pawnObject.GetComponent<Pawn>();
                    // Pawns on this pawn's own side are skipped.
                    if (otherPawn.Controller is PlayerController && Controller is PlayerController ||
                        otherPawn.Controller is AiController && Controller is AiController) continue;

                    // Positive scale with the target to the right, or negative with it to the
                    // left, puts the target behind.
                    if (((transform.localScale.x > 0) && pawnObject.transform.position.x > transform.position.x) ||
                        ((transform.localScale.x < 0) && pawnObject.transform.position.x < transform.position.x))
                    {
                        oppositeExists = true;
                    }
                    else
                    {
                        exists = true;
                        controllers.Add(otherPawn.Controller);
                    }
                }
            }
        }

        // Player-only turn-around: an undirected attack that finds targets only behind flips
        // rotation and scale and rescans. Example: player at x 0 with scale 1, enemy at x 1,
        // distance 1.5; the first pass finds it behind, and after the flip the scale is -1 and the
        // enemy is hit.
        if (!direct && !exists && oppositeExists && Controller is PlayerController)
        {
            Controller.transform.rotation = new Quaternion(-Controller.transform.rotation.x, 0, 0, 0);
            transform.localScale = new Vector3(-transform.localScale.x, transform.localScale.y,
                        transform.localScale.z);
            foreach (var pawnObject in pawnObjects)
            {
                if (IsInYDistance(pawnObject.transform.position.y, transform.position.y))
                {
                    if (Mathf.Abs(pawnObject.transform.position.x - transform.position.x) < attackInfo.Distance)
                    {
                        var otherPawn = pawnObject.GetComponent<Pawn>();
                        if (otherPawn.Controller is PlayerController && Controller is PlayerController ||
                            otherPawn.Controller is AiController && Controller is AiController) continue;

                        if (((transform.localScale.x > 0) && pawnObject.transform.position.x > transform.position.x) ||
                            ((transform.localScale.x < 0) && pawnObject.transform.position.x < transform.position.x))
                        {
                            // A target still behind after the flip is skipped.
                            continue;
                        }
                        controllers.Add(otherPawn.Controller);
                    }
                }
            }
        }
        return controllers.ToArray();
    }


    /// <summary>
    /// Virtual so subclasses can build other damage info; this version fills only AttackInfo,
    /// CauseBy and CauseWith and ignores applyOn.
    /// </summary>
    protected virtual BaseDamageInfo GetBaseDamageInfo(AttackInfo attackInfo, Controller causeBy, Pawn applyOn, Actor causeWith)
    {
        return new BaseDamageInfo
        {
            AttackInfo = attackInfo,
            CauseBy = causeBy,
            CauseWith = causeWith
        };
    }

    /// <summary>
    /// Applies purchased looks: it finds the profile entry for this character's code, and for each
    /// purchased id that is a custom item, sets textures on the matching display part,
    /// Transforms[i] taking Parts[i]. It reads CharacterInfo.Code, so CharacterInfo must be set
    /// before BeginPlay; no profile entry means no change.
    /// </summary>
    private void ConfigCharacterDisplay()
    {
        var userProfileService = ServiceLocator.Resolve<IUserProfileService>();
        var characterConfig =
            userProfileService.ResolveCharactersConfig().FirstOrDefault(
                config => config.CharacterCode == CharacterInfo.Code);
        if (characterConfig == null) return;
        var thugInfo = InfoResolver.ThugInfo;
        var customPurchasableItems =
            thugInfo.PurchasableItemConfig.CustomPurchasableItems.ToDictionary(item => item.Id);
        foreach (var purchasableId in characterConfig.PurchasableIds.Where(l => customPurchasableItems.ContainsKey(l)))
        {
            var characterPartConfig = customPurchasableItems[purchasableId].CharacterPartConfig;
            // First throws when no display part has the configured part name.
            var characterDisplayPart = CharacterInfo.CharacterDisplayConfig.Parts.First(
                part => part.Name == characterPartConfig.PartName);
            for (int i = 0; i < characterDisplayPart.Transforms.Length; i++)
            {
                var partTransform = transform.FindChildStartWithRecursive(characterDisplayPart.Transforms[i]);

                var r = partTransform.GetComponent<Renderer>();
                // Transforms without a renderer keep their texture.
                if (r != null)
                    r.material.mainTexture = ServiceLocator.Resolve<IAssetBundleManager>().ResolveObject<Texture>(
                        characterPartConfig.Parts[i]);
            }
        }

    }

    /// <summary>
    /// Does nothing here; subclasses may override it.
    /// </summary>
    public virtual void BabakaramSequencePlaying(int sequenceIndex)
    {
    }

    /// <summary>
    /// Begins the play.
    /// </summary>
    protected override void BeginPlay()
    {
        // The animation helper is added before anything can play, and the inventory manager exists
        // before base.BeginPlay and ConfigCharacterDisplay run.
        _animationHelper = gameObject.AddComponent<AnimationHelper>();
        FixedVelocity = true;
        gameObject.AddComponent<InventoryManager>();
        base.BeginPlay();
        ConfigCharacterDisplay();
        // States are configured before being fetched by their fixed names.
        var stateMachine = GetComponent<StateMachine>();
        stateMachine.ConfigureStates();
        SpawnState = stateMachine["Spawn"];
        _idleState = stateMachine["Idle"];
        StandState = stateMachine["Stand"];
        _movingState = stateMachine["Moving"];
        AttackingState = stateMachine["Attacking"];
        _pickingState = stateMachine["Picking"];
        UnderAttackState = stateMachine["UnderAttack"];
        _downState = stateMachine["Down"];
        _dyingState = stateMachine["Dying"];
        DyingState = _dyingState;
        RevivingState = stateMachine["Reviving"];
        _deathState = stateMachine["Death"];
        PoweModeState = stateMachine["PowerMode"];
        if (!string.IsNullOrEmpty(AiControllerClass))
        {
            Controller.CreateControllerAndPosse(Type.GetType(AiControllerClass), this);
        }
        // Gathers the whole hierarchy and keeps the transform with the highest world y, which
        // ApplyDamage uses as the start point of damage numbers.
        List<Transform> transforms=new List<Transform>();
        MergeAllTransforms(transforms, transform);
        _topTransform = transforms.OrderByDescending(t => t.position.y).First();
    }

    /// <summary>
    /// Depth-first collection of trn and all descendants, each parent before its children.
    /// </summary>
    protected void MergeAllTransforms(List<Transform> transforms, Transform trn)
    {
        transforms.Add(trn);
        for (int i = 0; i < trn.childCount; i++)
        {
            MergeAllTransforms(transforms, trn.GetChild(i));
        }
    }

    /// <summary>
    /// Per-frame work after base.Tick: advance damage numbers, react to freeze changes, keep facing
    /// and scale in step, raise moving and idle events, and keep an AI pawn's moving clip matched
    /// to its direction.
    /// </summary>
    protected override void Tick()
    {
        base.Tick();
        // Iterates a copy so finished entries can be removed from the list inside the loop.
        foreach (var data in _damageDatas.ToList())
        {
            data.Timer += Time.deltaTime;
            if (data.Timer > data.Duration)
            {
                DestroyObject(data.MoverGameObject);
                DestroyObject(data.GameObject);
                _damageDatas.Remove(data);
            }
            else
            {
                // Each frame the mover rises by Speed times frame time, and the label is
                // re-anchored to it at a fixed 100 by 100 size.
                data.Transform.localPosition = new Vector3(data.Transform.localPosition.x, data.Transform.localPosition.y +
                       InfoResolver.ThugInfo.DamageHitDisplayInfo.Speed*Time.deltaTime, data.Transform.localPosition.z);
                data.Label.SetAnchor(data.Transform);

                data.Label.leftAnchor = new UIRect.AnchorPoint(1000);
                data.Label.rightAnchor = new UIRect.AnchorPoint(0);
                data.Label.bottomAnchor = new UIRect.AnchorPoint(0);
                data.Label.topAnchor = new UIRect.AnchorPoint(0);
                data.Label.ResetAnchors();
                data.Label.UpdateAnchors();
                data.Label.width = 100;
                data.Label.height = 100;
                data.Label.text = data.DamageAmount.ToString();
                // Alpha falls linearly over Duration: with Duration 1 and Timer 0.25 it is 0.75.
                data.Label.alpha = 1 - data.Timer / data.Duration;
            }
        }

        // ApplyFreez runs once when freeze mode turns on and once when it turns off.
        if (!_lastFrenze && GameInfo.Cast<BaseGameInfo>().IsInFreezMode)
        {
            _lastFrenze = true;
            ApplyFreez(GameInfo.Cast<BaseGameInfo>().FreezSpeedScale);
        }
        else if (_lastFrenze && !GameInfo.Cast<BaseGameInfo>().IsInFreezMode)
        {
            _lastFrenze = false;
            ApplyFreez(GameInfo.Cast<BaseGameInfo>().FreezSpeedScale);
        }
        // Seconds alive, reported to the game info when an AI pawn dies.
        _lifeTime += Time.deltaTime;



        // Positive x velocity sets rotation x to 1, negative to -1; zero keeps the last facing.
        if (FaceOnVelocity)
        {
            if (Velocity.x>0)
            {
                if(Controller!=null)
                Controller.transform.rotation = new Quaternion(1, 0, 0, 0);
            }
            else if (Velocity.x<0)
            {
                if(Controller!=null)
                Controller.transform.rotation = new Quaternion(-1, 0, 0, 0);
            }
        }
        // Rotation x above 0 gives a negative scale and anything else a positive one, so facing
        // lives in the rotation and shows through the scale.
        if (Controller != null)
        {

            if (Controller.transform.rotation.x > 0)
            {
                transform.localScale = new Vector3(-Mathf.Abs(transform.localScale.x), transform.localScale.y, transform.localScale.z);
            }
            else
            {
                transform.localScale = new Vector3(Mathf.Abs(transform.localScale.x), transform.localScale.y, transform.localScale.z);
            }
        }
        // Moving events are raised every frame; the state machine's transitions decide whether
        // they change the state.
        if ((Velocity).sqrMagnitude > 0)
        {
            CallStateEvent("MovingStarted");
        }
        else
        {
            CallStateEvent("MovingFinished");
        }
        // Time in Stand accumulates; past IdleDuration seconds, 5 by default, IdleStarted fires
        // and the count restarts, and any other state resets it.
        if (GetCurrentState("AnimationStateMachine") == StandState)
        {
            _idleTime += TimeSpan.FromSeconds(Time.deltaTime);
            if (_idleTime > TimeSpan.FromSeconds(IdleDuration))
            {
                _idleTime = TimeSpan.Zero;
                CallStateEvent("IdleStarted");
            }
        }
        else
        {
            _idleTime = TimeSpan.Zero;
        }
        // Moving AI pawns pick forward or reverse by the sign of rotation x times velocity x. With
        // FaceOnVelocity on, rotation was just set to the sign of velocity, so the product is
        // positive and the forward clip plays. The clip restarts only when its name changes.
        if(GetCurrentState()==_movingState && Controller!=null && Controller is AiController )
        {
            var direction = Controller.transform.rotation.x*Velocity.x;
                var ani = GetMovingAnimationName();
                if (direction > 0)
                {
                    ani = GetMovingAnimationName();
                }
                else if (direction < 0)
                {
                    ani = string.IsNullOrEmpty(GetReverseMovingAnimationName())
                        ? GetMovingAnimationName()
                        : GetReverseMovingAnimationName();
                }
                if (_animationHelper.LastAnimationName != ani)
                    PlayAnimation(ani, true);
        }
    }

    /// <summary>
    /// Damage numbers still showing are destroyed with the pawn.
    /// </summary>
    protected override void EndPlay()
    {
        foreach (var data in _damageDatas)
        {
            DestroyObject(data.MoverGameObject);
            DestroyObject(data.GameObject);
        }
        base.EndPlay();
    }
    /// <summary>
    /// Virtual so subclasses can swap the moving clips used by both Tick and the Moving state.
    /// </summary>
    protected virtual string GetMovingAnimationName()
    {
        return MovingAnimation;
    }
    protected virtual string GetReverseMovingAnimationName()
    {
        return ReverseMovingAnimation;
    }

    /// <summary>
    /// Leaving Attacking resolves the pending attack promise first, so callers learn the attack
    /// ended even when a hit or death cut it short.
    /// </summary>
    protected override void StateChanged(State oldState, State newState, StateMachine stateMachine)
    {
        if (oldState == AttackingState&& _attackDeferred!=null)
        {
            _attackDeferred.Resolve();
            _attackDeferred = null;
        }
        base.StateChanged(oldState, newState, stateMachine);

        // Only the machine named AnimationStateMachine plays clips and audio. Most one-shot states
        // pass the same finished action to both outcomes of PlayAnimation, so the next event fires
        // even when the clip fails.
        if (stateMachine.Name == "AnimationStateMachine")
        {
            switch (newState.Name)
            {
                case "Spawn":
                    {
                        ServiceLocator.Resolve<IAudioService>().Play(new GameAudioPlayBackInfo
                        {
                            Actor = this,
                            AudioData = this.Random(GetAudioInfo().Spawn),
                            GameCategory = AudioGameCategory.Spawn
                        });
                        // SpawnFinished is raised without checking the current state.
                        Action finished = () => CallStateEvent("SpawnFinished");
                        PlayAnimation(SpawnAnimation, false).Then(finishState => finished(), finished);
                    }
                    break;
                case "Idle":

                    // Idle audio prefers clips for the active player weapon's name with level -1
                    // or the weapon's level, and falls back to the general idle clips.
                    var idleAudioDatas = new List<AudioData>();

                    if (InventoryManager.ActiveInventory != null &&
                        InventoryManager.ActiveInventory is PlayerWeapon)
                    {
                        var weaponName = InventoryManager.ActiveInventory.Cast<PlayerWeapon>().WeaponPurchasableItem.GetName();
                        var levelIndex = InventoryManager.ActiveInventory.Cast<PlayerWeapon>().LevelIndex;
                        idleAudioDatas.AddRange(AudioInfo.IdleWeapon.Where(
                            info => info.WeaponName == weaponName && (info.LevelIndex == -1 || info.LevelIndex == levelIndex)).Cast<AudioData>());
                    }

                    if (idleAudioDatas.Count == 0)
                    {
                        idleAudioDatas.AddRange(GetAudioInfo().Idle);
                    }

                    ServiceLocator.Resolve<IAudioService>().Play(new GameAudioPlayBackInfo
                    {
                        Actor = this,
                        AudioData = this.Random(idleAudioDatas.ToArray()),
                        GameCategory = AudioGameCategory.Idle
                    });
                    // The active inventory may name an idle clip; otherwise one of IdleAnimations
                    // is chosen at random.
                    var idleAnimationName = string.Empty;
                    if (InventoryManager.ActiveInventory != null)
                    {
                        idleAnimationName = this.InventoryManager.ActiveInventory.OverrideIdleAnimation(this);
                    }
                    if (string.IsNullOrEmpty(idleAnimationName) && IdleAnimations != null && IdleAnimations.Length > 0)
                    {
                        var random = new System.Random();
                        idleAnimationName = IdleAnimations[random.Next(IdleAnimations.Length)];
                    }
                    // With no IdleAnimations the state ends at once, even if the inventory named a
                    // clip.
                    if (IdleAnimations == null || IdleAnimations.Length == 0)
                    {
                        CallStateEvent("IdleFinished");
                        return;
                    }
                    if (InventoryManager.ActiveInventory != null)
                    {
                        this.InventoryManager.ActiveInventory.PlayIdleAnimation();
                    }
                    // IdleFinished fires only if the pawn is still Idle when the clip ends; a
                    // failed clip raises nothing.
                    PlayAnimation(idleAnimationName, false).Then(finishState =>
                    {
                        if (GetCurrentState() == _idleState)
                        {
                            CallStateEvent("IdleFinished");
                        }
                    });
                    break;
                case "Stand":
                    PlayAnimation(StandAnimation, true);
                    break;
                case "Moving":
                    // Same forward or reverse choice as in Tick, made on entering Moving.
                    var quaternion = Controller.transform.rotation;
                    var direction = quaternion.x * Velocity.x;
                    var ani = GetMovingAnimationName();
                    if (direction > 0)
                    {
                        ani = GetMovingAnimationName();
                    }
                    else if (direction < 0)
                    {
                        ani = string.IsNullOrEmpty(GetReverseMovingAnimationName())
                            ? GetMovingAnimationName()
                            : GetReverseMovingAnimationName();
                    }
                    if(_animationHelper.LastAnimationName!=ani)
                    PlayAnimation(ani, true);
                    break;
                case "Attacking":
                    {
                        // A weapon attack asks the weapon at the recorded inventory index for its
                        // clip; otherwise, or if it gives none, the last AttackInfo's clip is
                        // used.
                        var inventories = InventoryManager.Inventories;
                        var weapon = inventories.Length > _lastInventoryIndex ? inventories[_lastInventoryIndex] as Weapon : null;
                        var name = string.Empty;
                        if (weapon != null && _lastAttackIsWeapon)
                        {
                            name = weapon.OverrideAttackAnimation(this, _lastWeaponTriggerIndex);
                        }
                        if (_lastAttackingInfo != null && string.IsNullOrEmpty(name))
                        {
                            name = _lastAttackingInfo.AnimationName;
                        }
                        // No clip name means the attack finishes immediately.
                        if (string.IsNullOrEmpty(name))
                        {
                            CallStateEvent("AttackingFinished");
                            return;
                        }
                        // AttackingFinished fires only if still Attacking, so a state the pawn has
                        // already moved to is not left early.
                        Action finished = () =>
                        {
                            if (GetCurrentState() == AttackingState)
                                CallStateEvent("AttackingFinished");
                        };
                        PlayAnimation(name, false).Then(finishState => finished(), finished);
                    }
                    break;
                case "Picking":
                    {
                        ServiceLocator.Resolve<IAudioService>().Play(new GameAudioPlayBackInfo
                        {
                            Actor = this,
                            AudioData = this.Random(GetAudioInfo().Picking),
                            GameCategory = AudioGameCategory.PickUp
                        });
                        // PickingFinished likewise fires only while still Picking.
                        Action finished = () =>
                        {
                            if (GetCurrentState() == _pickingState)
                                CallStateEvent("PickingFinished");
                        };
                        PlayAnimation(PickingAnimation, false).Then(finishState => finished(), finished);
                    }
                    break;
                case "UnderAttack":
                    {
                        ServiceLocator.Resolve<IAudioService>().Play(new GameAudioPlayBackInfo
                        {
                            Actor = this,
                            AudioData = this.Random(GetAudioInfo().Hit),
                            GameCategory = AudioGameCategory.Hit
                        });
                        // Vibration runs only when the setting is on.
                        if (ServiceLocator.Resolve<ISettingService>().GetVibrationValue())
                        {
                            ServiceLocator.Resolve<ISettingService>().DoVibration();
                        }
                        // A weapon attack cut short by this hit tells the active inventory to
                        // cancel.
                        if (oldState == AttackingState && _lastAttackIsWeapon && InventoryManager.ActiveInventory!=null)
                        {
                            InventoryManager.ActiveInventory.OnAttackCanceled();
                        }
                        // After the hit clip, a dead pawn or an attack flagged ForcePawnToDown
                        // goes Down, otherwise UnderAttackFinished; nothing fires if the state
                        // already changed.
                        Action finished = () =>
                        {
                            if (GetCurrentState() != UnderAttackState)
                                return;
                            var baseDamageInfo = _lastDamageInfo as BaseDamageInfo;
                            if (Health <= 0 || (baseDamageInfo != null && baseDamageInfo.AttackInfo != null &&
                                                baseDamageInfo.AttackInfo.ForcePawnToDown))
                                CallStateEvent("DownStarted");
                            else
                                CallStateEvent("UnderAttackFinished");
                        };
                        PlayAnimation(UnderAttackAnimation, false).Then(finishState => finished(), finished);
                    }
                    break;
                case "Down":
                    {
                        // When the player goes down each AI pawn is told, and an exception from
                        // any one is swallowed so the rest are still told.
                        if (Controller is PlayerController)
                            foreach (var aiController in GameInfo.AiControllers)
                            {
                                try
                                {
                                    aiController.Pawn.Cast<BaseAiPawn>().OnPlayerDown();
                                }
                                catch (Exception)
                                {

                                }
                            }
                        ServiceLocator.Resolve<IAudioService>().Play(new GameAudioPlayBackInfo
                        {
                            Actor = this,
                            AudioData = this.Random(GetAudioInfo().Down),
                            GameCategory = AudioGameCategory.Down
                        });
                        // Down leads to Dying at health 0 or below, otherwise to Reviving.
                        Action finished = () => CallStateEvent(Health <= 0 ? "DyingStarted" : "RevivingStarted");
                        PlayAnimation(DownAnimation, false).Then(finishState => finished(), finished);
                    }
                    break;
                case "Dying":
                    {
                        // Same per-AI notification for the player's dying, with the same
                        // swallowing of exceptions.
                        if (Controller is PlayerController)
                            foreach (var aiController in GameInfo.AiControllers)
                            {
                                try
                                {
                                    aiController.Pawn.Cast<BaseAiPawn>().OnPlayerDying();
                                }
                                catch (Exception)
                                {

                                }
                            }
                        ServiceLocator.Resolve<IAudioService>().Play(new GameAudioPlayBackInfo
                        {
                            Actor = this,
                            AudioData = this.Random(GetAudioInfo().Dying),
                            GameCategory = AudioGameCategory.Dying
                        });

                        // ReviveAfterDie decides between Reviving and Died once the dying clip
                        // ends.
                        Action finished = () =>
                        {
                            ReviveAfterDie().Then(revive => CallStateEvent(revive ? "RevivingStarted" : "Died"));
                        };
                        PlayAnimation(DyingAnimation, false).Then(finishState => finished(), finished);
                    }
                    break;
                case "Reviving":
                    {
                        ServiceLocator.Resolve<IAudioService>().Play(new GameAudioPlayBackInfo
                        {
                            Actor = this,
                            AudioData = this.Random(GetAudioInfo().Revive),
                            GameCategory = AudioGameCategory.Revive
                        });
                        Action finished = () => CallStateEvent("RevivingFinished");
                        PlayAnimation(ReviveAnimation, false).Then(finishState => finished(), finished);
                    }
                    break;
                case "Death":
                    {
                        // Death reports to the spawner and, for AI controllers, to the game info
                        // with the pawn's lifetime, then calls Died directly or after the flicker.
                        Action finished = () =>
                        {
                            LevelInfo.SceneCutSpawner.PawnDied(this);
                            if (Controller is BaseAiController)
                                GameInfo.Cast<BaseGameInfo>().AiDied(this, _lifeTime);
                            if (!TriggerDeathFlicker())
                            {
                                Died(_lasDamager);
                            }
                            else
                                RunFlicker().Then(() => Died(_lasDamager));
                        };
                        PlayAnimation(DeathAnimation, false).Then(finishState => finished(), finished);
                    }
                    break;
                case "PowerMode":
                    // Power-mode audio uses entries with no action name or one equal to the type
                    // name of the power action found in the scene; no action or no match plays
                    // nothing.
                    var powerAction = FindObjectOfType<BasePowerAction>();
                    if (powerAction != null)
                    {
                        var powerActionAudioData =
                            GetAudioInfo().PowerAction.Where(
                                data =>
                                    string.IsNullOrEmpty(data.PowerActionName) ||
                                    data.PowerActionName == powerAction.GetType().Name).ToArray();
                        if (powerActionAudioData.Length > 0)
                            ServiceLocator.Resolve<IAudioService>().Play(new GameAudioPlayBackInfo
                            {
                                Actor = this,
                                AudioData = this.Random(powerActionAudioData),
                                GameCategory = AudioGameCategory.PowerAction
                            });

                    }
                    break;
            }
        }

    }

    /// <summary>
    /// Determines whether the pawn revives after dying.
    /// </summary>
    protected virtual Task.ComplitionPromise<bool> ReviveAfterDie()
    {
        // Already resolved with false, so a base pawn goes from Dying to Died; subclasses can
        // answer later or with true.
        var deferred = new Task.ComplitionDeferred<bool>();
        deferred.Resolve(false);
        return deferred.Promise();
    }

    protected override void Died(Controller causeBy)
    {
        base.Died(causeBy);
    }


    /// <summary>
    /// Stores the scale for GetMaxSpeed and changes animation speeds to match.
    /// </summary>
    protected virtual void ApplyFreez(float scale)
    {
        _frenzeScaleSpeed = scale;
        _animationHelper.ChangeAnimationsSpeed(scale);
    }

    /// <summary>
    /// The default true makes Death flicker before Died; returning false skips it.
    /// </summary>
    protected virtual bool TriggerDeathFlicker()
    {
        return true;
    }

    private int _lastAttackCounter;

    /// <summary>
    /// Controller of the latest damage, passed to Died.
    /// </summary>
    private Controller _lasDamager;

    private float _lifeTime;

    /// <summary>
    /// Set by Attack and read when entering Attacking.
    /// </summary>
    private AttackInfo _lastAttackingInfo;

    private DamageInfo _lastDamageInfo;

    /// <summary>
    /// Freeze scaling of movement: MaxSpeed 4 with scale 0.5 gives 2.
    /// </summary>
    protected override float GetMaxSpeed()
    {
        return _frenzeScaleSpeed*MaxSpeed;
    }

    /// <summary>
    /// Runs the flicker.
    /// </summary>
    private Task.Promise RunFlicker()
    {
        // Blinks the first child of the pawn's first child on and off while holding the death
        // pose, then resolves after DeathFlickerDuration seconds.
        var deferred = new Task.Deferred();

        var last = transform.GetChild(0).GetChild(0);
        // Uses DeathAnimation, or DyingAnimation when it is empty, and re-pauses on each frame so
        // the last frame holds.
        _animationHelper.Animation.PauseOnLastFrame(!string.IsNullOrEmpty(DeathAnimation) ? DeathAnimation : DyingAnimation);

        EveryFrame(span =>
        {
            // The callback returns true only on the frame it resolves the promise.
            if (span > TimeSpan.FromSeconds(InfoResolver.ThugInfo.DeathFlickerDuration))
            {
                deferred.Resolve();
                return true;
            }
            _animationHelper.Animation.PauseOnLastFrame(!string.IsNullOrEmpty(DeathAnimation) ? DeathAnimation : DyingAnimation);

            // Visibility follows the sign of a sine of elapsed time: with DeathFlickerSpeed 4 the
            // sign flips every 0.25 seconds.
            if (Math.Sin(span.TotalSeconds * Math.PI * InfoResolver.ThugInfo.DeathFlickerSpeed) < 0)
            {
                last.gameObject.SetActive(false);
            }
            else
            {
                last.gameObject.SetActive(true);
            }
            return false;
        });
        return deferred.Promise();
    }

    /// <summary>
    /// An override character code is looked up once among AI and playable characters and cached;
    /// First throws when no character has that code. Without an override the AudioInfo field is
    /// returned each call.
    /// </summary>
    private PawnAudioInfo GetAudioInfo()
    {
        if (_capturedAudioInfo != null)
            return _capturedAudioInfo;
        if (!string.IsNullOrEmpty(CharacterInfo.OverrideAudioCharacterCode))
        {
            _capturedAudioInfo =
                InfoResolver.ThugInfo.AiCharacterInfo.Concat(InfoResolver.ThugInfo.PlayableCharacters)
                    .First(info => info.Code == CharacterInfo.OverrideAudioCharacterCode)
                    .PawnAudioInfo;
            return _capturedAudioInfo;
        }
        return AudioInfo;
    }

    /// <summary>
    /// Highest transform of the hierarchy, set in BeginPlay.
    /// </summary>
    private Transform _topTransform;
    /// <summary>
    /// BeginPlay
    /// </summary>
    private void Start()
    {
        // Unity calls this before the first Update; all setup runs through BeginPlay.
        BeginPlay();
    }

    private PawnAudioInfo _capturedAudioInfo;

    /// <summary>
    /// Inventory slot of the last TriggerWeapon call, read when entering Attacking.
    /// </summary>
    private int _lastInventoryIndex;

    /// <summary>
    /// Updates this instance.
    /// </summary>
    private void Update()
    {
        // Forwards Unity's per-frame call to InternalTick.
        InternalTick();
    }

    /// <summary>
    /// Whether the last attack came from TriggerWeapon, and which trigger it used.
    /// </summary>
    private bool _lastAttackIsWeapon;
    private int _lastWeaponTriggerIndex;

    /// <summary>
    /// Playes the animation.
    /// </summary>
    /// <param name="animationName">Name of the animation.</param>
    /// <param name="loop">if set to <c>true</c> [loop].</param>
    public Task.ComplitionPromise<AnimationFinishState> PlayAnimation(string animationName, bool loop)
    {
        // All clips go through the helper, so LastAnimationName stays current.
        return _animationHelper.PlayAnimation(animationName, loop);
    }
    /// <summary>
    /// Time spent in Stand, reset by Tick.
    /// </summary>
    private TimeSpan _idleTime;

    /// <summary>
    /// Unity's destroy callback runs EndPlay, so leftover damage numbers are removed.
    /// </summary>
    private void OnDestroy()
    {

        EndPlay();
    }

    /// <summary>
    /// Vertical band test for melee: 1.0 and 1.5 differ by 0.5 and pass; 1.0 and 1.7 differ by 0.7
    /// and fail.
    /// </summary>
    public static bool IsInYDistance(float first, float second)
    {
        return Mathf.Abs(first - second) < 0.6;
    }
}
