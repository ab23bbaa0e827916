/*
 * MonoBehaviour that sets up a game level on Start and records its result when OnLevelFinished is
 * called. Start initializes services and applies any purchased post-process effect to the HUD
 * camera. It then configures the main camera, scene-cut spawner and GameInfo, and snapshots the
 * player's score and coin balance. Update waits for the loading screen, loads all asset bundles
 * behind its progress bar, then restores the HUD elements LoadLevel hid and resolves LoadLevel's
 * promise. OnLevelFinished waits a configured delay, computes stats and stars against the
 * snapshots, saves the best result and moves to the finished scene.
 */
using Audio;
using Info;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

public class LevelInfo : MonoBehaviour
{
    public GameInfo GameInfo { get; private set; }
    public SceneCutSpawner SceneCutSpawner { get; private set; }
    public AssetPrefabInfo GameInfoPrefab;
    public int LocationInfoIndex;
    private bool _initialized;
    private float _startupDelayCounter;
    private Dictionary<GameObject, bool> _uiElements = new Dictionary<GameObject, bool>();
    private bool _gameInitialized;
    private GameObject _loaderGameObject;
    private Task.Deferred _deferred;
    private GameObject _hudCamera;
    private int _startupScore;
    private int _startupCoin;
    public bool Finished { get; private set; }

    /// <summary>
    /// Order matters here: services are initialized before anything resolves them, and _hudCamera
    /// must be found before InitializePostProcess adds a component to it.
    /// </summary>
    private void Start()
    {
        ServiceInitializer.Initialize();
        _hudCamera = GameObject.Find("HUDCamera");
        InitializePostProcess();
        InitializeGame();
        ServiceLocator.Resolve<IAudioService>().InitializeMusicSource();
        // Score and coin balance at level start, which OnLevelFinished subtracts to get what this
        // level earned.
        _startupScore = ServiceLocator.Resolve<UserManagement.IUserManagementService>().Score;
        _startupCoin = ServiceLocator.Resolve<IThugStoreService>().Balance;
    }

    /// <summary>
    /// Adds the post-process class named by the active purchasable item to the HUD camera and sets
    /// its fields by reflection. Each parameter value goes through Convert.ChangeType to the
    /// field's declared type, and GetField with only a name finds public fields alone. Nothing
    /// happens when no post-process is active or its Id matches no configured item.
    /// </summary>
    private void InitializePostProcess()
    {
        var postProcessId = ServiceLocator.Resolve<UserProfile.IUserProfileService>().GetActivePostProcessId();
        if (postProcessId.HasValue)
        {
            var purchasableItem= InfoResolver.ThugInfo.PurchasableItemConfig.PostProcessPurchasableItems.FirstOrDefault(item=>item.Id==postProcessId.Value);
            if(purchasableItem!=null)
            {
                var component=_hudCamera.AddComponent(Type.GetType(purchasableItem.PostProcessClass));
                var type=component.GetType();
                foreach(var parameter in purchasableItem.PostProcessParameters)
                {
                    var field=type.GetField(parameter.Name);
                    field.SetValue(component,Convert.ChangeType(parameter.Value,field.FieldType));
                }
            }
        }
    }

    /// <summary>
    /// Records the active state of each HUD child except the camera, hides them all, then loads
    /// LoadingScene additively. The returned promise resolves in Update once assets are loaded.
    /// _uiElements uses Add, so calling this twice on one instance throws for keys already present.
    /// </summary>
    private Task.Promise LoadLevel()
    {
        var hudUIRoot = GameObject.Find("HUD UI Root");
        for (int i = 0; i < hudUIRoot.transform.childCount; i++)
        {
            var child = hudUIRoot.transform.GetChild(i);
            if (child.name != "HUDCamera")
            {
                _uiElements.Add(child.gameObject, child.gameObject.activeSelf);
            }
        }

        foreach (var element in _uiElements)
        {
            element.Key.SetActive(false);
        }

        _deferred = new Task.Deferred();

        SceneManager.LoadScene("LoadingScene", LoadSceneMode.Additive);
        return _deferred.Promise();
    }

