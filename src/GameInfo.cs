using System;
using System.Collections.Generic;
using UnityEngine;
using UserProfile;

/// <summary>
/// Root of a level session, made from LevelInfo.GameInfoPrefab. It spawns the player, resumes a
/// saved endless run and keeps the live AI controllers.
/// </summary>
public abstract class GameInfo : Actor
{
    private readonly List<AiController> _aiControllers = new List<AiController>();

    public PlayerController PlayerController { get; private set; }

    /// <summary>
    /// A copy, so controllers destroyed while it is enumerated do not break the loop.
    /// </summary>
    public IEnumerable<AiController> AiControllers
    {
        get { return _aiControllers.ToArray(); }
    }

    /// <summary>
    /// False until the first player pawn is possessed; respawns happen with it true.
    /// </summary>
    public bool PlayerControllerSpawned { get; private set; }

    /// <summary>
    /// The tutorial found at begin play; the tutorial sets it to null when it ends.
    /// </summary>
    public ControlTutorialManager ControlTutorialManager { get; set; }

    /// <summary>
    /// The one in the scene, or a new one made at begin play when the scene has none, so it has
    /// started before the first game event reaches it.
    /// </summary>
    public GameAchievementManager GameAchievementManager { get; private set; }

    public abstract GameObject CreatePlayerPawn();

    public abstract Type GetPlayerControllerType();

    /// <summary>
    /// Called by the player controller when its pawn dies.
    /// </summary>
    public abstract void PawnDied(Controller causer);

    protected abstract Vector3 GetPawnSpawnPosition();

    protected abstract void InitializeSceneStartup(SceneSavedData sceneSavedData);

    /// <summary>
    /// Enemies spawn at once unless a control tutorial runs; the tutorial turns spawning on when it
    /// ends, and until then the player pawn plays only tutorial sounds.
    /// </summary>
    protected override void BeginPlay()
    {
        base.BeginPlay();
        ControlTutorialManager = FindObjectOfType<ControlTutorialManager>();
        GameAchievementManager = FindObjectOfType<GameAchievementManager>() ??
                                 new GameObject("GameAchievementManager").AddComponent<GameAchievementManager>();
        SceneCutSpawner.IsEnemySpawningActive = ControlTutorialManager == null;
        SpawnPlayer();
        var sceneSavedData = ServiceLocator.Resolve<IUserProfileService>().ResolveSceneSavedData(LevelStartupInfo.Instance.LevelData);
        if (!sceneSavedData.Reseted)
        {
            InitializeSceneStartup(sceneSavedData);
        }
    }

    /// <summary>
    /// Creates a new player pawn and gives it to the player controller, which is created on the
    /// first spawn from GetPlayerControllerType.
    /// </summary>
    protected void SpawnPlayer()
    {
        var pawn = CreatePlayerPawn().GetComponent<Pawn>();
        if (ControlTutorialManager != null)
        {
            pawn.AudioRestrictioPriority = 1;
        }
        // The controller is known before it possesses, so the HUD it sets up finds it here.
        if (PlayerController == null)
        {
            PlayerController = (PlayerController)Controller.CreateController(GetPlayerControllerType());
        }
        PlayerController.Posse(pawn);
        PlayerControllerSpawned = true;
    }

    internal void RegisterAiController(AiController aiController, bool live)
    {
        if (live)
        {
            _aiControllers.Add(aiController);
        }
        else
        {
            _aiControllers.Remove(aiController);
        }
    }
}
