/*
 * AI controller that adds a StateMachine component named RegularAi, set up from the
 * ai_enemy/RegularAi text asset. If a pawn is present, BeginPlay also gets a scene camera grid
 * sized from the pawn's GridSize and subscribes to the pawn's animation state machine, first
 * removing any earlier subscription. EndPlay removes that subscription. The string constants give
 * the state and event names.
 */
using System.Linq;
using UnityEngine;

public class RegularEnemyAiController : AiController
{
    public const string StartState = "Start";
    public const string StandState = "Stand";
    public const string NearAreaState = "NearArea";
    public const string AttackAreaState = "AttackArea";
    public const string KoryState = "Kory";
    public const string MoveToAttackAreaState = "MoveToAttackArea";
    public const string AttackState = "Attack";
    public const string RangeAttackState = "RangeAttack";
    public const string MeleeAttackState = "MeleeAttack";
    public const string UnderAttackFinishedState = "UnderAttackFinished";
    public const string SpecialMoveState = "SpecialMove";
    public const string PowerModeState = "PowerMode";
    public const string UnderAttackState = "UnderAttack";

    public const string StandEvent = "Stand";
    public const string NearAreaEvent = "NearArea";
    public const string AttackAreaEvent = "AttackArea";
    public const string MoveToNearAreaEvent = "MoveToNearArea";
    public const string AttackEvent = "Attack";
    public const string KoryEvent = "Kory";

    public const string RangeAttackEvent = "RangeAttack";
    public const string MeleeAttackEvent = "MeleeAttack";

    private SceneCameraGrid _sceneCameraGrid;
    private StateMachine _pawnAnimationStateMachine;

    public StateMachine StateMachine { get; private set; }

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

    protected override void BeginPlay()
    {
        // Adds a new StateMachine component on each BeginPlay call, and its config and name are
        // set right after.
        StateMachine = gameObject.AddComponent<StateMachine>();
        StateMachine.MachineConfig = ServiceLocator.Resolve<IAssetBundleManager>().ResolveObject<TextAsset>("ai_enemy", "RegularAi");
        StateMachine.Name = "RegularAi";

        // Reads GridSize through Pawn.Cast<RegularBossPawn>() and passes Y first and X second.
        if (Pawn != null)
            _sceneCameraGrid = SceneCutSpawner.GetSceneCameraGrid(Pawn.Cast<RegularBossPawn>().GridSize.Y,
                Pawn.Cast<RegularBossPawn>().GridSize.X);

        // Unsubscribing first keeps a repeated BeginPlay from leaving two subscriptions to the
        // same handler.
        if (_pawnAnimationStateMachine != null)
        {
            _pawnAnimationStateMachine.StateChanged -= PawnAnimationStateMachineOnStateChanged;
        }

        if(Pawn!=null)
        {
            // First throws if the pawn has no machine named AnimationStateMachine.
            _pawnAnimationStateMachine = Pawn.StateMachines.First(machine => machine.Name == "AnimationStateMachine");
            _pawnAnimationStateMachine.StateChanged += PawnAnimationStateMachineOnStateChanged;
        }

        // The base setup runs last, after the machine and the subscription exist.
        base.BeginPlay();
    }

    protected override void EndPlay()
    {
        // Removing the handler here keeps the pawn's animation machine from still calling this
        // controller after it ends.
        if (_pawnAnimationStateMachine != null)
        {
            _pawnAnimationStateMachine.StateChanged -= PawnAnimationStateMachineOnStateChanged;
        }

        base.EndPlay();
    }

    private void PawnAnimationStateMachineOnStateChanged(object sender, StateChangedEventArgs e)
    {
    }
}
