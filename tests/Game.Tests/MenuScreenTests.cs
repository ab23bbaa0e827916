/*
 * Drives the menu screen components against a GameServerSession that is disposed at the end of
 * each test. Each test makes the named scene objects a screen looks up with SceneObjects.Make,
 * then adds the handler component. It then steps EngineLoop frames, or waits with Until while
 * asynchronous replies fill the tables. Table, Click and Text find a table by object name, fire a
 * row's or a child button's UIButton.OnClick, and read a child label's text. Services come from
 * the statically imported Get. Each test ends by asserting that Debug.Exceptions is empty, so any
 * error logged during its frames fails it.
 */
using System.Linq;
using Audio;
using Info;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static GameServerSession;

/// <summary>The menus' screens, their scene objects made here, their rows from the shipped ui_items prefabs.</summary>
public class MenuScreenTests
{
    /// <summary>
    /// Unity's GameObject.Find returns null when nothing matches, so a missing name fails here with
    /// a NullReferenceException.
    /// </summary>
    static Transform Table(string name) => GameObject.Find(name).transform;
    /// <summary>
    /// With no button name the row itself must carry the UIButton; otherwise the named child is
    /// searched for at any depth.
    /// </summary>
    static void Click(Transform row, string button = null) => (button == null ? row : row.FindChildRecursive(button)).GetComponent<UIButton>().OnClick();
    static string Text(Transform row, string label) => row.FindChildRecursive(label).GetComponent<UILabel>().text;

    [Fact]
    public void RegisterListsTheServersRegionsAndRegistersInThePickedOne()
    {
        using var session = new GameServerSession();
        var registered = false;
        // The flag is set only once the register scene load completes, which happens after login
        // has registered the user.
        Get<ISceneLoader>().LoadSceneEx(SceneLoader.RegisterScene, null).Then(_ => registered = true);
        EngineLoop.Frame();
        SceneObjects.Make("UI Root/LoadingAndError:UIPanel", "LoginButton:UIButton", "UsernameInput:UIInput", "ErrorLabel:UILabel", "RegionSelectionTable:UITable");
        var screen = new GameObject("Register").AddComponent<RegisterMenuHandler>();
        var rows = Table("RegionSelectionTable");
        // The handler fills the five region rows asynchronously, so the test waits for them
        // instead of stepping a fixed number of frames.
        Until(() => rows.childCount == 5);
        Assert.Equal("جنوب".Persian(), Text(rows.GetChild(1), "RegionLabel"));

        // Clicking row 0 and then row 1 leaves only row 1 checked, so selection is single and the
        // last click wins.
        Click(rows.GetChild(0), "BackRow");
        Click(rows.GetChild(1), "BackRow");
        Assert.Equal(new[] { false, true, false, false, false }, Enumerable.Range(0, 5).Select(i => rows.GetChild(i).FindChildRecursive("Check").gameObject.activeSelf));
        GameObject.Find("UsernameInput").GetComponent<UIInput>().value = "ali";
        screen.UsernameChanged();
        screen.LoginClicked();
        Until(() => registered);
        // Picked row 1 is stored as region 2, and LoadingAndError has no children left, so no
        // loading or error overlay remains.
        Assert.Equal((2, 0), (Get<IStorageService>().ResolveData<UserManagement.UserData>().region, GameObject.Find("LoadingAndError").transform.childCount));
        var password = Get<IStorageService>().ResolveData<AuthenticationData>().Password;
        GameObject.Find("UsernameInput").GetComponent<UIInput>().value = "ali"; // a later login from this device keeps its password
        screen.LoginClicked();
        // The second login goes on to MainMenuScene instead of registering again.
        Until(() => SceneManager.GetActiveScene().name == "MainMenuScene");
        Assert.Equal(password, Get<IStorageService>().ResolveData<AuthenticationData>().Password);
        screen.OnReturnToMainMenuClicked();
        EngineLoop.Frame();
        Assert.Empty(Debug.Exceptions);
    }

