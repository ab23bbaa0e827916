/*
 * Each test builds the scene objects a screen handler looks up by name, using SceneObjects.Make,
 * then adds the handler and advances the engine. It then finds rows and labels by name to check
 * what was listed and to click buttons. Purchases go through the services of a GameServerSession,
 * and every test ends by requiring that no exception was logged.
 */
using System.Linq;
using Info;
using UnityEngine;
using UserProfile;
using Xunit;
using static GameServerSession;

/// <summary>Shop, gear, profile, loot box, main menu and game-over screens over the shipped prefabs.</summary>
public class ShopScreenTests
{
    /// <summary>
    /// Child searches every descendant of UI Root by name and returns null when none matches, which
    /// the preview-closed check below relies on.
    /// </summary>
    static Transform Child(string name) => GameObject.Find("UI Root").transform.FindChildRecursive(name);
    static UILabel Label(Transform row, string name) => row.FindChildRecursive(name).GetComponent<UILabel>();
    /// <summary>
    /// Rows are a table's direct children, one per listed entry.
    /// </summary>
    static Transform[] Rows(string table) => Child(table).Children().ToArray();

    [Fact]
    public void ItemShopListsItemsLevelsAndASetAndOpensOnTheRequestedTab()
    {
        using var session = new GameServerSession();
        Get<IUserProfileService>().AddScoreAndCoin(0, 1000);
        // Loading the shop with the Weapon page as context makes the handler open on tab
        // itemList04.
        Get<ISceneLoader>().LoadSceneEx("ItemPurchaseScene", ItemPurchaseNavigationPage.Weapon);
        EngineLoop.Frame();
        // Only the objects the handler finds by name are made here, and the handler is added after
        // them, so they already exist when it starts.
        SceneObjects.Make("UI Root/LoadingAndError:UIPanel", "CoinLabel:UILabel", "UsernameLabel:UILabel", "OffRatio:UILabel", "OffVideo:UIButton,TweenScale", "ClickHereLabel:UILabel");
        foreach (var name in new[] { "SetsTable", "CustomesTable", "WeaponsTable", "PowerTable", "ToolsTable", "CameraEffectsTable" })
            SceneObjects.Make("UI Root/" + name + ":UITable");
        foreach (var tab in new[] { "01", "03", "04", "06" }) SceneObjects.Make("UI Root/itemList" + tab + ":UIToggle");
        new GameObject("Shop").AddComponent<ItemPurchaseHandler>();
        EngineLoop.Frame();
        Assert.True(GameObject.Find("itemList04").GetComponent<UIToggle>().value);
        // The tables hold six weapon rows, four power rows, two tool rows, one costume row and one
        // camera effect row.
        Assert.Equal((6, 4, 2, 1, 1), (Rows("WeaponsTable").Length, Rows("PowerTable").Length, Rows("ToolsTable").Length, Rows("CustomesTable").Length, Rows("CameraEffectsTable").Length));

        var knife = Rows("WeaponsTable").Single(r => Label(r, "ItemLabel").text == InfoResolver.ThugInfo.PurchasableItemConfig.KnifePurchasableItem.DisplayName);
        // The knife row shows two level buttons labelled 1 and 0. Clicking the first opens a table
        // of four attribute rows, which is then closed.
        Assert.Equal(new[] { "1", "0" }, knife.FindChildRecursive("Levels").Children().Select(l => Label(l, "LevelNumberLabel").text));
        knife.FindChildRecursive("Levels").GetChild(0).GetComponent<UIButton>().OnClick();
        Assert.Equal(4, Child("TableOfAttributeRow").childCount);
        Child("ClosePurchasableLevelAttributes").GetComponent<UIButton>().OnClick();

        var set = Rows("SetsTable").Single();
        // Clicking the only set opens its preview.
        set.GetComponent<UIButton>().OnClick();
        var preview = Child("SetPreviewPanel(Clone)"); // priced as the lists price and charge
        // The preview's set cost equals the set row's cost, its sum of item costs equals the
        // single costume row's cost, and it lists one detail entry.
        Assert.Equal((Label(set, "Cost").text, Label(Rows("CustomesTable").Single(), "Cost").text, 1), (Label(preview, "SetCost").text, Label(preview, "SumItemCost").text, Child("PanelOfSetDetail").childCount));
        // Buying the set disables the row's buy button, records set id 1 and removes the preview.
        Child("BuySetBtn").GetComponent<UIButton>().OnClick();
        EngineLoop.Frame();
        Assert.False(set.FindChildRecursive("BtnBuy").GetComponent<UIButton>().isEnabled);
        Assert.Contains(1L, Get<IUserProfileService>().GetPurchasableSetIds());
        Assert.Null(Child("SetPreviewPanel(Clone)"));
        Assert.Empty(Debug.Exceptions);
    }

