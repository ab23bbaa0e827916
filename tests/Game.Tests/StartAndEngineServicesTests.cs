/*
 * Exercises game startup and engine-facing services: building the first scene, scene navigation
 * with its back stack, coin-guarded purchases, actor sound and music state, and rewarded video.
 * Four tests open a GameServerSession and resolve services through its static Get.
 * EngineLoop.Frame or Run then advances time so that deferred loads, callbacks and fades finish
 * before each assertion. Promise results are captured in locals or through Settle. Checking that
 * Debug.Exceptions is empty catches errors logged during those frames.
 */
using System.Linq;
using Audio;
using Info;
using UnityEngine;
using UnityEngine.SceneManagement;
using UserProfile;
using Xunit;
using static GameServerSession;

public class StartAndEngineServicesTests
{
    class TestActor : Actor { }

    static string Active => SceneManager.GetActiveScene().name;

    /// <summary>Unity's part: the first scene's named objects with blank art, then LevelTransition.</summary>
    static UILabel FirstScene()
    {
        var root = new GameObject("UI Root");
        root.AddComponent<UIPanel>();
        // Each named object is parented under the root so the game finds it beneath "UI Root";
        // Logo gets a 512x256 texture while Logo_Back is left without one.
        GameObject Child(string name) { var g = new GameObject(name); g.transform.parent = root.transform; return g; }
        var label = Child("ProgressLabel").AddComponent<UILabel>();
        var bar = Child("LoaderBackground").AddComponent<UIProgressBar>();
        bar.backgroundWidget = bar.gameObject.AddComponent<UISprite>();
        Child("Logo").AddComponent<UITexture>().mainTexture = new Texture2D(512, 256);
        Child("Logo_Back").AddComponent<UITexture>();
        new GameObject("LevelTransition").AddComponent<LevelTransition>();
        // Until waits for a scene to become active, which means LevelTransition has finished. The
        // returned label then holds the final progress text.
        Until(() => Active != "");
        return label;
    }

    [Fact]
    public void StartLoadsTheFirstLevelOnANewProfileAndTheMenuLater()
    {
        // A fresh device has no profile, so startup goes to the first level of the first category
        // and the label reads "100".
        NewDevice();
        Assert.Equal("100", FirstScene().text);
        Assert.Equal("TestLevel", Active);
        Assert.Equal(InfoResolver.ThugInfo.GameLevelConfig.GameLevelCategories[0].GameLevelInfos[0].Id, LevelStartupInfo.Instance.LevelData.GameLevelId);
        Assert.Empty(Debug.Exceptions);

        // Reset keeps the data folder, so the profile saved by the first run exists and startup
        // goes to the main menu instead.
        EngineLoop.Reset(); // same data folder
        FirstScene();
        Assert.Equal("MainMenuScene", Active);
        Assert.Empty(Debug.Exceptions);
    }

    [Fact]
    public void BackStackPushesForwardPopsBackAndClearsOnTheGame()
    {
        using var session = new GameServerSession(false);
        var loader = Get<ISceneLoader>();
        var exits = 0;
        loader.RequestExit += (s, e) => exits++;
        // Go runs one frame after requesting the load so the scene change is applied before the
        // next step.
        void Go(string scene) { loader.LoadScene(scene); EngineLoop.Frame(); }
        // Back releases Escape and then runs two frames; the assertions rely on the pop having
        // completed by then.
        void Back() { Input.Release(KeyCode.Escape); EngineLoop.Frame(); EngineLoop.Frame(); }

        // The stack becomes ProfileScene, GearScene, so one Back pops to ProfileScene.
        Go("ProfileScene"); Go("GearScene");
        Back();
        Assert.Equal("ProfileScene", Active);
        Go("GearScene"); Go("TestLevel");
        ((SceneLoader)loader).LoadLastScene();
        Back();
        Assert.Equal(("TestLevel", 1), (Active, exits));

        Go("GearScene");
        string done = null;
        // The context "page" is readable through ResolveLastLoadExContext while the scene is open;
        // Then records the resolved value or "failed".
        loader.LoadSceneEx("ItemPurchaseScene", "page").Then(o => done = (string)o, () => done = "failed");
        EngineLoop.Frame();
        Assert.Equal(("ItemPurchaseScene", "page"), (Active, loader.ResolveLastLoadExContext()));
        // Resolving with false returns to GearScene and runs the failure callback.
        loader.ResolveSceneStatus(false);
        EngineLoop.Frame();
        Assert.Equal(("GearScene", "failed"), (Active, done));
        loader.LoadSceneEx("RegisterScene").Then(o => done = (string)o);
        loader.ResolveSceneStatus(true, "registered");
        // The second resolution is ignored, so done keeps the first value, "registered".
        loader.ResolveSceneStatus(true, "again");
        Assert.Equal("registered", done);
        Go("ProfileScene");
        // Back from ProfileScene ends on TestLevel, not on any scene opened after it.
        Back();
        Assert.Equal("TestLevel", Active);
    }

