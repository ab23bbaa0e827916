/*
 * Plays gameplay systems inside GameplayLevel scenes, which hold the project's prefabs and config.
 * It also checks a few parts on their own with EngineLoop.Reset, such as the state machine, the
 * scale bounce and the frame animation. Tests place pawns and power-ups with Spawn, drive time
 * with EngineLoop.Frame and Run, steer with Input axes, or let PlayUntil play for them. Because
 * InfoResolver.ThugInfo is static and shared, every test that changes it or its debug flag puts
 * the old value back in a finally block.
 */
using System.Collections.Generic;
using System.Linq;
using Audio;
using Info;
using UnityEngine;
using UnityEngine.SceneManagement;
using UserProfile;
using Xunit;

public class GameplayTests
{
    /// <summary>
    /// Finds the purchasable item whose runtime type name matches, marks it bought and puts it on
    /// Kerim as the power mode. First throws when no item has that type name.
    /// </summary>
    static void BuyAndEquipPowerMode(string typeName)
    {
        var profile = ServiceLocator.Resolve<IUserProfileService>();
        profile.ItemPurchased(InfoResolver.ThugInfo.GetPurchasableItemInfos().First(info => info.GetType().Name == typeName).Id);
        profile.UpdateCharacter(new CharacterConfig { CharacterCode = "Kerim", PurchasablePowerModeTypeName = typeName });
    }

