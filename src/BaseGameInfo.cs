/*
 * Runs the rules of a play session: a countdown timer, lives, revives and a power-mode cooldown.
 * Unity's Start calls BeginPlay, which sets MaxLifes and MaxHealth from purchased levels and fills
 * Lifes. Update drives Tick each frame, which fills the cooldown, drains the timer and kills the
 * player pawn when the timer runs out. PawnDied spends a life, then respawns the player, offers a
 * revive menu or calls GameOver, which saves reset scene data and loads the game-over scene.
 * CreatePlayerPawn builds the chosen character with its configured weapon and power mode, and sets
 * the power fields that TriggerPowerAction later reads.
 */
using System;
using System.Linq;
using Info;
using UnityEngine;
using Object = UnityEngine.Object;

public class BaseGameInfo : GameInfo
{
    public int Lifes { get; set; }

    /// <summary>
    /// Countdown in seconds. It is reset to 40 on each death and on timeout, grows when an AI dies,
    /// and is capped at 99.
    /// </summary>
    public float Timer { get; set; }

    public float PowerModeCoolDownMax { get; set; }

    /// <summary>
    /// Rises by frame time in Tick and is clamped at PowerModeCoolDownMax.
    /// </summary>
    public float PowerModeCoolDown { get; set; }

    public int ReviveByCoinCount { get; set; }

    public int ReviveByVideoCount { get; set; }

    public Type PowerActionType { get; set; }

    public PowerModePurchasableItem PowerModePurchasableItem { get; set; }

    public PowerModePurchasableLevelInfo PowerModePurchasableLevelInfo { get; set; }

    public int ScoreWhilePlaying { get; set; }

    public int CoinWhilePlaying { get; set; }

    public int MaxLifes { get; set; }

    public float MaxHealth { get; set; }

    public bool IsInFreezMode { get; set; }

    public float FreezSpeedScale { get; set; }

    private UIWidget _reviveMenu;

    public bool AnyPowerPurchased { get; private set; }

    public float TotalPlayedTime { get; private set; }

    public float TotalDamageImpactedOnPlayer { get; set; }

    public int TotalDamageCountImpactedOnPlayer { get; set; }

    public bool IsPowerActionStarted { get; set; }

    public BaseGameInfo()
    {
        // Default cooldown cap, used unless CreatePlayerPawn finds a configured power mode and
        // takes its CoolDownTime.
        PowerModeCoolDownMax = 3;
        FreezSpeedScale = 1;
    }

    public int GetRevivePrice()
    {
        // The price doubles with each coin revive already used. If ReviveStartCoin were 50, the
        // first revive would cost 2^1*50 = 100 and the second 200, until MaxReviveCoinPrice caps
        // it.
        var price = (int)(Math.Pow(2,ReviveByCoinCount + 1) * InfoResolver.ThugInfo.ReviveStartCoin);
        return price > InfoResolver.ThugInfo.MaxReviveCoinPrice ? InfoResolver.ThugInfo.MaxReviveCoinPrice : price;
    }

