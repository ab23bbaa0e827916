/*
 * Builds the login and registration screen. Start fills a table with one selectable row per region
 * fetched from the user management service, and LoginClicked drives the main flow. A login is
 * tried first. If the server rejects the username or password, the same credentials plus the
 * selected region are sent as a registration. A successful login updates the profile and returns
 * to the main menu. The scene loader's exit request is answered with false while this object
 * lives.
 */
using System;
using System.Linq;
using UnityEngine;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine.SceneManagement;
using UserManagement;
using UserProfile;

/// <summary>
/// Register menu handler MonoBehavior class
/// </summary>
public class RegisterMenuHandler : MonoBehaviour
{

    #region Inner Class

    /// <summary>
    /// Pairs a fetched region with whether its row is currently ticked; at most one entry is
    /// selected at a time.
    /// </summary>
    private class RegionData
    {
        #region Properties

        /// <summary>
        /// Gets or sets    Region info
        /// </summary>
        public RegionInfo RegionInfo { get; set; }

        /// <summary>
        /// Gets or sets    Is this region selected
        /// </summary>
        public bool IsSelected { get; set; }

        #endregion
    }

    #endregion

    #region Fields

    /// <summary>
    /// These are filled in Start, so no button callback may run before Start has completed.
    /// </summary>
    private UIButton _loginButton;
    private UIInput _usernameInput;
    private UILabel _errorLabel;
    private IUserManagementService _userManagementService;
    private IConnectionService _connectionService;
    private IUiHelperService _uiHelperService;
    /// <summary>
    /// Maps each spawned row object to its region data. Row click handlers and the login flow read
    /// the selection from here.
    /// </summary>
    private Dictionary<GameObject, RegionData> _regionDatas = new Dictionary<GameObject, RegionData>();

    #endregion

    #region Unity Callbacks

    /// <summary>
    /// ServiceInitializer.Initialize has to run before any ServiceLocator.Resolve call below, which
    /// is why it comes first.
    /// </summary>
    private void Start()
    {
        ServiceInitializer.Initialize();
        ServiceLocator.Resolve<ISceneLoader>().RequestExit += OnRequestExit;
        _userManagementService = ServiceLocator.Resolve<IUserManagementService>();
        _connectionService = ServiceLocator.Resolve<IConnectionService>();
        _loginButton = GameObject.Find("LoginButton").GetComponent<UIButton>();
        _usernameInput = GameObject.Find("UsernameInput").GetComponent<UIInput>();
        _errorLabel = GameObject.Find("ErrorLabel").GetComponent<UILabel>();
        _uiHelperService = ServiceLocator.Resolve<IUiHelperService>();
        // The loading overlay stays up until the region request either succeeds or fails; both
        // callbacks hide it.
        _uiHelperService.ShowLoading();
        _userManagementService.ResolveRegions().Then(infos =>
            {
                _uiHelperService.HideLoading();
                var regionSelectorTable = GameObject.Find("RegionSelectionTable").GetComponent<UITable>();

                foreach (var region in infos)
                {
                    // One prefab object is resolved per region and then handed to
                    // NGUITools.AddChild, which instantiates a copy under the table.
                    var regionPrefab = ServiceLocator.Resolve<IAssetBundleManager>().ResolveObject<GameObject>("ui_items", "RegionRowPrefab");
                    var child = NGUITools.AddChild(regionSelectorTable.gameObject, regionPrefab);
                    // The resolved object is destroyed once AddChild has made its copy, so only
                    // the copy stays in the scene.
                    Destroy(regionPrefab);
                    _regionDatas.Add(child, new RegionData { RegionInfo = region });
                    var regionNameLabel = child.transform.FindChildRecursive("RegionLabel").GetComponent<UILabel>();
                    regionNameLabel.text = region.name.Persian();
                    var rowButton = child.transform.FindChildRecursive("BackRow").GetComponent<UIButton>();
                    // Selection is exclusive. For example, with rows A and B and A ticked,
                    // clicking B clears A's flag and hides A's Check, then sets B's flag and shows
                    // B's Check.
                    rowButton.onClick.Add(new EventDelegate(() =>
                    {
                        foreach (var pair in _regionDatas)
                        {
                            if (pair.Value.IsSelected)
                            {
                                pair.Key.transform.FindChildRecursive("Check").gameObject.SetActive(false);
                            }
                            pair.Value.IsSelected = false;
                        }
                        _regionDatas[child].IsSelected = true;
                        child.transform.FindChildRecursive("Check").gameObject.SetActive(true);
                    }));
                }
                // Asks the NGUI table to lay out the newly added rows.
                regionSelectorTable.repositionNow = true;
            }, () =>
                {
                    // On failure, an error box is shown and the main menu loads once it is
                    // dismissed.
                    _uiHelperService.HideLoading();
                    _uiHelperService.ShowMessage("عدم دسترسی به سرور".Persian(), "خطا".Persian(), MessageBoxButtonType.Ok, MessageBoxIcon.Error).Then(type => ServiceLocator.Resolve<ISceneLoader>().LoadScene("MainMenuScene"));
                });
        // The login button starts disabled and is re-enabled by the change callbacks once a
        // username is typed.
        _errorLabel.text = string.Empty;
        _loginButton.isEnabled = false;
    }


