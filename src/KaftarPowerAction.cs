/*
 * Runs the kaftar power move around a camera move away from the scene and back. BeginPlay pauses
 * music, records the camera position and stands every pawn, and BackSceneRiched spawns five
 * kaftars left of the camera. Tick then runs three one-time phases in order, each guarded by
 * flags. First, the camera returns once the middle kaftar passes the right edge. Next, once the
 * middle kaftar passes the recorded start x, the small kaftars enter the Ridan state and the big
 * kaftar spawns. Finally, once the big kaftar passes that x too, its sequence plays. Music resumes
 * in EndPlay.
 */
using System;
using System.Linq;
using UnityEngine;
using Audio;
using Info;
using Task;

public class KaftarPowerAction : BasePowerAction<KaftarPurchasableItem, KaftarPurchasableItemLevelInfo>
{
    private bool _cameraBackedToScene = false;
    /// <summary>
    /// Camera position when the action began; later phases compare kaftar x against its x to tell
    /// when they are back over the original view.
    /// </summary>
    private Vector3 _cameraStartPosition;
    private bool _isShiting = false;

    private Kaftar[] _kaftars;
    private GameObject[] _kaftarsGameObject;

    private bool _kaftarSpawned;

    private bool _isBigShiting = false;

    private GameObject _fatKaftarGameObject;

    public KaftarPowerAction()
    {
        PowerActionType = PowerActionType.CameraBackMove;
        ForwardSpeed = 1f;
    }

    protected override void BeginPlay()
    {
        base.BeginPlay();

        ServiceLocator.Resolve<IAudioService>().PauseMusic();
        
        _cameraStartPosition = GameInfo.PlayerController.Camera.Position;

        var aiControllers = GameInfo.AiControllers.Where(controller => controller.Pawn != null && controller.Pawn.Health > 0f).ToArray();
        foreach (var controller in aiControllers)
        {
            BasePawn standBasePawn = ((BasePawn)controller.Pawn);
            standBasePawn.PlayAnimation(standBasePawn.StandAnimation, true);
        }

        var kerimPawn = ((BasePawn)GameInfo.PlayerController.Pawn);
        kerimPawn.PlayAnimation(kerimPawn.StandAnimation, true);
    }

    /// <summary>
    /// Positions are offsets in camera widths and half heights, shifted by camera x minus half a
    /// width. Example: width 10 and camera x 20 give x values 5, 10, 12, 8 and 5; sorted by x, the
    /// middle entry at index 2 sits at 8 and is the one Tick watches.
    /// </summary>
    protected override void BackSceneRiched()
    {
        var cameraWidh = GameInfo.PlayerController.Camera.Width();
        var cameraHalfHeight = GameInfo.PlayerController.Camera.HalfHeight();

        Vector3[] positions = new[] {
                                    new Vector3(-cameraWidh, cameraHalfHeight * 0.3f, 0), 
                                    new Vector3(-cameraWidh * 0.5f, cameraHalfHeight * 0.2f, 0), 
                                    new Vector3(-cameraWidh * 0.3f, cameraHalfHeight * 0.6f, 0), 
                                    new Vector3(-cameraWidh * 0.7f, cameraHalfHeight * 0.8f, 0), 
                                    new Vector3(-cameraWidh, 0, 0), 
                                    };

        _kaftars = new Kaftar[positions.Length];
        _kaftarsGameObject = new GameObject[positions.Length];

        for (int i = 0; i < positions.Length; i++)
        {
            GameObject rootGameObject = ServiceLocator.Resolve<IAssetBundleManager>().ResolveObject<GameObject>("powermode", "Kaftar");
            rootGameObject.name = "kaftar" + i;
            rootGameObject.transform.position = positions[i] + new Vector3(GameInfo.PlayerController.Camera.Position.x - cameraWidh/2f, 0, 0);
            _kaftars[i] = rootGameObject.GetComponent<Kaftar>();
            _kaftarsGameObject[i] = rootGameObject;
        }

        // Sorted by x so index Length/2 is the median kaftar; _kaftarsGameObject keeps spawn order
        // and is only used for destruction.
        _kaftars = _kaftars.OrderBy(kaftar => kaftar.transform.position.x).ToArray();

        _kaftarSpawned = true;
    }