    public override GameObject CreatePlayerPawn()
    {
        string characterCode;
        // An empty startup code falls back to the first playable character. First then throws if
        // no character has the code.
        if (!string.IsNullOrEmpty(LevelStartupInfo.Instance.PlayerCharacterCode))
        {
            characterCode = LevelStartupInfo.Instance.PlayerCharacterCode;
        } else
        {
            characterCode = InfoResolver.ThugInfo.PlayableCharacters[0].Code;
        }

        var characterInfo = InfoResolver.ThugInfo.PlayableCharacters.First(info => info.Code == characterCode);
        var playerPawn = ServiceLocator.Resolve<IAssetBundleManager>().ResolveObject<GameObject>(characterInfo.Character);
        playerPawn.transform.position = GetPawnSpawnPosition();
        var pawn = playerPawn.GetComponent<BasePawn>();
        pawn.CharacterInfo = characterInfo;
        var characterConfigs = ServiceLocator.Resolve<UserProfile.IUserProfileService>().ResolveCharactersConfig();
        if (characterConfigs != null)
        {
            // The weapon and the power mode are matched by comparing each purchasable item's
            // runtime type name with the name stored in the profile config.
            var characterConfig = characterConfigs.FirstOrDefault(config => config.CharacterCode == characterCode);
            if (characterConfig != null && !string.IsNullOrEmpty(characterConfig.PurchasableWeaponTypeName))
            {
                var info = InfoResolver.ThugInfo.GetPurchasableItemInfos().FirstOrDefault(
                    purchasableItemInfo => purchasableItemInfo.GetType().Name == characterConfig.PurchasableWeaponTypeName)
                    as WeaponPurchasableItem;
                if (info != null)
                {
                    // The saved weapon level is used directly as an index into the item's level
                    // list.
                    var weaponLevelInfo = info.GetPurchasableLevelInfos()[characterConfig.PurchasableWeaponLevel]
                        as WeaponPurchasableLevelInfo;
                    if (weaponLevelInfo != null)
                    {
                        pawn.InventoryManager.AddInventory(
                            ServiceLocator.Resolve<IAssetBundleManager>()
                                .ResolveObject<GameObject>(weaponLevelInfo.SpawnableItem).GetComponent<Weapon>());
                    }
                }
            }

            if (characterConfig != null && !string.IsNullOrEmpty(characterConfig.PurchasablePowerModeTypeName))
            {
                var info = InfoResolver.ThugInfo.GetPurchasableItemInfos().FirstOrDefault(
                    purchasableItemInfo => purchasableItemInfo.GetType().Name == characterConfig.PurchasablePowerModeTypeName)
                    as PowerModePurchasableItem;
                if (info != null)
                {
                    // PowerActionType is resolved from a type name string. It is the type that
                    // TriggerPowerAction later passes to ExecutePowerAction.
                    PowerActionType = Type.GetType(info.GetSpawnablePowerModeName());
                    PowerModePurchasableItem = info;
                    // The power-mode level comes from the profile's gear level for this item, not
                    // from the character config.
                    PowerModePurchasableLevelInfo =
                        info.GetPurchasableLevelInfos()[
                            ServiceLocator.Resolve<UserProfile.IUserProfileService>()
                                .GetGearLevelBasePurchasableItemLevel(
                                    info.GetType()).Value] as PowerModePurchasableLevelInfo;
                    PowerModeCoolDownMax = PowerModePurchasableLevelInfo.CoolDownTime;
                }
            }
        }

        return playerPawn;
    }

    public override Type GetPlayerControllerType()
    {
        string characterCode;
        if (!string.IsNullOrEmpty(LevelStartupInfo.Instance.PlayerCharacterCode))
        {
            characterCode = LevelStartupInfo.Instance.PlayerCharacterCode;
        } else
        {
            characterCode = InfoResolver.ThugInfo.PlayableCharacters[0].Code;
        }

        var characterInfo = InfoResolver.ThugInfo.PlayableCharacters.First(info => info.Code == characterCode);
        return Type.GetType(characterInfo.ControllerClassName);
    }