    /// <summary>
    /// Every exit request from the scene loader is answered with false while this screen is open.
    /// </summary>
    private void OnRequestExit(object sender, EventArgs eventArgs)
    {
        ServiceLocator.Resolve<ISceneLoader>().ResolveSceneStatus(false);
    }


    private void OnDestroy()
    {
        // Unsubscribes so the scene loader, which outlives this object, stops calling back into a
        // destroyed handler.
        ServiceLocator.Resolve<ISceneLoader>().RequestExit -= OnRequestExit;
    }

    #endregion

    #region Callbacks

    /// <summary>
    /// called when register button is clicked
    /// </summary>
    public void RegisterClicked()
    {
        // Locks the form and shows the loading overlay; nothing in this method unlocks it again.
        _loginButton.isEnabled = false;
        _usernameInput.enabled = false;
        _errorLabel.text = string.Empty;
        _uiHelperService.ShowLoading();
    }


    /// <summary>
    /// called when login button is clicked
    /// </summary>
    public void LoginClicked()
    {
        // The button and input are locked first so a second click cannot start a parallel login.
        _loginButton.isEnabled = false;
        _usernameInput.enabled = false;
        _errorLabel.text = string.Empty;
        string password = null;
        // Login is refused when the single-line username fails ValidPersian; after the message the
        // form is unlocked again.
        if (!_usernameInput.value.SingleLine().ValidPersian())
        {
            // The title and message strings are run through Persian() before display, as every
            // shown string here is.
            ServiceLocator.Resolve<IUiHelperService>().ShowMessage("نام کاربری اشتباه است.".Persian() + "\n" + "نام کاربری را انگلیسی وارد کنید.".Persian(), "محله".Persian(), MessageBoxButtonType.Ok, MessageBoxIcon.Error);
            _usernameInput.enabled = true;
            CheckForLoginEnabality();
            return;
        }

        // The password is the random secret kept with this device's stored credentials, so a
        // later login from this device matches it.
        var storedAuthentication = ServiceLocator.Resolve<IStorageService>().ResolveData<AuthenticationData>();
        password = storedAuthentication == null ? null : storedAuthentication.Password;

        // Until a login or registration has stored one, a new random GUID is made; the first
        // attempt that succeeds stores it.
        if (string.IsNullOrEmpty(password))
        {
            var guid = Guid.NewGuid();
            password = guid.ToString();
        }

        _uiHelperService.ShowLoading();
        // The username is sent through SingleLine, the same form that was validated above.
        _connectionService.Login(new AuthenticationData
            {
                Username = _usernameInput.value.SingleLine(),
                Password = password
            }).Then(() =>
                {
                    // On success, the login reward is cleared first. The main menu loads only
                    // after the profile update for first login completes.
                    ServiceLocator.Resolve<IRewardService>().ClearRewardForLogin();
                    ServiceLocator.Resolve<IUserProfileService>().UpdateUserDataForFirstLogin().Then(() => ServiceLocator.Resolve<ISceneLoader>().LoadScene("MainMenuScene"));
                }, errorStatus =>
                    {
                        // Unlike the success path, every error path is expected to hide the
                        // loading overlay itself.
                        switch (errorStatus)
                        {
                            case LoginErrorResultStatus.CannotConnectToServer:
                                _errorLabel.text = "عدم دسترسی به سرور".Persian();
                                _uiHelperService.HideLoading();
                                break;
                            // A rejected username or password is treated as an unknown account and
                            // turned into a registration, which needs a region.
                            case LoginErrorResultStatus.InvalidUsernameOrPassword:
                                // With no row ticked, the user is told to pick a region and
                                // nothing is sent.
                                if (_regionDatas.All(pair => !pair.Value.IsSelected))
                                {
                                    _uiHelperService.HideLoading();
                                    ServiceLocator.Resolve<IUiHelperService>().ShowMessage("محل تو انتخاب کن".Persian(), "محله".Persian(), MessageBoxButtonType.Ok, MessageBoxIcon.Error);
                                    break;
                                }
                                // The All check above guarantees a ticked row, so First here finds
                                // one rather than throwing.
                                _userManagementService.Register(new AuthenticationData
                                    {
                                        Username = _usernameInput.value,
                                        Password = password,
                                        RegionId = _regionDatas.First(pair => pair.Value.IsSelected).Value.RegionInfo.id,
                                    }).Then(() =>
                                        {
                                            // After registration succeeds, the scene loader's
                                            // status is resolved with true instead of loading a
                                            // scene directly.
                                            _uiHelperService.HideLoading();
                                            ServiceLocator.Resolve<ISceneLoader>().ResolveSceneStatus(true);
                                        }, status =>
                                            {
                                                _uiHelperService.HideLoading();
                                                switch (status)
                                                {
                                                    case RegisterationErrorResultStatus.CannotConnectToServer:
                                                        _errorLabel.text = "عدم دسترسی به سرور".Persian();
                                                        _uiHelperService.HideLoading();
                                                        _usernameInput.enabled = true;
                                                        CheckForRegisterEnabality();
                                                        break;
                                                    // A taken name empties the input so the user must
                                                    // type a new one.
                                                    case RegisterationErrorResultStatus.UsernameIsInUse:
                                                        _errorLabel.text = "این اسمو قبلا گرفتن".Persian();
                                                        _usernameInput.enabled = true;
                                                        _usernameInput.value = string.Empty;
                                                        _uiHelperService.HideLoading();
                                                        CheckForRegisterEnabality();
                                                        break;
                                                    default:
                                                        // Any registration status other than the two handled
                                                        // ones throws ArgumentOutOfRangeException.
                                                        throw new ArgumentOutOfRangeException();
                                                }
                                            });
                                break;
                            default:
                                // Any login status other than the two handled ones throws, which
                                // skips the input reset below.
                                throw new ArgumentOutOfRangeException();
                        }
                        // This runs for both handled login errors once the switch ends. In the
                        // registration case, that is as soon as Register has been called, before
                        // its result arrives.
                        _usernameInput.enabled = true;
                        _usernameInput.value = string.Empty;
                    });
    }


