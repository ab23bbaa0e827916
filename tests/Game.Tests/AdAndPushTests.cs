/*
 * Drives the main menu through a rewarded video and a delivered push notification. The constructor
 * builds the menu's UI tree under UI Root, adds MainMenuHandler and runs one frame. Each test then
 * calls handler methods or delivers a push, and waits with Until until a label shows the expected
 * text. The services come from the GameServerSession this class owns, and Dispose fails the test
 * when the game logged an exception.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;
using static GameServerSession;

/// <summary>
/// The rewarded video and the push, through the main menu; its scene's objects are made here (the host's part).
/// </summary>
public class AdAndPushTests : IDisposable
{
    /// <summary>
    /// Each entry is a slash path, then a colon and a comma-separated list of component names, with
    /// nothing after the colon for a bare object. The constructor prefixes every entry with "UI
    /// Root/", and FaultTests reuses this array to rebuild the same menu.
    /// </summary>
    internal static readonly string[] Scene =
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
    /// <summary>
    /// Field initializers run before the constructor body, so the fresh engine, data folder and
    /// services exist before SceneObjects.Make builds the menu.
    /// </summary>
    readonly GameServerSession _session = new GameServerSession();
    readonly MainMenuHandler _menu;

    public AdAndPushTests()
    {
        SceneObjects.Make(Scene.Select(spec => "UI Root/" + spec).ToArray());
        _menu = new GameObject("MainMenu").AddComponent<MainMenuHandler>();
        // One frame lets the new handler run its start-up against the objects made above before
        // any test calls it.
        EngineLoop.Frame();
    }

    /// <summary>
    /// Searches the whole UI Root tree and gives null while no such object exists, so Until can
    /// wait for a popup's label to appear.
    /// </summary>
    static string Shown(string label) => GameObject.Find("UI Root").transform.FindChildRecursive(label)?.GetComponent<UILabel>().text;

    [Fact]
    public void VideoCoinsAreAddedOnlyWhenTheVideoPlaysToItsEnd()
    {
        var store = Get<IThugStoreService>();
        var before = store.Balance;
        _menu.OnFreeCoinClicked();
        Until(() => GameObject.Find("FreeCoinPopUp") != null);
        // No video is ready yet, so this click ends in the error label and the balance stays as it
        // was.
        _menu.OnVideoClicked();
        Until(() => Shown("ErrorLabel") != null);
        Assert.Equal("ویدئو پخش نمی شود.".Persian(), Shown("ErrorLabel"));
        Assert.Equal(before, store.Balance);

        // Allows the next video to play to its end, so the second click is the one that pays.
        DeveloperInterface.PlayNextVideoForTest();
        _menu.OnVideoClicked();
        Until(() => Shown("CoinLabel") == (before + 25).ToString()); // the server's VideoCoin at level 0
        Assert.Equal(before + 25, store.Balance);
    }

    [Fact]
    public void DeliveredUpdatePushMakesTheMainMenuOfferTheUpdate()
    {
        // The payload carries the notification type and the caption that the title label must
        // show.
        Pushwoosh.Instance.Deliver("{\"NotificationType\":1,\"MessageCaption\":\"نسخه جدید\"}");
        Until(() => Shown("TitleLabel") != null);
        Assert.Equal("نسخه جدید".Persian(), Shown("TitleLabel"));
        Assert.Equal("ورژن جدید بازی در کافه بازار موجود است.به روز شود".Persian(), Shown("ErrorLabel"));
    }

    /// <summary>
    /// The exceptions are copied before the session is disposed, so anything logged while the
    /// server stops is not counted. The server is also stopped and the folder deleted before the
    /// assertion can throw.
    /// </summary>
    public void Dispose()
    {
        var exceptions = Debug.Exceptions.ToArray();
        _session.Dispose();
        Assert.Empty(exceptions);
    }
}
