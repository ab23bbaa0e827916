/*
 * Runs the first-play tutorial as a state machine over UI panels found under the UI object.
 * Spawning starts a movement step, Tick watches the pawn's total movement, and an attack event
 * completes the attack step. A chain of timers then shows the timer, power mode, health and weapon
 * panels in turn. Each step swaps textures or toggles panels and plays a tutorial voice line on
 * the player pawn. The tutorial ends by fading out or through SkipTutorial; both re-enable enemy
 * spawning, clear GameInfo's reference and destroy this object.
 */
using System;
using System.Linq;
using Audio;
using JetBrains.Annotations;
using UnityEngine;

public class ControlTutorialManager : Actor
{
    #region VariableDeclarations

    /// <summary>
    /// Starts as PreSpawn, the enum's first value, so Tick does nothing until OnPlayerSpawned moves
    /// it on.
    /// </summary>
    private TutorialState _state;
    /// <summary>
    /// Set by the first OnPlayerSpawned, so later spawns do not restart the tutorial.
    /// </summary>
    private bool _triggered;
    /// <summary>
    /// Root of all tutorial panels; hiding or fading it hides every step at once.
    /// </summary>
    private GameObject _tutorial;
    private GameObject _controlTutorial;
    /// <summary>
    /// Each step panel has a Texture child, shown while the step is pending, and a TextureCompleted
    /// child that replaces it once the step is done.
    /// </summary>
    private GameObject _controlTexture;
    private GameObject _controlCompletedTexture;
    private GameObject _attackDownTutorial;
    private GameObject _attackDownTexture;
    private GameObject _attackDownCompletedTexture;
    private GameObject _attackTopTutorial;
    private GameObject _attackTopTexture;
    private GameObject _attackTopCompletedTexture;
    private GameObject _powerModeTutorial;
    private GameObject _timerTutorial;
    private GameObject _healthTutorial;
    private GameObject _weaponTutorial;

    #endregion VariableDeclarations

    #region FrameWork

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
        base.BeginPlay();
        // GameObject.Find returns null when no active object is named UI, and every lookup here
        // would then fail with a NullReferenceException, so the names must match the UI hierarchy
        // exactly.
        _tutorial = GameObject.Find("UI").transform.FindChildRecursive("Tutorial").gameObject;
        _controlTutorial = GameObject.Find("UI").transform.FindChildRecursive("ControlTutorial").gameObject;
        _controlTexture = _controlTutorial.transform.FindChildRecursive("Texture").gameObject;
        _controlCompletedTexture = _controlTutorial.transform.FindChildRecursive("TextureCompleted").gameObject;
        _attackDownTutorial = GameObject.Find("UI").transform.FindChildRecursive("AttackDownTutorial").gameObject;
        _attackDownTexture = _attackDownTutorial.transform.FindChildRecursive("Texture").gameObject;
        _attackDownCompletedTexture = _attackDownTutorial.transform.FindChildRecursive("TextureCompleted").gameObject;
        _attackTopTutorial = GameObject.Find("UI").transform.FindChildRecursive("AttackTopTutorial").gameObject;
        _attackTopTexture = _attackTopTutorial.transform.FindChildRecursive("Texture").gameObject;
        _attackTopCompletedTexture = _attackTopTutorial.transform.FindChildRecursive("TextureCompleted").gameObject;
        _powerModeTutorial = GameObject.Find("UI").transform.FindChildRecursive("PowerModeTutorial").gameObject;
        _timerTutorial = GameObject.Find("UI").transform.FindChildRecursive("TimerTutorial").gameObject;
        _healthTutorial = GameObject.Find("UI").transform.FindChildRecursive("HealthTutorial").gameObject;
        _weaponTutorial = GameObject.Find("UI").transform.FindChildRecursive("WeaponTutorial").gameObject;

