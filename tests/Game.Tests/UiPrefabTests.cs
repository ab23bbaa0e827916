/*
 * Checks the message box and loading overlay prefabs, first on a panel under "UI Root" and then on
 * one under a level root named "UI". ShowMessage resolves with the result of the button pressed.
 * The box is removed from the panel after a frame.
 */
using System.Collections.Generic;
using Info;
using UnityEngine;
using Object = UnityEngine.Object;
using Xunit;
using static GameServerSession;

/// <summary>Screens' prefabs, loaded through the game's AssetBundleManager from the shipped bundles.</summary>
public class UiPrefabTests
{
    [Fact]
    public void MessageBoxAnswersTheButtonPressedAndLoadingShowsOnce()
    {
        using var session = new GameServerSession(false);
        var panel = SceneObjects.Make("UI Root/LoadingAndError:UIPanel").transform;
        var answers = new List<MessageBoxResultType>();
        var ui = Get<IUiHelperService>();

        ui.ShowMessage("m", "t", MessageBoxButtonType.Ok, MessageBoxIcon.Error).Then(answers.Add);
        Assert.Equal("m", panel.FindChildRecursive("ErrorLabel").GetComponent<UILabel>().text);
        Assert.False(panel.FindChildRecursive("BtnYes").gameObject.activeSelf);
        panel.FindChildRecursive("BtnOk").GetComponent<UIButton>().OnClick();
        EngineLoop.Frame();
        ui.ShowMessage("m", "t", MessageBoxButtonType.YesNo, MessageBoxIcon.Warning).Then(answers.Add);
        // In a YesNo box BtnCancel answers No.
        panel.FindChildRecursive("BtnCancel").GetComponent<UIButton>().OnClick();
        EngineLoop.Frame();
        Assert.Equal(new[] { MessageBoxResultType.Ok, MessageBoxResultType.No }, answers);
        Assert.Equal(0, panel.childCount);

        ui.ShowLoading();
        // A second ShowLoading while one is shown adds no extra child.
        ui.ShowLoading();
        Assert.Equal(1, panel.childCount);
        ui.HideLoading();
        EngineLoop.Frame();
        Assert.Equal(0, panel.childCount);

        Object.Destroy(panel.parent.gameObject); // a game level's root is named UI
        EngineLoop.Frame();
        var levelPanel = SceneObjects.Make("UI/LoadingAndError:UIPanel").transform;
        ui.ShowLoading();
        Assert.Equal(1, levelPanel.childCount);
        ui.HideLoading();
        // With no coins the purchase fails; the wait below expects a second child to appear beside
        // the panel under the UI root.
        ui.PurchaseItem(InfoResolver.ThugInfo.PurchasableItemConfig.KnifePurchasableItem.Id, 100); // no coins
        Until(() => levelPanel.parent.childCount == 2);
        Assert.Empty(Debug.Exceptions);
    }
}