    /// <summary>
    /// called when username is changed
    /// </summary>
    public void UsernameChanged()
    {
        // UsernameChanged and PasswordChanged run the same two checks. The login check runs last,
        // so its result is the one left on the button.
        CheckForRegisterEnabality();
        CheckForLoginEnabality();
    }


    /// <summary>
    /// called when password is changed
    /// </summary>
    public void PasswordChanged()
    {
        CheckForRegisterEnabality();
        CheckForLoginEnabality();
    }

    /// <summary>
    /// A region selection change re-runs only the registration check.
    /// </summary>
    public void PopUpListChanged()
    {
        CheckForRegisterEnabality();
    }


    private void CheckForRegisterEnabality()
    {
        _loginButton.isEnabled = !string.IsNullOrEmpty(_usernameInput.value) && !_regionDatas.Any(pair => pair.Value.IsSelected);
    }
    /// <summary>
    /// The login button is enabled whenever the username is non-empty; its content is checked only
    /// on click.
    /// </summary>
    private void CheckForLoginEnabality()
    {
        _loginButton.isEnabled = !string.IsNullOrEmpty(_usernameInput.value);
    }



    /// <summary>
    /// called when return to main menu button is clicked
    /// </summary>
    public void OnReturnToMainMenuClicked()
    {
        // Returns to the main menu without waiting on any pending request.
        ServiceLocator.Resolve<ISceneLoader>().LoadScene("MainMenuScene");
    }

    #endregion

}