    [Fact]
    public void StateMachineSwitchesOnTheEventsOfItsXml()
    {
        // Only an empty engine is needed, not a level.
        EngineLoop.Reset();
        var machine = new GameObject("Machine").AddComponent<StateMachine>();
        // A two-state machine: MovingStarted goes from Stand to Moving, and MovingFinished goes
        // back.
        machine.MachineConfig = new TextAsset(@"<StateMachineInfo><InitialStateName>Stand</InitialStateName><StateInfos>
  <StateInfo><Id>1</Id><StateName>Stand</StateName><Transitions>
    <TransitionInfo><EventName>MovingStarted</EventName><DestinationState>2</DestinationState></TransitionInfo></Transitions></StateInfo>
  <StateInfo><Id>2</Id><StateName>Moving</StateName><Transitions>
    <TransitionInfo><EventName>MovingFinished</EventName><DestinationState>1</DestinationState></TransitionInfo></Transitions></StateInfo>
</StateInfos></StateMachineInfo>");
        var changes = new List<string>();
        // Records "old>new", with an empty old name for the first state entered.
        machine.StateChanged += (sender, e) => changes.Add(e.OldState?.Name + ">" + e.NewState.Name);
        // Configuring enters the initial state and gives the first record, ">Stand".
        machine.ConfigureStates();
        Assert.False(machine.IsCallingEventApplicabale("MovingFinished"));
        // An event that does not apply to the current state changes nothing; the records below
        // show no entry for it.
        machine.CallEvent("MovingFinished");
        machine.CallEvent("MovingStarted");
        // The indexer finds a state by its name.
        Assert.Same(machine["Moving"], machine.GetCurrentState());
        machine.CallEvent("MovingFinished");
        Assert.Equal(new[] { ">Stand", "Stand>Moving", "Moving>Stand" }, changes);
    }

    [Fact]
    public void ScoreDoublesAndFollowsTheComboWhichAHitBreaksAndShieldStopsHits()
    {
        using var level = new GameplayLevel(enemies: false);
        var (game, player) = (level.GameInfo, level.Player);
        // This first 10 is added before any combo, so it counts once.
        player.AddScore(10);
        // The enemy is one unit to the right, given an AI controller, L1's info and 100 health.
        var enemy = level.Spawn("characters", "L1", player.transform.position + Vector3.right).GetComponent<L1Pawn>();
        Controller.CreateControllerAndPosse(typeof(AiController), enemy);
        enemy.CharacterInfo = InfoResolver.ThugInfo.AiCharacterInfo[0];
        enemy.Health = 100;
        // Three attacks 0.2 s apart build the combo.
        for (var i = 0; i < 3; i++)
        {
            EngineLoop.Run(0.2f);
            player.Attack(player.CharacterInfo.AttackInfos[0]);
        }
        player.AddScore(10);
        // The second AddScore counts double after the three hits: 10 + 20 = 30.
        Assert.Equal(10 + 10 * 2, game.ScoreWhilePlaying);
        // The three hits take 10, 10 and 15.
        Assert.Equal(100 - 10 - 10 - 15, enemy.Health);
        // Being hit breaks the combo and takes 5 health.
        player.ApplyDamage(new DamageInfo { Amount = 5, CauseWith = game });
        level.Spawn("powerups", "DoubleScorePowerUp", player.transform.position);
        level.Spawn("powerups", "ShieldPowerUp", player.transform.position);
        // Power-ups are only picked up once the spawner lists them. Both lie on the player, so the
        // next frame picks them up.
        level.Spawner.PowerUps.AddRange(Object.FindObjectsOfType<ThugPowerUp>());
        EngineLoop.Frame();
        player.AddScore(10);
        player.ApplyDamage(new DamageInfo { Amount = 5, CauseWith = game });
        // The combo is gone, but double score still doubles 10, making 30 + 20.
        Assert.Equal(30 + 20, game.ScoreWhilePlaying);
        // 95 = 100 - 5 from the first hit; the shield stops the second.
        Assert.Equal(95, player.Health);
    }

    [Fact]
    public void FreezePowerUpRunsForItsDurationARepeatRestartsItThenItEndsAndHealthHealsItsShare()
    {
        using var level = new GameplayLevel(enemies: false);
        var (game, grid) = (level.GameInfo, GameObject.Find("PowerUpIconDisplayGrid").transform);
        // Places a freeze power-up on the player and lists it, so one frame picks it up.
        void PickFreeze()
        {
            level.Spawner.PowerUps.Add(level.Spawn("powerups", "FreezPowerUp", level.Player.transform.position).GetComponent<FreezPowerUp>());
            EngineLoop.Frame();
        }
        PickFreeze();
        // A power-up that has been picked up is removed from the spawner's list.
        Assert.Empty(level.Spawner.PowerUps);
        Assert.True(game.IsInFreezMode);
        Assert.Equal(0.5f, game.FreezSpeedScale);
        Assert.Equal(0.8f, ServiceLocator.Resolve<IAudioService>().Speed);
        // The freeze shows one icon in the power-up grid.
        Assert.Equal(1, grid.childCount);
        EngineLoop.Run(3);
        // The second pick comes 3 s into the first freeze.
        PickFreeze();
        EngineLoop.Run(3);
        // At 6 s the freeze still runs, and by 8.5 s it is over. The test takes that as the timer
        // restarting from the second pick.
        Assert.True(game.IsInFreezMode);
        EngineLoop.Run(2.5f);
        Assert.False(game.IsInFreezMode);
        Assert.Equal(1f, game.FreezSpeedScale);
        Assert.Equal(1f, ServiceLocator.Resolve<IAudioService>().Speed);
        Assert.Equal(0, grid.childCount);
        // 60 damage leaves 40, and the health power-up heals 30, giving 70.
        level.Player.ApplyDamage(new DamageInfo { Amount = 60, CauseWith = game });
        level.Spawner.PowerUps.Add(level.Spawn("powerups", "HealthPowerUp", level.Player.transform.position).GetComponent<HealthPowerUp>());
        EngineLoop.Frame();
        Assert.Equal(40 + 30, level.Player.Health);
    }

    [Fact]
    public void TimeOutCostsALifeTheLastOffersACoinReviveAtADoublingPriceThenTheGameEnds()
    {
        using var level = new GameplayLevel(enemies: false);
        var game = level.GameInfo;
        var first = level.Player;
        var hud = game.PlayerController.HUD.Cast<BaseHUD>();
        var watchVideo = GameObject.Find("HUD UI Root").transform.FindChildRecursive("WatchVideo").gameObject;
        var statuses = new List<ReviveStatus>();
        // Opened for coin revives only. The 4 s that follow let it run out.
        hud.ShowReviveMenu(RevivePossible.Coin).Then(statuses.Add);
        EngineLoop.Run(4);
        hud.ShowReviveMenu(RevivePossible.Both).Then(statuses.Add);
        EngineLoop.Run(1);
        // After 5 s only one status, None, has come in. The second menu, which allows both coin
        // and video revives, is still open and shows its video button.
        Assert.Equal(new[] { ReviveStatus.None }, statuses);
        Assert.True(watchVideo.activeSelf);
        hud.OnReviveMeClicked();
        // Two lives and a timer about to expire: the timeout costs a life and brings a new player
        // pawn, with the timer back at 39 to 40.
        game.Lifes = 2;
        game.Timer = 0.05f;
        EngineLoop.Run(1);
        Assert.NotSame(first, level.Player);
        Assert.Equal(1, game.Lifes);
        Assert.InRange(game.Timer, 39, 40);
        // Adds exactly the difference needed to make the balance 250.
        ServiceLocator.Resolve<IUserProfileService>().AddScoreAndCoin(0, 250 - ServiceLocator.Resolve<IThugStoreService>().Balance);
        game.Timer = 0.05f;
        EngineLoop.Run(1);
        Assert.Equal(0, game.Lifes);
        // With no lives left, the revive menu asks 200 coins.
        Assert.Equal("200", GameObject.Find("ReviveLabelGold").GetComponent<UILabel>().text);
        game.PlayerController.HUD.Cast<BaseHUD>().OnReviveMeClicked();
        EngineLoop.Run(1);
        // After a coin revive, the lives are back at the maximum, one revive by coin is counted,
        // the balance is 250 - 200 + 20, and the next price has doubled to 400.
        Assert.Equal((game.MaxLifes, 1, 250 - 200 + 20, 400), (game.Lifes, game.ReviveByCoinCount, ServiceLocator.Resolve<IThugStoreService>().Balance, game.GetRevivePrice()));
        game.Timer = 0.05f;
        // A timeout with no revive taken ends on GameOverScene.
        EngineLoop.Run(5);
        Assert.Equal("GameOverScene", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void BounceReportsItsStartOnceThenItsMiddleThenItsEnd()
    {
        EngineLoop.Reset();
        var bounce = new ScaleParameterInfo(new GameObject("Bounce").transform, 0.5f, 0.2f);
        var states = new List<ScaleState>();
        bounce.ExtraAction = (ratio, state) => states.Add(state);
        var scaleManager = new ScaleManager();
        scaleManager.AddScaleParamer(bounce);
        // Five ticks 0.05 s apart give four callbacks: Start once, Middle twice, then End.
        for (var i = 0; i < 5; i++)
        {
            EngineLoop.Frame(0.05f);
            scaleManager.Tick();
        }
        Assert.Equal(new[] { ScaleState.Start, ScaleState.Middle, ScaleState.Middle, ScaleState.End }, states);
    }

    [Fact]
    public void WeaponRunsOutOfUsesThenRechargesAfterItsCooldown()
    {
        // The knife is put on Kerim before the level starts, so the player is created holding it.
        using var level = new GameplayLevel(false, l =>
        {
            ServiceLocator.Resolve<IUserProfileService>().UpdateCharacter(new CharacterConfig
                { CharacterCode = "Kerim", PurchasableWeaponTypeName = "KnifePurchasableItem", PurchasableWeaponLevel = 0 });
        });
        var knife = (PlayerWeapon)level.Player.InventoryManager.ActiveInventory;
        var counter = GameObject.Find("WeaponCounter").GetComponent<UILabel>();
        // Three uses 0.2 s apart use up the knife, and the counter shows 0.
        for (var i = 0; i < 3; i++)
        {
            Assert.True(knife.IsReady);
            level.Player.TriggerWeapon(0);
            EngineLoop.Run(0.2f);
        }
        Assert.Equal((false, "0"), (knife.IsReady, counter.text));
        // At 4.5 s after the last use it is still recharging; by 5 s it is ready, with 3 uses.
        EngineLoop.Run(4.5f);
        Assert.False(knife.IsReady);
        EngineLoop.Run(0.5f);
        Assert.Equal((true, "3"), (knife.IsReady, counter.text));
    }

    [Fact]
    public void StickThrownByAnEmptySwingComesBackToItsPlaceInTheHand()
    {
        using var level = new GameplayLevel(false, l => ServiceLocator.Resolve<IUserProfileService>().UpdateCharacter(new CharacterConfig
            { CharacterCode = "Kerim", PurchasableWeaponTypeName = "StickPurchasableItem", PurchasableWeaponLevel = 0 }));
        var stick = Assert.IsType<StickWeapon>(level.Player.InventoryManager.ActiveInventory);
        // Remembers the hand and the place in it, to compare once the stick comes back.
        var (hand, local) = (stick.transform.parent, stick.transform.localPosition);
        EngineLoop.Run(0.2f);
        level.Player.TriggerWeapon(0);
        // A swing with nothing to hit throws the stick, so a second later it is detached.
        EngineLoop.Run(1);
        Assert.False(stick.Attached);
        EngineLoop.Run(3);
        Assert.Equal((true, hand, local), (stick.Attached, stick.transform.parent, stick.transform.localPosition));
    }

    [Fact]
    public void MustacheThrownTwiceInAFrameMakesOneThrowAndComesBackToTheHead()
    {
        using var level = new GameplayLevel(enemies: false);
        // The boss stands 3 units to the right, with an AI controller and its own character info.
        var boss = level.Spawn("characters", "SibilYeKoti", level.Player.transform.position + Vector3.right * 3).GetComponent<SibilYeKotiPawn>();
        Controller.CreateControllerAndPosse(typeof(AiController), boss);
        boss.CharacterInfo = InfoResolver.ThugInfo.AiCharacterInfo.First(info => info.Code == "SibilYeKoti");
        EngineLoop.Run(0.2f);
        var mustache = boss.InventoryManager.Inventories.OfType<MustachWeapon>().Single();
        var head = mustache.transform.parent;
        mustache.Trigger(0);
        // Two triggers within one frame must make only one thrown part.
        mustache.Trigger(0);
        EngineLoop.Frame();
        Assert.Single(Object.FindObjectsOfType<MustachWeaponPart>());
        EngineLoop.Run(3);
        // Three seconds later the mustache is back on the head and its part is gone.
        Assert.Equal((false, head), (mustache.IsTriggered, mustache.transform.parent));
        Assert.Empty(Object.FindObjectsOfType<MustachWeaponPart>());
    }

    [Fact]
    public void PowerModeSendsTheEnemyOffAndKillsIt()
    {
        using var level = new GameplayLevel(true, l => BuyAndEquipPowerMode("BabaKaramPurchasableItem"));
        EngineLoop.Run(0.5f);
        // Half a second in, exactly one enemy has spawned.
        var enemy = Assert.Single(level.GameInfo.AiControllers).Pawn;
        level.GameInfo.TriggerPowerAction();
        Assert.Equal("PowerMode", level.Player.GetCurrentState().Name);
        // After 6 s the power action object is gone, the enemy is dead and the cooldown has
        // started filling again.
        EngineLoop.Run(6);
        Assert.Null(Object.FindObjectOfType<BasePowerAction>());
        Assert.Equal(0, enemy.Health);
        Assert.InRange(level.GameInfo.PowerModeCoolDown, 0.1f, 6);
    }

    [Fact]
    public void PowerModeSideStepWithoutItsSecondClipStillGivesThePlayerBackItsSpeed()
    {
        var info = InfoResolver.ThugInfo.PurchasableItemConfig.BabaKaramPurchasableItem;
        // The shared config is saved here and put back in finally, so later tests get the
        // project's values.
        var (animations, sequences) = (info.Animations, info.PurchasableLevelInfos[0].Sequences);
        // The animation list is replaced with one that has an empty clip name, and the level's
        // sequence list with a single entry.
        info.Animations = new[] { "Dance1", "Dance2", "", "Dance1", "Dance2", "Dance1" };
        info.PurchasableLevelInfos[0].Sequences = new[] { 2 };
        try
        {
            using var level = new GameplayLevel(true, l => BuyAndEquipPowerMode("BabaKaramPurchasableItem"));
            EngineLoop.Run(0.5f);
            var speed = level.Player.MaxSpeed;
            level.GameInfo.TriggerPowerAction();
            EngineLoop.Run(6);
            Assert.Null(Object.FindObjectOfType<BasePowerAction>());
            // The player must get its speed back once the action is over.
            Assert.Equal(speed, level.Player.MaxSpeed);
        }
        finally
        {
            (info.Animations, info.PurchasableLevelInfos[0].Sequences) = (animations, sequences);
        }
    }

    [Fact]
    public void BrokenGlassOnKerimsHandDealsItsDamage()
    {
        using var level = new GameplayLevel(false, l => ServiceLocator.Resolve<IUserProfileService>().UpdateCharacter(new CharacterConfig
            { CharacterCode = "Kerim", PurchasableWeaponTypeName = "BrokenGlassPurchasableItem", PurchasableWeaponLevel = 0 }));
        var glass = Assert.IsType<BrokenGlassWeapon>(level.Player.InventoryManager.ActiveInventory);
        // The glass sits on the bone named B_RWeapon.
        Assert.Equal("B_RWeapon", glass.transform.parent.name);
        // Half a unit away, close enough for one swing to hit for 6.
        var enemy = level.Spawn("characters", "L1", level.Player.transform.position + Vector3.right * 0.5f).GetComponent<L1Pawn>();
        Controller.CreateControllerAndPosse(typeof(AiController), enemy);
        enemy.CharacterInfo = InfoResolver.ThugInfo.AiCharacterInfo[0];
        enemy.Health = 100;
        EngineLoop.Run(0.2f);
        level.Player.TriggerWeapon(0);
        EngineLoop.Run(0.2f);
        Assert.Equal(100 - 6, enemy.Health);
    }

    [Fact]
    public void OochPowerPlaysKerimsStartAndEndThenKillsTheEnemiesAndHurtsTheBoss()
    {
        using var level = new GameplayLevel(true, l => BuyAndEquipPowerMode("OochPurchasableItem"));
        // Adds the NazemAdasi boss beside the level's own enemies.
        level.Spawner.SpawnFreeEnemy(InfoResolver.ThugInfo.AiCharacterInfo.First(info => info.Code == "NazemAdasi"), true);
        EngineLoop.Run(0.5f);
        var pawns = level.GameInfo.AiControllers.Select(c => c.Pawn).ToArray();
        var boss = Assert.Single(pawns.OfType<BaseBossPawn>());
        // A full cooldown enables the power button after one frame.
        level.GameInfo.PowerModeCoolDown = level.GameInfo.PowerModeCoolDownMax;
        EngineLoop.Frame();
        Assert.True(GameObject.Find("Power1Btn").GetComponent<UIButton>().isEnabled);
        level.GameInfo.PlayerController.HUD.Cast<BaseHUD>().OnPowerOneClicked();
        var action = Assert.IsType<OochPowerAction>(Object.FindObjectOfType<BasePowerAction>());
        EngineLoop.Run(1);
        // A destroyed Unity object compares as false, so the action has ended within a second.
        Assert.False(action);
        // The OochStart log comes at or after the first entry and before the OochEnd log.
        Assert.InRange(Debug.Logs.FindIndex(log => log.Contains("'OochStart'")), 0, Debug.Logs.FindIndex(log => log.Contains("'OochEnd'")) - 1);
        // Every enemy except the boss is dead, and the boss loses 20 of its 250 health.
        Assert.Equal(new[] { 0f }, pawns.Where(pawn => pawn != boss).Select(pawn => pawn.Health));
        Assert.Equal(250 - 20, boss.Health);
    }

    [Fact]
    public void SpawnedEnemyIsPossessedListedAndItsDeathAddsTimeAndScore()
    {
        using var level = new GameplayLevel();
        EngineLoop.Run(0.5f);
        var controller = Assert.IsType<BaseAiController>(Assert.Single(level.GameInfo.AiControllers));
        var enemy = Assert.IsType<L1Pawn>(controller.Pawn);
        Assert.Same(controller, enemy.Controller);
        var timer = level.GameInfo.Timer;
        // 100 damage from the player's controller kills the enemy.
        enemy.ApplyDamage(new DamageInfo { Amount = 100, CauseBy = level.GameInfo.PlayerController });
        EngineLoop.Run(3);
        Assert.Empty(level.GameInfo.AiControllers);
        // The enemy's controller object is destroyed along with it.
        Assert.False(controller);
        // The kill adds 2 s while 3 s pass, so the timer ends 1 s below where it was, to one
        // decimal place.
        Assert.Equal(timer + 2 - 3, level.GameInfo.Timer, 1);
        // The kill is worth 10 points.
        Assert.Equal(10, level.GameInfo.ScoreWhilePlaying);
    }

    [Fact]
    public void ASecondSceneCutOfTwoMovementsBuildsTheNextCutOnlyWhenTheCameraReachesItsLastMovement()
    {
        // A second scene cut with two movements of one L1 each is added, and the first level's
        // cuts are put back in finally.
        var location = InfoResolver.ThugInfo.GameLevelConfig.GameLevelCategories[0].GameLevelInfos[0].LocationInfo;
        var cuts = location.SceneCutInfos;
        var movement = new CameraMovementInfo { EnemySpawnInfos = "L1", MinEnemyCount = 1, MaxEnemyCount = 1 };
        location.SceneCutInfos = cuts.Append(new SceneCutInfo { Index = 1, DifficultyRatio = 30, CameraMovementInfos = new[] { movement, movement } }).ToArray();
        try
        {
            using var level = new GameplayLevel();
            // Counts the scenery tiles, by the PlayArea prefix of their names.
            int Tiles() => Object.FindObjectsOfType<Transform>().Count(t => t.name.StartsWith("PlayArea"));
            level.PlayUntil(() => level.Spawner.CurrentSceneCutIndex == 2);
            var tiles = Tiles();
            EngineLoop.Frame();
            // Reaching cut 2 adds no tiles by itself, even one frame later.
            Assert.Equal((2, tiles), (level.Spawner.CurrentSceneCutIndex, Tiles()));
            // New tiles come only as play goes on through the cut's movements.
            level.PlayUntil(() => Tiles() > tiles);
            Assert.True(Tiles() > tiles);
        }
        finally
        {
            location.SceneCutInfos = cuts;
        }
    }

    [Fact]
    public void StickMovesThePlayerWithinTheSceneryStripWhereEnemiesSpawnAndAnLR1HitsWithItsJaroo()
    {
        using var level = new GameplayLevel(levelId: 2);
        var (player, spawner) = (level.Player, level.Spawner);
        EngineLoop.Run(0.2f);
        var enemies = level.GameInfo.AiControllers.Select(c => c.Pawn).ToArray();
        // The enemies stand on two different rows, all within the play strip.
        Assert.Equal(2, enemies.Select(p => p.transform.position.y).Distinct().Count());
        Assert.All(enemies, p => Assert.InRange(p.transform.position.y, spawner.MinPlayAreaY, spawner.MaxPlayAreaY));
        var jaroo = Assert.IsType<JarooWeapon>(enemies.OfType<LR1Pawn>().Single().InventoryManager.ActiveInventory);
        var y = player.transform.position.y;
        // One second of pushing up reaches the top of the strip and stops there; two seconds down
        // reaches the bottom.
        Input.SetAxis("Vertical", 1);
        EngineLoop.Run(1);
        Assert.True(player.transform.position.y > y);
        Assert.Equal(spawner.MaxPlayAreaY, player.transform.position.y);
        Input.SetAxis("Vertical", -1);
        EngineLoop.Run(2);
        Input.SetAxis("Vertical", 0);
        Assert.Equal(spawner.MinPlayAreaY, player.transform.position.y);
        float health;
        var end = Time.time + 20;
        // Watches frame by frame for a health drop equal to the jaroo's damage, for at most 20 s
        // of game time.
        do
        {
            health = player.Health;
            EngineLoop.Frame();
        } while (health - player.Health != jaroo.AttackInfo.DamgeAmount && Time.time < end);
        Assert.Equal(jaroo.AttackInfo.DamgeAmount, health - player.Health);
    }

    [Theory]
    [InlineData(1, "NazemAdasi", "BrickPurchasableItem")]
    [InlineData(2, "HeshmatGhazab", "KaftarPurchasableItem")]
    [InlineData(3, "SiaBoghche", "BabaKaramPurchasableItem")]
    [InlineData(4, "SibilYeKoti", "BrickPurchasableItem")]
    public void LevelPlaysToItsFinishWithItsBossDefeatedAPowerUpRunOutAndThePowerActionFired(int levelId, string boss, string powerMode)
    {
        // A static debug flag makes every kill of all enemies spawn a power-up; finally turns it
        // off again.
        InfoResolver.ThugInfo.Debug.SpawnPowerUpOnAllEnemyKill = true;
        try
        {
            using var level = new GameplayLevel(true, l =>
            {
                BuyAndEquipPowerMode(powerMode);
                ServiceLocator.Resolve<IUserProfileService>().ItemPurchased(InfoResolver.ThugInfo.PurchasableItemConfig.LifePurchasableItem.Id + 1);
            }, levelId);
            var x = level.Player.transform.position.x;
            Input.SetAxis("Horizontal", 1);
            EngineLoop.Run(0.5f);
            Input.SetAxis("Horizontal", 0);
            // Half a second of full stick moves the player between 1 and 3 units.
            Assert.InRange(level.Player.transform.position.x - x, 1, 3);

            // Plays without advancing until a power-up has been picked up and every enemy is dead.
            level.PlayUntil(() => Debug.Logs.Any(l => l.StartsWith("Power Up Achieved")) && level.GameInfo.AiControllers.All(c => c.Pawn == null || c.Pawn.Health <= 0), false);
            EngineLoop.Run(10.5f);
            // 10.5 s later, a "Power Up Finished" log matches the first "Power Up Achieved" log.
            Assert.Contains(Debug.Logs.First(l => l.StartsWith("Power Up Achieved")).Replace("Achieved", "Finished"), Debug.Logs);
            RegularBossPawn bossPawn = null;
            // The lambda stores the boss it finds. Play stops once the boss has left its spawn
            // state and the power action can be fired.
            level.PlayUntil(() => (bossPawn = level.GameInfo.AiControllers.Select(c => c.Pawn).OfType<RegularBossPawn>().FirstOrDefault())?.SpawnState != null
                                  && bossPawn.GetCurrentState() != bossPawn.SpawnState && level.GameInfo.CanTriggerPowerAction());
            Assert.Equal(boss, bossPawn.CharacterInfo.Code);
            level.GameInfo.TriggerPowerAction();
            // The action's type name is the item's with PurchasableItem replaced by PowerAction,
            // for example BabaKaramPowerAction.
            Assert.Equal(powerMode.Replace("PurchasableItem", "PowerAction"), Object.FindObjectOfType<BasePowerAction>().GetType().Name);
            level.PlayUntil(() => SceneManager.GetActiveScene().name == "LevelFinishedScene");
            Assert.Equal("LevelFinishedScene", SceneManager.GetActiveScene().name);
            Assert.Equal(0, bossPawn.Health);
            // The finished level gives between 1 and 3 stars.
            Assert.InRange(LevelStartupInfo.Instance.LevelFinishStat.Stars, 1, 3);
        }
        finally
        {
            InfoResolver.ThugInfo.Debug.SpawnPowerUpOnAllEnemyKill = false;
        }
    }

    [Fact]
    public void PawnsKeepTheirDepthAtTheStripEdgesFrameClipsHoldTheirLastSpriteAndAnAiStartsBeforeItsPawn()
    {
        using var level = new GameplayLevel(enemies: false);
        var player = level.Player;
        // Depth is set to 2 to check that the edge keeps it.
        player.transform.position = new Vector3(player.transform.position.x, player.transform.position.y, 2);
        Input.SetAxis("Horizontal", -1);
        EngineLoop.Run(3);
        Input.SetAxis("Horizontal", 0);
        var camera = level.GameInfo.PlayerController.Camera;
        // Walking left stops at the camera's left edge, its x less aspect times orthographic size,
        // with z still 2.
        Assert.Equal((camera.Position.x - camera.Aspect * camera.OrthographicSize, 2f), (player.transform.position.x, player.transform.position.z));

        var model = new GameObject("Model");
        model.AddComponent<Animation>();
        model.transform.position = player.transform.position;
        // A leftward velocity flips the model's x scale to -1.
        model.AddComponent<BasePawnFbx>().Velocity = new Vector3(-1, 0);
        EngineLoop.Frame();
        Assert.Equal(new Vector3(-1, 1, 1), model.transform.localScale);

        var (dying, walk) = (new[] { new Sprite(), new Sprite() }, new[] { new Sprite(), new Sprite() });
        var frames = new GameObject("Frames").AddComponent<FrameAnimation>();
        // Two clips of two sprites each, at 10 frames a second.
        frames.FrameAnims = new[] { new FrameAnim { AnimationName = "Dying", Fps = 10, Sprites = dying }, new FrameAnim { AnimationName = "Walk", Fps = 10, Sprites = walk } };
        EngineLoop.Frame();
        frames.PauseOnLastFrame("Dying");
        EngineLoop.Frame();
        // Pausing on the last frame shows Dying's second sprite.
        Assert.Same(dying[1], frames.GetComponent<SpriteRenderer>().sprite);
        frames.CrossFade("Walk", 0.1f);
        EngineLoop.Run(1);
        // One second after the cross-fade, Walk has stopped on its last sprite.
        Assert.Equal((false, walk[1]), (frames.IsPlaying, frames.GetComponent<SpriteRenderer>().sprite));

        // A controller with no pawn must start without throwing.
        new GameObject("RegularEnemyAiController").AddComponent<RegularEnemyAiController>();
        EngineLoop.Frame();
        Assert.Empty(Debug.Exceptions);
    }
}