    public override void PawnDied(Controller causer)
    {
        // Each death resets the countdown, whether the player respawns, revives or reaches game
        // over.
        Timer = 40;
        Lifes--;
        if (Lifes == 0)
        {
            PlayerController.HUD.Cast<BaseHUD>().ClearLifes();

            // True when a video revive is still offered:
            // ReviveVideoCount is 0, or the used count is still below it.
            var videoReviveLeft = InfoResolver.ThugInfo.ReviveVideoCount == 0 ||
                ReviveByVideoCount < InfoResolver.ThugInfo.ReviveVideoCount;
            // True when a coin revive is still allowed: the balance
            // covers the current price and the coin revive count is below ReviveCoinCount, where a
            // ReviveCoinCount of 0 means no limit.
            var coinReviveLeft = ServiceLocator.Resolve<IThugStoreService>().Balance >= ((BaseGameInfo) GameInfo).GetRevivePrice() &&
                (InfoResolver.ThugInfo.ReviveCoinCount == 0 || ReviveByCoinCount < InfoResolver.ThugInfo.ReviveCoinCount);
            if (!videoReviveLeft && !coinReviveLeft)
            {
                GameOver();
            } else
            {
                // When only one flag is true, the menu offers just that option.
                var revivePossiblity = RevivePossible.Both;
                if (!videoReviveLeft)
                {
                    revivePossiblity = RevivePossible.Coin;
                } else if (!coinReviveLeft)
                {
                    revivePossiblity = RevivePossible.Video;
                }

                // The revive outcome arrives later through the menu's promise. Until then the pawn
                // stays dead and no life is restored.
                PlayerController.HUD.Cast<BaseHUD>().ShowReviveMenu(revivePossiblity).Then(status =>
                    {
                        switch (status)
                        {
                            case ReviveStatus.None:
                                GameOver();
                                break;
                            case ReviveStatus.Video:
                                // A revive refills all lives rather than granting one.
                                Lifes = MaxLifes;
                                SpawnPlayer();
                                ReviveByVideoCount++;
                                break;
                            case ReviveStatus.Coin:
                                Lifes = MaxLifes;
                                SpawnPlayer();
                                ReviveByCoinCount++;
                                break;
                            default:
                                throw new ArgumentOutOfRangeException();
                        }

                        if (status != ReviveStatus.None)
                        {
                            var achiev = ServiceLocator.Resolve<UserProfile.IUserProfileService>().GetNextClaimableAchievement<ReviveAchievement>();
                            if (achiev != null)
                            {
                                var reviveAchievement = achiev.GetLevelInfo() as ReviveAchievementLevelInfo;
                                // Video and coin revives count together toward the achievement.
                                // With a required Count of 3, a third revive of either kind claims
                                // it.
                                if (reviveAchievement.Count <= ReviveByCoinCount + ReviveByVideoCount)
                                {
                                    achiev.Claim();
                                }
                            }
                        }
                    });
            }
        } else
        {
            SpawnPlayer();
        }
    }

    public void AiDied(BasePawn basePawn, float lifeTime)
    {
        // A TimerIncreaseValue of 0 counts as 10 seconds. For example, with Timer at 95 a kill
        // gives 105, which is clamped to 99.
        int value = ((AiCharacterInfo)basePawn.CharacterInfo).TimerIncreaseValue;
        if (((AiCharacterInfo)basePawn.CharacterInfo).TimerIncreaseValue == 0) {
            value = 10;
        }
        Timer += value;
        if (Timer > 99)
        {
            Timer = 99;
        }
        ((PlayerPawn)PlayerController.Pawn).AddScore(((AiCharacterInfo) basePawn.CharacterInfo).ScoreAddWhenKilled);
        GameAchievementManager.AiDied(basePawn, lifeTime);
    }

    public bool CanTriggerPowerAction()
    {
        // A missing controller or pawn, or a dead pawn, blocks the power action before the pawn is
        // asked.
        if (PlayerController == null || PlayerController.Pawn == null || PlayerController.Pawn.Health <= 0) return false;
        return ((BasePawn) PlayerController.Pawn).IsCallingPowerModeApplicable();
    }

    public void TriggerPowerAction()
    {
        if (!CanTriggerPowerAction()) return;
        BasePowerAction.ExecutePowerAction(PowerActionType);
        // The flag is only set once the power action has executed.
        IsPowerActionStarted = true;
    }

    protected override Vector3 GetPawnSpawnPosition()
    {
        // The first spawn uses the scene's start-up X. Later respawns use the camera's current X,
        // so the player reappears in view.
        if (PlayerControllerSpawned)
        {
            var mainCamera = GameObject.Find("Main Camera").GetComponent<MainCamera>();
            return new Vector3(mainCamera.Position.x, 0, 0);
        } else
        {
            return new Vector3(SceneCutSpawner.StartUpSpawnX, 0, 0);
        }
    }
    
