using System;
using System.Collections.Generic;
using System.Linq;
using Info;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// Serves code-built prefabs in place of the engine's asset bundles (the prefabs are engine assets,
/// not written): a new instance by asset name, or null for one that is not there.
/// </summary>
public class TestAssets : MonoBehaviour, IAssetBundleManager
{
    public static readonly Dictionary<string, GameObject> Prefabs = new Dictionary<string, GameObject>();
    public Texture ResolveObject(AssetPrefabInfo info) => ResolveObject<Texture>(info);
    public T ResolveObject<T>(AssetPrefabInfo info) where T : Object => ResolveObject<T>(info.BundleName, info.AssetName);
    public T ResolveObject<T>(string address) where T : Object => ResolveObject<T>(null, address);
    public T ResolveObject<T>(string bundle, string name) where T : Object
        => Prefabs.TryGetValue(name, out var prefab) && prefab is T ? (T)(Object)Instantiate(prefab) : null;
    public Task.ComplitionPromise<T> ResolveObjectAsync<T>(AssetPrefabInfo info) where T : Object
    {
        var deferred = new Task.ComplitionDeferred<T>();
        deferred.Resolve(Prefabs.TryGetValue(info.AssetName, out var prefab) ? prefab as T : null);
        return deferred.Promise();
    }
    public Task.Promise LoadAllAssets(Action<float> progress) { var d = new Task.Deferred(); d.Resolve(); return d.Promise(); }
}

/// <summary>
/// Level 1 built in code: the HUD tree and cameras the level scene holds, the GameInfo, Kerim and
/// L1 prefabs, then LevelInfo, which starts the game as in the level scene.
/// </summary>
public sealed class GameplayLevel : IDisposable
{
    static readonly string[] PawnStates =
    {
        "Spawn:SpawnFinished>Stand", "Idle:IdleFinished>Stand,MovingStarted>Moving,*", "Stand:MovingStarted>Moving,IdleStarted>Idle,*",
        "Moving:MovingFinished>Stand,*", "Attacking:AttackingFinished>Stand,Attacked>UnderAttack", "Picking:PickingFinished>Stand",
        "UnderAttack:UnderAttackFinished>Stand,DownStarted>Down", "Down:DyingStarted>Dying,RevivingStarted>Reviving",
        "Dying:Died>Death,RevivingStarted>Reviving", "Reviving:RevivingFinished>Stand", "Death:", "PowerMode:PowerModeFinished>Stand"
    };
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

    readonly GameObject _prefabs;
    public readonly LevelInfo LevelInfo;

