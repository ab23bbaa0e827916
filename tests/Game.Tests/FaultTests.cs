using System;
using System.Linq;
using Audio;
using Info;
using UnityEngine;
using UserProfile;
using Xunit;
using static GameServerSession;

/// <summary>The faults seen when the jobs were run (issue 12), each through the code that showed it.</summary>
public class FaultTests
{
    class TestActor : Actor { }

    /// <summary>The object at "Parent/Child" (parents made or reused), as a scene holds it.</summary>
    static GameObject Node(string path)
    {
        Transform node = null;
        foreach (var name in path.Split('/'))
            node = (node == null ? GameObject.Find(name)?.transform : node.Find(name)) ?? new GameObject(name) { transform = { parent = node } }.transform;
        return node.gameObject;
    }

    static T Make<T>(string path) where T : Component => Node(path).AddComponent<T>();

    [Fact]
    public void RankRewardIsGivenOnceAndABoughtPowerModeIsEquipped()
    {
        using var session = new GameServerSession();
        var profile = Get<IUserProfileService>();
        RewardType Check() => ((RewardResult)Settle((ok, fail) => Get<IRewardService>().CheckForReward().Then(r => ok(r), () => fail(null)))).RewardType;
        profile.AddScoreAndCoin(20000, 0);
        Assert.Equal(RewardType.Discount, Check());
        Get<IStorageService>().ResolveData<RewardData>().LastRewardDate -= TimeSpan.FromHours(2);
        Assert.Equal(RewardType.None, Check()); // rank 2 is not given after rank 3

        CharacterConfigHelper.ConfigPurchasableItemOnCharacter(profile, InfoResolver.ThugInfo.PurchasableItemConfig.KaftarPurchasableItem.Id);
        Assert.Equal("KaftarPurchasableItem", profile.ResolveCharactersConfig().Single(c => c.CharacterCode == "Kerim").PurchasablePowerModeTypeName);
    }

    [Fact]
    public void ReportedWrongTokenReadsAsInvalidAndReportedBoxesAreThePaidBox()
    {
        using var session = new GameServerSession();
        Register("ali");
        var store = Get<IThugStoreService>();
        Settle((ok, fail) => store.StartMarket().Then(() => ok(null), () => fail(null)));
        Assert.Equal(ReportPurchaseResult.InvalidPurchaseToken, Settle((ok, fail) => store.ReportPurchaseCoinPack("coin_500", "no").Then(() => ok("ok"), e => fail(e))));

        var box = ((PackageInfo[])Settle((ok, fail) => store.ResolveCoinPackageInfoes().Then(p => ok(p), () => fail(null)))).Single(p => p.id == "box_3");
        Get<ISkinnerBoxService>().PurchaseBox(box.info.SkinnerBoxId, box); // as CoinPurchaseReportMenu credits a reported box pack
        Assert.Equal(3, Get<ISkinnerBoxService>().BoxCount(InfoResolver.ThugInfo.SkinnerBoxInfo.Purchasable.Id));
    }

    [Fact]
    public void VideoRequestWithTheServerDownIsRejected()
    {
        using var session = new GameServerSession(false);
        Assert.Equal("rejected", Settle((ok, fail) => Get<IAdvertisementService>().ShowVideo(VideoZone.AddCoin).Then(() => ok("ok"), () => fail("rejected"))));
    }

    [Fact]
    public void ProfileFormSubmitsOnlyChangedValidInputAndKeepsTheSavedMessage()
    {
        using var session = new GameServerSession();
        Register("ali");
        var labels = new[] { "InputNameLabel", "InputFamilyNameLabel", "MobileInputLabel", "EmailInputLabel", "UncorrectInformation" }.Select(n => Make<UILabel>(n)).ToArray();
        Make<UIPopupList>("JensiatlInput");
        var submit = Make<UIButton>("SubmitButton");
        var form = Make<CompletionProfileHandler>("Form");
        Until(() => form.SexFromServer != null);
        (labels[0].text, labels[2].text, labels[3].text) = ("Ali", "0912", "ali@example.com");
        EngineLoop.Frame();
        Assert.False(submit.isEnabled);
        Assert.NotEmpty(labels[4].text);
        labels[2].text = "09123456789";
        EngineLoop.Frame();
        Assert.True(submit.isEnabled);

        form.OnSubmitClicked();
        Until(() => labels[4].color.Equals(Color.green));
        EngineLoop.Frame();
        Assert.Equal(("اطلاعات به درستی وارد شد.".Persian(), false), (labels[4].text, submit.isEnabled));
    }