    protected override void Tick()
    {
        base.Tick();

        if (_kaftarSpawned && !_cameraBackedToScene)
        {
            float middleKaftarX = _kaftars[_kaftars.Length/2].transform.position.x;

            // Camera x plus half its width is the right screen edge.
            if (middleKaftarX >= (GameInfo.PlayerController.Camera.Position.x + GameInfo.PlayerController.Camera.HalfWidth()))
            {
                _cameraBackedToScene = true;

                ReturnToScene();
            }
        }

        if (_cameraBackedToScene && !_isShiting)
        {
            if (_kaftars[_kaftars.Length/2].transform.position.x >= _cameraStartPosition.x)
            {
                ServiceLocator.Resolve<IAudioService>().Play(new GameAudioPlayBackInfo()
                {
                    Actor = _kaftars[0],
                    AudioData = Random(Info.SmallKaftarRidan),
                    GameCategory = Audio.AudioGameCategory.SmalKaftarRidan
                });

                // Setting this flag keeps later ticks out of this phase; the small kaftars are
                // destroyed 2.5 seconds later, while the big kaftar spawned below carries on.
                _isShiting = true;

                foreach (var kaftar in _kaftars)
                    kaftar.State = Kaftar.KaftarState.Ridan;

                SpawnBigKaftar();

                var aiControllers = GameInfo.AiControllers.Where(controller => controller.Pawn != null && controller.Pawn.Health > 0f).ToArray();
                foreach (var controller in aiControllers)
                {
                    BasePawn standBasePawn = ((BasePawn)controller.Pawn);
                    standBasePawn.PlayAnimation(standBasePawn.UnderAttackAnimation, false);
                }

                ServiceLocator.Resolve<ITimeOutService>().TimeOut(TimeSpan.FromSeconds(2.5d)).Then(
                    () =>
                    {
                        foreach (var gameObject in _kaftarsGameObject)
                            GameObject.DestroyObject(gameObject);
                    });
            }
        }

        // Phase three waits for the big kaftar to reach the start x, then after 500 ms chains the
        // ShitStart, Shit and ShitEnd animations. The action finalizes when Shit ends, while the
        // big kaftar plays ShitEnd, flies off and is destroyed 10 seconds later.
        if (_cameraBackedToScene && _isShiting && !_isBigShiting && _fatKaftarGameObject != null)
        {
            if (_fatKaftarGameObject.transform.position.x >= _cameraStartPosition.x)
            {
                _isBigShiting = true;

                BigKaftar bigKaftar = _fatKaftarGameObject.GetComponent<BigKaftar>();
                bigKaftar.State = Kaftar.KaftarState.Ridan;

                ServiceLocator.Resolve<IAudioService>().Play(new GameAudioPlayBackInfo()
                {
                    Actor = bigKaftar,
                    AudioData = Random(Info.BigKaftarRidan),
                    GameCategory = Audio.AudioGameCategory.BigKaftarRidan
                });

                ServiceLocator.Resolve<ITimeOutService>().TimeOut(TimeSpan.FromMilliseconds(500)).Then(
                    () =>
                    {
                        bigKaftar.AnimationHelper.PlayAnimation("ShitStart", false).Then(state =>
                        {
                            bigKaftar.AnimationHelper.PlayAnimation("Shit", false).Then(s =>
                            {
                                GameObject shit = ServiceLocator.Resolve<IAssetBundleManager>().ResolveObject<GameObject>("powermode", "KaftarShit");
                                shit.transform.position = _fatKaftarGameObject.transform.position;
                                bigKaftar.KaftarShitGameObject = shit;

                                FinalizePowerAction();

                                ServiceLocator.Resolve<ITimeOutService>().TimeOut(TimeSpan.FromSeconds(10)).Then(
                                    () =>
                                        GameObject.DestroyObject(_fatKaftarGameObject));

                                bigKaftar.AnimationHelper.PlayAnimation("ShitEnd", false).Then(
                                    finishState =>
                                    {
                                        bigKaftar.AnimationHelper.PlayAnimation("fly", true);
                                        bigKaftar.State = Kaftar.KaftarState.EndFlying;
                                    });
                            });
                        });
                    });
            }
        }
    }

    /// <summary>
    /// Places the big kaftar one camera width left of the camera and 3 units higher; the
    /// two-argument Vector3 sets z to 0. Example: camera at (20, 5, -10) with width 10 gives (10,
    /// 8, 0).
    /// </summary>
    private void SpawnBigKaftar()
    {
        _fatKaftarGameObject = ServiceLocator.Resolve<IAssetBundleManager>().ResolveObject<GameObject>("powermode", "FatKaftar");
        var cameraWidh = GameInfo.PlayerController.Camera.Width();
       
        var startPos = GameInfo.PlayerController.Camera.Position - new Vector3(cameraWidh, 0, 0);
        startPos = new Vector3(startPos.x, startPos.y + 3);

        _fatKaftarGameObject.transform.position = startPos;
    }

    #region Unity Method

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

    /// <summary>
    /// Resumes the music paused in BeginPlay before the base cleanup runs.
    /// </summary>
    protected override void EndPlay()
    {
        ServiceLocator.Resolve<IAudioService>().ResumeMusic();

        base.EndPlay();
    }
}
