/*
 * Each test builds its own GameServerSession or GameplayLevel, makes only the objects the code
 * under test looks up, and checks one outcome. Node and Make create those objects by path, reusing
 * any parents that already exist. Asynchronous work is awaited with Until, which steps frames, or
 * with Settle, which turns a promise into its resolved or rejected value. Several tests start the
 * session with the server stopped, so every request fails.
 */
using System;
using System.Linq;
using Audio;
using Info;
using UnityEngine;
using UserManagement;
using UserProfile;
using Xunit;
using static GameServerSession;

/// <summary>The faults seen when the jobs were run (issues 12 and 18), each through the code that showed it.</summary>
public class FaultTests
{
    /// <summary>
    /// An empty subclass that lets the sound test add an Actor as a component.
    /// </summary>
    class TestActor : Actor { }

    /// <summary>The object at "Parent/Child" (parents made or reused), as a scene holds it.</summary>
    static GameObject Node(string path)
    {
        Transform node = null;
        foreach (var name in path.Split('/'))
            node = (node == null ? GameObject.Find(name)?.transform : node.Find(name)) ?? new GameObject(name) { transform = { parent = node } }.transform;
        return node.gameObject;
    }

    /// <summary>
    /// Adds a new component every time, even when the object at that path already has one of the
    /// same type.
    /// </summary>
    static T Make<T>(string path) where T : Component => Node(path).AddComponent<T>();

    [Fact]
    public void RankRewardIsGivenOnceAndABoughtPowerModeIsEquipped()
    {
        using var session = new GameServerSession();
        var profile = Get<IUserProfileService>();
        // Runs CheckForReward to completion and reads its RewardType. A rejection makes Settle
        // return null, and the cast then fails.
        RewardType Check() => ((RewardResult)Settle((ok, fail) => Get<IRewardService>().CheckForReward().Then(r => ok(r), () => fail(null)))).RewardType;
        // A score of 20000 is enough for the first check to give the Discount reward.
        profile.AddScoreAndCoin(20000, 0);
        Assert.Equal(RewardType.Discount, Check());
        // Ages the stored reward by two hours, as though time had passed since the discount,
        // before the second check.
        Get<IStorageService>().ResolveData<RewardData>().LastRewardDate -= TimeSpan.FromHours(2);
        Assert.Equal(RewardType.None, Check()); // rank 2 is not given after rank 3

        // Equipping the Kaftar item by its id must be saved on Kerim's config under the item's
        // type name.
        CharacterConfigHelper.ConfigPurchasableItemOnCharacter(profile, InfoResolver.ThugInfo.PurchasableItemConfig.KaftarPurchasableItem.Id);
        Assert.Equal("KaftarPurchasableItem", profile.ResolveCharactersConfig().Single(c => c.CharacterCode == "Kerim").PurchasablePowerModeTypeName);
    }

    [Fact]
    public void ReportedWrongTokenReadsAsInvalidAndReportedBoxesAreThePaidBox()
    {
        using var session = new GameServerSession();
        Register("ali");
        var store = Get<IThugStoreService>();
        // The market must have started before a purchase can be reported.
        Settle((ok, fail) => store.StartMarket().Then(() => ok(null), () => fail(null)));
        // A token the server does not accept makes the promise reject, and Settle returns that
        // rejection value.
        Assert.Equal(ReportPurchaseResult.InvalidPurchaseToken, Settle((ok, fail) => store.ReportPurchaseCoinPack("coin_500", "no").Then(() => ok("ok"), e => fail(e))));

        var box = ((PackageInfo[])Settle((ok, fail) => store.ResolveCoinPackageInfoes().Then(p => ok(p), () => fail(null)))).Single(p => p.id == "box_3");
        // The package is credited directly, as the report menu does after a reported purchase.
        Get<ISkinnerBoxService>().PurchaseBox(box.info.SkinnerBoxId, box); // as CoinPurchaseReportMenu credits a reported box pack
        // Crediting the box_3 pack once must leave three boxes of the purchasable kind.
        Assert.Equal(3, Get<ISkinnerBoxService>().BoxCount(InfoResolver.ThugInfo.SkinnerBoxInfo.Purchasable.Id));
    }