    [Fact]
    public void SettingsCancelPutsBackTheSavedGameSoundVolume()
    {
        using var session = new GameServerSession(false);
        var audio = Get<IAudioService>();
        audio.InitializeMusicSource();
        var sound = Make<UISlider>("UI Root/OptSound/Slider");
        Make<UISlider>("UI Root/OptMusic/Slider");
        Make<UIToggle>("UI Root/Checkbox");
        Make<UIButton>("UI Root/ConfirmButton");
        Make<UIToggle>("UI Root/RecordBtnCheckBox").gameObject.AddComponent<AudioSource>();
        Make<AudioSource>("TestSoundGameSound");
        Make<UITexture>("WaveformTexture");
        var settings = Make<SettingMenuHandler>("Settings");
        var actor = Make<TestActor>("actor");
        UnityEngine.Object.DontDestroyOnLoad(actor.gameObject);
        EngineLoop.Frame();
        audio.Play(new GameAudioPlayBackInfo { Actor = actor, AudioData = new AudioData { AudioAsset = new AssetPrefabInfo { BundleName = "sound", AssetName = "AchievementClaimed" } } });
        var saved = Get<ISettingService>().GetVolume(AudioCategory.GameSound);

        sound.value = saved / 2;
        Assert.Equal(saved / 2, actor.AudioSource.volume);
        settings.OnCancelClicked();
        EngineLoop.Frame();
        Assert.Equal(saved, actor.AudioSource.volume);
    }

    [Fact]
    public void WrongUsernameMessageLeavesTheRegisterFormOpen()
    {
        using var session = new GameServerSession(false);
        Make<UIPanel>("UI Root/LoadingAndError");
        var (login, username) = (Make<UIButton>("LoginButton"), Make<UIInput>("UsernameInput"));
        Make<UILabel>("ErrorLabel");
        var form = Make<RegisterMenuHandler>("Form");
        EngineLoop.Frame();
        username.value = "ali baba";
        form.UsernameChanged();
        form.LoginClicked();
        Assert.True(username.enabled && login.isEnabled);
        Assert.Empty(Debug.Exceptions);
    }

    [Fact]
    public void CameraStartsOnThePlayerAndSkipEndsTheControlTutorial()
    {
        GameObject tutorial = null;
        using var level = new GameplayLevel(true, l =>
        {
            foreach (var panel in new[] { "Tutorial", "ControlTutorial", "AttackDownTutorial", "AttackTopTutorial", "PowerModeTutorial", "TimerTutorial", "HealthTutorial", "WeaponTutorial" })
                foreach (var child in new[] { "Texture", "TextureCompleted" })
                    Node("UI/" + panel + "/" + child);
            tutorial = Node("UI/Tutorial");
            Make<ControlTutorialManager>("ControlTutorialManager");
        });
        var game = level.GameInfo;
        Assert.NotEqual(0f, level.Player.transform.position.x);
        Assert.Equal(level.Player.transform.position.x, game.PlayerController.Camera.Position.x, 2);
        Assert.False(level.Spawner.IsEnemySpawningActive);

        game.PlayerController.HUD.Cast<BaseHUD>().OnSkipTutorialClicked();
        Assert.Equal((false, true), (tutorial.activeSelf, level.Spawner.IsEnemySpawningActive));
        Assert.Null(game.ControlTutorialManager);
        EngineLoop.Run(0.5f);
        Assert.Single(game.AiControllers);
    }
}