    protected override void BeginPlay()
    {
        // True when the profile holds a level for any power-mode item.
        AnyPowerPurchased = InfoResolver.ThugInfo.GetPurchasableItemInfos().OfType<PowerModePurchasableItem>().Any(item =>
            ServiceLocator.Resolve<UserProfile.IUserProfileService>().GetLevelBasePurchasableItemLevel(item.GetType()) != null);
        var level = ServiceLocator.Resolve<UserProfile.IUserProfileService>().GetLevelBasePurchasableItemLevel<LifePurchasableItem>();
        if (level == null)
        {
            // Without a purchased life item, the player gets a single life.
            MaxLifes = 1;
        } else
        {
            MaxLifes = (int)InfoResolver.ThugInfo.PurchasableItemConfig.LifePurchasableItem.PurchasableLevelInfos[level.Value].LifeCount;
        }

        // MaxHealth takes the highest MaxHealth across all health levels, not the level the player
        // owns.
        MaxHealth = InfoResolver.ThugInfo.PurchasableItemConfig.HealthPurchasableItem.PurchasableLevelInfos.Max(info => info.MaxHealth);

        // InitializeSceneStartup compares saved data against MaxLifes, so MaxLifes must be set
        // before that runs.
        Lifes = MaxLifes;
        _reviveMenu = GameObject.Find("HUD UI Root").transform.FindChildRecursive("RevivePanel").GetComponent<UIWidget>();
        base.BeginPlay();
        // The timer is set after base.BeginPlay, so it holds 40 once that call returns.
        Timer = 40;
    }

    protected override void Tick()
    {
        base.Tick();
        TotalPlayedTime += Time.deltaTime;
        // While a power action object exists or a control tutorial is active, the cooldown and the
        // timer both pause.
        var noPowerActionShowing = FindObjectOfType<BasePowerAction>() == null && ControlTutorialManager == null;
        if (noPowerActionShowing)
        {
            PowerModeCoolDown += Time.deltaTime;
            if (PowerModeCoolDown >= PowerModeCoolDownMax)
            {
                PowerModeCoolDown = PowerModeCoolDownMax;
            }
        }

        // When any living AI pawn is a boss, the timer stops counting down, but the cooldown still
        // fills.
        var noBossAvailable = !AiControllers.Any(controller => controller.Pawn != null && controller.Pawn as BaseBossPawn != null);
        if (noPowerActionShowing && noBossAvailable)
        {
            Timer -= Time.deltaTime;
        }

        // On timeout the damage equals the pawn's health plus its guard, enough to kill it. The
        // death then goes through PawnDied.
        if (noPowerActionShowing && Timer < 0)
        {
            Timer = 40;
            if (PlayerController.Pawn != null)
            {
                PlayerController.Pawn.ApplyDamage(new DamageInfo()
                {
                    CauseBy = PlayerController,
                    Amount = PlayerController.Pawn.Health + PlayerController.Pawn.Cast<BasePawn>().Gaurd,
                    CauseWith =  GameInfo
                });
            }
        }
    }

    protected override void InitializeSceneStartup(UserProfile.SceneSavedData sceneSavedData)
    {
        // Saved lives are kept only if MaxLifes has not changed since the save. If the saved max
        // was 3 and it is now 4, Lifes starts at 4.
        if (sceneSavedData.MaxLifes == MaxLifes)
        {
            Lifes = sceneSavedData.Lifes;
        } else
        {
            Lifes = MaxLifes;
        }

        PowerModeCoolDown = sceneSavedData.PowerModeCoolDown;
        Timer = sceneSavedData.GameTimer;
        ReviveByCoinCount = sceneSavedData.ReviveByCoinCount;
        ReviveByVideoCount = sceneSavedData.ReviveByVideoCount;
    }

    /// <summary>
    /// Start, Update and OnDestroy connect Unity's lifecycle to BeginPlay, InternalTick and
    /// EndPlay.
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

    private void GameOver()
    {
        foreach (var aiController in AiControllers)
        {
            // Each AI pawn is notified separately, and exceptions are swallowed. Without this, one
            // failing pawn would stop the loop, and the save and scene load after it would not
            // run.
            try
            {
                aiController.Pawn.Cast<BaseAiPawn>().OnGameOver();
            }
            catch (Exception)
            {
            }
        }
        // Saving data marked Reseted replaces the level's saved progress, so saved lives, timer
        // and revive counts are not restored.
        ServiceLocator.Resolve<UserProfile.IUserProfileService>().SaveSceneSavedData(LevelStartupInfo.Instance.LevelData, new UserProfile.SceneSavedData()
        {
            Reseted = true
        });
        GameAchievementManager.PlayerDied();
        ServiceLocator.Resolve<ISceneLoader>().LoadScene("GameOverScene");
    }
}
