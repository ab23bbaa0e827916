/*
 * Drives a boss through a named state machine loaded from an asset. StateChanged reacts to each
 * new AI state by starting a move, timeout or attack promise, then fires the next event when that
 * promise settles, choosing between branches with Random over small transition tables. Changes in
 * the pawn's animation state machine feed in from outside: hits, power mode, the end of spawning
 * and death force the AI state directly, after purging pending promises through the shared
 * PromiseCaptureToken. Tick counts down the window that makes hits consecutive and turns the
 * controller toward the player. Subclasses supply the melee distance, the melee, range and rush
 * attacks, and whether range and rush are allowed.
 */
using System;
using System.Linq;
using Info;
using Task;
using UnityEngine;

public abstract class RegularBossAiController : AiController, Task.IPromiseCapture {

	/// <summary>
	/// Event and state names go to CallStateEvent and to StateMachine's indexer, and are compared
	/// with State.Name, so they must match the names in the RegularBossAiStateInfo asset loaded in
	/// BeginPlay.
	/// </summary>
	public const string AttackEvent = "Attack";
	public const string AttackInRushEvent = "AttackInRush";
	public const string AttackInRushState = "AttackInRush";
	public const string AttackState = "Attack";
	public const string BreakEvent = "Break";
	public const string BreakState = "Break";
	public const string EnterEvent = "Enter";
	public const string EnteringState = "Entering";
	public const string IdleEvent = "Idle";
	public const string IdleState = "Idle";
	public const string MeleeAttackEvent = "MeleeAttack";
	public const string MeleeAttackState = "MeleeAttack";
	public const string PowerModeState = "PowerMode";
	public const string RangeAttackEvent = "RangeAttack";
	public const string RangeAttackState = "RangeAttack";
	public const string RunAwayEvent = "RunAway";
	public const string RunAwayState = "RunAway";
	public const string StandEvent = "Stand";
	public const string StandState = "Stand";
	public const string StartState = "Start";
	public const string UnderAttackDecisionEvent = "UnderAttackDecision";
	public const string UnderAttackDecisionState = "UnderAttackDecision";
	public const string UnderAttackOverState = "UnderAttackOver";
	public const string UnderAttackState = "UnderAttack";
	public const string WalkEvent = "Walk";
	public const string WalkState = "Walk";
	/// <summary>
	/// Counts hits that arrive while _underAttackTimer is still above zero; Tick resets it to 0
	/// once the timer runs out.
	/// </summary>
	private int _continousAttackCount;

	private StateMachine _pawnAnimationStateMachine;
	private SceneCameraGrid _sceneCameraGrid;
	/// <summary>
	/// Seconds left before a new hit stops counting as consecutive; it is set to
	/// BreakCounterLatancy on each hit and only counts down outside the UnderAttack state.
	/// </summary>
	private float _underAttackTimer;

    /// <summary>
    /// Each table lists the transitions Random may return for one state; the switches on Transition
    /// throw ArgumentOutOfRangeException for any value not listed here.
    /// </summary>
    private readonly StandTransitionRandom[] _standTransitionRandoms = new[]
	{
		new StandTransitionRandom (StandTransitionRandomType.Idle, 0, 0),
		new StandTransitionRandom (StandTransitionRandomType.Walk, 0, 0)
	};

	private readonly IdleTransitionRandom[] _idleTransitionRandoms = new[]
	{
		new IdleTransitionRandom (IdleTransitionRandomType.Attack, 0, 0),
		new IdleTransitionRandom (IdleTransitionRandomType.Walk, 0, 0),
	};

	private readonly WalkFinishedTransitionRandom[] _walkFinishedTransitionRandoms = new[]
	{
		new WalkFinishedTransitionRandom (WalkFinishedTransitionRandomType.Attack, 0, 0),
		new WalkFinishedTransitionRandom (WalkFinishedTransitionRandomType.Stand, 0, 0),
	};

	private readonly RangeAttackTransitionRandom[] _rangeAttackTransitionRandoms = new[]
	{
		new RangeAttackTransitionRandom (RangeAttackTransitionRandomType.RangeAttack, 0, 0),
		new RangeAttackTransitionRandom (RangeAttackTransitionRandomType.Rush, 0, 0),
	};