    [Fact]
    public void GearListsWeaponLevelsPowersAndEffectsAndSavesTheChoice()
    {
        using var session = new GameServerSession();
        var items = InfoResolver.ThugInfo.PurchasableItemConfig;
        Get<IUserProfileService>().AddScoreAndCoin(0, 1000);
        // The knife is bought for 100 coins and the brick for 0, so both are owned when the gear
        // screen lists them.
        Get<IThugStoreService>().PurchaseItem(items.KnifePurchasableItem.Id, 100, false);
        Get<IThugStoreService>().PurchaseItem(items.BrickPurchasableItem.Id, 0, false);
        SceneObjects.Make("UI Root/LoadingAndError:UIPanel", "UI Root/TableOfWeaponSelect:UITable", "UI Root/TableOfPowerSelect:UITable", "UI Root/TableOfCameraEffect:UITable", "UI Root/PreviewCharacterWidget:UIWidget");
        new GameObject("Gear").AddComponent<GearMenuHandler>();
        // Waits until the character preview has been placed under its widget.
        Until(() => Child("PreviewCharacterWidget").childCount == 1);
        Assert.NotNull(Child("PreviewCharacterWidget").GetComponentInChildren<CharacterPreview>());
        // The tables hold seven weapon rows, four power rows and one camera effect row.
        Assert.Equal((7, 4, 1), (Rows("TableOfWeaponSelect").Length, Rows("TableOfPowerSelect").Length, Rows("TableOfCameraEffect").Length));
        var weapons = Rows("TableOfWeaponSelect");
        var brick = Rows("TableOfPowerSelect").Single(r => Label(r, "ItemLabel").text == items.BrickPurchasableItem.DisplayName);
        // Choosing the first weapon row and the brick saves KnifePurchasableItem at level 0 and
        // BrickPurchasableItem on the single character, and marks the first row as checked.
        weapons[0].GetComponent<UIButton>().OnClick();
        brick.GetComponent<UIButton>().OnClick();
        var config = Get<IUserProfileService>().ResolveCharactersConfig().Single();
        Assert.Equal(("KnifePurchasableItem", 0, "BrickPurchasableItem"), (config.PurchasableWeaponTypeName, config.PurchasableWeaponLevel, config.PurchasablePowerModeTypeName));
        Assert.True(weapons[0].FindChildRecursive("ItemCheckMark").gameObject.activeSelf);
        weapons[1].GetComponent<UIButton>().OnClick(); // not bought: the weapon shop opens
        Assert.Equal(ItemPurchaseNavigationPage.Weapon, Get<ISceneLoader>().ResolveLastLoadExContext());
        Assert.Empty(Debug.Exceptions);
    }

