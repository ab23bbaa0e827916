/*
 * Shows and hides a dialogue panel on UIButton clicks and the Escape key, keeping the scene
 * loader's IsReturnActive flag opposite to the panel's visibility. Start applies the initial state
 * and registers the click handlers. ActivationTime stores the frame time of the last show or hide.
 */
using UnityEngine;

public class PopUpWindowToggle : MonoBehaviour
{
    public GameObject DialoguePanel;
    public UIButton ActivatorButton;
    public UIButton DeactivatorButton;
    public bool HideWithBackgroundClick;
    public UIButton BackGroundButton;

    private float ActivationTime = 0;

    public bool IsDialoguePanelActive = false;

    void Start ()
    {
        if (DialoguePanel != null) DialoguePanel.SetActive(IsDialoguePanelActive);
        // Handlers are bound by method-name string, so renaming these methods silently breaks the
        // wiring.
        if (ActivatorButton != null) ActivatorButton.onClick.Add(new EventDelegate(this, "ActivatorClicked"));
        if (DeactivatorButton != null) DeactivatorButton.onClick.Add(new EventDelegate(this, "DeactivatorClicked"));
        if (BackGroundButton != null) BackGroundButton.onClick.Add(new EventDelegate(this, "BackGroundClicked"));
    }

    void Update()
    {
        // Time.time is fixed within a frame, so Escape is ignored during the frame the panel
        // changed, and it works only while IsReturnActive is false.
        if (ActivationTime != Time.time &&
            DialoguePanel.activeSelf &&
            !ServiceLocator.Resolve<ISceneLoader>().IsReturnActive &&
            Input.GetKeyUp(KeyCode.Escape))
        {
            DeactivatorClicked();
        }
    }

    public void ActivatorClicked()
    {
        ActivationTime = Time.time;
        DialoguePanel.SetActive(!IsDialoguePanelActive);
        // Back navigation is left to the panel only while the panel shows.
        ServiceLocator.Resolve<ISceneLoader>().IsReturnActive = !DialoguePanel.activeSelf;
    }

    public void DeactivatorClicked()
    {
        ActivationTime = Time.time;
        DialoguePanel.SetActive(false);
        ServiceLocator.Resolve<ISceneLoader>().IsReturnActive = true;
    }

    public void BackGroundClicked()
    {
        if (HideWithBackgroundClick)
        {
            DeactivatorClicked();
        }
    }
}