	private readonly UnderAttackDecisionTransitionRandom[] _underAttackDecisionTransitionRandoms = new[]
	{
		new UnderAttackDecisionTransitionRandom (UnderAttackDecisionTransitionRandomType.Attack, 1, 0),
		new UnderAttackDecisionTransitionRandom (UnderAttackDecisionTransitionRandomType.RunAway, 4, 0),
	};

    /// <summary>
    /// Every promise chained with Capture(this) is registered on this token, so AiPurgeTasks and
    /// EndPlay can purge pending moves, timeouts and attacks together.
    /// </summary>
    private Task.PromiseCaptureToken _promiseCaptureToken = new Task.PromiseCaptureToken();
	public StateMachine StateMachine { get; private set; }

    public PromiseCaptureToken PromiseCaptureToken { get { return this._promiseCaptureToken; } }

    /// <summary>
    /// The old StateChanged handler is removed before subscribing again, so calling BeginPlay twice
    /// does not deliver each animation change twice. First throws if the pawn has no machine named
    /// AnimationStateMachine. base.BeginPlay runs last, after the grid and the subscription exist.
    /// </summary>
    protected override void BeginPlay()
	{
		StateMachine = gameObject.AddComponent<StateMachine> ();
		StateMachine.MachineConfig = ServiceLocator.Resolve<IAssetBundleManager> ().ResolveObject<TextAsset> ("ai_boss_regular", "RegularBossAiStateInfo");
		StateMachine.Name = "RegularBossAiState";
		this._sceneCameraGrid = this.SceneCutSpawner.GetSceneCameraGrid (this.Pawn.Cast<RegularBossPawn> ().GridSize.Y, this.Pawn.Cast<RegularBossPawn> ().GridSize.X);
		if (this._pawnAnimationStateMachine != null) {
			this._pawnAnimationStateMachine.StateChanged -= this.PawnAnimationStateMachineOnStateChanged;
		}
		if (this.Pawn != null) {
			this._pawnAnimationStateMachine = this.Pawn.StateMachines.First(machine => machine.Name== "AnimationStateMachine");
			this._pawnAnimationStateMachine.StateChanged += this.PawnAnimationStateMachineOnStateChanged;
		}
		base.BeginPlay ();
	}