    [Fact]
    public void VideoRequestWithTheServerDownIsRejected()
    {
        // The server is started and stopped at once, so http_proxy points at a port where nothing
        // answers and the video request fails.
        using var session = new GameServerSession(false);
        Assert.Equal("rejected", Settle((ok, fail) => Get<IAdvertisementService>().ShowVideo(VideoZone.AddCoin).Then(() => ok("ok"), () => fail("rejected"))));
    }

    [Fact]
    public void ProfileFormSubmitsOnlyChangedValidInputAndKeepsTheSavedMessage()
    {
        using var session = new GameServerSession();
        Register("ali");
        // The form's inputs are made as root objects named as the handler expects, and the handler
        // itself is made last, after everything it reads.
        var labels = new[] { "InputNameLabel", "InputFamilyNameLabel", "MobileInputLabel", "EmailInputLabel", "UncorrectInformation" }.Select(n => Make<UILabel>(n)).ToArray();
        var sex = Make<UIPopupList>("JensiatlInput");
        var submit = Make<UIButton>("SubmitButton");
        var form = Make<CompletionProfileHandler>("Form");
        // The handler has loaded the stored profile once SexFromServer is set, so later changes
        // count as edits to it.
        Until(() => form.SexFromServer != null);
        (labels[0].text, labels[2].text, labels[3].text) = ("Ali", "0912", "ali@example.com");
        EngineLoop.Frame();
        Assert.False(submit.isEnabled);
        Assert.NotEmpty(labels[4].text);
        // An 11-digit mobile number makes every filled field valid, and submit becomes enabled.
        labels[2].text = "09123456789";
        EngineLoop.Frame();
        Assert.True(submit.isEnabled);

        form.OnSubmitClicked();
        // The message turns green once the server has accepted the save.
        Until(() => labels[4].color.Equals(Color.green));
        EngineLoop.Frame();
        // After a frame the saved message is still shown and submit is disabled, because nothing
        // differs from what was just saved.
        Assert.Equal(("اطلاعات به درستی وارد شد.".Persian(), false), (labels[4].text, submit.isEnabled));
        sex.value = "زن".Persian(); // only the sex changes
        EngineLoop.Frame();
        Assert.True(submit.isEnabled);
        form.OnSubmitClicked();
        // The second save is done once the stored sex reads "1", after which submit is disabled
        // again.
        Until(() => form.SexFromServer == "1");
        EngineLoop.Frame();
        Assert.False(submit.isEnabled);
    }

