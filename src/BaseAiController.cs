/*
 * Drives an enemy pawn through a loop of delay, movement, wait and attack, stepped by Tick on
 * every frame. Tick first rebuilds four waypoints around the player and two attack points beside
 * them, then acts on the current state. Outside the near area the pawn heads for the nearest
 * visible waypoint. Inside it, ExecuteNextMoveInNearArea either circles to another waypoint or
 * closes in, and it reads other controllers' choices so that at most two close in together.
 * Animation state changes, received in PawnAnimationStateMachineOnStateChanged, move the loop on
 * after spawning, attacks, hits and power mode, and ranged pawns also fire on their own random
 * timer.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

public class BaseAiController : AiController
{
    /// <summary>
    /// Centre of the values _speedVariator can hold (0, 5, 10, 15), so the speed change in
    /// BeginPlay runs from -10 to +5 percent.
    /// </summary>
    private const int VariationRatio = 10;
    private BaseRegularAiPawn _baseRegularAiPawn;
    private readonly float _movmentDistance = 1f;
    /// <summary>
    /// Four waypoints around the player, rebuilt in each Tick: 0 at lower x and higher y, 1 at
    /// higher x and higher y, 2 at higher x and lower y, 3 at lower x and lower y.
    /// </summary>
    private readonly Vector2[] _nearPositionPoints = new Vector2[4];
    /// <summary>
    /// Choices passed to Random when the pawn enters the near area; the result decides between
    /// closing in to attack and circling to another waypoint.
    /// </summary>
    private readonly NearAreaMoveRandom[] _nearAreaMoveRandoms = new[]
    {
        new NearAreaMoveRandom(NearAreaMoveRandomType.MoveToAttackArea, 1f, 0f),
        new NearAreaMoveRandom(NearAreaMoveRandomType.MoveToNearPoint, 5f, 0.1f)
    };

    /// <summary>
    /// Ten choices passed to Random after the pawn recovers from a hit or revives: nine lead to
    /// Delay and one leads to an immediate attack.
    /// </summary>
    private readonly UnderAttackRandom[] _underAttackRandoms = new[]
    {
        new UnderAttackRandom(UnderAttackRandomType.Delay, 0f, 0f),
        new UnderAttackRandom(UnderAttackRandomType.Delay, 0f, 0f),
        new UnderAttackRandom(UnderAttackRandomType.Delay, 0f, 0f),
        new UnderAttackRandom(UnderAttackRandomType.Delay, 0f, 0f),
        new UnderAttackRandom(UnderAttackRandomType.Delay, 0f, 0f),
        new UnderAttackRandom(UnderAttackRandomType.Delay, 0f, 0f),
        new UnderAttackRandom(UnderAttackRandomType.Delay, 0f, 0f),
        new UnderAttackRandom(UnderAttackRandomType.Attack, 0f, 0f),
        new UnderAttackRandom(UnderAttackRandomType.Delay, 0f, 0f),
        new UnderAttackRandom(UnderAttackRandomType.Delay, 0f, 0f)
    };
    /// <summary>
    /// Starts as Dummy, in which Tick takes no step; it is left when the spawn animation ends or
    /// when the player pawn changes.
    /// </summary>
    private BaseAiStates _aiState;
    /// <summary>
    /// Attacks made so far in the current series; GoToAttack(true) resets it to 0, and it is
    /// compared with MaxSerialAttack when an attack animation ends.
    /// </summary>
    private int _attackCounter;
    private float _delayTimer;
    private StateMachine _pawnAnimationStateMachine;
    private PlayerController _playerController;
    private float _waitTimer;
    /// <summary>
    /// Shared by all controllers: each BeginPlay steps it through 5, 10, 15, 0, so pawns that start
    /// one after another get different speeds.
    /// </summary>
    private static int _speedVariator;

    public BaseAiController()
    {
        _aiState = BaseAiStates.Dummy;
    }

    /// <summary>
    /// Keeps a typed reference used for AiConfig and CharacterInfo; a non-null pawn that is not a
    /// BaseRegularAiPawn throws InvalidCastException here.
    /// </summary>
    protected override void PawnChanged(Pawn pawn)
    {
        _baseRegularAiPawn = (BaseRegularAiPawn)pawn;
        base.PawnChanged(pawn);
    }

    /// <summary>
    /// Found lazily with FindObjectOfType and then cached; while no PlayerController exists, the
    /// search repeats on each access and returns null.
    /// </summary>
    public PlayerController PlayerController => _playerController ?? (_playerController = FindObjectOfType<PlayerController>());

    /// <summary>
    /// Moves the StateChanged subscription from the old animation machine to the new pawn's, so
    /// only one machine drives this controller. First throws if the pawn has no machine named
    /// AnimationStateMachine, and a null pawn only unsubscribes.
    /// </summary>
    public override void PawnPossed(Pawn pawn)
    {
        base.PawnPossed(pawn);

        if (_pawnAnimationStateMachine != null)
        {
            _pawnAnimationStateMachine.StateChanged -= PawnAnimationStateMachineOnStateChanged;
        }

        if (pawn != null)
        {
            _pawnAnimationStateMachine = pawn.StateMachines.First(machine => machine.Name == "AnimationStateMachine");
            _pawnAnimationStateMachine.StateChanged += PawnAnimationStateMachineOnStateChanged;
        }
    }

    protected override void BeginPlay()
    {
        base.BeginPlay();

        ResetRangeDelay();

        // Example: with MaxSpeed 4 and _speedVariator now 15, speed becomes 4 + 4 * (15 - 10) /
        // 100 = 4.2; a value of 0 gives 3.6 instead.
        _speedVariator = (_speedVariator + 5) % 20;
        Pawn.MaxSpeed += Pawn.MaxSpeed * (_speedVariator - VariationRatio) / 100f;
    }

    /// <summary>
    /// True when the player pawn is within NearAreaXSize and NearAreaYSize of this pawn on each
    /// axis, which is a box test and not a radius; false while there is no player pawn.
    /// </summary>
    private bool IsInNearArea()
    {
        if (PlayerController == null || PlayerController.Pawn == null)
            return false;

        return Math.Abs(PlayerController.Pawn.transform.position.x - Pawn.transform.position.x) <= _baseRegularAiPawn.AiConfig.NearAreaXSize &&
               Math.Abs(PlayerController.Pawn.transform.position.y - Pawn.transform.position.y) <= _baseRegularAiPawn.AiConfig.NearAreaYSize;
    }

    /// <summary>
    /// The same box test with the attack sizes; TryRangeAttack uses it so ranged pawns hold fire
    /// when the player is already this close.
    /// </summary>
    private bool IsInAttackArea()
    {
        if (PlayerController == null || PlayerController.Pawn == null)
            return false;
        return Math.Abs(PlayerController.Pawn.transform.position.x - Pawn.transform.position.x) <= _baseRegularAiPawn.AiConfig.AttackAreaXSize &&
               Math.Abs(PlayerController.Pawn.transform.position.y - Pawn.transform.position.y) <= _baseRegularAiPawn.AiConfig.AttackAreaYSize;
    }

    /// <summary>
    /// Returns the index of the waypoint nearest this pawn by squared distance, counting only
    /// waypoints inside the player's camera view; if none is in view, it returns 0.
    /// </summary>
    private int PickNearAreaPosition()
    {
        var distanceMin = float.MaxValue;
        var pointIndex = 0;
        for (var i = 0; i < _nearPositionPoints.Length; i++)
        {
            var nearPositionPoint = _nearPositionPoints[i];
            var distance = Math.Abs(((Vector2)Pawn.transform.position - nearPositionPoint).sqrMagnitude);
            if (distance < distanceMin && PlayerController.Camera.IsInCameraView(nearPositionPoint))
            {
                distanceMin = distance;
                pointIndex = i;
            }
        }
        return pointIndex;
    }

    private void MoveToPoint(Vector3 point)
    {
        Pawn.MoveToTarget(point);
    }

    private NearAreaMoveRandomType _nearAreaMoveType;
    private bool _isInNearArea;

    /// <summary>
    /// Picks the next move once the pawn is in the near area. Other controllers that are closing in
    /// are counted first: with two of them this pawn must circle, and otherwise Random decides.
    /// Circling targets a neighbour of the nearest visible waypoint. Closing in picks the forward
    /// or behind attack point, on the side opposite a single other attacker.
    /// </summary>
    private void ExecuteNextMoveInNearArea()
    {
        var attackingPawns = GameInfo.AiControllers.OfType<BaseAiController>()
            .Where(aiController => aiController.Pawn != null && aiController != this && aiController._nearAreaMoveType == NearAreaMoveRandomType.MoveToAttackArea).Select(controller => controller.Pawn)
            .Cast<BasePawn>()
            .ToArray();
        if (attackingPawns.Length == 2 || Random(_nearAreaMoveRandoms).Transition == NearAreaMoveRandomType.MoveToNearPoint)
        {
            _nearAreaMoveType = NearAreaMoveRandomType.MoveToNearPoint;
            var pointIndex = PickNearAreaPosition();
            // Goes to the waypoint on the same y row (0 and 1, 2 and 3); the else branch goes to
            // the one in the same x column (0 and 3, 1 and 2).
            if (UnityEngine.Random.value > 0.5f)
            {
                switch (pointIndex)
                {
                    case 0:
                        _nextMoveInNearAreaPointIndex = 1;
                        break;
                    case 1:
                        _nextMoveInNearAreaPointIndex = 0;
                        break;
                    case 2:
                        _nextMoveInNearAreaPointIndex = 3;
                        break;
                    case 3:
                        _nextMoveInNearAreaPointIndex = 2;
                        break;
                }
            }
            else
            {
                switch (pointIndex)
                {
                    case 0:
                        _nextMoveInNearAreaPointIndex = 3;
                        break;
                    case 1:
                        _nextMoveInNearAreaPointIndex = 2;
                        break;
                    case 2:
                        _nextMoveInNearAreaPointIndex = 1;
                        break;
                    case 3:
                        _nextMoveInNearAreaPointIndex = 0;
                        break;
                }
            }
        }
        else
        {
            _nearAreaMoveType = NearAreaMoveRandomType.MoveToAttackArea;
            // Example: if the one other attacker targets the forward point, this pawn takes the
            // behind point, so the two flank the player.
            if (attackingPawns.Length == 1)
            {
                _forwardPoint = !((BaseAiController)attackingPawns[0].Controller)._forwardPoint;
            }
            else
            {
                _forwardPoint = UnityEngine.Random.value >= 0.5;
            }
        }
    }

    /// <summary>
    /// Acts only when _isInNearArea changes, so one decision is made per entry into the near area
    /// and not on every frame; leaving only records the new state.
    /// </summary>
    private void NearAreaChanged(bool isInNearArea)
    {
        if (_isInNearArea == isInNearArea)
        {
            return;
        }

        _isInNearArea = isInNearArea;

        if (isInNearArea)
        {
            ExecuteNextMoveInNearArea();
        }
    }

    /// <summary>
    /// Attack points on the player's row, a quarter of AttackAreaXSize ahead of and behind the
    /// player's facing; _forwardPoint chooses between them.
    /// </summary>
    private Vector2 _behindEnemy;
    private Vector2 _forwardEnemy;
    private bool _forwardPoint;
    private Pawn _lastPlayerPawn;
    private int _nextMoveInNearAreaPointIndex;
    /// <summary>
    /// Ranged fire timing: the time since the last fire check, and the random span it must reach.
    /// </summary>
    private float _rangeAttackTimer;
    private float _rangeDelay;

    protected override void Tick()
    {
        base.Tick();

        // Tracks the player pawn across replacements. When it changes, a controller idling in
        // Dummy resumes movement; any other controller clears the reference and picks up the new
        // pawn on the next tick.
        if (_lastPlayerPawn == null)
        {
            if (PlayerController != null &&
                PlayerController.Pawn != null)
            {
                _lastPlayerPawn = PlayerController.Pawn;
            }
        }
        else if (PlayerController != null &&
                 PlayerController.Pawn != null &&
                 _lastPlayerPawn != PlayerController.Pawn)
        {
            if (_aiState == BaseAiStates.Dummy)
            {
                _lastPlayerPawn = PlayerController.Pawn;
                GoToMovement();
            }
            else
            {
                _lastPlayerPawn = null;
            }
        }

        if (Pawn != null &&
            PlayerController != null &&
            PlayerController.Pawn != null)
        {
            // Each waypoint lies halfway between the edges of the near and attack areas. Example:
            // near size 8 and attack size 4 give an x offset of 8/2 - (8 - 4)/4 = 3 from the
            // player. The y value is then clamped into SceneCutSpawner's play area limits.
            _nearPositionPoints[0] = new Vector2(PlayerController.Pawn.transform.position.x - _baseRegularAiPawn.AiConfig.NearAreaXSize / 2 + (_baseRegularAiPawn.AiConfig.NearAreaXSize - _baseRegularAiPawn.AiConfig.AttackAreaXSize) / 4,
                PlayerController.Pawn.transform.position.y + _baseRegularAiPawn.AiConfig.NearAreaYSize / 2 - (_baseRegularAiPawn.AiConfig.NearAreaYSize - _baseRegularAiPawn.AiConfig.AttackAreaYSize) / 4);
            if (_nearPositionPoints[0].y > SceneCutSpawner.MaxPlayAreaY)
            {
                _nearPositionPoints[0].y = SceneCutSpawner.MaxPlayAreaY;
            }
            _nearPositionPoints[1] = new Vector2(PlayerController.Pawn.transform.position.x + _baseRegularAiPawn.AiConfig.NearAreaXSize / 2 - (_baseRegularAiPawn.AiConfig.NearAreaXSize - _baseRegularAiPawn.AiConfig.AttackAreaXSize) / 4,
                PlayerController.Pawn.transform.position.y + _baseRegularAiPawn.AiConfig.NearAreaYSize / 2 - (_baseRegularAiPawn.AiConfig.NearAreaYSize - _baseRegularAiPawn.AiConfig.AttackAreaYSize) / 4);
            if (_nearPositionPoints[1].y > SceneCutSpawner.MaxPlayAreaY)
            {
                _nearPositionPoints[1].y = SceneCutSpawner.MaxPlayAreaY;
            }
            _nearPositionPoints[2] = new Vector2(PlayerController.Pawn.transform.position.x + _baseRegularAiPawn.AiConfig.NearAreaXSize / 2 - (_baseRegularAiPawn.AiConfig.NearAreaXSize - _baseRegularAiPawn.AiConfig.AttackAreaXSize) / 4,
                PlayerController.Pawn.transform.position.y - _baseRegularAiPawn.AiConfig.NearAreaYSize / 2 + (_baseRegularAiPawn.AiConfig.NearAreaYSize - _baseRegularAiPawn.AiConfig.AttackAreaYSize) / 4);
            if (_nearPositionPoints[2].y < SceneCutSpawner.MinPlayAreaY)
            {
                _nearPositionPoints[2].y = SceneCutSpawner.MinPlayAreaY;
            }
            _nearPositionPoints[3] = new Vector2(PlayerController.Pawn.transform.position.x - _baseRegularAiPawn.AiConfig.NearAreaXSize / 2 + (_baseRegularAiPawn.AiConfig.NearAreaXSize - _baseRegularAiPawn.AiConfig.AttackAreaXSize) / 4,
                PlayerController.Pawn.transform.position.y - _baseRegularAiPawn.AiConfig.NearAreaYSize / 2 + (_baseRegularAiPawn.AiConfig.NearAreaYSize - _baseRegularAiPawn.AiConfig.AttackAreaYSize) / 4);
            if (_nearPositionPoints[3].y < SceneCutSpawner.MinPlayAreaY)
            {
                _nearPositionPoints[3].y = SceneCutSpawner.MinPlayAreaY;
            }
            // The player controller's rotation x component is read as its facing sign, and a
            // positive value means forward is toward higher x. Example: a player at x 10 with
            // AttackAreaXSize 4 gives forward 11 and behind 9; the other facing swaps them.
            if (PlayerController.transform.rotation.x > 0)
            {
                _behindEnemy = new Vector2(PlayerController.Pawn.transform.position.x - _baseRegularAiPawn.AiConfig.AttackAreaXSize / 4,
                    PlayerController.Pawn.transform.position.y);
                _forwardEnemy = new Vector2(PlayerController.Pawn.transform.position.x + _baseRegularAiPawn.AiConfig.AttackAreaXSize / 4,
                    PlayerController.Pawn.transform.position.y);
            }
            else
            {
                _forwardEnemy = new Vector2(PlayerController.Pawn.transform.position.x - _baseRegularAiPawn.AiConfig.AttackAreaXSize / 4,
                    PlayerController.Pawn.transform.position.y);
                _behindEnemy = new Vector2(PlayerController.Pawn.transform.position.x + _baseRegularAiPawn.AiConfig.AttackAreaXSize / 4,
                    PlayerController.Pawn.transform.position.y);
            }

            // Facing is stored as the sign of the rotation's x component. ForceFaceDirection
            // overrides it; otherwise a living pawn turns toward the player, and it keeps its
            // facing when both share the same x.
            if (ForceFaceDirection.HasValue)
                transform.rotation = new Quaternion(ForceFaceDirection.Value > 0 ? 1f : -1, 0f, 0f, 0f);
            else if (Pawn != null && Pawn.Health > 0f)
            {
              if (PlayerController.Pawn.transform.position.x > Pawn.transform.position.x)
              {
                transform.rotation = new Quaternion(1f, 0f, 0f, 0f);
              }
              else if (PlayerController.Pawn.transform.position.x < Pawn.transform.position.x)
              {
                transform.rotation = new Quaternion(-1f, 0f, 0f, 0f);
              }
            }
        }

        switch (_aiState)
        {
            case BaseAiStates.Delay:
                // Counts up from the 0 set in GoToDelay and hands over to Movement once
                // DelayDuration is reached.
                _delayTimer += Time.deltaTime;
                if (_delayTimer >= _baseRegularAiPawn.AiConfig.DelayDuration)
                {
                    GoToMovement();
                }
                break;

            case BaseAiStates.Movement:

                if (Pawn != null &&
                    PlayerController != null &&
                    PlayerController.Pawn != null)
                {
                    // Outside the near area the pawn heads to the nearest visible waypoint; no
                    // move is issued while the pawn is in its attacking state.
                    if (!IsInNearArea())
                    {
                        NearAreaChanged(false);
                        if (Pawn.Cast<BasePawn>().GetCurrentState() != Pawn.Cast<BasePawn>().AttackingState)
                        {
                            MoveToPoint(_nearPositionPoints[PickNearAreaPosition()]);
                        }
                    }
                    else
                    {
                        NearAreaChanged(true);
                        switch (_nearAreaMoveType)
                        {
                            case NearAreaMoveRandomType.MoveToNearPoint:
                                // Arrival needs the pawn's 2D position to equal the waypoint
                                // exactly. On arrival a new near-area decision is made, which may
                                // pick another waypoint or an attack point.
                                if (_nearPositionPoints[_nextMoveInNearAreaPointIndex] != (Vector2)Pawn.transform.position)
                                {
                                    if (Pawn.Cast<BasePawn>().GetCurrentState() != Pawn.Cast<BasePawn>().AttackingState)
                                    {
                                        MoveToPoint(_nearPositionPoints[_nextMoveInNearAreaPointIndex]);
                                    }
                                }
                                else
                                {
                                    ExecuteNextMoveInNearArea();
                                }
                                break;
                            case NearAreaMoveRandomType.MoveToAttackArea:
                                // Reaching the chosen attack point moves the loop to Wait, and
                                // Wait then starts the attack series.
                                var nextPoint = _forwardPoint ? _forwardEnemy : _behindEnemy;
                                if ((Vector2)Pawn.transform.position != nextPoint)
                                {
                                  if (Pawn.Cast<BasePawn>().GetCurrentState() != Pawn.Cast<BasePawn>().AttackingState)
                                  {
                                      MoveToPoint(nextPoint);
                                  }
                                }
                                else
                                {
                                    GoToWait();
                                }
                                break;
                            default:
                                throw new ArgumentOutOfRangeException();
                        }
                    }
                }
                break;

            case BaseAiStates.Wait:
                _waitTimer += Time.deltaTime;
                if (_waitTimer >= _baseRegularAiPawn.AiConfig.WaitDuration)
                {
                    // Starts a new series with the attack counter at 0.
                    GoToAttack(true);
                }
                break;

            case BaseAiStates.Dummy:
                break;

            default:
                throw new ArgumentOutOfRangeException();
        }

        // Ranged pawns run this timer in every state, alongside the loop above; the delay is drawn
        // again after each check, whether or not a shot was fired.
        if (Pawn != null && Pawn.Cast<BaseRegularAiPawn>().AiConfig.IsRange)
        {
            _rangeAttackTimer += Time.deltaTime;
            if (_rangeAttackTimer >= _rangeDelay)
            {
                TryRangeAttack();
                ResetRangeDelay();
            }
        }
    }

    /// <summary>
    /// Unity lifecycle messages mapped to BeginPlay, InternalTick and EndPlay.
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

    /// <summary>
    /// Reacts to the pawn's animation states, and the first matching check wins, so their order
    /// matters. Power mode and being hit park the loop in Dummy, and leaving power mode resumes
    /// movement. The end of spawning starts a Delay. The end of an attack that a hit did not
    /// interrupt either chains another attack or, once the series is complete, goes to Delay.
    /// </summary>
    private void PawnAnimationStateMachineOnStateChanged(object sender, StateChangedEventArgs e)
    {
        var pawn = (BasePawn)Pawn;
        if (pawn != null && e.NewState == pawn.PoweModeState)
        {
            _aiState = BaseAiStates.Dummy;
        }
        else if (pawn != null && e.OldState == pawn.PoweModeState)
        {
            GoToMovement();
        }
        else if (pawn != null && e.OldState == pawn.SpawnState && e.NewState != pawn.SpawnState)
        {
            GoToDelay();
        }
        else if (pawn != null && e.OldState == pawn.AttackingState && e.NewState != pawn.UnderAttackState)
        {
            // Example: with MaxSerialAttack 3 the attacks run with the counter at 0, 1 and 2;
            // after the third one, 2 < 2 fails and the pawn goes to Delay.
            if (_attackCounter < _baseRegularAiPawn.AiConfig.MaxSerialAttack - 1)
            {
                GoToAttack(false);
            }
            else
            {
                GoToDelay();
            }
        }
        else if (pawn != null && e.NewState == pawn.UnderAttackState)
        {
            _aiState = BaseAiStates.Dummy;
        }
        else if (pawn != null && 
            ((e.OldState == pawn.UnderAttackState && e.NewState == pawn.StandState)
            || e.OldState == pawn.RevivingState))
        {
            // After recovering from a hit to the stand state, or after reviving, Random picks from
            // _underAttackRandoms whether to delay or strike back at once.
            switch (Random(_underAttackRandoms).Transition)
            {
                case UnderAttackRandomType.Delay:
                    GoToDelay();
                    break;
                case UnderAttackRandomType.Attack:
                    GoToAttack(true);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }

    private void GoToDelay()
    {
        _aiState = BaseAiStates.Delay;
        _delayTimer = 0;
    }

    private void GoToMovement()
    {
        _aiState = BaseAiStates.Movement;
    }

    private void GoToWait()
    {
        _aiState = BaseAiStates.Wait;
        _waitTimer = 0;
    }

    /// <summary>
    /// Sets Dummy first so Tick leaves the pawn alone while the attack plays, and the animation
    /// handler continues the loop when the attack state ends. A pawn with no attacks goes straight
    /// back to Movement. The integer Range excludes its upper bound, so every attack index is
    /// valid.
    /// </summary>
    private void GoToAttack(bool resetAttackCounter)
    {
        _aiState = BaseAiStates.Dummy;

        if (_baseRegularAiPawn.CharacterInfo.AttackInfos.Length == 0)
        {
            GoToMovement();
            return;
        }

        var requestAttackInfo = _baseRegularAiPawn.CharacterInfo.AttackInfos[UnityEngine.Random.Range(0, _baseRegularAiPawn.CharacterInfo.AttackInfos.Length)];
        if (resetAttackCounter)
        {
            _attackCounter = 0;
        }
        else
        {
            _attackCounter++;
        }
        ((BasePawn)Pawn).Attack(requestAttackInfo, false);
    }

    /// <summary>
    /// Draws the next ranged delay between RangeMinDelayAttack and RangeMaxDelayAttack and restarts
    /// the timer; it does nothing while there is no pawn.
    /// </summary>
    private void ResetRangeDelay()
    {
        if (Pawn != null)
        {
            _rangeDelay = UnityEngine.Random.Range(Pawn.Cast<BaseRegularAiPawn>().AiConfig.RangeMinDelayAttack, Pawn.Cast<BaseRegularAiPawn>().AiConfig.RangeMaxDelayAttack);
            _rangeAttackTimer = 0f;
        }
    }

    /// <summary>
    /// Fires weapon 0 only when the pawn may attack now and the player is outside the attack area.
    /// </summary>
    private void TryRangeAttack()
    {
        if (Pawn.Cast<BasePawn>().IsCallingAttackApplicable() && !IsInAttackArea())
        {
            Pawn.Cast<BasePawn>().TriggerWeapon(0, 0, false);
        }
    }

    private enum NearAreaMoveRandomType
    {
        MoveToNearPoint = 0,
        MoveToAttackArea = 1
    }

    private enum UnderAttackRandomType
    {
        Delay = 0,
        Attack = 1
    }

    /// <summary>
    /// Entries passed to Random through IRandomnesInfo; Transition is the outcome that the caller
    /// acts on.
    /// </summary>
    private class NearAreaMoveRandom : IRandomnesInfo
    {
        public NearAreaMoveRandom(NearAreaMoveRandomType transition, float chancePick, float chanceOfRemove)
        {
            Transition = transition;
            ChancePick = chancePick;
            ChanceOfRemove = chanceOfRemove;
        }

        public NearAreaMoveRandomType Transition { get; private set; }
        public float ChancePick
        {
            get;
            private set;
        }

        public float ChanceOfRemove
        {
            get;
            private set;
        }
    }

    private class UnderAttackRandom : IRandomnesInfo
    {
        public UnderAttackRandom(UnderAttackRandomType transition, float chancePick, float chanceOfRemove)
        {
            Transition = transition;
            ChancePick = chancePick;
            ChanceOfRemove = chanceOfRemove;
        }

        public UnderAttackRandomType Transition { get; private set; }

        public float ChancePick
        {
            get;
            private set;
        }

        public float ChanceOfRemove
        {
            get;
            private set;
        }
    }
}