    [Fact]
    public void LeaderBoardFillsPlayersAndRegionsAndMarksTheUser()
    {
        using var session = new GameServerSession();
        // Two players in regions 2 and 3 give two player rows; the region tables list all five
        // regions.
        Register("ali", region: 2);
        Register("reza", region: 3);
        SceneObjects.Make("UI Root/LoadingAndError:UIPanel", "UsernameLabel:UILabel", "UI Root/RegionScore/PanelOfRegionScorePrefabTable:UITable",
            "UI Root/RegionCount/PanelOfRegionUserCountPrefabTable:UITable", "UI Root/Players:UIPanel,UIScrollView", "UI Root/Players/Bar:UIProgressBar",
            "UI Root/Players/PanelOfPlayerRankPrefabTable:UITable");
        // The bar is wired by hand because Make only creates objects and adds their components.
        GameObject.Find("Players").GetComponent<UIScrollView>().verticalScrollBar = GameObject.Find("Bar").GetComponent<UIProgressBar>();
        var screen = new GameObject("LeaderBoard").AddComponent<LeaderBoardHandler>();
        var players = Table("PanelOfPlayerRankPrefabTable");
        Until(() => players.childCount == 2 && Table("PanelOfRegionUserCountPrefabTable").childCount == 5 && Table("PanelOfRegionScorePrefabTable").childCount == 5);
        Assert.Equal(("2", "جنوب".Persian()), (Text(players.GetChild(1), "OrderNumberLabel"), Text(Table("PanelOfRegionUserCountPrefabTable").GetChild(0), "RegionTitle")));
        // Row 1, ranked 2, is the one tinted (0.5, 1, 0.5), which marks the current user.
        Assert.Equal(new Color(0.5f, 1f, 0.5f), players.GetChild(1).GetComponent<UISprite>().color);
        screen.OnProfileNavigationRequested();
        EngineLoop.Frame();
        Assert.Empty(Debug.Exceptions);
    }

    [Fact]
    public void CoinShopListsBasePacksThenTheDiscountsAndTheReportAddsBoxPacks()
    {
        using var session = new GameServerSession();
        Register("ali");
        SceneObjects.Make("UI Root/LoadingAndError:UIPanel", "UI Root/CoinPackListPanel:UIGrid", "CoinLabel:UILabel", "UsernameLabel:UILabel",
            "DiscountPanel:UIWidget", "DiscountPanel/DiscountTimer:UILabel", "DiscountPanel/DiscountLabel:UILabel", "ReporToken:UIInput");
        var packs = Table("CoinPackListPanel");
        var shop = new GameObject("Shop").AddComponent<CoinPurchaseMenuHandler>();
        // Before any discount the shop lists the two base packs.
        Until(() => packs.childCount == 2);
        Assert.Equal(("1000", "500"), (Text(packs.GetChild(0), "CoinPriceLabel"), Text(packs.GetChild(0), "ValueLabel")));
        // In this setup buying the first pack fails, and its ErrorLabel appears under
        // LoadingAndError only after the reply, hence the wait.
        Click(packs.GetChild(0), "BtnBuy");
        Until(() => GameObject.Find("LoadingAndError").transform.FindChildRecursive("ErrorLabel") != null);
        Assert.Equal("خطا در خرید".Persian(), Text(GameObject.Find("LoadingAndError").transform, "ErrorLabel"));
        Get<UserProfile.IUserProfileService>().AddScoreAndCoin(5000, 0); // the next rank's reward is a discount
        // The reward check is run to completion so that the discount is granted before the shop
        // rows are read.
        Settle((ok, fail) => Get<IRewardService>().CheckForReward().Then(r => ok(r), () => fail(null)));
        // With the discount the grid is rebuilt to a single row that carries an OffRatio child.
        Until(() => packs.childCount == 1 && packs.GetChild(0).FindChildRecursive("OffRatio") != null);
        // Ten percent off 1000 gives the shown 900.
        Assert.Equal(("10", "1000", "900"), (Text(packs.GetChild(0), "OffRatio"), Text(packs.GetChild(0), "CoinPriceLabel"), Text(packs.GetChild(0), "CoinPriceLabelDiscount")));
        // The shop and its rows are destroyed so the report menu fills the same grid from empty;
        // Destroy takes effect at the end of the frame, hence the frame step.
        Object.Destroy(shop.gameObject);
        foreach (var row in packs.Children().ToArray()) Object.Destroy(row.gameObject);
        EngineLoop.Frame();

        new GameObject("Report").AddComponent<CoinPurchaseReportMenu>();
        // The report menu lists three rows, adding box packs to the coin packs.
        Until(() => packs.childCount == 3);
        Assert.Equal(("بقچه".Persian(), "3"), (Text(packs.GetChild(1), "TalaBekharLabel"), Text(packs.GetChild(1), "ValueLabel")));
        GameObject.Find("ReporToken").GetComponent<UIInput>().value = "TOKEN-0002";
        // Buying box pack row 1, valued 3, with the entered token must raise BoxCount(2) to 3.
        Click(packs.GetChild(1), "BtnBuy");
        Until(() => Get<ISkinnerBoxService>().BoxCount(2) == 3);
        Assert.Empty(Debug.Exceptions);
    }