    [Fact]
    public void RewardPanelsShapeTheirLinesAndNameCoinsRegisterUnlocksWithoutARegionAndAFreshProfileSavesAName()
    {
        using var session = new GameServerSession();
        Get<ISceneLoader>().LoadSceneEx(SceneLoader.RegisterScene, null);
        EngineLoop.Frame();
        // These are made after the frame that followed the scene load, so that load does not
        // remove them.
        SceneObjects.Make("UI Root/LoadingAndError:UIPanel", "LoginButton:UIButton", "UsernameInput:UIInput", "ErrorLabel:UILabel", "RegionSelectionTable:UITable");
        var (login, username) = (GameObject.Find("LoginButton").GetComponent<UIButton>(), GameObject.Find("UsernameInput").GetComponent<UIInput>());
        var register = new GameObject("Register").AddComponent<RegisterMenuHandler>();
        var (rows, box) = (GameObject.Find("RegionSelectionTable").transform, GameObject.Find("LoadingAndError").transform);
        // The form has filled the region table once its five rows exist.
        Until(() => rows.childCount == 5);
        username.value = "reza";
        register.UsernameChanged();
        // Logging in before a region is picked brings up the error box, whose OK button the test
        // waits for.
        register.LoginClicked();
        Until(() => box.FindChildRecursive("BtnOk") != null);
        Assert.Equal("محل تو انتخاب کن".Persian(), box.FindChildRecursive("ErrorLabel").GetComponent<UILabel>().text);
        // Closing the box must hand the form back with the username input enabled.
        box.FindChildRecursive("BtnOk").GetComponent<UIButton>().OnClick();
        Assert.True(username.enabled);
        username.value = "reza";
        register.UsernameChanged();
        Assert.True(login.isEnabled);
        // Clicking the second row's BackRow picks that region, so this login is the one that
        // registers.
        rows.GetChild(1).FindChildRecursive("BackRow").GetComponent<UIButton>().OnClick();
        register.LoginClicked();
        Until(() => Get<IUserManagementService>().IsRegistered);

        // Rebuilds the main menu under a UI Root at half scale and waits for the reward panel to
        // appear. It returns the panel's RewardText label.
        UILabel RewardText()
        {
            SceneObjects.Make(AdAndPushTests.Scene.Select(spec => "UI Root/" + spec).ToArray());
            GameObject.Find("UI Root").transform.localScale = Vector3.one / 2;
            new GameObject("MainMenu").AddComponent<MainMenuHandler>();
            Until(() => GameObject.Find("RewardPanel(Clone)") != null);
            return GameObject.Find("RewardPanel(Clone)").transform.FindChildRecursive("RewardText").GetComponent<UILabel>();
        }
        // The stored record says a Discount was given two hours ago.
        var rewards = new RewardData { LastRewardType = RewardType.Discount, LastRewardDate = DateTime.Now.AddHours(-2) };
        Get<IStorageService>().UpdateData(rewards);
        // An entry at index 2 of the saved levels gives the reward text its level number, 2.
        Get<ILevelManagementService>().ResolveGameSavedData().GameLevelSavedDatas[2] = new GameLevelSavedData();
        Assert.Equal("باریکلا مرحله  2 رو رد کردی".Persian() + "\n" + "کلاه شاپو به مدت 24 ساعت واست باز شد".Persian(), RewardText().text);
        // The load and the frame clear the first menu's objects before RewardText builds a fresh
        // one, so the lookups find the new panel.
        Get<ISceneLoader>().LoadScene("MainMenuScene");
        EngineLoop.Frame();
        (rewards.LastRewardType, rewards.LastRewardDate) = (RewardType.Discount, DateTime.Now.AddHours(-2));
        Get<IUserProfileService>().AddScoreAndCoin(5000, 0);
        var coins = Get<IThugStoreService>().Balance;
        var text = RewardText();
        Assert.EndsWith("100 سکه به مدت 0 ساعت واست باز شد".Persian(), text.text);
        // The panel keeps a local scale of one even though UI Root is at half scale.
        Assert.Equal(Vector3.one, GameObject.Find("RewardPanel(Clone)").transform.localScale);
        Assert.Equal(coins + 100, Get<IThugStoreService>().Balance);
        // The reward button opens TestLevel on the next frame.
        text.transform.parent.FindChildRecursive("RewardButton").GetComponent<UIButton>().OnClick();
        EngineLoop.Frame();
        Assert.Equal("TestLevel", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);

        // The same form on a profile that has no extra info yet: a name alone is valid, with no
        // message and submit enabled.
        var labels = new[] { "InputNameLabel", "InputFamilyNameLabel", "MobileInputLabel", "EmailInputLabel", "UncorrectInformation" }.Select(n => Make<UILabel>(n)).ToArray();
        Make<UIPopupList>("JensiatlInput");
        Make<UIWidget>("UI Root/AchievementPlace"); // where a claimed achievement's tag shows
        var submit = Make<UIButton>("SubmitButton");
        var form = Make<CompletionProfileHandler>("Form");
        Until(() => form.SexFromServer != null);
        labels[0].text = "Ali";
        EngineLoop.Frame();
        Assert.Equal(("", true), (labels[4].text, submit.isEnabled));
        form.OnSubmitClicked();
        Until(() => labels[4].color.Equals(Color.green));
        // The saved info holds the name, and the mobile and email are empty.
        var saved = (UserExtraInfo)Settle((ok, fail) => Get<IUserManagementService>().ResolveExtraInfo().Then(info => ok(info)));
        Assert.Equal(("Ali", "", ""), (saved.name, saved.mobile, saved.email));
        // A short mobile number shows the error and disables submit again.
        labels[2].text = "0912";
        EngineLoop.Frame();
        Assert.Equal(("شماره ناصحیح موبایل".Persian(), false), (labels[4].text, submit.isEnabled));
        Assert.Empty(Debug.Exceptions);
    }