    /// <summary>
    /// Runs the level's first frame (set-up, the game info spawns the player, the first wave is
    /// called); without enemies that wave is called off. The callback runs before the level starts.
    /// </summary>
    public GameplayLevel(bool enemies = true, Action<GameplayLevel> beforeStart = null)
    {
        GameServerSession.NewDevice();
        ServiceInitializer.Initialize();
        ServiceLocator.Register<IAssetBundleManager, TestAssets>();
        LevelStartupInfo.Instance.LevelData = new LevelData { GameLevelId = 1 };
        SceneObjects.Make(Scene.Concat(Enumerable.Range(0, 10).Select(i => $"HUD UI Root/Score/{i}:UILabel")).ToArray());
        _prefabs = new GameObject("Prefabs");
        _prefabs.SetActive(false);
        GameObject.Find("ReviveTimerBackGround").GetComponent<UISlider>().value = 0;
        TestAssets.Prefabs.Clear();
        Prefab("GameInfo", typeof(BaseGameInfo));
        var kerim = Prefab("Kerim", typeof(KerimPawn));
        foreach (var bone in new[] { "TalkingMustache", "B_RWeapon", "switch_RHand_Fist|R" }) Child(kerim, bone);
        Prefab("L1", typeof(L1Pawn), typeof(BoxCollider));
        Prefab("DecreasedHealth", typeof(UILabel));
        Prefab(@"Characters\PlayerCharacter\Kerim\KerimPreviewCharacter");
        Prefab("EnemyHealthBarBack", typeof(UISlider)).transform.GetChild(0).gameObject.AddComponent<UISprite>();
        foreach (var field in typeof(PowerUpsConfig).GetFields().Where(f => typeof(PowerUpInfo).IsAssignableFrom(f.FieldType)))
        {
            var name = field.Name.Substring(0, field.Name.Length - 4);
            ((PowerUpInfo)field.GetValue(InfoResolver.ThugInfo.PowerUps)).Prefab = new AssetPrefabInfo { BundleName = "powerups", AssetName = name };
            Prefab(name, typeof(ThugPowerUp).Assembly.GetType(name));
        }
        var icon = Prefab("PowerUpIconDisplayPrefab");
        Child(icon, "PowerUpCoolDown", typeof(UITexture));
        Child(icon, "Label", typeof(UILabel));
        var tag = Prefab("AchivmentPrefab");
        foreach (var name in new[] { "AchivScoreLabel", "AchivGoldLabel", "AchivLevelBack", "AchivTitle", "AchivLevelLabel" }) Child(tag, name, typeof(UILabel));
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

    /// <summary>An instance of a prefab, placed as the spawner places power-ups and enemies.</summary>
    public GameObject Spawn(string name, Vector3 position)
    {
        var instance = ServiceLocator.Resolve<IAssetBundleManager>().ResolveObject<GameObject>("test", name);
        instance.transform.position = position;
        return instance;
    }

    /// <summary>A prefab under the inactive "Prefabs" root, so only its instances run.</summary>
    public GameObject Prefab(string name, params Type[] components)
    {
        var prefab = new GameObject(name);
        prefab.transform.parent = _prefabs.transform;
        new GameObject("body").transform.parent = prefab.transform;
        new GameObject("b_root").transform.parent = prefab.transform.GetChild(0);
        new GameObject("model").transform.parent = prefab.transform.GetChild(0);
        if (components.Length > 0) prefab.AddComponent<Animation>();
        if (components.Any(typeof(Pawn).IsAssignableFrom))
        {
            var machine = prefab.AddComponent<StateMachine>();
            machine.Name = "AnimationStateMachine";
            machine.MachineConfig = new TextAsset(PawnMachineXml());
        }
        foreach (var type in components) Add(prefab, type);
        return TestAssets.Prefabs[name] = prefab;
    }

    static void Child(GameObject parent, string name, params Type[] components)
        => new GameObject(name, components).transform.parent = parent.transform.GetChild(0);

    /// <summary>
    /// The pawn machine's XML from the "State:Event>Destination,..." lines; "*" adds the moves every
    /// free state allows (attack, hit, power mode).
    /// </summary>
    static string PawnMachineXml()
    {
        var names = PawnStates.Select(s => s.Split(':')[0]).ToList();
        return "<StateMachineInfo><InitialStateName>Spawn</InitialStateName><StateInfos>" + string.Concat(PawnStates.Select((state, id) =>
            $"<StateInfo><Id>{id}</Id><StateName>{names[id]}</StateName><Transitions>" + string.Concat(state.Split(':')[1]
                .Replace("*", "AttackingStarted>Attacking,Attacked>UnderAttack,PowerModeStarted>PowerMode").Split(',').Where(t => t != "")
                .Select(t => $"<TransitionInfo><EventName>{t.Split('>')[0]}</EventName><DestinationState>{names.IndexOf(t.Split('>')[1])}</DestinationState></TransitionInfo>"))
            + "</Transitions></StateInfo>")) + "</StateInfos></StateMachineInfo>";
    }

    /// <summary>As an inspector-made component: no null strings, arrays or [Serializable] class fields; clips named as their fields.</summary>
    internal static void Add(GameObject gameObject, Type type)
    {
        var component = gameObject.AddComponent(type);
        foreach (var f in type.GetFields().Where(f => f.GetValue(component) == null))
            f.SetValue(component, f.FieldType == typeof(string) ? (f.Name.EndsWith("Animation") ? f.Name : "")
                : f.FieldType.IsArray ? Array.CreateInstance(f.FieldType.GetElementType(), 0)
                : f.FieldType.IsSerializable && f.FieldType.GetInterface("IEnumerable") == null
                    ? typeof(JsonUtility).GetMethod("FromJson").MakeGenericMethod(f.FieldType).Invoke(null, new object[] { "{}" }) : null);
    }

    /// <summary>Also fails the test when the game logged an exception.</summary>
    public void Dispose()
    {
        var exceptions = Debug.Exceptions.ToArray();
        EngineLoop.Reset();
        ServiceLocator.Register<IAssetBundleManager, AssetBundleManager>();
        Assert.Empty(exceptions);
    }
}
