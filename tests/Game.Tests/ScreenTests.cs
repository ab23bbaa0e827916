/*
 * Checks PickWindow's enemy chances, UITable.EnsureVisible's scroll position, PopUpWindowToggle's
 * handling of the back key through the scene loader, and the sponsor video screen's movie call,
 * building each component on bare GameObjects.
 */
using System.Linq;
using Info;
using UnityEngine;
using Xunit;
using static GameServerSession;

/// <summary>The screens' own logic that runs without their scenes.</summary>
public class ScreenTests
{
    [Fact]
    public void PickWindowSlidesAlongTheCurveAndPastTheLastSceneOffersOnlyTheLastCharacter()
    {
        var characters = Enumerable.Range(0, 4).Select(i => new AiCharacterInfo()).ToArray();
        // Four characters over a straight-line curve, with 4 as the last argument. At step 2 the
        // chances run 0.75, 0.625, 0.5 and 0.375, each 0.125 below the one before.
        var window = new PickWindow(characters, new AnimationCurve(new Keyframe(0, 0, 1, 1), new Keyframe(1, 1, 1, 1)), 4);
        Assert.Equal(new[] { 0.75f, 0.625f, 0.5f, 0.375f }, window.GetEnemies(2).Select(c => c.Chance));
        // At 4 only the last character remains, at chance 1.
        var last = Assert.Single(window.GetEnemies(4));
        Assert.Same(characters[3], last.CharacterInfo);
        Assert.Equal(1f, last.Chance);
    }

    [Fact]
    public void EnsureVisibleScrollsToTheChildsShareOfTheTable()
    {
        NewDevice();
        var table = new GameObject("Table").AddComponent<UITable>();
        table.mPanel = new GameObject("Panel").AddComponent<UIPanel>();
        var bar = new GameObject("Bar").AddComponent<UIProgressBar>();
        table.mPanel.gameObject.AddComponent<UIScrollView>().verticalScrollBar = bar;
        var rows = Enumerable.Range(0, 10).Select(i => new GameObject("Row" + i).transform).ToArray();
        foreach (var row in rows)
            row.parent = table.transform;
        // With ten rows, scrolling to row 7 sets the bar to 0.8, matching (7 + 1) / 10, and going
        // back to row 3 sets it to 0.3, matching 3 / 10.
        table.EnsureVisible(rows[7]);
        Assert.Equal(0.8f, bar.value);
        table.EnsureVisible(rows[3]);
        Assert.Equal(0.3f, bar.value);
    }

    [Fact]
    public void PopUpTakesTheBackKeyWhileOpenAndEscapeClosesIt()
    {
        using var session = new GameServerSession(false);
        var toggle = new GameObject("ShopButton").AddComponent<PopUpWindowToggle>();
        toggle.DialoguePanel = new GameObject("Panel");
        toggle.ActivatorButton = new GameObject("Open").AddComponent<UIButton>();
        toggle.BackGroundButton = new GameObject("Background").AddComponent<UIButton>();
        // The first frame hides the panel.
        EngineLoop.Frame();
        Assert.False(toggle.DialoguePanel.activeSelf);

        toggle.ActivatorButton.OnClick();
        toggle.BackGroundButton.OnClick(); // HideWithBackgroundClick is off
        Assert.True(toggle.DialoguePanel.activeSelf);
        // While the popup is open the scene loader's return is off, so the back key belongs to the
        // popup.
        Assert.False(Get<ISceneLoader>().IsReturnActive);

        // Releasing Escape and running a frame closes the popup and turns the return back on.
        Input.Release(KeyCode.Escape);
        EngineLoop.Frame();
        Assert.False(toggle.DialoguePanel.activeSelf);
        Assert.True(Get<ISceneLoader>().IsReturnActive);

        var shown = new GameObject("Shown").AddComponent<PopUpWindowToggle>(); // a panel that starts visible
        (shown.DialoguePanel, shown.ActivatorButton, shown.IsDialoguePanelActive) = (new GameObject("Panel2"), new GameObject("Open2").AddComponent<UIButton>(), true);
        // A panel marked active from the start closes on its first click and leaves the return
        // active.
        EngineLoop.Frame();
        shown.ActivatorButton.OnClick();
        Assert.Equal((false, true), (shown.DialoguePanel.activeSelf, Get<ISceneLoader>().IsReturnActive));
    }

    [Fact]
    public void SponsorVideoScreenPlaysTheMovieTheServerSettingsName()
    {
        using var session = new GameServerSession();
        new GameObject("Video").AddComponent<AlneNixVideoMenuHandler>();
        // Waits until the handler logs a full-screen movie call for the video that the server's
        // settings name.
        Until(() => Debug.Logs.Contains("Handheld.PlayFullScreenMovie: http://www.gameserver.example/video/1.mp4"));
    }
}