    [Fact]
    public void GuardedPurchaseBuysWithEnoughCoinsAndRejectsWithTooFew()
    {
        using var session = new GameServerSession(false);
        // 150 coins are enough for the 100-coin purchase that follows.
        Get<IUserProfileService>().AddScoreAndCoin(0, 150);
        var ui = Get<IUiHelperService>();
        Assert.False(((UserProfileService)Get<IUserProfileService>()).IsNoneLevelBasePurchaseItemPurchased<PostProcessPurchasableItem>());
        // A single purchase of item 2001 marks it as purchased under both checks below.
        Assert.Equal("ok", Settle((ok, fail) => ui.PurchaseItem(2001, 100).Then(() => ok("ok"), e => fail(e))));
        Assert.True(Get<IUserProfileService>().IsGearNoneLevelBasePurchaseItemPurchased(2001));
        Assert.True(((UserProfileService)Get<IUserProfileService>()).IsNoneLevelBasePurchaseItemPurchased<PostProcessPurchasableItem>());
        var balance = Get<IThugStoreService>().Balance;
        // Asking one coin more than the balance fails with InsufficientCash and leaves the balance
        // unchanged.
        Assert.Equal(PurchaseErrorType.InsufficientCash, Settle((ok, fail) => ui.PurchaseItem(2001, balance + 1).Then(() => ok("ok"), e => fail(e))));
        Assert.Equal(balance, Get<IThugStoreService>().Balance);
    }

    [Fact]
    public void ActorSoundPlaysAtItsVolumeAndMusicFollowsTheState()
    {
        using var session = new GameServerSession(false);
        var audio = Get<IAudioService>();
        EngineLoop.Frame();
        var actor = new GameObject("actor").AddComponent<TestActor>();
        audio.UpdateVolume(AudioCategory.GameSound, 0.5f);
        var dialog = new AudioData { AudioAsset = new AssetPrefabInfo { BundleName = "sound", AssetName = "AchievementClaimed" }, IsDialog = true };
        actor.AudioRestrictioPriority = 1;
        // With no AudioPriority the dialog does not play, because the actor's restriction priority
        // is 1; with priority 1 it plays at the 0.5 GameSound volume.
        audio.Play(new GameAudioPlayBackInfo { Actor = actor, AudioData = dialog });
        Assert.False(actor.IsDialogPlaying);
        audio.Play(new GameAudioPlayBackInfo { Actor = actor, AudioData = dialog, AudioPriority = 1 });
        Assert.Equal((true, 0.5f), (actor.IsDialogPlaying, actor.AudioSource.volume));
        // After one frame a non-looping dialog is no longer reported as playing, while a looping
        // one keeps its source playing.
        EngineLoop.Frame();
        Assert.False(actor.IsDialogPlaying);
        audio.Play(new GameAudioPlayBackInfo { Actor = actor, AudioData = dialog, AudioPriority = 1, Loop = true });
        EngineLoop.Frame();
        Assert.True(actor.AudioSource.isPlaying);
        // Random over two identical entries can only return that same entry.
        Assert.Same(dialog, actor.Random(new[] { dialog, dialog }));

        audio.InitializeMusicSource();
        var music = ((AudioService)audio).MusicSource;
        // With true, 0.2 seconds is enough to switch the clip: Menu1, then Game1.
        audio.SetMusicState(MusicState.Menu, true);
        EngineLoop.Run(0.2f);
        Assert.Equal("Menu1", music.clip.name);
        audio.SetMusicState(MusicState.Game, true);
        EngineLoop.Run(0.2f);
        Assert.Equal("Game1", music.clip.name);
        // While music is paused, setting Boss with false leaves Game1 in place.
        audio.PauseMusic();
        audio.SetMusicState(MusicState.Boss, false);
        EngineLoop.Run(0.2f);
        Assert.Equal("Game1", music.clip.name);
        Assert.Equal(2, Object.FindObjectsOfType<AudioSource>().Count(s => s.name == "MusicSource"));
    }

    [Fact]
    public void RewardedVideoWithTheAdStandInRejectsAndGivesNoCoins()
    {
        using var session = new GameServerSession();
        var balance = Get<IThugStoreService>().Balance;
        // ShowVideo rejects, so the coin reward in the success branch never runs and the balance
        // stays the same. A "VideoRequested" analytics event is still sent.
        Assert.Equal("rejected", Settle((ok, fail) => Get<IAdvertisementService>().ShowVideo(VideoZone.AddCoin)
            .Then(() => Get<IUserProfileService>().AddScoreAndCoin(0, 100), () => fail("rejected"))));
        Assert.Equal(balance, Get<IThugStoreService>().Balance);
        Assert.Contains(UnityEngine.Analytics.Analytics.Sent, s => (string)s.args[0] == "VideoRequested");
    }
}
