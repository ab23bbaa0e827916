/*
 * Builds a side-scrolling level one scene cut at a time. Each cut comes from manual location data,
 * from data matched by index, or from automatic generation. Its enemy and boss rosters are picked
 * by weighted chance until a difficulty budget runs out, and its scenery is random tiles laid end
 * to end along x. Update tracks the player's furthest x, builds the next cut ahead of the camera,
 * swaps cuts once the camera passes the end, and releases enemies in batches bounded by
 * per-movement min and max counts. PawnDied counts kills, rolls drops and raises SceneOver when a
 * cut is cleared; Start must run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Info;
using PowerUp;
using UnityEngine;
using UserProfile;
using Object = UnityEngine.Object;
using Random = System.Random;

/// <summary>
/// Shares mutable state between Update, the spawn pipeline and the death callbacks.
/// _currentSceneCut and _nextSceneCut are swapped in place, so any method that builds a cut
/// temporarily overwrites _currentSceneCut.
/// </summary>
public class SceneCutSpawner : MonoBehaviour
{
    /// <summary>
    /// On the first spawn every scenery layer starts at -40 and fills the 40-unit band up to 0
    /// before the first cut, which starts at 0, so the area left of the start is covered too.
    /// </summary>
    private const float AreaSpawnPreSize = 40f;

    /// <summary>
    /// Pending enemy spawns. PreSpawnEnemy enqueues, and Update dequeues at most one per frame into
    /// InternalSpawnEnemy.
    /// </summary>
    private readonly Queue<EnemySpawnInfo> _enemySpawnInfos = new Queue<EnemySpawnInfo>();
    /// <summary>
    /// Every built cut in build order. SpawnScene disposes and removes the oldest while the count
    /// exceeds MaxRemainingSceneCut; the 1000 only presizes the list.
    /// </summary>
    private readonly List<SceneCut> _sceneCuts = new List<SceneCut>(1000);
    /// <summary>
    /// Used as a set, with each key mapped to itself, holding pawns spawned through SpawnFreeEnemy.
    /// Their deaths are removed here and never touch scene counters or drop rolls.
    /// </summary>
    private readonly Dictionary<BasePawn, BasePawn> _sceneFreePawns = new Dictionary<BasePawn, BasePawn>();

    private AiCharacterInfo[] _aiBossesCharacterSortedInfos;
    private AiCharacterInfo[] _aiCharacterSortedInfos;
    private PickWindow _bossesPickWindow;
    private MainCamera _camera;
    private SceneCut _currentSceneCut;
    private PickWindow _enemiesPickWindow;
    /// <summary>
    /// Furthest x the player pawn has reached. It starts at float.MinValue so the first frame sets
    /// it, and it never decreases, so walking back does not lower the camera-movement index used
    /// for spawning.
    /// </summary>
    private float _lastPawnX = float.MinValue;
    /// <summary>
    /// Top y of each stacked scenery layer. The play-area top positions streams, the stream top
    /// positions sidewalks and trees, and the sidewalk top positions stores, so layers must be
    /// spawned in that order.
    /// </summary>
    private float _lastPlayerAreaTopPosition;
    private float _lastForwardObjTopPosition;
    private float _lastSideWalkTopPosition;
    private float _lastStreamTopPosition;
    private LevelInfo _levelInfo;
    private LocationInfo _locationInfo;
    private SceneCut _nextSceneCut;
    /// <summary>
    /// X of the next tile for each layer. Each layer advances independently by its own tile widths,
    /// and any overshoot past a cut's end carries into the next cut.
    /// </summary>
    private float _playAreaXPosition;
    private PlayerController _playerController;
    private AssetPrefabInfo[] _powerUpTypes;
    /// <summary>
    /// Index of the next cut to build. SpawnScene increments it after building, so while a cut is
    /// current this already points one or more cuts past it.
    /// </summary>
    private int _sceneCutIndex;
    private float _sideWalkBackGroundXPosition;
    /// <summary>
    /// Seconds since the last spawn batch while enemies are alive; a batch goes out at 10.
    /// PawnAttacked raises it to 8, so the next batch comes within about 2 seconds.
    /// </summary>
    private float _spawnDelayTime;
    /// <summary>
    /// Scene enemies currently alive, spawned minus killed. Free enemies are excluded on both
    /// sides.
    /// </summary>
    private int _spawnedAiCharacterCount;
    private float _storeXPosition;
    private float _treeXPosition;
    private float _forwardObjXPosition;
    private float _streamXPosition;
    private ThugInfo _thugInfo;
    private SceneCameraGrid _powerUpGrid;
    private List<Point> _powerUpPoints;
    private PseudoRandom _pseudoRandom;
    private GameLevelInfo _gameLevelInfo;

    public SceneCutSpawner()
    {
        // PowerUps exists from construction, but CoinPacks is only created in Start and stays null
        // before it.
        PowerUps = new List<IPowerUp>();
    }

    public event EventHandler SceneOver;

    public List<IPowerUp> PowerUps { get; private set; }

    public List<CoinPack> CoinPacks { get; private set; }

    public PlayerController PlayerController
    {
        get
        {
            // Caches the found controller. While none exists, each access searches the scene
            // again.
            var playerController = _playerController;
            if (playerController == null) playerController = FindObjectOfType<PlayerController>();
            return _playerController = playerController;
        }
    }

    public int RemainEnemyCount
    {
        get
        {
            if (_currentSceneCut == null) return 0;
            return _currentSceneCut.RemainingEnemy;
        }
    }

    public float MinPlayAreaY { get; private set; }

    public float MaxPlayAreaY { get; private set; }

    public bool IsEnemySpawningActive { get; set; }

    public float SceneCutXSize
    {
        get { return _currentSceneCut.Size; }
    }

    public int CurrentSceneCutIndex
    {
        get
        {
            // One-based position shown to the player. For levels other than LevelBase it counts
            // from EndlessSceneStartIndex, e.g. SceneIndex 12 with EndlessSceneStartIndex 10 gives
            // 3.
            if (_gameLevelInfo != null && _gameLevelInfo.LevelOverideType != LevelOverideType.LevelBase)
            {
                return _currentSceneCut.SceneIndex - _gameLevelInfo.EndlessSceneStartIndex + 1;
            }

            return _currentSceneCut.SceneIndex + 1;
        }
    }

    public AiCharacterInfo[] CurrentScenePossibleAiCharacterInfos
    {
        get
        {
            // Returns an empty array rather than null, so callers can enumerate without a check.
            if (_currentSceneCut == null || _currentSceneCut.PossibleCharacters == null) return new AiCharacterInfo[0];
            return _currentSceneCut.PossibleCharacters;
        }
    }

    /// <summary>
    /// Right end of the playable range. It is set to the end of the first cut in Start and to the
    /// end of the next cut when a cut is cleared.
    /// </summary>
    public float SceneXLimit { get; private set; }

    public int FreeEnemyCount
    {
        get { return _sceneFreePawns.Count; }
    }

    public float StartUpSpawnX
    {
        // Cut start plus half the camera width: the right camera edge when the camera centre sits
        // at the cut start.
        get { return _currentSceneCut.StartPoint + _camera.HalfWidth(); }
    }

    public void PawnDied(BasePawn pawn)
    {
        // Free pawns leave here without a drop roll and without changing RemainingEnemy or the
        // alive count.
        if (_sceneFreePawns.ContainsKey(pawn))
        {
            _sceneFreePawns.Remove(pawn);
            return;
        }

        // Only AI-controlled pawns advance the scene. Any other pawn's death falls through with no
        // effect.
        var aiController = pawn.Controller as AiController;
        if (aiController != null)
        {
            TrySpawnPowerUp(PowerUpSpawnCause.EnemyKilled, pawn);
            _currentSceneCut.RemainingEnemy--;
            _spawnedAiCharacterCount--;
            // The cut is over only when no scene enemy is alive, every movement queue is empty and
            // the last movement's boss list is empty. The boss list is emptied when bosses are
            // spawned, so killing the bosses satisfies this. SceneXLimit then extends to the end
            // of the cut built ahead by SpawnNextSceneCut.
            if (_spawnedAiCharacterCount == 0)
                if (_currentSceneCut.CameraMovements.All(movement => movement.AiCharacterInfos.Count == 0) &&
                    _currentSceneCut.CameraMovements.Last().BossCharacterInfos.Length == 0)
                {
                    SceneXLimit = _nextSceneCut.StartPoint + _nextSceneCut.Size;
                    OnSceneOver();
                }
        }
    }

    public void PawnAttacked(BasePawn pawn)
    {
        // Only raises the timer, never lowers it, so hitting an AI pawn shortens the wait for the
        // next batch without ever lengthening it.
        if (pawn.Controller is AiController && _spawnDelayTime < 8f) _spawnDelayTime = 8f;
    }

    public void PickPowerUp(IPowerUp powerUp)
    {
        // The power-up must be a MonoBehaviour, or the cast throws; it is removed from the public
        // list and its GameObject destroyed.
        PowerUps.Remove(powerUp);
        Destroy(((MonoBehaviour) powerUp).gameObject);
    }

    public SceneCameraGrid GetSceneCameraGrid(int rowCount, int columnCount)
    {
        return new SceneCameraGrid(rowCount, columnCount, this);
    }

    public void SpawnFreeEnemy(AiCharacterInfo aiCharacterInfo, bool right)
    {
        // Goes through the same queue as scene enemies, but flagged free so its death is not
        // tracked.
        PreSpawnEnemy(aiCharacterInfo, right, true);
    }

    public void ClearEnemySpawnCache()
    {
        // Drops only spawns that have not started loading. Prefabs already loaded and waiting in
        // _enemySpawnPowerActionCheck still instantiate.
        _enemySpawnInfos.Clear();
    }
    
    public void SetStartupSceneIndex(int sceneIndex)
    {
        // A positive debug StartScene overrides the argument. Either way, only the next cut built
        // is affected.
        if (InfoResolver.ThugInfo.Debug.StartScene > 0)
        {
            _sceneCutIndex = InfoResolver.ThugInfo.Debug.StartScene;
        }
        else
            _sceneCutIndex = sceneIndex;
    }

    private void Start()
    {
        // The power-up grid and its point list must exist before the first TrySpawnPowerUp at the
        // end of Start.
        _pseudoRandom = new PseudoRandom();
        _powerUpGrid = new SceneCameraGrid(4, 6, this);
        _powerUpPoints = new List<Point>();
        CoinPacks = new List<CoinPack>();
        // Fills all 24 cells of the 4x6 grid row by row, as Point(column, row).
        for (var j = 0; j < _powerUpGrid.Row; j++)
        for (var i = 0; i < _powerUpGrid.Column; i++)
            _powerUpPoints.Add(new Point(i, j));
        _camera = GameObject.Find("Main Camera").GetComponent<MainCamera>();
        var gameInfoObj = Helper.FindGameObject(gameObject, "GameInfo");
        _levelInfo = FindObjectOfType<LevelInfo>();
        var gameInfo = _levelInfo.GameInfo;
        _thugInfo = InfoResolver.ThugInfo;
        // Characters are indexed before anything looks them up by code.
        _thugInfo.IndexCharacters();
        // First throws if no configured level matches the startup level id.
        _gameLevelInfo =
            _thugInfo.GameLevelConfig.GameLevelCategories.SelectMany(category => category.GameLevelInfos)
                .First(info => info.Id == LevelStartupInfo.Instance.LevelData.GameLevelId);
        // Uses assets=false, so a location with only an asset override keeps its own gameplay
        // data; only an All override replaces it here.
        _locationInfo = GetOverrideLocationInfo(_gameLevelInfo.LocationInfo, false);
        // Precedence, last wins: endless start index, then the saved last index if the save was
        // not reset, then a positive debug start scene.
        _sceneCutIndex = _gameLevelInfo.EndlessSceneStartIndex;
        SceneSavedData savedData = ServiceLocator.Resolve<IUserProfileService>().ResolveSceneSavedData(LevelStartupInfo.Instance.LevelData);
        if (!savedData.Reseted)
        {
            _sceneCutIndex = savedData.LastSceneIndex;
        }
        if (_thugInfo.Debug.StartScene > 0)
        {
            _sceneCutIndex = _thugInfo.Debug.StartScene;
        }
        InitializePowerUps();
        InitializeAiCharacter();
        // Pick windows span the difficulty-sorted rosters across the location's cut count, falling
        // back to 89 when that count is zero.
        _enemiesPickWindow = new PickWindow(_aiCharacterSortedInfos, _thugInfo.EnemiesSpawn,
            _locationInfo.SceneCutCount == 0 ? 89 : _locationInfo.SceneCutCount);
        _bossesPickWindow = new PickWindow(_aiBossesCharacterSortedInfos, _thugInfo.BossesSpawn,
            _locationInfo.SceneCutCount == 0 ? 89 : _locationInfo.SceneCutCount);
        // The first build also lays the -40..0 scenery band. SceneXLimit is then set to that cut's
        // end, and a scene power-up roll runs.
        SpawnScene(true);
        SceneXLimit = _currentSceneCut.StartPoint + _currentSceneCut.Size;
        TrySpawnPowerUp(PowerUpSpawnCause.SceneCutSpawn, null);
    }

    private int ResolveMaxEnemyCount(int count)
    {
        // A configured count of zero means 8. ResolveMinEnemyCount uses the same fallback.
        return count == 0 ? 8 : count;
    }

    private int ResolveMinEnemyCount(int count)
    {
        return count == 0 ? 8 : count;
    }

    /// <summary>
    /// Instantiations deferred until a frame with no power action running. The whole list then runs
    /// and is cleared.
    /// </summary>
    private readonly List<Action> _enemySpawnPowerActionCheck = new List<System.Action>();

    private void Update()
    {
        // Spawns loaded during a power action wait here and appear together once it ends.
        if (!_levelInfo.GameInfo.Cast<BaseGameInfo>().IsPowerActionStarted && _enemySpawnPowerActionCheck.Count > 0)
        {
            foreach (var action in _enemySpawnPowerActionCheck)
            {
                action.Invoke();
            }
            _enemySpawnPowerActionCheck.Clear();
        }
        // Records only forward progress of the player pawn.
        if (PlayerController != null && PlayerController.Pawn != null)
            if (PlayerController.Pawn.transform.position.x > _lastPawnX)
                _lastPawnX = PlayerController.Pawn.transform.position.x;
        // One queued spawn per frame starts its asynchronous load.
        if (_enemySpawnInfos.Count > 0)
            InternalSpawnEnemy(_enemySpawnInfos.Dequeue());
        // Once the right camera edge passes into the last camera-movement slice of the current
        // cut, the following cut is built ahead of time so scenery exists before it scrolls into
        // view. Example: a cut starting at 100 of size 120 with 4 movements triggers once the right
        // edge passes 190 (100 + 120 / 4 * 3).
        if (_camera.Position.x + _camera.HalfWidth() > _currentSceneCut.StartPoint +
            _currentSceneCut.Size / _currentSceneCut.CameraMovements.Length *
            (_currentSceneCut.CameraMovements.Length - 1))
            if (!_currentSceneCut.NextSceneCutGenerated)
                SpawnNextSceneCut();

        // Once the camera centre passes the current cut's end, the cut built ahead becomes
        // current. A scene power-up roll follows, then the living player pawn and the HUD are
        // notified.
        if (_currentSceneCut.StartPoint + _currentSceneCut.Size < _camera.Position.x)
        {
            _currentSceneCut = _nextSceneCut;
            _nextSceneCut = null;
            TrySpawnPowerUp(PowerUpSpawnCause.SceneCutSpawn,null);
            if (_levelInfo.GameInfo.PlayerController.Pawn.Health > 0f)
            {
                _levelInfo.GameInfo.PlayerController.Pawn.Cast<PlayerPawn>().SceneChanged();
            }
            if (_levelInfo.GameInfo.PlayerController != null &&
                _levelInfo.GameInfo.PlayerController.HUD != null)
            {
                _levelInfo.GameInfo.PlayerController.HUD.Cast<BaseHUD>().OnSceneChanged();
            }

        }

        // Everything below, the enemy spawning, waits until the player controller has spawned.
        if (_levelInfo.GameInfo == null || !_levelInfo.GameInfo.PlayerControllerSpawned) return;

        // Maps the furthest x to a movement slice, clamped to the last one. Example: start 100,
        // size 120, 4 movements give 30-unit slices; x 175 gives (75 / 30) = 2.5, truncated to 2.
        var cameraMovementIndex = (int) ((_lastPawnX - _currentSceneCut.StartPoint) /
                                         (_currentSceneCut.Size / _currentSceneCut.CameraMovements.Length));
        if (cameraMovementIndex >= _currentSceneCut.CameraMovements.Length)
            cameraMovementIndex = _currentSceneCut.CameraMovements.Length - 1;

        if (PlayerController != null && PlayerController.Pawn != null)
        {
            var basePawn = (BasePawn) PlayerController.Pawn;
            // No spawning and no timer progress while the player pawn is in its power-mode state.
            if (basePawn.GetCurrentState() == basePawn.PoweModeState) return;
        }

        Action spawner = () =>
        {
            // IsEnemySpawningActive defaults to false, so nothing spawns until it is set, and
            // OnSceneOver clears it after the final scene.
            if (!IsEnemySpawningActive)
                return;
            // In a boss scene, bosses come only after every regular queue is empty and
            // RemainingEnemy equals the boss count, meaning every regular enemy is dead. Until
            // then, with queues empty, this returns without spawning.
            if (_currentSceneCut.IsBossScene)
            {
                if (!_currentSceneCut.CameraMovements.SelectMany(movement => movement.AiCharacterInfos).Any())
                {
                    if (_currentSceneCut.CameraMovements.Last().BossCharacterInfos.Length > 0 &&
                        _currentSceneCut.RemainingEnemy == _currentSceneCut.CameraMovements.Last().BossCharacterInfos.Length)
                    {
                        for (int i = 0;
                            i < _currentSceneCut.CameraMovements.Last().BossCharacterInfos.Length;
                            i++)
                        {
                            SpawnEnemy(_currentSceneCut.CameraMovements.Last().BossCharacterInfos[i]);
                            _spawnedAiCharacterCount++;
                        }
                        // Emptying the list stops the bosses spawning twice and lets PawnDied's
                        // end-of-cut test pass.
                        _currentSceneCut.CameraMovements.Last().BossCharacterInfos = new AiCharacterInfo[0];
                    }
                    return;
                }
            }

            // Batch size is the smaller of the enemies still queued up to this slice and the slice
            // minimum, trimmed so alive plus batch stays within the maximum. Example: 5 queued,
            // min 3, max 8, 6 alive gives 3, trimmed to 2. Above the maximum the result is
            // negative and no spawn happens.
            var maxEnemy = _currentSceneCut.CameraMovements.Take(cameraMovementIndex + 1).Sum(movement => movement.AiCharacterInfos.Count);
            var spawnCount = Math.Min(maxEnemy,ResolveMinEnemyCount(_currentSceneCut.CameraMovements[cameraMovementIndex].Info.MinEnemyCount));
            if (spawnCount + _spawnedAiCharacterCount > ResolveMaxEnemyCount(_currentSceneCut.CameraMovements[cameraMovementIndex].Info.MaxEnemyCount))
            {
                spawnCount = ResolveMaxEnemyCount(_currentSceneCut.CameraMovements[cameraMovementIndex].Info.MaxEnemyCount) - _spawnedAiCharacterCount;
            }
            // Each spawn takes the head of the earliest movement, up to the current slice, that
            // still has enemies, so earlier slices empty first.
            for (var i = 0; i < spawnCount; i++)
            {
                for (var movementIndex = 0; movementIndex < cameraMovementIndex + 1; movementIndex++)
                    if (_currentSceneCut.CameraMovements[movementIndex].AiCharacterInfos.Count > 0)
                    {
                        SpawnEnemy(_currentSceneCut.CameraMovements[movementIndex].AiCharacterInfos[0]);
                        _spawnedAiCharacterCount++;
                        _currentSceneCut.CameraMovements[movementIndex].AiCharacterInfos.RemoveAt(0);
                        break;
                    }
            }
        };
        // With none alive, a batch is tried every frame and the timer resets. Otherwise batches
        // come every 10 seconds.
        if (_spawnedAiCharacterCount == 0)
        {
            spawner();
            _spawnDelayTime = 0f;
        }
        else
        {
            _spawnDelayTime += Time.deltaTime;
            if (_spawnDelayTime >= 10f)
            {
                spawner();
                _spawnDelayTime = 0f;
            }
        }
    }


    private void SpawnNextSceneCut()
    {
        // Set first so each cut builds its successor only once.
        _currentSceneCut.NextSceneCutGenerated = true;
        var lastScene = _currentSceneCut;
        // SpawnScene writes into _currentSceneCut and reads its end as the new start, so the new
        // cut lands right after the current one. It is then moved into _nextSceneCut and the
        // current cut restored.
        SpawnScene(false);
        _nextSceneCut = _currentSceneCut;
        _currentSceneCut = lastScene;
    }

    private void SpawnEnemy(AiCharacterInfo aiCharacterInfo)
    {
        // Picks the left or right side with a coin flip.
        PreSpawnEnemy(aiCharacterInfo, UnityEngine.Random.value > 0.5, false);
    }

    private void PreSpawnEnemy(AiCharacterInfo aiCharacterInfo, bool right, bool freeEnemy)
    {
        float xSpawnPosition;
        // Spawns 2 units beyond the chosen camera edge, and bosses always on the right. Example:
        // camera x 50, half width 10 gives 62 on the right or 38 on the left.
        if (right || aiCharacterInfo.CharacterType == AiCharacterType.Boss)
            xSpawnPosition = _camera.Position.x + _camera.HalfWidth() + 2f;
        else
            xSpawnPosition = _camera.Position.x - _camera.HalfWidth() - 2f;
        var areaSize = MaxPlayAreaY - MinPlayAreaY;
        // Stored as an offset within the play-area height, and added to MinPlayAreaY only at
        // instantiation.
        var yRand = UnityEngine.Random.Range(0f, areaSize);
        _enemySpawnInfos.Enqueue(new EnemySpawnInfo
        {
            AiCharacterInfo = aiCharacterInfo,
            XSpawnPosition = xSpawnPosition,
            YRand = yRand,
            Free = freeEnemy
        });
    }

    private void InternalSpawnEnemy(EnemySpawnInfo spawnInfo)
    {
        // The prefab loads asynchronously. On completion the instantiation is deferred to Update
        // so it never happens during a power action.
        ServiceLocator.Resolve<IAssetBundleManager>().ResolveObjectAsync<GameObject>(spawnInfo.AiCharacterInfo.Character)
            .Then(character =>
            {
                _enemySpawnPowerActionCheck.Add(() =>
                {
                    character = Instantiate(character);
                    // z is set to the same value as y, so depth follows vertical position.
                    character.transform.position = new Vector3(spawnInfo.XSpawnPosition,
                        spawnInfo.YRand + MinPlayAreaY, spawnInfo.YRand + MinPlayAreaY);
                    // The controller is created and attached to the pawn before the object is
                    // activated.
                    Controller.CreateControllerAndPosse(spawnInfo.AiCharacterInfo.ControllerClassName,
                        character.GetComponent<Pawn>());
                    var basePawn = character.GetComponentInChildren<BasePawn>();
                    if (spawnInfo.Free) _sceneFreePawns[basePawn] = basePawn;
                    // Enemies appear off screen, and AlwaysAnimate keeps them animating before
                    // they become visible.
                    character.GetComponentInChildren<Animation>().cullingType = AnimationCullingType.AlwaysAnimate;
                    character.SetActive(true);
                    basePawn.CharacterInfo = spawnInfo.AiCharacterInfo;
                    basePawn.FaceOnVelocity = false;
                });

            });
    }

    public static float CalculateDifficultyRatio(int index, LocationInfo locationInfo)
    {
        // Linear in the index, plus a sine term once index exceeds IgnoreUntil. Example: XRatio
        // 0.5, InitializeX 2, IgnoreUntil 3, SingElementRatio 0.125, SignRatio 1: index 2 gives 3;
        // index 4 gives 2 + 2 + sin(pi/2) = 5.
        return (float)(index * locationInfo.DifficultyRatioParameters.XRatio +
               locationInfo.DifficultyRatioParameters.InitializeX +
               (locationInfo.DifficultyRatioParameters.IgnoreUntil >= index
                   ? 0d
                   : Math.Sin(Math.PI * index * locationInfo.DifficultyRatioParameters.SingElementRatio) * locationInfo.DifficultyRatioParameters.SignRatio));
    }

    private SceneCutInfo GenerateAutomaticSceneCutInfo(int index)
    {
        // Fallback when a location defines no cut: formula difficulty, 3 to 8 enemies per movement
        // and no movements, so CalculateNextSceneCut fills them from PickEnemies.
        return new SceneCutInfo
        {
            DifficultyRatio = CalculateDifficultyRatio(index, _locationInfo),
            MaxEnemyCountInCameraMovement = 8,
            MinEnemyCountInCameraMovement = 3,
            CameraMovementInfos = new CameraMovementInfo[0],
        };
    }

    private int GetWindowSize(int sceneIndex)
    {
        // How many of the highest-chance candidates PickEnemies keeps: 2 up to index 5, 3 up to
        // 10, 4 up to 25, 5 up to 50, then 6.
        if (sceneIndex <= 5)
        {
            return 2;
        }
        if (sceneIndex <= 10)
        {
            return 3;
        }
        if (sceneIndex <= 25)
        {
            return 4;
        }
        if (sceneIndex <= 50)
        {
            return 5;
        }
        return 6;
    }

    private AiCharacterInfo[] PickEnemies(int sceneIndex, SceneCut sceneCut)
    {
        var result = new List<AiCharacterInfo>();
        var sceneCutCount = _locationInfo.SceneCutCount == 0 ? 89 : _locationInfo.SceneCutCount;
        var windowSize = _locationInfo.PickWindowSize == 0 ? 1 : _locationInfo.PickWindowSize;


        var enemies = _enemiesPickWindow.GetEnemies(sceneIndex);

        // Only the top candidates by chance remain for the weighted rolls.
        enemies = enemies.OrderByDescending(chance => chance.Chance).Take(GetWindowSize(sceneIndex)).ToArray();


        // Weights are chance times 1000, truncated. Example: chances 0.5 and 0.3 give 500 and 300,
        // so a roll of 620 below 800 skips the first (sum 500) and picks the second.
        var maximunChance = enemies.Sum(chance => (int) (chance.Chance * 1000));
        var random = new Random();
        var ratio = sceneCut.Info.DifficultyRatio;
        // Each pick subtracts its difficulty from the cut's budget until the budget reaches zero
        // or below. Example: budget 3 with picks of 1, 1.5 and 0.8 gives three enemies (3, 2, 0.5,
        // -0.3).
        while (ratio > 0f)
        {
            var roll = random.Next(maximunChance);
            var sum = 0;

            var index = 0;
            for (var i = 0; i < enemies.Length; i++)
            {
                if (roll < sum + (int) (enemies[i].Chance * 1000))
                {
                    index = i;
                    break;
                }
                sum += (int) (enemies[i].Chance * 1000);
            }
            var info = enemies[index].CharacterInfo;
            result.Add(info);
            ratio -= info.DifficultyRatio;
        }


        var disableBossSpawn = _thugInfo.Debug != null && _thugInfo.Debug.DisableBossSpawn;
        // A boss joins every fourth cut (indices 3, 7, 11...) unless debug disables it or no
        // bosses exist. It uses the same weighted roll over the boss window, without top-N
        // trimming.
        if (!disableBossSpawn &&
            sceneIndex % 4 == 3 && _aiBossesCharacterSortedInfos.Length > 0)
        {
            var bossEnemies = _bossesPickWindow.GetEnemies(sceneIndex);

            var bossMaximumChance = bossEnemies.Sum(chance => (int) (chance.Chance * 1000));
            var bossRandom = random.Next(bossMaximumChance);
            var bossSum = 0;

            var bossIndex = 0;
            for (var i = 0; i < bossEnemies.Length; i++)
            {
                if (bossRandom < bossSum + (int) (bossEnemies[i].Chance * 1000))
                {
                    bossIndex = i;
                    break;
                }
                bossSum += (int) (bossEnemies[i].Chance * 1000);
            }
            result.Add(bossEnemies[bossIndex].CharacterInfo);
        }
        return result.ToArray();
    }

    private void SpawnScene(bool firstSpawn)
    {
        // Data first, because scenery reads the new cut's start and size.
        CalculateNextSceneCut();
        SpawnSceneVisual(firstSpawn);
        // The index advances only after building, so the build uses the index the cut is numbered
        // by.
        _sceneCutIndex++;
        _sceneCuts.Add(_currentSceneCut);
        // Keeps at most MaxRemainingSceneCut cuts alive, disposing the oldest first.
        while (_sceneCuts.Count > _thugInfo.MaxRemainingSceneCut)
        {
            _sceneCuts[0].Dispose();
            _sceneCuts.RemoveAt(0);
        }
    }

    private void CalculateNextSceneCut()
    {
        // A debug character code replaces everything with a one-movement cut of exactly those
        // characters at index 0 and x 0.
        if (_thugInfo.Debug != null && !string.IsNullOrEmpty(_thugInfo.Debug.DebugCharacterCode))
        {
            var debugSceneCutInfo = GenerateAutomaticSceneCutInfo(0);
            debugSceneCutInfo.CameraMovementInfos = new[]
            {
                new CameraMovementInfo
                {
                    EnemySpawnInfos = _thugInfo.Debug.DebugCharacterCode,
                    MaxEnemyCount = 1,
                    MinEnemyCount = 1
                }
            };
            _currentSceneCut = new SceneCut(_camera, debugSceneCutInfo, 0, 0f);
            _currentSceneCut.CameraMovements = new[]
            {
                new CameraMovement(debugSceneCutInfo.CameraMovementInfos[0], _thugInfo)
            };
        }
        else
        {
            SceneCutInfo sceneCutInfo = null;

            // Manual locations index SceneCutInfos by array position, and others match on the
            // Index field. Either falls back to a generated cut.
            if (_locationInfo.DefinitionType == DefinitionType.Manual)
            {
                if (_sceneCutIndex < _locationInfo.SceneCutInfos.Length)
                {
                    sceneCutInfo = _locationInfo.SceneCutInfos[_sceneCutIndex];
                }
            }
            else
            {
                sceneCutInfo =
                    _locationInfo.SceneCutInfos.FirstOrDefault(info => info.Index == _sceneCutIndex);
            }
            if (sceneCutInfo == null) sceneCutInfo = GenerateAutomaticSceneCutInfo(_sceneCutIndex);
            var startPoint = 0f;
            // Cuts are laid end to end; the first starts at 0.
            if (_currentSceneCut != null) startPoint = _currentSceneCut.StartPoint + _currentSceneCut.Size;
            _currentSceneCut = new SceneCut(_camera, sceneCutInfo, _sceneCutIndex, startPoint);
            // Only cuts whose info supplies no movements get picked rosters, with bosses and
            // regulars separated.
            if (_currentSceneCut.CameraMovements == null || _currentSceneCut.CameraMovements.Length == 0)
            {
                var characters = PickEnemies(_sceneCutIndex, _currentSceneCut);
                var bossCharacter = characters.Where(info => info.CharacterType == AiCharacterType.Boss).ToArray();
                characters = characters.Where(info => info.CharacterType == AiCharacterType.Enemy).ToArray();
                // Custom spawn entries are matched one-based, by SceneIndex - 1. First throws for
                // an unknown code. Boss replaces the bosses, Enemy replaces the regulars, and Both
                // puts every listed code into the boss list, leaving regulars as picked.
                var customSpawnInfo =
                    _locationInfo.CustomSpawnInfos.FirstOrDefault(
                        info => info.SceneIndex - 1 == _sceneCutIndex);
                if (customSpawnInfo != null)
                {
                    switch (customSpawnInfo.SpawnType)
                    {
                        case CustomSpawnType.Boss:
                            bossCharacter = customSpawnInfo.SpawnConfig.Split(';')
                                .Where(s => !string.IsNullOrEmpty(s))
                                .Select(s => _thugInfo.AiCharacterInfo.First(info => info.Code == s))
                                .Where(info => info.CharacterType == AiCharacterType.Boss).ToArray();
                            break;

                        case CustomSpawnType.Enemy:
                            characters = customSpawnInfo.SpawnConfig.Split(';')
                                .Where(s => !string.IsNullOrEmpty(s))
                                .Select(s => _thugInfo.AiCharacterInfo.First(info => info.Code == s))
                                .Where(info => info.CharacterType == AiCharacterType.Enemy).ToArray();
                            break;

                        case CustomSpawnType.Both:
                            bossCharacter = customSpawnInfo.SpawnConfig.Split(';')
                                .Where(s => !string.IsNullOrEmpty(s))
                                .Select(s => _thugInfo.AiCharacterInfo.First(info => info.Code == s)).ToArray();
                            break;

                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }
                // Records the regular roster before it is split into movements.
                _currentSceneCut.PossibleCharacters = characters;
                // Movement count is the number of full groups of the per-movement maximum, plus
                // one for any remainder, plus one more when the remainder is at least half the
                // maximum, with a minimum of 1. Example: 20 characters, max 8 gives 2 + 1 + 1 = 4
                // movements holding 8, 8, 4 and 0.
                var cameraMovementCount = characters.Length / ResolveMaxEnemyCount(sceneCutInfo.MaxEnemyCountInCameraMovement);
                if (characters.Length % ResolveMaxEnemyCount(sceneCutInfo.MaxEnemyCountInCameraMovement) > 0)
                {
                    cameraMovementCount++;
                }
                if (characters.Length % ResolveMaxEnemyCount(sceneCutInfo.MaxEnemyCountInCameraMovement) >= ResolveMaxEnemyCount(sceneCutInfo.MaxEnemyCountInCameraMovement) / 2)
                {
                    cameraMovementCount++;
                }
                if (cameraMovementCount == 0)
                {
                    cameraMovementCount = 1;
                }
                _currentSceneCut.CameraMovements = new CameraMovement[cameraMovementCount];
                for (var i = 0; i < cameraMovementCount; i++)
                {
                    // Codes are joined as a semicolon-terminated string, the same form SpawnConfig
                    // uses.
                    var enemyCodes = string.Empty;
                    for (var j = 0; j < ResolveMaxEnemyCount(sceneCutInfo.MaxEnemyCountInCameraMovement); j++)
                    {
                        var index = i * ResolveMaxEnemyCount(sceneCutInfo.MaxEnemyCountInCameraMovement) + j;
                        if (index >= characters.Length) break;
                        enemyCodes += characters[index].Code;
                        enemyCodes += ";";
                    }
                    var cameraMovementInfo = new CameraMovementInfo
                    {
                        MaxEnemyCount = sceneCutInfo.MaxEnemyCountInCameraMovement,
                        MinEnemyCount = sceneCutInfo.MinEnemyCountInCameraMovement,
                        EnemySpawnInfos = enemyCodes
                    };
                    _currentSceneCut.CameraMovements[i] = new CameraMovement(cameraMovementInfo, _thugInfo);
                }
                // Bosses belong to the last movement only, which the boss logic in Update and
                // PawnDied relies on.
                _currentSceneCut.CameraMovements.Last().BossCharacterInfos = bossCharacter;
            }
        }
        // Runs for every path. RemainingEnemy is queued regulars plus bosses, and PawnDied
        // decrements it.
        _currentSceneCut.IsBossScene = _currentSceneCut.CameraMovements.Last().BossCharacterInfos.Length > 0;
        _currentSceneCut.RemainingEnemy = _currentSceneCut.CameraMovements
            .SelectMany(movement => movement.AiCharacterInfos).Count() + _currentSceneCut.CameraMovements.Last().BossCharacterInfos.Length;
    }

    private void SpawnSceneVisual(bool firstSpawn)
    {
        // The first build resets every layer cursor and fills the -40..0 band with no owning cut,
        // so those tiles are never disposed with a cut.
        if (firstSpawn)
        {
            _sideWalkBackGroundXPosition = -AreaSpawnPreSize;
            _streamXPosition = -AreaSpawnPreSize;
            _playAreaXPosition = -AreaSpawnPreSize;
            _storeXPosition = -AreaSpawnPreSize;
            _treeXPosition = -AreaSpawnPreSize;
            _forwardObjXPosition = -AreaSpawnPreSize;
            SpawnPlayerArea(null, -AreaSpawnPreSize, AreaSpawnPreSize);
            SpawnStreams(null, -AreaSpawnPreSize, AreaSpawnPreSize);
            SpawnSideWalkBackGrounds(null, -AreaSpawnPreSize, AreaSpawnPreSize);
            SpawnStores(null, -AreaSpawnPreSize, AreaSpawnPreSize);
            SpawnTrees(null, -AreaSpawnPreSize, AreaSpawnPreSize);
            SpawnForwardObj(null, -AreaSpawnPreSize, AreaSpawnPreSize);
        }

        // Order matters: each layer reads the top y set by the layer before it.
        SpawnPlayerArea(_currentSceneCut, _currentSceneCut.StartPoint, _currentSceneCut.Size);
        SpawnStreams(_currentSceneCut, _currentSceneCut.StartPoint, _currentSceneCut.Size);
        SpawnSideWalkBackGrounds(_currentSceneCut, _currentSceneCut.StartPoint, _currentSceneCut.Size);
        SpawnStores(_currentSceneCut, _currentSceneCut.StartPoint, _currentSceneCut.Size);
        SpawnTrees(_currentSceneCut, _currentSceneCut.StartPoint, _currentSceneCut.Size);
        SpawnForwardObj(_currentSceneCut, _currentSceneCut.StartPoint, _currentSceneCut.Size);
    }

    private Renderer ResolveTransformRenderer(Transform transform)
    {
        // Depth-first search returning the first renderer on the object or any descendant, or null
        // if there is none.
        var renderer = transform.gameObject.GetComponent<Renderer>();
        if (renderer != null) return renderer;
        for (var i = 0; i < transform.childCount; i++)
        {
            var childRenderer = ResolveTransformRenderer(transform.GetChild(i));
            if (childRenderer != null) return childRenderer;
        }
        return null;
    }

    private Vector2 ResolveSpawnableAssetSize(SpawnableAsset spawnableAsset, GameObject instance)
    {
        // Configured width and height win, and a zero falls back to renderer bounds per axis. If
        // still zero, it throws.
        var result = new Vector2(spawnableAsset.Width, spawnableAsset.Height);
        var renderer = ResolveTransformRenderer(instance.transform);
        if (result.x == 0 && renderer != null)
            result.x = renderer.bounds.size.x;

        if (result.x == 0f)
            throw new Exception("Asset width can not be resolved.");

        if (result.y == 0 && renderer != null)
            result.y = renderer.bounds.size.y;

        if (result.y == 0f)
            throw new Exception("Asset Height can not be resolved.");
        return result;
    }

    private LocationInfo GetOverrideLocationInfo(LocationInfo locationInfo,bool assets = true)
    {
        // Asset overrides redirect only when assets is true, which the scenery methods use by
        // default; All always redirects. The index points into ThugInfo.LocationInfos.
        switch (locationInfo.OverrideType)
        {
            case LocationOverrideType.None:
                return locationInfo;
            case LocationOverrideType.Asset:
                return assets ? InfoResolver.ThugInfo.LocationInfos[locationInfo.OverrideLocationIndex] : locationInfo;
            case LocationOverrideType.All:
                return InfoResolver.ThugInfo.LocationInfos[locationInfo.OverrideLocationIndex];
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    private void SpawnSideWalkBackGrounds(SceneCut sceneCut, float startPoint, float sz)
    {
        // Sidewalk tiles sit on the stream top. Tiles are placed until the cursor reaches the
        // range end, so the last may overhang. Example: cursor 0, end 120, width 50 puts centres
        // at 25, 75 and 125, leaving the cursor at 150.
        if (GetOverrideLocationInfo(_locationInfo).SideWalkBackGrounds != null &&
            GetOverrideLocationInfo(_locationInfo).SideWalkBackGrounds.Length > 0)
        {
            var rand = new Random();
            while (_sideWalkBackGroundXPosition < startPoint + sz)
            {
                var spawnable = GetOverrideLocationInfo(_locationInfo).SideWalkBackGrounds[
                    rand.Next(GetOverrideLocationInfo(_locationInfo).SideWalkBackGrounds.Length)];
                var backGround =
                    ServiceLocator.Resolve<IAssetBundleManager>()
                        .ResolveObject<GameObject>(spawnable.AssetPrefabInfo);
                if (sceneCut != null) sceneCut.AddSceneCutElement(backGround);
                var size = ResolveSpawnableAssetSize(spawnable, backGround);
                // The sidewalk top is measured from the stream top, so stores stack above it.
                _lastSideWalkTopPosition = _lastStreamTopPosition + size.y;
                backGround.transform.position =
                    new Vector3(_sideWalkBackGroundXPosition + size.x / 2f, _lastStreamTopPosition + size.y / 2f, 500f);
                _sideWalkBackGroundXPosition += size.x;
            }
        }
    }

    private void SpawnStreams(SceneCut sceneCut, float startPoint, float sz)
    {
        // Streams sit on the play-area top and record their own top for the layers above.
        if (GetOverrideLocationInfo(_locationInfo).Streams != null &&
            GetOverrideLocationInfo(_locationInfo).Streams.Length > 0)
        {
            var rand = new Random();
            while (_streamXPosition < startPoint + sz)
            {
                var spawnable =
                    GetOverrideLocationInfo(_locationInfo).Streams[rand.Next(GetOverrideLocationInfo(_locationInfo).Streams.Length)];
                var stream = ServiceLocator.Resolve<IAssetBundleManager>()
                    .ResolveObject<GameObject>(spawnable.AssetPrefabInfo);
                if (sceneCut != null) sceneCut.AddSceneCutElement(stream);
                var size = ResolveSpawnableAssetSize(spawnable, stream);
                _lastStreamTopPosition = _lastPlayerAreaTopPosition + size.y;
                stream.transform.position =
                    new Vector3(_streamXPosition + size.x / 2f, _lastPlayerAreaTopPosition + size.y / 2f, 500f);
                _streamXPosition += size.x;
            }
        }
    }

    private void SpawnPlayerArea(SceneCut sceneCut, float startPoint, float sz)
    {
        // Play-area tiles sit on the camera's bottom edge. Their height defines the enemy y range,
        // and the last tile placed sets it.
        if (GetOverrideLocationInfo(_locationInfo).PlayAreaBackGround != null &&
            GetOverrideLocationInfo(_locationInfo).PlayAreaBackGround.Length > 0)
        {
            var rand = new Random();
            while (_playAreaXPosition < startPoint + sz)
            {
                var spawnable = GetOverrideLocationInfo(_locationInfo).PlayAreaBackGround[
                    rand.Next(GetOverrideLocationInfo(_locationInfo).PlayAreaBackGround.Length)];
                var playArea = ServiceLocator.Resolve<IAssetBundleManager>()
                    .ResolveObject<GameObject>(spawnable.AssetPrefabInfo);
                if (sceneCut != null) sceneCut.AddSceneCutElement(playArea);
                var size = ResolveSpawnableAssetSize(spawnable, playArea);
                _lastPlayerAreaTopPosition = -_camera.HalfHeight() + size.y;
                MinPlayAreaY = -_camera.HalfHeight();
                MaxPlayAreaY = MinPlayAreaY + size.y;
                playArea.transform.position =
                    new Vector3(_playAreaXPosition + size.x / 2f, -_camera.HalfHeight() + size.y / 2f, 500f);
                _playAreaXPosition += size.x;
            }
        }
    }

    private void SpawnStores(SceneCut sceneCut, float startPoint, float sz)
    {
        // Stores stack on the sidewalk top.
        if (GetOverrideLocationInfo(_locationInfo).Stores != null &&
            GetOverrideLocationInfo(_locationInfo).Stores.Length > 0)
        {
            var rand = new Random();
            while (_storeXPosition < startPoint + sz)
            {
                var spawnable =
                    GetOverrideLocationInfo(_locationInfo).Stores[rand.Next(GetOverrideLocationInfo(_locationInfo).Stores.Length)];
                var store = ServiceLocator.Resolve<IAssetBundleManager>()
                    .ResolveObject<GameObject>(spawnable.AssetPrefabInfo);
                if (sceneCut != null) sceneCut.AddSceneCutElement(store);
                var size = ResolveSpawnableAssetSize(spawnable, store);
                store.transform.position =
                    new Vector3(_storeXPosition + size.x / 2f, _lastSideWalkTopPosition + size.y / 2f, 500f);
                _storeXPosition += size.x;
            }
        }
    }

    private void SpawnTrees(SceneCut sceneCut, float startPoint, float sz)
    {
        // Trees sit on the stream top like sidewalks, spaced by their width plus a random gap of
        // 12 to 44 units.
        if (GetOverrideLocationInfo(_locationInfo).Trees != null && GetOverrideLocationInfo(_locationInfo).Trees.Length > 0)
        {
            var rand = new Random();
            var randOffset = new Random();
            while (_treeXPosition < startPoint + sz)
            {
                var spawnable =
                    GetOverrideLocationInfo(_locationInfo).Trees[rand.Next(GetOverrideLocationInfo(_locationInfo).Trees.Length)];
                var tree = ServiceLocator.Resolve<IAssetBundleManager>()
                    .ResolveObject<GameObject>(spawnable.AssetPrefabInfo);
                if (sceneCut != null) sceneCut.AddSceneCutElement(tree);
                var size = ResolveSpawnableAssetSize(spawnable, tree);
                tree.transform.position =
                    new Vector3(_treeXPosition + size.x / 2f, _lastStreamTopPosition + size.y / 2f, 500f);
                _treeXPosition += size.x + randOffset.Next(12, 45);
            }
        }
    }

    private void SpawnForwardObj(SceneCut sceneCut, float startPoint, float sz)
    {
        // Foreground objects sit on the camera's bottom edge, tile after tile with no gap.
        if (GetOverrideLocationInfo(_locationInfo).ForwardObj != null &&
            GetOverrideLocationInfo(_locationInfo).ForwardObj.Length > 0)
        {
            var rand = new Random();
            var randOffset = new Random();
            while (_forwardObjXPosition < startPoint + sz)
            {
                var spawnable = GetOverrideLocationInfo(_locationInfo).ForwardObj[
                    rand.Next(GetOverrideLocationInfo(_locationInfo).ForwardObj.Length)];
                var forwardObj = ServiceLocator.Resolve<IAssetBundleManager>()
                    .ResolveObject<GameObject>(spawnable.AssetPrefabInfo);
                if (sceneCut != null) sceneCut.AddSceneCutElement(forwardObj);
                var size = ResolveSpawnableAssetSize(spawnable, forwardObj);
                forwardObj.transform.position =
                    new Vector3(_forwardObjXPosition + size.x / 2f, -_camera.HalfHeight() + size.y / 2f, 500f);
                _forwardObjXPosition += size.x;
            }
        }
    }

    private void InitializeAiCharacter()
    {
        // Enemies and bosses are kept apart, each sorted by ascending difficulty, for the pick
        // windows.
        _aiCharacterSortedInfos =
            _thugInfo.AiCharacterInfo.Where(info => info.CharacterType == AiCharacterType.Enemy)
                .Select(info => new {Info = info, Difficulty = info.DifficultyRatio})
                .OrderBy(entry => entry.Difficulty)
                .Select(entry => entry.Info)
                .ToArray();
        _aiBossesCharacterSortedInfos =
            _thugInfo.AiCharacterInfo.Where(info => info.CharacterType == AiCharacterType.Boss)
                .Select(info => new { Info = info, Difficulty = info.DifficultyRatio })
                .OrderBy(entry => entry.Difficulty)
                .Select(entry => entry.Info)
                .ToArray();
    }

    public void PurgeLastCoinScore()
    {
        // Banks the in-play score and coins to the profile and zeroes them, so they are not
        // counted twice; OnSceneOver does the same.
        var profileService = ServiceLocator.Resolve<IUserProfileService>();
        profileService.AddScoreAndCoin(_levelInfo.GameInfo.Cast<BaseGameInfo>().ScoreWhilePlaying,
            _levelInfo.GameInfo.Cast<BaseGameInfo>().CoinWhilePlaying);
        _levelInfo.GameInfo.Cast<BaseGameInfo>().ScoreWhilePlaying = 0;
        _levelInfo.GameInfo.Cast<BaseGameInfo>().CoinWhilePlaying = 0;
    }

    private void OnSceneOver()
    {
        var profileService = ServiceLocator.Resolve<IUserProfileService>();
        profileService.AddScoreAndCoin(_levelInfo.GameInfo.Cast<BaseGameInfo>().ScoreWhilePlaying, _levelInfo.GameInfo.Cast<BaseGameInfo>().CoinWhilePlaying);
        _levelInfo.GameInfo.Cast<BaseGameInfo>().ScoreWhilePlaying = 0;
        _levelInfo.GameInfo.Cast<BaseGameInfo>().CoinWhilePlaying = 0;
        // A non-endless level ends when the one-based cut number reaches the unoverridden
        // location's cut count: spawning stops, the save is reset and the level finishes.
        if (_gameLevelInfo.LevelOverideType != LevelOverideType.Endless && CurrentSceneCutIndex == _gameLevelInfo.LocationInfo.SceneCutCount)
        {
            IsEnemySpawningActive = false;
            profileService.SaveSceneSavedData(LevelStartupInfo.Instance.LevelData, new SceneSavedData
            {
                Reseted = true,
            });
            _levelInfo.OnLevelFinished();
        }
        else if (_gameLevelInfo.LevelOverideType == LevelOverideType.Endless)
        {
            var data = profileService.ResolveSceneSavedData(LevelStartupInfo.Instance.LevelData);
            data.Reseted = false;
            data.LastSceneIndex = _currentSceneCut.SceneIndex + 1;
            data.ReviveByCoinCount = _levelInfo.GameInfo.Cast<BaseGameInfo>().ReviveByCoinCount;
            data.ReviveByVideoCount = _levelInfo.GameInfo.Cast<BaseGameInfo>().ReviveByVideoCount;
            data.Lifes = _levelInfo.GameInfo.Cast<BaseGameInfo>().Lifes;
            data.MaxLifes = _levelInfo.GameInfo.Cast<BaseGameInfo>().MaxLifes;
            data.PowerModeCoolDown = _levelInfo.GameInfo.Cast<BaseGameInfo>().PowerModeCoolDown;
            data.GameTimer = _levelInfo.GameInfo.Cast<BaseGameInfo>().Timer;
            data.Health = _levelInfo.GameInfo.PlayerController.Pawn.Health;
            profileService.SaveSceneSavedData(LevelStartupInfo.Instance.LevelData, data);
        }

        // Raised in every case, after banking and saving.
        if (SceneOver != null) SceneOver(this, EventArgs.Empty);
    }

    private void InitializePowerUps()
    {
        // Reflects over the public fields of the power-up settings. Each field holding a
        // PowerUpInfo contributes its prefab, and other fields are skipped.
        _powerUpTypes = _thugInfo.PowerUps.GetType().GetFields()
            .Select(info => info.GetValue(_thugInfo.PowerUps) as PowerUpInfo)
            .Where(info => info != null)
            .Select(info => info.Prefab)
            .ToArray();
    }

    private void SpawnPowerUp(Vector3 position)
    {
        var powerUpObject = ServiceLocator.Resolve<IAssetBundleManager>().ResolveObject<GameObject>(_pseudoRandom.Random(_powerUpTypes));
        if (powerUpObject == null) Debug.Log("Null");
        powerUpObject.transform.position = position;
        var powerUp = powerUpObject.GetComponent<IPowerUp>();

        // Objects without an IPowerUp component are left in the scene but not registered with the
        // cut or the public list.
        if (powerUp == null) return;
        _currentSceneCut.PowerUps.Add(powerUp);
        PowerUps.Add(powerUp);
    }

    private void SpawnCoinPack(AssetPrefabInfo item, Vector3 position)
    {
        var coinPackObject = ServiceLocator.Resolve<IAssetBundleManager>().ResolveObject<GameObject>(item);
        // An unresolved prefab spawns nothing.
        if (coinPackObject == null)
        {
            Debug.Log("Null");
            return;
        }
        coinPackObject.transform.position = position;
        CoinPacks.Add(coinPackObject.GetComponent<CoinPack>());
    }

    private void TrySpawnPowerUp(PowerUpSpawnCause spawnCause, Actor causedBy)
    {
        var random = new Random();
        switch (spawnCause)
        {
            case PowerUpSpawnCause.EnemyKilled:
                // A kill drops a power-up with chance 1 in N (Next(N) == 0), or always with the
                // debug flag. Example: N 5 gives 20 percent.
                if (random.Next(_thugInfo.PowerUps.EnemyKillSpawnPowerUpsChance) == 0 ||
                    InfoResolver.ThugInfo.Debug.SpawnPowerUpOnAllEnemyKill)
                {
                    SpawnPowerUp(causedBy.transform.position);
                }
                else
                {
                    var characterCode = causedBy.Cast<BasePawn>().CharacterInfo.Code;
                    // Otherwise it uses the coin drop that lists the character's code, or the
                    // default item, with a 1 in ChanceOfSpawn roll.
                    var drop = _thugInfo.CoinDropInfo.EnemyCoinDrops.FirstOrDefault(coinDrop => coinDrop.CharacterCodes.Any(s => s == characterCode));
                    CoinItem coinItem = null;
                    if (drop != null)
                    {
                        coinItem = drop.CoinItem;
                    }
                    if(coinItem==null) 
                    {
                        coinItem =
                            _thugInfo.CoinDropInfo.NotIncludedEnemyCoinItem;
                    }
                    if (!coinItem.Item.IsEmpty() && random.Next(coinItem.ChanceOfSpawn) == 0)
                    {
                        SpawnCoinPack(coinItem.Item, causedBy.transform.position);
                    }
                }
                break;

            case PowerUpSpawnCause.SceneCutSpawn:
                if (PlayerController == null) return;
                var spawnCount = 0;
                // Each chance entry is an independent 1-in-N roll, and each success adds one
                // power-up.
                for (var i = 0; i < _thugInfo.PowerUps.SpawnPowerUpsInSceneChances.Length; i++)
                {
                    if (random.Next(_thugInfo.PowerUps.SpawnPowerUpsInSceneChances[i]) == 0)
                    {
                        spawnCount++;
                    }
                }

                // With no power-up success it returns before the coin rolls, so scene coins appear
                // only alongside at least one power-up.
                if (spawnCount == 0) return;
                var sceneCutPoints = _powerUpPoints.ToArray();
                var pseudoRandom = new PseudoRandom();
                for (var i = 0; i < spawnCount; i++)
                {
                    SpawnPowerUp(_powerUpGrid[pseudoRandom.Random(sceneCutPoints)]);
                }
                var coinCountX = 0;
                // Keyed 0 to count - 1, so it behaves as an ordered list of the coin items that
                // won their rolls.
                var coinPackX = new Dictionary<int, AssetPrefabInfo>();
                for (var i = 0; i < _thugInfo.CoinDropInfo.SceneCoinItems.Length; i++)
                {
                    if (random.Next(_thugInfo.CoinDropInfo.SceneCoinItems[i].ChanceOfSpawn) == 0)
                    {
                        coinPackX[coinCountX] = _thugInfo.CoinDropInfo.SceneCoinItems[i].Item;
                        coinCountX++;
                    }
                }

                for (var i = 0; i < coinCountX; i++)
                {
                    // Coins use the same 24 grid points as power-ups.
                    SpawnCoinPack(coinPackX[i], _powerUpGrid[pseudoRandom.Random(sceneCutPoints)]);
                }
                break;

            default:
                throw new ArgumentOutOfRangeException("spawnCause", spawnCause, null);
        }
    }

    /// <summary>
    /// One queued spawn. YRand is an offset above MinPlayAreaY, applied with the value current at
    /// instantiation.
    /// </summary>
    private class EnemySpawnInfo
    {
        public AiCharacterInfo AiCharacterInfo { get; set; }

        public float XSpawnPosition { get; set; }

        public float YRand { get; set; }

        public bool Free { get; set; }
    }
}