        // Only the root is activated here; each step panel is switched on later, when its step
        // begins.
        _tutorial.SetActive(true);
    }

    //When the player spawns it means we need to start the tutorial
    public void OnPlayerSpawned()
    {
        if (_triggered)
        {
            return;
        }
        _triggered = true;
        // The setup is deferred to an EveryFrame callback. It returns true on its first call,
        // which is the value the fade in FinilizeTutorial returns once it has finished.
        EveryFrame(span =>
        {
            _controlTutorial.SetActive(true);
            _state = TutorialState.MoveCapturing;
            ServiceLocator.Resolve<IAudioService>().Play(new GameAudioPlayBackInfo
            {
                Actor = GameInfo.PlayerController.Pawn,
                AudioPriority = 1,
                AudioData = this.Random(InfoResolver.ThugInfo.TutorialConfig.TutorialMove),
                GameCategory = AudioGameCategory.TutorialMove
            });
            return true;
        });
    }

    protected override void Tick()
    {
        switch (_state)
        {
            case TutorialState.PreSpawn:
                break;
            case TutorialState.MoveCapturing:
                // The null check comes before Cast, so a frame without a pawn is skipped rather
                // than throwing. The comparison is strict, so movement exactly equal to
                // TotalMoveNeeded is not enough.
                if (GameInfo.PlayerController.Pawn != null &&
                    GameInfo.PlayerController.Pawn.Cast<PlayerPawn>().TotalMoveSize > InfoResolver.ThugInfo.TutorialConfig.TotalMoveNeeded)
                {
                    _controlTexture.SetActive(false);
                    _controlCompletedTexture.SetActive(true);
                    ServiceLocator.Resolve<IAudioService>().Play(new GameAudioPlayBackInfo
                    {
                        Actor = GameInfo.PlayerController.Pawn,
                        AudioPriority = 1,
                        AudioData = this.Random(InfoResolver.ThugInfo.TutorialConfig.TutorialTotalMoveCompleted),
                        GameCategory = AudioGameCategory.TutorialTotalMoveCompleted
                    });
                    // Leaving MoveCapturing at once stops this branch from firing again on the
                    // following frames, before the deferred callback below sets AttackCapturing.
                    _state = TutorialState.PreAttackCapture;
                    EveryFrame(span =>
                    {
                        _attackDownTutorial.SetActive(true);
                        _attackTopTutorial.SetActive(true);
                        _state = TutorialState.AttackCapturing;
                        ServiceLocator.Resolve<IAudioService>().Play(new GameAudioPlayBackInfo
                        {
                            Actor = GameInfo.PlayerController.Pawn,
                            AudioPriority = 1,
                            AudioData = this.Random(InfoResolver.ThugInfo.TutorialConfig.TutorialAttack),
                            GameCategory = AudioGameCategory.TutorialAttack
                        });
                        return true;
                    });
                }
                break;

            // These states advance through OnPlayerAttacked or the timers, so they need no
            // per-frame work.
            case TutorialState.PreAttackCapture:
                break;
            case TutorialState.AttackCapturing:
                break;

            case TutorialState.GameTimerShowing:
            case TutorialState.PowerModeShowing:
            case TutorialState.HealthShowing:
                break;

            // Any state without a case, WeaponShowing included, throws here.
            default:
                throw new ArgumentOutOfRangeException();
        }
        base.Tick();
    }

    #endregion FrameWork

    #region Listeners

    //When the player attacks it will mean that the player has completed the attacking tutorial
    public void OnPlayerAttacked()
    {
        // Only one attack counts: the state moves to GameTimerShowing below, so any later call
        // returns here.
        if (_state != TutorialState.AttackCapturing)
            return;

        _attackDownTexture.SetActive(false);
        _attackDownCompletedTexture.SetActive(true);

        _attackTopTexture.SetActive(false);
        _attackTopCompletedTexture.SetActive(true);
        ServiceLocator.Resolve<IAudioService>().Play(new GameAudioPlayBackInfo
        {
            Actor = GameInfo.PlayerController.Pawn,
            AudioPriority = 1,
            AudioData = this.Random(InfoResolver.ThugInfo.TutorialConfig.TutorialAttackCompleted),
            GameCategory = AudioGameCategory.TutorialAttackCompleted
        });
        _state = TutorialState.GameTimerShowing;
        // Each panel's timer is started inside the previous timer's callback, so the delays add
        // up. With TimerStartDelay 2 and TimerDuration 5, the power mode panel appears 7 seconds
        // after the attack.
        SetTimer(TimeSpan.FromSeconds(InfoResolver.ThugInfo.TutorialConfig.TimerStartDelay), () => //Show game timer
        {
            ServiceLocator.Resolve<IAudioService>().Play(new GameAudioPlayBackInfo
            {
                Actor = GameInfo.PlayerController.Pawn,
                AudioPriority = 1,
                AudioData = this.Random(InfoResolver.ThugInfo.TutorialConfig.TutorialTimer),
                GameCategory = AudioGameCategory.TutorialTimer
            });
            _timerTutorial.SetActive(true);
            // The earlier step panels are hidden only when the timer panel appears, so their
            // completed textures stay visible for TimerStartDelay.
            _controlTutorial.SetActive(false);
            _attackDownTutorial.SetActive(false);
            _attackTopTutorial.SetActive(false);
            SetTimer(TimeSpan.FromSeconds(InfoResolver.ThugInfo.TutorialConfig.TimerDuration), () => //Destroy timer
            {
                _state = TutorialState.PowerModeShowing;
                ServiceLocator.Resolve<IAudioService>().Play(new GameAudioPlayBackInfo
                {
                    Actor = GameInfo.PlayerController.Pawn,
                    AudioPriority = 1,
                    AudioData = this.Random(InfoResolver.ThugInfo.TutorialConfig.TutorialPowerMode),
                    GameCategory = AudioGameCategory.TutorialPowerMode
                });
                _powerModeTutorial.SetActive(true);
                _timerTutorial.SetActive(false);
                SetTimer(TimeSpan.FromSeconds(InfoResolver.ThugInfo.TutorialConfig.PowerModeDuration), () => //Destroy powermode
                {
                    _state = TutorialState.HealthShowing;
                    ServiceLocator.Resolve<IAudioService>().Play(new GameAudioPlayBackInfo
                    {
                        Actor = GameInfo.PlayerController.Pawn,
                        AudioPriority = 1,
                        AudioData = this.Random(InfoResolver.ThugInfo.TutorialConfig.TutorialHealth),
                        GameCategory = AudioGameCategory.TutorialHealth
                    });
                    _healthTutorial.SetActive(true);
                    _powerModeTutorial.SetActive(false);
                    SetTimer(TimeSpan.FromSeconds(InfoResolver.ThugInfo.TutorialConfig.HealthDuration), () => //Destroy health
                    {
                        _state = TutorialState.HealthShowing;
                        ServiceLocator.Resolve<IAudioService>().Play(new GameAudioPlayBackInfo
                        {
                            Actor = GameInfo.PlayerController.Pawn,
                            AudioPriority = 1,
                            AudioData = this.Random(InfoResolver.ThugInfo.TutorialConfig.TutorialWeapon),
                            GameCategory = AudioGameCategory.TutorialWeapon
                        });
                        _weaponTutorial.SetActive(true);
                        _healthTutorial.SetActive(false);
                        // After WeaponDuration, FinilizeTutorial starts the fade that ends the
                        // chain.
                        SetTimer(TimeSpan.FromSeconds(InfoResolver.ThugInfo.TutorialConfig.WeaponDuration), FinilizeTutorial,
                            true);//Destroy weapon
                    }, true);
                }, true);
            }, true);
        }, true);
    }

    /// <summary>
    /// Ends the tutorial at once with the same cleanup FinilizeTutorial runs after its fade. The
    /// pawn must exist, because its audio restriction priority is reset.
    /// </summary>
    public void SkipTutorial()
    {
        _tutorial.SetActive(false);
        SceneCutSpawner.IsEnemySpawningActive = true;
        GameInfo.ControlTutorialManager = null; //Cache reset
        GameInfo.PlayerController.Pawn.AudioRestrictioPriority = 0; //Audio restriction reset
        // Destroying the object triggers OnDestroy and so EndPlay.
        Destroy(gameObject);
    }

    private void FinilizeTutorial()
    {
        // Only the time of the curve's last key is used, as the fade length. Last throws if the
        // curve has no keys.
        var fadeDuration = TimeSpan.FromSeconds(InfoResolver.ThugInfo.TutorialConfig.StartupCurve.keys.Last().time);
        EveryFrame(span =>//Fade
        {
            if (span < fadeDuration)
            {
                // Alpha falls linearly from 1 to 0. With a 2 second fade, 0.5 seconds in gives (2
                // - 0.5) / 2 = 0.75. A zero duration never enters this branch, so there is no
                // division by zero.
                _tutorial.GetComponent<UIWidget>().alpha = (float)((fadeDuration.TotalSeconds - span.TotalSeconds) / fadeDuration.TotalSeconds);
                return false;
            }
            _tutorial.SetActive(false);
            SceneCutSpawner.IsEnemySpawningActive = true;
            GameInfo.ControlTutorialManager = null; //Cache reset
            GameInfo.PlayerController.Pawn.AudioRestrictioPriority = 0; //Audio restriction reset
            Destroy(gameObject);
            return true;
        });
    }

    #endregion Listeners

    #region Utilities

    /// <summary>
    /// The tutorial steps in order; Tick's switch and OnPlayerAttacked's guard read the current
    /// one.
    /// </summary>
    private enum TutorialState
    {
        PreSpawn, MoveCapturing, PreAttackCapture, AttackCapturing, GameTimerShowing, PowerModeShowing, HealthShowing, WeaponShowing
    }

    #endregion Utilities
}