    private void InitializeGame()
    {
        var advertisementService = ServiceLocator.Resolve<IAdvertisementService>();
        advertisementService.HideWall();
        ConfigCamera();
        ConfigSceneCutSpawner();
        ConfigGameInfo();
        _gameInitialized = true;
    }

    private void ConfigGameInfo()
    {
        var gameInfoGameObject = ServiceLocator.Resolve<IAssetBundleManager>().ResolveObject<GameObject>(GameInfoPrefab);
        GameInfo = gameInfoGameObject.GetComponent<GameInfo>();
    }

    private void ConfigSceneCutSpawner()
    {
        var sceneCutSpawnerGameObject = new GameObject("SceneCutSpawner");
        SceneCutSpawner = sceneCutSpawnerGameObject.AddComponent<SceneCutSpawner>();
        // Resumes from the last saved scene index unless the saved data is marked Reseted, which
        // OnLevelFinished sets when the level is completed.
        var sceneSavedData = ServiceLocator.Resolve<UserProfile.IUserProfileService>().ResolveSceneSavedData(LevelStartupInfo.Instance.LevelData);
        if (!sceneSavedData.Reseted)
        {
            SceneCutSpawner.SetStartupSceneIndex(sceneSavedData.LastSceneIndex);
        }

    }

    private static void ConfigCamera()
    {
        var camera = GameObject.Find("Main Camera").GetComponent<Camera>();
        var mainCamera = GameObject.Find("Main Camera").GetComponent<MainCamera>();
        mainCamera.Camera = camera;
        // Places the camera at x and y zero while keeping its own z depth.
        mainCamera.Position = new Vector3(0, 0, camera.transform.position.z);
    }

    private void Update()
    {
        // Polls each frame for the loader object from the additive LoadingScene. Once found, the
        // field stays set, so the asset load chain starts only once for it.
        if (_loaderGameObject == null)
        {
            _loaderGameObject = GameObject.Find("LoaderBackGround");
            if (_loaderGameObject != null)
            {
                // Waits 10 ms before the load starts. The progress callback writes each reported
                // value straight into the loader's progress bar.
                ServiceLocator.Resolve<ITimeOutService>().TimeOut(TimeSpan.FromMilliseconds(10)).Then(() =>
                {
                    var progressBar = _loaderGameObject.GetComponent<UIProgressBar>();
                    ServiceLocator.Resolve<IAssetBundleManager>().LoadAllAssets(f => progressBar.value = f).Then(() =>
                    {
                        foreach (var element in _uiElements)
                        {
                            // Only elements that were active before LoadLevel hid them are turned
                            // back on.
                            if (element.Value)
                            {
                                element.Key.SetActive(true);
                            }
                        }
                        GameObject.Find("Loading_MenuHandler").SetActive(false);
                        GameObject.Find("Loading_MainCamera").SetActive(false);
                        GameObject.Find("Loading_UIRoot").SetActive(false);
                        _deferred.Resolve();
                    });
                });
            }
        }

        // After setup, counts elapsed time and latches _initialized on the first touch or left
        // click; nothing here sets it back to false.
        if (_gameInitialized)
        {
            _startupDelayCounter += Time.deltaTime;
            if ((Input.touchCount > 0 || Input.GetMouseButtonDown(0)))
            {
                _initialized = true;
            }
        }
    }


    /// <summary>
    /// Finds the current level's config across all categories, and First throws if its id is
    /// missing. It starts at one star and adds one for each star rule whose damage count and played
    /// time limits are both met. Example: rules (5 hits, 120 s) and (2 hits, 90 s), with 3 hits in
    /// 100 s, pass only the first, giving 2 stars.
    /// </summary>
    private int CalculateStar(int damageCountTaken, float playedTime)
    {
        var gameLevelInfo =
            InfoResolver.ThugInfo.GameLevelConfig.GameLevelCategories.SelectMany(category => category.GameLevelInfos)
                .First(info => info.Id == LevelStartupInfo.Instance.LevelData.GameLevelId);
        var star = 1;
        foreach (var starInfo in gameLevelInfo.StarInfos)
        {
            if (damageCountTaken <= starInfo.DamageCount && playedTime <= starInfo.TotalPlayedTime)
            {
                star++;
            }
        }
        return star;
    }

