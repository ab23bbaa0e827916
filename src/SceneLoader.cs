/*
 * Loads scenes by name, switches music for each target and keeps a back stack so Escape returns to
 * the previous screen. LoadSceneEx opens a scene that must report back through ResolveSceneStatus.
 * That call settles the returned promise and, on failure, goes back to the scene that was open
 * before. The main menu and main game scenes clear the stack, and in them, as in the latest Ex
 * scene, Escape raises RequestExit. A helper extension puts a registration check in front of
 * navigation and offers the register scene first.
 */
using System;
using Audio;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UserManagement;
using Task;

#region using

#endregion

[Service(AutoLoad = true)]
public class SceneLoader : MonoBehaviour, ISceneLoader
{
    #region Fields

    /// <summary>
    /// Scene names passed to the scene manager; MainGameScene maps to a scene with a different
    /// name.
    /// </summary>
    public const string RegisterScene = "RegisterScene";

    public const string ProfileScene = "ProfileScene";

    public const string CoinPurchaseScene = "CoinPurchaseScene";

    public const string LeaderBoardScene = "LeaderBoardScene";

    public const string GearScene = "GearScene";

    public const string FreeCoinScene = "FreeCoinScene";

    public const string SettingsScene = "SettingsScene";

    public const string ItemPurchaseScene = "ItemPurchaseScene";

    public const string AboutUsScene = "AboutUsScene";

    public const string TrailerScene = "TrailerScene";

    public const string GameOverScene = "GameOverScene";

    public const string CompletionProfile = "CompletionProfile";

    public const string MainMenuScene = "MainMenuScene";

    public const string MainGameScene = "TestLevel";

    public const string AlneNixVideoScene = "AlneNixVideoScene";

    public const string LevelFinishedScene = "LevelFinishedScene";

    public const string LevelSelectionScene = "LevelSelectionScene";

    public const string CoinPurchaseReport = "CoinPurchaseReport";

    public const string SkinnerBoxScene = "SkinnerBoxScene";

    /// <summary>
    /// Back stack of scene names: forward loads push the scene being left, and back navigation pops
    /// it.
    /// </summary>
    private readonly Stack<string> _scenes = new Stack<string>();

    /// <summary>
    /// Scene this loader last loaded, starting as the main menu. Escape handling and the push rule
    /// both compare against it.
    /// </summary>
    private string _currentScene = MainMenuScene;

    /// <summary>
    /// Pending promise for the latest LoadSceneEx, null once settled. A new LoadSceneEx replaces an
    /// unsettled one without settling it.
    /// </summary>
    private ComplitionDeferred<object> _deferred;

    private object _lastContext;

    /// <summary>
    /// Scene that was open when LoadSceneEx was called; a failed result returns here.
    /// </summary>
    private string _beforExSceneName;

    /// <summary>
    /// Target of the latest LoadSceneEx. Escape in this scene requests exit instead of popping.
    /// </summary>
    private string _lastExSceneName;


    #endregion Fields

    #region Constructors

    public SceneLoader()
    {
        // Escape handling is on by default; callers can turn it off through IsReturnActive.
        this.IsReturnActive = true;
    }

    #endregion Constructors

    #region Public Events

    public event EventHandler RequestExit;

    #endregion Public Events

    #region Private Methods

    private void Start()
    {
    }

    private void Update()
    {
        if (IsReturnActive && Input.GetKeyUp(KeyCode.Escape))
        {
            // Escape order: main menu, main game and the last Ex scene request exit. The video
            // scene reports an unfinished video and then pops. The results screen ignores Escape.
            // Any other scene pops when the stack has an entry.
            if (_currentScene == MainMenuScene)
                OnRequestExit();
            else if (_currentScene == MainGameScene)
                OnRequestExit();
            else if (this._currentScene == this._lastExSceneName)
                this.OnRequestExit();
            else if(_currentScene == AlneNixVideoScene)
            {
                ((AdvertisementService)ServiceLocator.Resolve<IAdvertisementService>()).OnAlneNixVideoFinished(false);
                // Requires a stack entry, since Pop on an empty Stack throws
                // InvalidOperationException.
                LoadSceneInternally(_scenes.Pop(),false);
            }
            else if (_currentScene != LevelFinishedScene)
            {
                if (_scenes.Any())
                    LoadSceneInternally(_scenes.Pop(),false);
            }
        }
    }

    public bool IsReturnActive { get; set; }

    /// <summary>
    /// Forward navigation: the scene being left may be pushed, under the rules in
    /// LoadSceneInternally.
    /// </summary>
    public void LoadScene(string sceneName)
    {
        LoadSceneInternally(sceneName, true);
    }

    /// <summary>
    /// The scene being left is not pushed; it is remembered for a failed result instead. The target
    /// reads its context through ResolveLastLoadExContext.
    /// </summary>
    public ComplitionPromise<object> LoadSceneEx(string sceneName, object context)
    {
        this._deferred = new ComplitionDeferred<object>();
        this._lastContext = context;
        this._lastExSceneName = sceneName;
        this._beforExSceneName = _currentScene;
        LoadSceneInternally(sceneName, false);
        return _deferred.Promise();
    }

    public object ResolveLastLoadExContext()
    {
        return _lastContext;
    }

    public void ResolveSceneStatus(bool secceded, object context)
    {
        // The field is cleared before settling, so a callback that starts another LoadSceneEx
        // keeps its new deferred. With none pending there is nothing to settle.
        var complitionDeferred = this._deferred;
        this._deferred = null;
        if (secceded)
            complitionDeferred?.Resolve(context);
        else
        {
            complitionDeferred?.Reject();
            // On failure, goes back without pushing to the scene that was open before LoadSceneEx.
            LoadSceneInternally(_beforExSceneName, false);
        }
    }

