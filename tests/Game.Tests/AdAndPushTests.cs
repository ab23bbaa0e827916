using System;
using UnityEngine;
using Xunit;
using static GameServerSession;

/// <summary>
/// The rewarded video and the push, through the main menu. Its scene is the host's part and the message box prefab
/// does not ship yet, so both are built in code: the objects the menu and the message box look up by name.
/// </summary>
public class AdAndPushTests : IDisposable
{
    static readonly string[] Scene =
    {
        "Logo/SabzeEyd:UIButton", "Logo/SabzeEyd/SabzeEydLabel:UILabel", "BoghcheMadarBozorg/BoghcheEnable:",
        "BoghcheMadarBozorg/BoghcheDisable:", "BoghcheMadarBozorg/BoghcheArrow:", "AvatarButton/LevelNumber:UILabel",
        "AvatarButton/RankLabel:UILabel", "StartButton:UIButton", "ShopButton:UIButton", "CoinLabel:UILabel", "UsernameLabel:UILabel",
        "MainPanel:UIPanel", "PreviewCharacterSprite:", "NewsText:UILabel", "SherByTitle:UILabel", "Mesra1:UILabel", "Mesra2:UILabel",
        "Aks_Shaer:UITexture", "RegisterButtonContainer:UIWidget", "UsernameTitle:UILabel", "RegisterPriceLabel:UILabel",
        "VersionNumber:UILabel", "Tarikh:UILabel", "UpdateNotif:", "FreeCoinPopUp:UIPanel", "FreeCoinPopUp/VideoCoinLabel:UILabel",
        "VideoCoinLabelMainSceen:UILabel", "NiazmandihaContent:UIWidget", "AdsPosition:UIWidget", "Camera:Camera",
        "LoadingAndError:UIPanel", "PushNotificator:PushNotificator"
    };
    static readonly string[] MessageBox =
    {
        "ErrorWindow:UISprite", "ErrorLabel:UILabel", "TitleLabel:UILabel", "BtnYes:UIButton", "BtnOk:UIButton",
        "BtnCancel:UIButton", "BtnCancel/BtnLabel:UILabel"
    };

    readonly GameServerSession _session = new GameServerSession();
    readonly MainMenuHandler _menu;

    public AdAndPushTests()
    {
        ServiceLocator.Register<IAssetBundleManager, TestAssets>();
        TestAssets.Prefabs.Clear();
        var root = new GameObject("UI Root").transform;
        foreach (var spec in Scene) Make(root, spec);
        var prefabs = new GameObject("Prefabs");
        prefabs.SetActive(false);
        TestAssets.Prefabs[@"Characters\PlayerCharacter\Kerim\KerimPreviewCharacter"] = Make(prefabs.transform, "Kerim:");
        TestAssets.Prefabs["Error_Prefab"] = Make(prefabs.transform, "Error_Prefab:");
        foreach (var spec in MessageBox) Make(TestAssets.Prefabs["Error_Prefab"].transform, spec);
        _menu = new GameObject("MainMenu").AddComponent<MainMenuHandler>();
        EngineLoop.Frame();
    }

    /// <summary>"Parent/Child:Component,..." under the root, reusing existing parents.</summary>
    static GameObject Make(Transform root, string spec)
    {
        var parts = spec.Split(':');
        foreach (var name in parts[0].Split('/'))
        {
            var child = root.Find(name);
            if (child == null) { child = new GameObject(name).transform; child.parent = root; }
            root = child;
        }
        foreach (var type in parts[1].Split(',', StringSplitOptions.RemoveEmptyEntries))
            root.gameObject.AddComponent(typeof(UILabel).Assembly.GetType(type) ?? typeof(MainMenuHandler).Assembly.GetType(type) ?? typeof(Camera));
        return root.gameObject;
    }

    static string Shown(string label) => GameObject.Find("UI Root").transform.FindChildRecursive(label)?.GetComponent<UILabel>().text;

    [Fact]
    public void VideoCoinsAreAddedOnlyWhenTheVideoPlaysToItsEnd()
    {
        var store = Get<IThugStoreService>();
        var before = store.Balance;
        _menu.OnFreeCoinClicked();
        Until(() => GameObject.Find("FreeCoinPopUp") != null);
        _menu.OnVideoClicked();
        Until(() => Shown("ErrorLabel") != null);
        Assert.Equal("ویدئو پخش نمی شود.".Persian(), Shown("ErrorLabel"));
        Assert.Equal(before, store.Balance);

        DeveloperInterface.PlayNextVideoForTest();
        _menu.OnVideoClicked();
        Until(() => Shown("CoinLabel") == (before + 25).ToString()); // the server's VideoCoin at level 0
        Assert.Equal(before + 25, store.Balance);
    }

    [Fact]
    public void DeliveredUpdatePushMakesTheMainMenuOfferTheUpdate()
    {
        Pushwoosh.Instance.Deliver("{\"NotificationType\":1,\"MessageCaption\":\"نسخه جدید\"}");
        Until(() => Shown("TitleLabel") != null);
        Assert.Equal("نسخه جدید".Persian(), Shown("TitleLabel"));
        Assert.Equal("ورژن جدید بازی در کافه بازار موجود است.به روز شود".Persian(), Shown("ErrorLabel"));
    }

    public void Dispose()
    {
        var exceptions = Debug.Exceptions.ToArray();
        ServiceLocator.Register<IAssetBundleManager, AssetBundleManager>();
        _session.Dispose();
        Assert.Empty(exceptions);
    }
}
