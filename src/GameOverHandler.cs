/*
 * Sets up the game-over screen: Start adds a preview character under its widget and plays a
 * randomly chosen game-over track on the background audio source. The two buttons load either the
 * gear scene or the main menu.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using Info;
using Audio;
public class GameOverHandler : MonoBehaviour
{
    private UserManagement.IUserManagementService _userManagementService;
    private IUiHelperService _uiHelperService;
    private AudioSource _pageBackGround;
    private PseudoRandom _pseudoRandom = new PseudoRandom();
    // Use this for initialization
    private void Start ()
    {
        ServiceInitializer.Initialize();
        GameObject prefab = ServiceLocator.Resolve<IAssetBundleManager>().ResolveObject<GameObject>("Characters\\PlayerCharacter\\Kerim\\KerimPreviewCharacter");
        NGUITools.AddChild(GameObject.Find("PreviewCharacterWidget"), prefab);
        UnityEngine.Object.DestroyObject(prefab);
        _pageBackGround = GameObject.Find("PageBackGround").GetComponent<AudioSource>();
        AudioData[] gameOverMusic = InfoResolver.ThugInfo.MusicInfo.GameOverMusic;
        // Picks one entry from the configured list with the field's PseudoRandom instance; the
        // clip named by that entry is loaded and assigned before Play.
        AudioData audio = _pseudoRandom.Random(gameOverMusic);
        _pageBackGround.GetComponent<AudioSource>().clip = ServiceLocator.Resolve<IAssetBundleManager>().ResolveObject<AudioClip>(audio.AudioAsset);
        _pageBackGround.GetComponent<AudioSource>().Play();
    }

    // Update is called once per frame
    void Update ()
    {
	}

    public void OnAgainClicked()
    {
        ServiceLocator.Resolve<ISceneLoader>().LoadScene("GearScene");
    }

    public void OnMainMenuClicked()
    {
        ServiceLocator.Resolve<ISceneLoader>().LoadScene("MainMenuScene");
    }
}