    private void LoadSceneInternally(string sceneName, bool addToStack)
    {
        // Music is set before any early return, so every path changes it.
        ConfigMusic(sceneName);

        // Clearing here means the results screen can't be left by popping back.
        if (sceneName == LevelFinishedScene)
            _scenes.Clear();


        // Checked against the scene being left, before _currentScene changes, so leaving the main
        // menu hides its ad wall.
        if (this._currentScene == MainMenuScene)
            ServiceLocator.Resolve<IAdvertisementService>().HideWall();

        if (sceneName == MainMenuScene)
        {
            // Main menu and main game are stack roots: both clear the history and skip the push.
            _scenes.Clear();
            _currentScene = MainMenuScene;
            SceneManager.LoadScene(MainMenuScene);
            return;
        }

        if (sceneName == MainGameScene)
        {
            _scenes.Clear();
            _currentScene = MainGameScene;
            SceneManager.LoadScene(sceneName);
            return;
        }
        
        // Only forward loads push, because pops pass addToStack false. The results screen is never
        // pushed and never pushes the scene before it, nor is a LoadSceneEx scene once it has
        // reported its result.
        if (this._currentScene!= LevelFinishedScene && sceneName != LevelFinishedScene && addToStack && !string.IsNullOrEmpty(_currentScene) && (_currentScene != _lastExSceneName || _deferred != null))
            _scenes.Push(_currentScene);

        
        _currentScene = sceneName;
        SceneManager.LoadScene(sceneName);
    }

    /// <summary>
    /// The main game sets audio speed to 1 and game music. The about, trailer, game over and
    /// results scenes pause music. Every other scene gets menu music.
    /// </summary>
    private static void ConfigMusic(string sceneName)
    {
        if (sceneName == MainGameScene)
        {
            ServiceLocator.Resolve<IAudioService>().Speed = 1;
        }
        if (sceneName == AboutUsScene ||
                   sceneName == TrailerScene ||
                   sceneName == GameOverScene ||
                    sceneName == LevelFinishedScene)
        {
            ServiceLocator.Resolve<IAudioService>().PauseMusic();
        }

        else if (sceneName == MainGameScene)
        {
            ServiceLocator.Resolve<IAudioService>().SetMusicState(MusicState.Game, true);
        }
        else
        {
            ServiceLocator.Resolve<IAudioService>().SetMusicState(MusicState.Menu, true);
        }
    }

    /// <summary>
    /// Goes back one step; does nothing when the stack is empty.
    /// </summary>
    public void LoadLastScene()
    {
        if (_scenes.Any())
            LoadSceneInternally(_scenes.Pop(), false);
    }

    #endregion Private Methods

    #region Others

    protected virtual void OnRequestExit()
    {
        if (RequestExit != null)
            RequestExit(this, EventArgs.Empty);
    }

    #endregion Others

    #region Update

    #endregion Update
}

#region using

#endregion

public static class SceneLoaderHelper
{
    #region Public Methods

    /// <summary>
    /// Registered users go straight to the scene, through LoadSceneEx when a navigation page is
    /// given. Others get a yes/no message, and only Yes leads anywhere: to the register scene, then
    /// on to the target once that scene resolves successfully.
    /// </summary>
    public static void CheckRegisteredUserAndLoadScene(this ISceneLoader sceneLoader, string sceneName, ItemPurchaseNavigationPage? navigationPage)
    {
        if (ServiceLocator.Resolve<IUserManagementService>().IsRegistered)
        {
            if (!navigationPage.HasValue)
                sceneLoader.LoadScene(sceneName);
            else
                sceneLoader.LoadSceneEx(sceneName, navigationPage.Value);
        }
        else
        {
            ServiceLocator.Resolve<IUiHelperService>()
                            .ShowMessage(".ﯼﺪﺸﻧ ﻞﺻﻭ ﺭﻭﺮﺳ ﻪﺑ\n\r؟ﯽﺷ ﻞﺻﻭ ﯽﯾﺍﻮﺧ ﯽﻣ", string.Empty, MessageBoxButtonType.YesNo, MessageBoxIcon.Information)
                                .Then(type =>
                                {
                                    switch (type)
                                    {
                                        case MessageBoxResultType.None:
                                            break;
                                        case MessageBoxResultType.Ok:
                                            break;
                                        case MessageBoxResultType.Cancel:
                                            break;
                                        case MessageBoxResultType.No:
                                            break;
                                        case MessageBoxResultType.Yes:
                                            // The register scene goes through LoadSceneEx, so the
                                            // continuation runs only after it calls
                                            // ResolveSceneStatus with success. On failure, the
                                            // loader returns to the scene before it.
                                            ServiceLocator.Resolve<ISceneLoader>().LoadSceneEx(SceneLoader.RegisterScene, null)
                                                .Then(o =>
                                                {
                                                    if (!navigationPage.HasValue)
                                                        sceneLoader.LoadScene(sceneName);
                                                    else
                                                        sceneLoader.LoadSceneEx(sceneName, navigationPage.Value);
                                                });
                                            break;
                                        // A result outside the listed enum values throws inside
                                        // the promise callback.
                                        default: throw new ArgumentOutOfRangeException();
                                    }
                                });
        }
    }

    #endregion Public Methods
}
