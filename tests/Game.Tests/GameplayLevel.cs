using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// A level's scene as the host holds it: the HUD tree and cameras, and LevelInfo with the game info prefab its
/// inspector names. The prefabs, XML and config it plays with are the project's (bundles and ThugInfo.json).
/// </summary>
public sealed class GameplayLevel : IDisposable
{
    static readonly string[] Scene =
    {
        "Main Camera:Camera,MainCamera", "UI/PowerUpIconDisplayGrid:UIGrid", "HUD UI Root:UIRoot,BaseHUD", "HUD UI Root/HUDCamera:HUDPostProcessManager",
        "HUD UI Root/Gogo:UITexture", "HUD UI Root/HealthBar:UISlider,UISprite", "HUD UI Root/HealthBar/Foreground:UISprite",
        "HUD UI Root/EnemyRemainCount:UILabel", "HUD UI Root/SceneNumber:UILabel", "HUD UI Root/LifeI:UITexture", "HUD UI Root/LifeII:UITexture",
        "HUD UI Root/LifeIII:UITexture", "HUD UI Root/RevivePanel:UIPanel", "HUD UI Root/RevivePanel/ReviveLabelGold:UILabel",
        "HUD UI Root/RevivePanel/ReviveMe:UIButton", "HUD UI Root/RevivePanel/WatchVideo:UIButton", "HUD UI Root/RevivePanel/ReviveTextGroup:",
        "HUD UI Root/RevivePanel/ReviveTimerBackGround:UISlider", "HUD UI Root/Power1Btn:UIButton", "HUD UI Root/Power1Btn/PowerBtn1CoolDown:UITexture",
        "HUD UI Root/Power1Btn/PowerIcon:UITexture", "HUD UI Root/Power1Btn/PowerBackIcon:UITexture", "HUD UI Root/PowerUpShader:UITexture",
        "HUD UI Root/LevelLabel:UILabel", "HUD UI Root/WeaponCoollDown:UITexture", "HUD UI Root/WeaponCoollDownCharge:UITexture",
        "HUD UI Root/WeaponCounter:UILabel", "HUD UI Root/Combo/X:UILabel", "HUD UI Root/Combo/ComboNumber:UILabel", "HUD UI Root/CoinCount:UILabel",
        "HUD UI Root/Armor:", "HUD UI Root/PreviewCharacterSprite:", "HUD UI Root/BossName:UILabel", "HUD UI Root/BossHealthBar:UISlider",
        "HUD UI Root/TimerCount:UILabel", "HUD UI Root/AchievementPlace:"
    };

    public readonly LevelInfo LevelInfo;

    /// <summary>
    /// Runs the level's first frame (set-up, the game info spawns the player, the first wave is
    /// called); without enemies that wave is called off. The callback runs before the level starts.
    /// </summary>
    public GameplayLevel(bool enemies = true, Action<GameplayLevel> beforeStart = null, int levelId = 1)
    {
        GameServerSession.NewDevice();
        ServiceInitializer.Initialize();
        LevelStartupInfo.Instance.LevelData = new LevelData { GameLevelId = levelId };
        SceneObjects.Make(Scene.Concat(Enumerable.Range(0, 10).Select(i => $"HUD UI Root/Score/{i}:UILabel")).ToArray());
        GameObject.Find("ReviveTimerBackGround").GetComponent<UISlider>().value = 0;
        beforeStart?.Invoke(this);
        LevelInfo = new GameObject("LevelInfo").AddComponent<LevelInfo>();
        LevelInfo.GameInfoPrefab = new AssetPrefabInfo { BundleName = "gameinfo", AssetName = "GameInfo" };
        EngineLoop.Frame();
        if (enemies) return;
        Spawner.IsEnemySpawningActive = false;
        Spawner.ClearEnemySpawnCache();
    }

    public BaseGameInfo GameInfo => (BaseGameInfo)LevelInfo.GameInfo;
    public SceneCutSpawner Spawner => LevelInfo.SceneCutSpawner;
    public PlayerPawn Player => (PlayerPawn)GameInfo.PlayerController.Pawn;

    /// <summary>An instance of a bundle's prefab, placed as the spawner places power-ups and enemies.</summary>
    public GameObject Spawn(string bundle, string name, Vector3 position)
    {
        var instance = ServiceLocator.Resolve<IAssetBundleManager>().ResolveObject<GameObject>(bundle, name);
        instance.transform.position = position;
        return instance;
    }

    /// <summary>
    /// Plays as a player would, by the stick axis and the attack key: to the nearest power-up or enemy in view (to hit
    /// it), else waits for the enemies to come, else goes on to the right (the next scene cut) if it may advance; frame
    /// by frame until the condition holds (or the time is out).
    /// </summary>
    public void PlayUntil(Func<bool> done, bool advance = true, float seconds = 120)
    {
        for (var end = Time.time + seconds; !done() && Time.time < end; EngineLoop.Frame())
        {
            if (SceneManager.GetActiveScene().name == "LevelFinishedScene" || GameInfo.PlayerController?.Pawn == null) continue;
            var at = Player.transform.position;
            var enemies = GameInfo.AiControllers.Where(c => c.Pawn != null && c.Pawn.Health > 0).Select(c => c.Pawn.transform.position).ToArray();
            var target = Spawner.PowerUps.Select(p => ((Component)p).transform.position).Concat(enemies).Where(GameInfo.PlayerController.Camera.IsInCameraView)
                .OrderBy(p => (p - at).sqrMagnitude).Cast<Vector3?>().FirstOrDefault() ?? at + Vector3.right * (advance && enemies.Length == 0 ? 5 : 0);
            var (dx, dy) = (target.x - at.x, target.y - at.y);
            Input.SetAxis("Horizontal", Math.Abs(dx) > 0.8f ? Math.Sign(dx) : 0);
            Input.SetAxis("Vertical", Math.Abs(dy) > 0.3f ? Math.Sign(dy) : 0);
            if (Math.Abs(dx) < 1.4f && Math.Abs(dy) < 0.5f && Time.frameCount % 12 == 0) Input.Release(KeyCode.E);
        }
        Input.SetAxis("Horizontal", 0);
        Input.SetAxis("Vertical", 0);
    }

    /// <summary>Also fails the test when the game logged an exception.</summary>
    public void Dispose()
    {
        var exceptions = Debug.Exceptions.ToArray();
        EngineLoop.Reset();
        Assert.Empty(exceptions);
    }
}