    [Fact]
    public void FreeCoinListsEveryAchievementAndItsLinkRowsOpen()
    {
        using var session = new GameServerSession(false);
        SceneObjects.Make("UI Root/AchivmentTable:UITable", "UsernameLabel:UILabel", "CoinLabel:UILabel");
        new GameObject("FreeCoin").AddComponent<FreeCoinHandler>();
        EngineLoop.Frame();
        var rows = Table("AchivmentTable");
        var achievements = InfoResolver.ThugInfo.Achievements;
        // There is one row per configured achievement, in the same order, so an index into the
        // array finds its row.
        Assert.Equal(achievements.Length, rows.childCount);
        var score = rows.GetChild(System.Array.IndexOf(achievements, InfoResolver.ThugInfo.AchivementConfig.ScoreAchievement));
        // The score achievement shows current level 1 of a maximum of 2, with a cost of 20.
        Assert.Equal(("1", "2", "20"), (Text(score, "AchivmentCurrentLevel"), Text(score, "AchivmentMaxLevel"), Text(score, "CostLabel")));
        foreach (var row in rows.Children()) Click(row);
        // The frame lets the scene change requested by the clicks take effect before the active
        // scene is read.
        EngineLoop.Frame();
        Assert.True(Get<UserProfile.IUserProfileService>().IsAchievementClaimed<RankUsAchievement>());
        Assert.Equal("CompletionProfile", SceneManager.GetActiveScene().name);
        Assert.Empty(Debug.Exceptions);
    }

    [Fact]
    public void LevelSelectionFillsPacksWithLevelsAndOpenLevelsLeadToGear()
    {
        using var session = new GameServerSession(false);
        SceneObjects.Make("NextLevelPack:UIButton", "PreviousLevelPack:UIButton", "LevelSelectPanel:UIPanel,UIScrollView", "LevelSelectPanel/LevelPackGrid:UIGrid", "StarsCount:UILabel");
        new GameObject("Levels").AddComponent<LevelSelectionMenuHandler>();
        EngineLoop.Frame();
        // The first pack in the grid holds a LevelPackTable with one row per level of the first
        // category.
        var levels = Table("LevelPackGrid").GetChild(0).FindChildRecursive("LevelPackTable");
        Assert.Equal(InfoResolver.ThugInfo.GameLevelConfig.GameLevelCategories[0].GameLevelInfos.Length, levels.childCount);
        // Level 1 is open, while level 2 still shows its lock icon.
        Assert.Equal(("1", true), (Text(levels.GetChild(0), "LevelNumber"), levels.GetChild(1).FindChildRecursive("LockIcon").gameObject.activeSelf));
        // Clicking the open first level leads on to GearScene.
        Click(levels.GetChild(0));
        EngineLoop.Frame();
        Assert.Equal("GearScene", SceneManager.GetActiveScene().name);
        Assert.Empty(Debug.Exceptions);
    }

    [Fact]
    public void SettingsRadioBreaksWithParticlesAfterItsPresses()
    {
        using var session = new GameServerSession(false);
        SceneObjects.Make("UI Root/OptMusic/Slider:UISlider,BoxCollider", "UI Root/OptMusic/Slider/Thumb:BoxCollider", "UI Root/OptSound/Slider:UISlider,BoxCollider",
            "UI Root/OptSound/Slider/Thumb:BoxCollider", "UI Root/Checkbox:UIToggle,BoxCollider", "UI Root/ConfirmButton:UIButton", "TestSoundGameSound:AudioSource",
            "WaveformTexture:UITexture", "UI Root/RecordBtnCheckBox:UIToggle,AudioSource,BoxCollider");
        Get<IAudioService>().InitializeMusicSource(); // done by the main menu, which opens the settings
        var screen = SceneObjects.Make("Settings:AudioSource").AddComponent<SettingMenuHandler>();
        EngineLoop.Frame();
        // Seven presses of the record toggle must leave exactly two ParticleSystem objects in the
        // scene.
        for (var i = 0; i < 7; i++) screen.OnRecordBtnChanged();
        Assert.Equal(2, Object.FindObjectsOfType<ParticleSystem>().Length);
        screen.OnConfirmClicked();
        EngineLoop.Frame();
        Assert.Empty(Debug.Exceptions);
    }

    [Fact]
    public void AchievementPopUpShowsAndTheNextFollows()
    {
        using var session = new GameServerSession(false);
        // The name has no component list after its colon, so a bare object is made to hold the
        // popup.
        var place = SceneObjects.Make("UI Root/AchievementPlace:").transform;
        var profile = Get<UserProfile.IUserProfileService>();
        EngineLoop.Frame();
        // Two claims queue two popups, and AchievementPlace shows only one at a time.
        profile.ClaimAchievement<RankUsAchievement>();
        profile.ClaimAchievement<PlayGheisarDialogAchievement>();
        Until(() => place.childCount == 1);
        Assert.Equal(InfoResolver.ThugInfo.AchivementConfig.RankUsAchievement.GetDisplayName(), Text(place, "AchivTitle"));
        // Forty frames of 0.1 advance four seconds, long enough for the first popup to leave and
        // the next to take its place.
        for (var i = 0; i < 40; i++) EngineLoop.Frame(0.1f);
        Assert.Equal(InfoResolver.ThugInfo.AchivementConfig.PlayGheisarDialogAchievement.GetDisplayName(), Text(place, "AchivTitle"));
        Assert.Empty(Debug.Exceptions);
    }
}