    public void OnLevelFinished()
    {
        Finished = true;

        // Stores the guard ratio for later, using 0 when MaxGaurd is not positive so there is no
        // division by zero.
        if (GameInfo.PlayerController.Pawn.Cast<BasePawn>().MaxGaurd > 0)
        {
            LevelStartupInfo.Instance.GaurdRatio = GameInfo.PlayerController.Pawn.Cast<BasePawn>().Gaurd /
                                                   GameInfo.PlayerController.Pawn.Cast<BasePawn>().MaxGaurd;
        }
        else
        {
            LevelStartupInfo.Instance.GaurdRatio = 0;
        }

        ServiceLocator.Resolve<IAudioService>().Play(new GameAudioPlayBackInfo()
        {
            Actor = GameInfo,
            AudioData = GameInfo.Random(InfoResolver.ThugInfo.LevelFinishConfig.GameFinishedSound),
            GameCategory = AudioGameCategory.GameFinished
        });
        // Everything below runs after the configured finish delay, not immediately.
        ServiceLocator.Resolve<ITimeOutService>()
            .TimeOut(TimeSpan.FromSeconds(InfoResolver.ThugInfo.LevelFinishConfig.GameFinishedDelay)).Then(() =>
            {
                SceneCutSpawner.PurgeLastCoinScore();
                // Coin and score earned are the current totals minus the values snapshotted in
                // Start.
                var levelFinishStat = new LevelFinishStat()
                {
                    DamageTaken = GameInfo.Cast<BaseGameInfo>().TotalDamageImpactedOnPlayer,
                    TotalDamageCount = GameInfo.Cast<BaseGameInfo>().TotalDamageCountImpactedOnPlayer,
                    PlayedTime = GameInfo.Cast<BaseGameInfo>().TotalPlayedTime,
                    CoinCollected = ServiceLocator.Resolve<IThugStoreService>().Balance - _startupCoin,
                    ScoreCollected = ServiceLocator.Resolve<UserManagement.IUserManagementService>().Score - _startupScore,
                };
                levelFinishStat.Stars = CalculateStar(levelFinishStat.TotalDamageCount, levelFinishStat.PlayedTime);

                var gameSavedData = ServiceLocator.Resolve<ILevelManagementService>().ResolveGameSavedData();

                GameLevelSavedData gameLevelSavedData;
                // The first finish of a level creates and registers its saved entry.
                if (!gameSavedData.GameLevelSavedDatas.TryGetValue(LevelStartupInfo.Instance.LevelData.GameLevelId, out gameLevelSavedData))
                {
                    gameLevelSavedData = new GameLevelSavedData();
                    gameSavedData.GameLevelSavedDatas[LevelStartupInfo.Instance.LevelData.GameLevelId] = gameLevelSavedData;
                }

                gameLevelSavedData.Finished = true;

                if (gameLevelSavedData.LevelFinishStat == null)
                {
                    gameLevelSavedData.LevelFinishStat = new LevelFinishStat();
                }

                // Only a better star count replaces the stored stat, and TotalStars grows by the
                // difference: stored 2 and new 3 adds 1. Equal or fewer stars leave both
                // unchanged, though Finished is still set.
                if (gameLevelSavedData.LevelFinishStat.Stars < levelFinishStat.Stars)
                {
                    gameSavedData.TotalStars += levelFinishStat.Stars - gameLevelSavedData.LevelFinishStat.Stars;
                    gameLevelSavedData.LevelFinishStat = levelFinishStat;
                }

                ServiceLocator.Resolve<ILevelManagementService>().SaveGameSavedData(gameSavedData);
                // Stored on the persistent LevelStartupInfo so the stat survives the scene change.
                LevelStartupInfo.Instance.LevelFinishStat = levelFinishStat;
                ServiceLocator.Resolve<UserProfile.IUserProfileService>().SaveSceneSavedData(
                    LevelStartupInfo.Instance.LevelData, new UserProfile.SceneSavedData() { Reseted = true });
                ServiceLocator.Resolve<ISceneLoader>()
                    .LoadScene("LevelFinishedScene");
            });
    }
}