    [Fact]
    public void ProfileListsItemsAndSetsAndWearingAHatDressesThePreview()
    {
        using var session = new GameServerSession();
        Get<IUserProfileService>().AddScoreAndCoin(0, 1000);
        SceneObjects.Make("UI Root/LoadingAndError:UIPanel", "UsernameLabel:UILabel", "CoinLabel:UILabel", "XpBar:UISlider", "UserRank:UILabel", "LevelTitleLabel:UILabel", "CharacterTouchArea:AudioSource", "UI Root/PreviewCharacterWidget:UIWidget");
        foreach (var name in new[] { "HatTable", "MustachTable", "SuteTable", "PantsTable", "OtherTable", "PurchasedItemsTable" })
            SceneObjects.Make("UI Root/" + name + ":UITable");
        var profile = new GameObject("Profile").AddComponent<ProfileMenuHandler>();
        EngineLoop.Frame();
        var hat = Rows("HatTable").Single();
        // With nothing bought, Other lists one row and the purchased list is empty; the single hat
        // row names the first custom item.
        Assert.Equal((1, 0), (Rows("OtherTable").Length, Rows("PurchasedItemsTable").Length));
        Assert.Equal(InfoResolver.ThugInfo.PurchasableItemConfig.CustomPurchasableItems[0].GetName(), Label(hat, "ItemLabel").text);
        // The Hat renderer's material texture shows whether a hat is worn.
        var hatRenderer = Child("Hat").GetComponent<Renderer>();

        // The first click buys and wears the hat: the row's caption changes, the hat joins the
        // purchased list, and the renderer gets the Hat1 texture.
        hat.FindChildRecursive("BtnBuy").GetComponent<UIButton>().OnClick();
        Assert.Equal(("بکن".Persian(), 1), (Label(hat, "BuyLabel").text, Rows("PurchasedItemsTable").Length));
        Assert.Equal("بکن".Persian(), Label(Rows("PurchasedItemsTable")[0], "BuyLabel").text);
        Assert.Equal("Hat1(Clone)", hatRenderer.material.mainTexture.name);
        // The second click takes the hat off: the texture goes away and the purchased row shows
        // the other caption.
        hat.FindChildRecursive("BtnBuy").GetComponent<UIButton>().OnClick();
        Assert.Null(hatRenderer.material.mainTexture);
        Assert.Equal("تن بزن".Persian(), Label(Rows("PurchasedItemsTable")[0], "BuyLabel").text);
        var saved = new GameObject("Disk").AddComponent<StorageService>().ResolveData<UserProfileService.UserProfileConfig>(); // as the next start reads it
        // Taking the hat off is saved: the character's purchasable id list is empty in what the
        // new StorageService reads.
        Assert.Empty(saved.CharacterConfigs.Single().PurchasableIds);
        // Touching the character plays the KerimTouch1 clip on the touch area's AudioSource.
        profile.OnCharacterTouchAreaClicked();
        Assert.Equal("KerimTouch1(Clone)", GameObject.Find("CharacterTouchArea").GetComponent<AudioSource>().clip.name);
        Assert.Empty(Debug.Exceptions);
    }

    [Fact]
    public void LootBoxListsBothBoxesAndThePacksAndOpensTheFreeBoxAfterTheCountdown()
    {
        using var session = new GameServerSession();
        Register("ali");
        SceneObjects.Make("UI Root/LoadingAndError:UIPanel", "CoinLabel:UILabel", "UsernameLabel:UILabel", "BoghcheKhafanRowGrid:UIGrid");
        // Both boxes get a grid, a remaining-count label and an open button; only the left box
        // also gets a timer.
        foreach (var side in new[] { "Left", "Right" })
            SceneObjects.Make($"{side}Boghche/{side}TreasureItemListPanel/{side}BoghcheItemGrid:UIGrid", $"{side}Boghche/{side}BoghcheRemain:UILabel", $"{side}Boghche/{side}OpenTreasureButtn:UIButton", "LeftBoghche/LeftBoghcheTimer:UILabel");
        foreach (var part in new[] { "CountDown:UILabel", "ItemName:UILabel", "BoghcheBaste:UITexture", "BoghcheBaz:UITexture", "ItemImage:UITexture", "SkinnerBackButton:UIButton" })
            SceneObjects.Make("UI Root/OpeningBoghche/" + part);
        var box = new GameObject("Box").AddComponent<SkinnerBoxHandler>();
        // Waits until the single coin pack has been listed.
        Until(() => GameObject.Find("BoghcheKhafanRowGrid").transform.childCount == 1);
        var pack = GameObject.Find("BoghcheKhafanRowGrid").transform.GetChild(0);
        // The pack shows 3 boxes for 1500.
        Assert.Equal(("3", "1500"), (Label(pack, "BoghcheKhafanCount").text, Label(pack, "BoghcheKhafanPrice").text));
        // The left box lists two items and the right box lists three.
        Assert.Equal((2, 3), (GameObject.Find("LeftBoghcheItemGrid").transform.childCount, GameObject.Find("RightBoghcheItemGrid").transform.childCount));
        pack.GetComponent<UIButton>().OnClick(); // Bazaar does not pay
        // Waits for the error label that the unpaid purchase brings up.
        Until(() => Child("ErrorLabel") != null);

        // Opening the left box starts a countdown shown as 3. Four Frame(1) calls outlast it,
        // after which the opened-box texture shows.
        box.OnOpenLeftTreasure();
        Assert.Equal("3", Label(Child("OpeningBoghche"), "CountDown").text);
        for (var i = 0; i < 4; i++) EngineLoop.Frame(1);
        Assert.True(Child("BoghcheBaz").gameObject.activeSelf);
        // The item shown is one of the free box's items, and the free box count drops to 0.
        Assert.Contains(Label(Child("OpeningBoghche"), "ItemName").text, InfoResolver.ThugInfo.SkinnerBoxInfo.Free.Items.Select(i => i.GetName()));
        Assert.Equal(0, Get<ISkinnerBoxService>().BoxCount(1));
        // Returning from the opening view must not throw.
        box.OnReturnSkinnerBoxClicked();
        Assert.Empty(Debug.Exceptions);
    }