    [Fact]
    public void SettingsCancelPutsBackTheSavedGameSoundVolume()
    {
        // Only local services are used, so the server is stopped.
        using var session = new GameServerSession(false);
        var audio = Get<IAudioService>();
        // The music source is set up before the settings handler and the sound are used.
        audio.InitializeMusicSource();
        // The objects the settings handler looks up by name, made before it.
        var sound = Make<UISlider>("UI Root/OptSound/Slider");
        Make<UISlider>("UI Root/OptMusic/Slider");
        Make<UIToggle>("UI Root/Checkbox");
        Make<UIButton>("UI Root/ConfirmButton");
        Make<UIToggle>("UI Root/RecordBtnCheckBox").gameObject.AddComponent<AudioSource>();
        Make<AudioSource>("TestSoundGameSound");
        Make<UITexture>("WaveformTexture");
        var settings = Make<SettingMenuHandler>("Settings");
        var actor = Make<TestActor>("actor");
        // Kept across scene loads; the stub's Single load passes over kept objects.
        UnityEngine.Object.DontDestroyOnLoad(actor.gameObject);
        EngineLoop.Frame();
        // Playing a game sound gives the actor the AudioSource whose volume the test reads.
        audio.Play(new GameAudioPlayBackInfo { Actor = actor, AudioData = new AudioData { AudioAsset = new AssetPrefabInfo { BundleName = "sound", AssetName = "AchievementClaimed" } } });
        var saved = Get<ISettingService>().GetVolume(AudioCategory.GameSound);

        // Moving the slider changes the playing sound at once, and Cancel must put back the saved
        // volume.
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
        // The name contains a space, which the test expects to be refused.
        username.value = "ali baba";
        form.UsernameChanged();
        form.LoginClicked();
        // The refused name must leave both the input and the button usable.
        Assert.True(username.enabled && login.isEnabled);
        Assert.Empty(Debug.Exceptions);
    }

    [Fact]
    public void CameraStartsOnThePlayerAndSkipEndsTheControlTutorial()
    {
        GameObject tutorial = null;
        using var level = new GameplayLevel(true, l =>
        {
            // Every tutorial panel gets Texture and TextureCompleted children, made under UI
            // before the level starts.
            foreach (var panel in new[] { "Tutorial", "ControlTutorial", "AttackDownTutorial", "AttackTopTutorial", "PowerModeTutorial", "TimerTutorial", "HealthTutorial", "WeaponTutorial" })
                foreach (var child in new[] { "Texture", "TextureCompleted" })
                    Node("UI/" + panel + "/" + child);
            tutorial = Node("UI/Tutorial");
            Make<ControlTutorialManager>("ControlTutorialManager");
        });
        var game = level.GameInfo;
        // The player's x is not zero, so the camera check below cannot pass just because both
        // values are zero.
        Assert.NotEqual(0f, level.Player.transform.position.x);
        // Compared to two decimal places.
        Assert.Equal(level.Player.transform.position.x, game.PlayerController.Camera.Position.x, 2);
        // While the control tutorial runs, no enemies spawn.
        Assert.False(level.Spawner.IsEnemySpawningActive);

        game.PlayerController.HUD.Cast<BaseHUD>().OnSkipTutorialClicked();
        // Skipping hides the tutorial, turns spawning on and clears the tutorial manager from the
        // game info.
        Assert.Equal((false, true), (tutorial.activeSelf, level.Spawner.IsEnemySpawningActive));
        Assert.Null(game.ControlTutorialManager);
        // Half a second after the skip, exactly one enemy controller exists.
        EngineLoop.Run(0.5f);
        Assert.Single(game.AiControllers);
    }
}
