/*
 * Plays the brick power move: every living AI stands still, a brick object is placed in the
 * player's right weapon bone, and the player plays a start animation. When that ends, the brick is
 * destroyed, the player plays an end animation and each living AI plays a fear animation. After
 * the fear animation, regular AIs run off screen and others return to standing. A countdown of AIs
 * plus a flag for the player's end animation decides when the action finalizes, and a shared field
 * makes the run-away notice fire once.
 */
using System;
using System.Linq;
using UnityEngine;

public class BrickPowerAction : BasePowerAction<Info.BrickPurchasableItem, Info.BrickPurchasableItemLevelInfo>
{
    /// <summary>
    /// Set by the first AI whose fear animation finishes, so AiRunawayStarted and RunAwayStarted
    /// are called once per power action, not once per AI.
    /// </summary>
    private bool _isPlayerGetFearFinished = false;

    public BrickPowerAction()
    {
        PowerActionType = PowerActionType.Custom;
        InActiveWeapons = true;
    }

    #region Unity Methods

    /// <summary>
    /// Unity callbacks feed the base lifecycle: Start begins play, each Update ticks, and
    /// destruction ends play.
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

    protected override void BeginPlay()
    {
        base.BeginPlay();

        var aiStandingControllers = GameInfo.AiControllers.Where(controller => controller.Pawn != null && controller.Pawn.Health > 0f).ToArray();
        foreach (var controller in aiStandingControllers)
        {
            var standBasePawn = ((BasePawn)controller.Pawn);
            standBasePawn.PlayAnimation(standBasePawn.StandAnimation, true);
        }

        KerimPawn playerPawn = ((KerimPawn)GameInfo.PlayerController.Pawn);

        var powerBrickPref = ServiceLocator.Resolve<IAssetBundleManager>().ResolveObject<GameObject>("powermode", "PowerBrick_Pref");
        // Parented to the B_RWeapon bone at local origin and unit scale so the brick follows the
        // hand until the start animation finishes and destroys it.
        powerBrickPref.transform.parent = playerPawn.transform.FindChildRecursive("B_RWeapon");

        powerBrickPref.transform.localScale = new Vector3(1, 1, 1);
        powerBrickPref.transform.localPosition = Vector3.zero;

        playerPawn.PlayAnimation(Info.BrickStartKerimAnimationName, false)
            .Then(
                finishState =>
                {
                    GameObject.DestroyObject(powerBrickPref);

                    bool kerimEndAnimationFinished = false;

                    // The live AI list is taken again here, so the countdown reflects the AIs
                    // alive when the start animation ends.
                    var aiControllers = GameInfo.AiControllers.Where(e => e.Pawn != null && e.Pawn.Health > 0f).ToArray();
                    int aiCount = aiControllers.Length;
                    // Finalizes once every AI counted in aiCount has finished and the player's end
                    // animation has finished; each of those callbacks calls this check, and the
                    // last one to arrive triggers it.
                    Action checkForFinalize = () =>
                    {
                        if (aiCount == 0 && kerimEndAnimationFinished)
                            FinalizePowerAction();
                    };

                    playerPawn.PlayAnimation(Info.BrickEndKerimAnimationName, false).Then(state =>
                    {
                        kerimEndAnimationFinished = true;
                        checkForFinalize();
                    });

                    foreach (AiController controller in aiControllers)
                    {
                        BaseAiPawn aiBasePawn = ((BaseAiPawn)controller.Pawn);

                        var gameCamera = GameInfo.PlayerController.Camera;

                        var controllersNewCache = controller;

                        Action fearFinished = () =>
                        {
                            // Regular AIs flee at twice their max speed toward their own side: if
                            // right of the player, 4 units past the right boundary facing 1,
                            // otherwise past the left boundary facing -1. They count down on
                            // arrival. Other AI pawns go back to standing and count down at once.
                            if (controllersNewCache.Pawn is BaseRegularAiPawn)
                            {
                                var screenBoundry = gameCamera.Boundary();

                                var pos = controllersNewCache.Pawn.transform.position.x > GameInfo.PlayerController.Pawn.transform.position.x ?
                                    new Vector3(screenBoundry.Right + 4, controllersNewCache.Pawn.transform.position.y) :
                                    new Vector3(screenBoundry.Left - 4, controllersNewCache.Pawn.transform.position.y);

                                aiBasePawn.PlayAnimation(aiBasePawn.RunAnimation, true)
                                    .Then(state =>
                                            {

                                            });

                                controllersNewCache.ForceFaceDirection = controllersNewCache.Pawn.transform.position.x > GameInfo.PlayerController.Pawn.transform.position.x ? 1 : -1;
                                controllersNewCache.Pawn.MaxSpeed *= 2;

                                controllersNewCache.MoveTo(pos)
                                                          .Then(
                                                              () =>
                                                              {
                                                                  controllersNewCache.ForceFaceDirection = null;
                                                                  aiCount--;
                                                                  checkForFinalize();
                                                              });
                            }
                            else
                            {
                                aiBasePawn.PlayAnimation(aiBasePawn.StandAnimation, true);
                                aiCount--;
                                checkForFinalize();
                            }
                        };

                        aiBasePawn.OnFear();

                        // Guards the fear handler so a second completion report for the same
                        // animation does nothing.
                        bool triggered = false;

                        aiBasePawn.PlayAnimation(aiBasePawn.FearAnimation, false).Then(
                            state =>
                            {
                                if (triggered)
                                    return;

                                triggered = true;

                                fearFinished();

                                if (!_isPlayerGetFearFinished)
                                {
                                    _isPlayerGetFearFinished = true;

                                    GameInfo.PlayerController.Pawn.Cast<PlayerPawn>().AiRunawayStarted();

                                    aiBasePawn.RunAwayStarted();
                                }
                            }
                        );
                    }

                    // Covers the case with no live AIs: finalizing happens here only if the end
                    // animation has already reported finish; otherwise the end animation's own
                    // handler does it.
                    checkForFinalize();
                });
    }
}