    [Fact]
    public void MainMenuShowsThePreviewAndTheRankRewardWhoseButtonOpensTheCoinShop()
    {
        using var session = new GameServerSession();
        Register("ali");
        // 5000 score reaches rank 2, and the main menu shows that rank's reward in a RewardPanel.
        Get<IUserProfileService>().AddScoreAndCoin(5000, 0);
        // The objects the main menu handler finds by name. Specs ending in a colon make plain
        // GameObjects with no components.
        SceneObjects.Make("UI Root/LoadingAndError:UIPanel", "Logo/SabzeEyd:UIButton", "Logo/SabzeEyd/SabzeEydLabel:UILabel", "BoghcheMadarBozorg/BoghcheEnable:",
            "BoghcheMadarBozorg/BoghcheDisable:", "BoghcheMadarBozorg/BoghcheArrow:", "AvatarButton/LevelNumber:UILabel", "AvatarButton/RankLabel:UILabel",
            "StartButton:UIButton", "ShopButton:UIButton", "CoinLabel:UILabel", "UsernameLabel:UILabel", "MainPanel:UIPanel", "PreviewCharacterSprite:UIWidget",
            "NewsText:UILabel", "SherByTitle:UILabel", "Mesra1:UILabel", "Mesra2:UILabel", "Aks_Shaer:UITexture", "RegisterButtonContainer:UIWidget",
            "UsernameTitle:UILabel", "UI Root/RegisterPriceLabel:UILabel", "VersionNumber:UILabel", "Tarikh:UILabel", "UI Root/UpdateNotif:",
            "UI Root/FreeCoinPopUp:UIPanel", "UI Root/FreeCoinPopUp/VideoCoinLabel:UILabel", "VideoCoinLabelMainSceen:UILabel",
            "UI Root/NiazmandihaContent:UIWidget", "UI Root/AdsPosition:UIWidget", "UI Root/Camera:Camera");
        new GameObject("MainMenu").AddComponent<MainMenuHandler>();
        // Waits until the reward panel has been instantiated.
        Until(() => GameObject.Find("RewardPanel(Clone)") != null);
        Assert.NotNull(GameObject.Find("PreviewCharacterSprite").GetComponentInChildren<CharacterPreview>());
        var reward = GameObject.Find("RewardPanel(Clone)").transform;
        // The panel hangs under MainPanel, and its text ends with the shaped 10% discount message.
        Assert.Same(GameObject.Find("MainPanel").transform, reward.parent);
        Assert.EndsWith("10% تو خرید سکه تخفیف گرفتی".Persian(), Label(reward, "RewardText").text);
        // The reward button loads CoinPurchaseScene by the next frame.
        reward.FindChildRecursive("RewardButton").GetComponent<UIButton>().OnClick();
        EngineLoop.Frame();
        Assert.Equal("CoinPurchaseScene", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        Assert.Empty(Debug.Exceptions);
    }

    [Fact]
    public void GameOverShowsThePreviewAndPlaysAGameOverTrack()
    {
        // Without a running server, the game-over screen still builds the preview and picks a
        // track.
        using var session = new GameServerSession(false);
        SceneObjects.Make("PreviewCharacterWidget:UIWidget", "PageBackGround:AudioSource");
        new GameObject("GameOver").AddComponent<GameOverHandler>();
        EngineLoop.Frame();
        Assert.NotNull(GameObject.Find("PreviewCharacterWidget").GetComponentInChildren<CharacterPreview>());
        // The track plays through the PageBackGround AudioSource, and the clip loaded is
        // GameOver1.
        Assert.Equal("GameOver1(Clone)", GameObject.Find("PageBackGround").GetComponent<AudioSource>().clip.name);
        Assert.Empty(Debug.Exceptions);
    }
}