	protected override void StateChanged(State oldState, State newState,StateMachine stateMachine)
	{
		// Before the per-state switch, a calm state (Stand, Idle, Walk or Entering) is overridden
		// with Attack when the player is in melee range. IsInMeleeAttackRange runs first and
		// returns false for a null player pawn, so the player's pawn is only dereferenced after
		// that check passes.
		if (IsInMeleeAttackRange () &&
			GameInfo.PlayerController.Pawn.Cast<BasePawn> ().IsCallingUnderAttackApplicable() &&
			(newState.Name == StandState || newState.Name == IdleState || newState.Name == WalkState || newState.Name == EnteringState)) {
			DirectSetState (StateMachine [AttackState]);
			return;
		}
		switch (newState.Name) {
		case StartState:
			CallStateEvent (EnterEvent);
			break;
		case EnteringState:
            {
                // The boss walks to the EnterPoint cell. On success it fires Stand and tells the
                // player pawn the boss has entered; if the move fails it only fires Stand, so the
                // machine never waits in Entering.
                MoveTo(this._sceneCameraGrid[Pawn.Cast<RegularBossPawn>().EnterPoint]).Capture(this).Then(() =>
                {
                    CallStateEvent(StandEvent);
                    if (GameInfo.PlayerController.Pawn != null)
                    {
                        GameInfo.PlayerController.Pawn.Cast<PlayerPawn>().OnBossEntered(this);
                    }
                }, type =>
                {
                    CallStateEvent(StandEvent);
                });
            }
			break;
		case StandState:
			switch (Random(this._standTransitionRandoms).Transition) {
			case StandTransitionRandomType.Idle:
				CallStateEvent (IdleEvent);
				break;
			case StandTransitionRandomType.Walk:
				CallStateEvent (WalkEvent);
				break;
			default:
				throw new ArgumentOutOfRangeException ();
			}
			break;
		case IdleState:
			bool directCallMelee = false;
			// The boss waits IdleTime seconds, then fires either Attack or Walk; the timeout is
			// captured, so a hit or power mode purges the wait before it chooses.
			ServiceLocator.Resolve<ITimeOutService>().TimeOut(TimeSpan.FromSeconds (Pawn.Cast<RegularBossPawn> ().IdleTime), () => directCallMelee = IsInMeleeAttackRange()).Capture (this).Then (() => {
					switch (Random (this._idleTransitionRandoms).Transition) {
					case IdleTransitionRandomType.Attack:
						CallStateEvent (AttackEvent);
						break;
					case IdleTransitionRandomType.Walk:
						CallStateEvent (WalkEvent);
						break;
					default:
						throw new ArgumentOutOfRangeException ();
					}
				});
			break;
		case WalkState:
            {
                System.Action finished = () =>
                {
                    switch (Random(this._walkFinishedTransitionRandoms).Transition)
                    {
                        case WalkFinishedTransitionRandomType.Stand:
                            CallStateEvent(StandEvent);
                            break;
                        case WalkFinishedTransitionRandomType.Attack:
                            CallStateEvent(AttackEvent);
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                };
                // The target is a random cell from the pawn's MovementPoints. The same finished
                // choice runs whether the move resolves or rejects.
                MoveTo(this._sceneCameraGrid[Random(Pawn.Cast<RegularBossPawn>().MovementPoints)]).Capture(this).Then(
                    () => { finished.Invoke(); }, type => { finished.Invoke(); });
            }
			break;
		case AttackState:
			// Example for a subclass with rush disabled and range allowed only when no free
			// enemies exist: the player is out of range and two enemies are alive, so the final
			// else runs, IsRangeCapable is false, and the boss fires Stand.
			if (IsInMeleeAttackRange ()) {
				CallStateEvent (MeleeAttackEvent);
			} else if (IsRushEnable ()) {
				// When rush is enabled, a random pick of RangeAttack still falls back to Stand if
				// IsRangeCapable is false.
				switch (Random (this._rangeAttackTransitionRandoms).Transition) {
				case RangeAttackTransitionRandomType.RangeAttack:
					if (IsRangeCapable ()) {
						CallStateEvent (RangeAttackEvent);
					} else {
						CallStateEvent (StandEvent);
					}
					break;
				case RangeAttackTransitionRandomType.Rush:
					CallStateEvent (AttackInRushEvent);
					break;
				default:
					throw new ArgumentOutOfRangeException ();
				}
			} else {
				if (IsRangeCapable ()) {
					CallStateEvent (RangeAttackEvent);
				} else if (IsRushEnable ()) {
					CallStateEvent (AttackInRushEvent);
				} else {
					CallStateEvent (StandEvent);
				}
			}
			break;
		case RangeAttackState:
			ApplyRangeAttack ().Capture (this).Then (() => CallStateEvent (StandEvent));
			break;
		case MeleeAttackState:
			// Melee runs only while the player pawn reports that it can be hit; otherwise the boss
			// returns to Stand without attacking.
			if (GameInfo.PlayerController.Pawn != null &&
				GameInfo.PlayerController.Pawn.Cast<BasePawn> ().IsCallingUnderAttackApplicable ()) {
				ApplyMeleeAttack ().Capture (this).Then (() => CallStateEvent (StandEvent));
			} else {
				CallStateEvent (StandEvent);
			}
			break;
		case AttackInRushState:
			if (GameInfo.PlayerController.Pawn != null &&
				GameInfo.PlayerController.Pawn.Cast<BasePawn> ().IsCallingUnderAttackApplicable ()) {
				AttackInRush ().Capture (this).Then (() => CallStateEvent (StandEvent));
			} else {
				CallStateEvent (StandEvent);
			}
			break;
		case UnderAttackOverState:
			// Example with BreakAnimationCount 3: three hits, each within BreakCounterLatancy of
			// time outside UnderAttack after the previous one, bring the count to 3. Both counters
			// reset and Break plays; fewer hits go straight to the decision.
			if (this._continousAttackCount >= Pawn.Cast<RegularBossPawn> ().BreakAnimationCount) {
				this._underAttackTimer = 0;
				this._continousAttackCount = 0;
				CallStateEvent (BreakEvent);
			} else 
            {
				CallStateEvent (UnderAttackDecisionEvent);
			}
			break;
		case BreakState:
			// Break always leads to UnderAttackDecision, because the private Break promise
			// resolves whether the attack succeeds or fails.
			Break ().Capture (this).Then (() => CallStateEvent (UnderAttackDecisionEvent));
			break;
		case UnderAttackDecisionState:
			// After UnderAttackDecisionDelay seconds, the boss either counterattacks or runs to
			// the grid corner farthest from the player.
			ServiceLocator.Resolve<ITimeOutService>().TimeOut(TimeSpan.FromSeconds (Pawn.Cast<RegularBossPawn> ().UnderAttackDecisionDelay)).Capture (this).Then (() => 
                {
					switch (Random (this._underAttackDecisionTransitionRandoms).Transition) {
					case UnderAttackDecisionTransitionRandomType.Attack:
						CallStateEvent (AttackEvent);
						break;
					case UnderAttackDecisionTransitionRandomType.RunAway:
						CallStateEvent (RunAwayEvent);
						break;
					default:
						throw new ArgumentOutOfRangeException ();
					}
				});
			break;
		case RunAwayState:
			RunAway ().Capture (this).Then (() => CallStateEvent (StandEvent));
			break;
		}
	}

	/// <summary>
	/// Horizontal distance threshold used by IsInMeleeAttackRange; the comparison is strictly less
	/// than.
	/// </summary>
	protected abstract float MeleeAttackDistance();

	protected virtual bool IsRangeCapable()
	{
		return true;
	}

	protected virtual bool IsRushEnable()
	{
		return true;
	}

    /// <summary>
    /// These are only called through ApplyRangeAttack and ApplyMeleeAttack, which resolve their own
    /// promise on either outcome, so a rejection here still ends in Stand.
    /// </summary>
    protected abstract Task.Promise CallRangeAttack();
    protected abstract Task.Promise CallMelleAttack();
	protected abstract Task.Promise AttackInRush();

	/// <summary>
	/// The hit window only shrinks while the boss is not being hit, so time spent in a hit
	/// animation does not break a streak.
	/// </summary>
	protected override void Tick()
	{
		if (GetCurrentState().Name != UnderAttackState) {
			this._underAttackTimer -= Time.deltaTime;
		}
		if (this._underAttackTimer <= 0) {
			this._continousAttackCount = 0;
		}
		// ForceFaceDirection takes precedence over the player's position. When both x positions
		// are equal, the rotation is left unchanged. The sign of rotation.x is later read back as
		// the facing direction.
		if (Pawn != null && PlayerController != null && PlayerController.Pawn != null) {
			if (ForceFaceDirection.HasValue) {
				transform.rotation = new Quaternion (ForceFaceDirection.Value > 0 ? 1 : -1, 0, 0, 0);
			} else if (Pawn != null && Pawn.Health > 0) {
				if (PlayerController.Pawn.transform.position.x > Pawn.transform.position.x) {
					transform.rotation = new Quaternion (1, 0, 0, 0);
				} else if (PlayerController.Pawn.transform.position.x < Pawn.transform.position.x) {
					transform.rotation = new Quaternion (-1, 0, 0, 0);
				}
			}
		}
		base.Tick ();
	}

	public PlayerController PlayerController { get { return GameInfo.PlayerController; } }

	protected bool IsInMeleeAttackRange()
	{
		// Any exception, including one thrown by a subclass's MeleeAttackDistance, is treated as
		// out of range.
		try {
			var distance = MeleeAttackDistance ();
			if (GameInfo.PlayerController == null || GameInfo.PlayerController.Pawn == null) {
				return false;
			}
			return 
			Math.Abs (GameInfo.PlayerController.Pawn.transform.position.x - Pawn.transform.position.x) <
			distance &&
			BasePawn.IsInYDistance (GameInfo.PlayerController.Pawn.transform.position.y, Pawn.transform.position.y);
		} catch (Exception) {
			return false;
		}
	}

	/// <summary>
	/// The checks run in order, and most of them return, so each animation change triggers at most
	/// one forced AI state. The exception is leaving power mode: that check does not return, so a
	/// change from PowerMode straight to Dying runs both it and the dying branch.
	/// </summary>
	private void PawnAnimationStateMachineOnStateChanged(object sender, StateChangedEventArgs e)
	{
		var basePawn = Pawn.Cast<BasePawn> ();
		if (e.OldState == basePawn.SpawnState && e.NewState == basePawn.StandState) {
			CallStateEvent (EnterEvent);
            return;
		}
		// Each hit restarts the consecutive window, cancels pending promises and movement, then
		// forces UnderAttack. StateChanged's switch has no case for UnderAttack, so nothing new is
		// scheduled until the hit ends.
		if (e.NewState == basePawn.UnderAttackState) {
			this._continousAttackCount++;
			this._underAttackTimer = Pawn.Cast<RegularBossPawn> ().BreakCounterLatancy;
			AiPurgeTasks ();
            Pawn.Controller.CancelMoveTo();
            this.StateMachine.DirectSetState(this.StateMachine[UnderAttackState]);
			return;
		}
		// UnderAttackOver then compares the hit count with BreakAnimationCount.
		if (e.OldState == basePawn.UnderAttackState && e.NewState == basePawn.StandState) {
			this.StateMachine.DirectSetState (this.StateMachine [UnderAttackOverState]);
			return;
		}
		if (e.NewState == basePawn.PoweModeState) {
			this._continousAttackCount	 = 0;
			this._underAttackTimer = 0;
			AiPurgeTasks ();
            Pawn.Controller.CancelMoveTo();
            this.StateMachine.DirectSetState(this.StateMachine[PowerModeState]);
			return;
		}
		if (e.OldState == basePawn.PoweModeState) {
			this.StateMachine.DirectSetState (this.StateMachine [StandState]);
		}
		// Dying reuses UnderAttack, which has no case in StateChanged, so no further actions are
		// scheduled.
		if (e.NewState == basePawn.DyingState) {
			AiPurgeTasks ();
            Pawn.Controller.CancelMoveTo();
            this.StateMachine.DirectSetState(this.StateMachine[UnderAttackState]);
		}
	}

    private Task.Promise ApplyRangeAttack()
	{
		var deferred = new Task.Deferred ();
		// Only the delay is captured. Once CallRangeAttack starts, the deferred resolves on either
		// outcome.
		ServiceLocator.Resolve<ITimeOutService>().TimeOut(TimeSpan.FromSeconds (Pawn.Cast<RegularBossPawn> ().RangeAttackDelay)).Capture (this).Then (() => CallRangeAttack ().Then (() => deferred.Resolve (), () => deferred.Resolve ()));
		return deferred.Promise ();
	}

    protected Task.Promise ApplyMeleeAttack()
	{
        var deferred = new Task.Deferred();
		ServiceLocator.Resolve<ITimeOutService>().TimeOut(TimeSpan.FromSeconds (Pawn.Cast<RegularBossPawn> ().MeleeAttackDelay)).Capture (this).Then (() => CallMelleAttack ().Then (() => deferred.Resolve (), () => deferred.Resolve ()));
		return deferred.Promise ();
	}

	/// <summary>
	/// Purges captured promises first, then lets subclasses drop their own pending work.
	/// </summary>
	protected void AiPurgeTasks()
	{
        PromiseCaptureToken.Purge ();
		PurgeTasks ();
	}
	protected virtual void PurgeTasks()
	{
    }

    private Task.Promise Break()
	{
        var deferred = new Task.Deferred ();
        Pawn.Cast<BasePawn>().Attack(Pawn.Cast<RegularBossPawn>().BreakAttack, true).Then(() => deferred.Resolve(), () => deferred.Resolve());
        return deferred.Promise();
	}

	private Task.Promise RunAway()
	{
        var deferred = new Task.Deferred();
		// The four candidates are the grid's corner cells, in the order top-left, top-right,
		// bottom-left and bottom-right as (column, row) pairs.
		var points = Enumerable.Range (0, 4).Select (index => { 
			switch (index) {
			case 0:
				return new Point (0, 0);
			case 1:
				return new Point (this._sceneCameraGrid.Column - 1, 0);
			case 2:
				return new Point (0, this._sceneCameraGrid.Row - 1);
			case 3:
				return new Point (this._sceneCameraGrid.Column - 1, this._sceneCameraGrid.Row - 1);
			default :
				throw new ArgumentOutOfRangeException ();
			}
		}).Select (point => this._sceneCameraGrid[point]).ToArray();
		var playerPawnPosition = GameInfo.PlayerController.Pawn.transform.position;
		// Sorting ascending by squared distance and taking Last gives the farthest corner; with a
		// tie, the later candidate in the list wins. Example: with the player next to cell (0,0),
		// the boss heads for (Column-1, Row-1).
		var farthestPosition = points.Select (position => new {
			Position = position,
			Distance = (position - playerPawnPosition).sqrMagnitude
		}).OrderBy (candidate => candidate.Distance).Last ().Position;
        MoveTo(farthestPosition).Then(() => deferred.Resolve(), type => deferred.Resolve());
        return deferred.Promise();
	}

	void Start()
	{
		BeginPlay ();
	}

	void Update()
	{
		InternalTick ();
	}

	void OnDestroy()
	{
		EndPlay ();
	}

    /// <summary>
    /// Pending promises are purged before the base teardown, so their callbacks do not fire on a
    /// destroyed controller.
    /// </summary>
    protected override void EndPlay()                                                              
	{
        this._promiseCaptureToken.Purge ();
        base.EndPlay ();
    }

    /// <summary>
    /// Each entry pairs one transition with the ChancePick and ChanceOfRemove values exposed
    /// through IRandomnesInfo for Random.
    /// </summary>
    private class StandTransitionRandom : IRandomnesInfo
    {
        public StandTransitionRandom(StandTransitionRandomType transition, float chancePick, float chanceOfRemove)
        {
            this.Transition = transition;
            ChancePick = chancePick;
            ChanceOfRemove = chanceOfRemove;
        }

        public StandTransitionRandomType Transition { get; private set; }
        public float ChancePick { get; private set; }
        public float ChanceOfRemove { get; private set; }
    }

    private class IdleTransitionRandom : IRandomnesInfo
    {
        public IdleTransitionRandom(IdleTransitionRandomType transition, float chancePick, float chanceOfRemove)
        {
            this.Transition = transition;
            ChancePick = chancePick;
            ChanceOfRemove = chanceOfRemove;
        }

        public IdleTransitionRandomType Transition { get; private set; }
        public float ChancePick { get; private set; }
        public float ChanceOfRemove { get; private set; }
    }

    private class WalkFinishedTransitionRandom : IRandomnesInfo
    {
        public WalkFinishedTransitionRandom(WalkFinishedTransitionRandomType transition, float chancePick, float chanceOfRemove)
        {
            this.Transition = transition;
            ChancePick = chancePick;
            ChanceOfRemove = chanceOfRemove;
        }

        public WalkFinishedTransitionRandomType Transition { get; private set; }
        public float ChancePick { get; private set; }
        public float ChanceOfRemove { get; private set; }
    }

    private class RangeAttackTransitionRandom : IRandomnesInfo
    {
        public RangeAttackTransitionRandom(RangeAttackTransitionRandomType transition, float chancePick, float chanceOfRemove)
        {
            this.Transition = transition;
            ChancePick = chancePick;
            ChanceOfRemove = chanceOfRemove;
        }

        public RangeAttackTransitionRandomType Transition { get; private set; }
        public float ChancePick { get; private set; }
        public float ChanceOfRemove { get; private set; }
    }

    private class UnderAttackDecisionTransitionRandom : IRandomnesInfo
    {
        public UnderAttackDecisionTransitionRandom(UnderAttackDecisionTransitionRandomType transition, float chancePick, float chanceOfRemove)
        {
            this.Transition = transition;
            ChancePick = chancePick;
            ChanceOfRemove = chanceOfRemove;
        }

        public UnderAttackDecisionTransitionRandomType Transition { get; private set; }
        public float ChancePick { get; private set; }
        public float ChanceOfRemove { get; private set; }
    }

    private enum IdleTransitionRandomType
    {
        Attack,
        Walk,
    }

    private enum RangeAttackTransitionRandomType
    {
        RangeAttack,
        Rush,
    }

    private enum StandTransitionRandomType
    {
        Idle,
        Walk,
    }

    private enum UnderAttackDecisionTransitionRandomType
    {
        Attack,
        RunAway,
    }

    private enum WalkFinishedTransitionRandomType
    {
        Stand,
        Attack,
    }
}
