/*
 * Implements IUiHelperService on NGUI. ShowMessage clones an error prefab under the
 * LoadingAndError panel, tints it by icon, wires the buttons for the requested type and returns a
 * promise resolved with the clicked result. ShowLoading and HideLoading add and remove one wait
 * animation, guarded by a flag. PurchaseItem and PurchaseSet reject with InsufficientCash when the
 * balance is below the cost, opening a popup that offers a reward video or the coin store.
 * Otherwise they forward to the store service and map any failure to ServerError.
 */
using UnityEngine;
using Info;
using UnityEngine.SceneManagement;
using UserProfile;
using System;

public class UiHelperService : MonoBehaviour, IUiHelperService
{
    /// <summary>
    /// Not a counter: after two ShowLoading calls, one HideLoading removes the indicator, and the
    /// second ShowLoading adds nothing.
    /// </summary>
    private bool _isLoadingShown = false;
    /// <summary>
    /// The single wait-animation clone; meaningful only while _isLoadingShown is true.
    /// </summary>
    private GameObject _loading;

    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }

    public Task.ComplitionPromise<MessageBoxResultType> ShowMessage(string message, string title,
        MessageBoxButtonType buttonType, MessageBoxIcon icon)
    {
        var deffered = new Task.ComplitionDeferred<MessageBoxResultType>();

        // Looks up "UI Root" first and falls back to "UI" when it is absent.
        var UIRoot = GameObject.Find("UI Root");
        if (UIRoot == null)
        {
            UIRoot = GameObject.Find("UI");
        }
        UIPanel LoadingAndError = UIRoot.transform
                .FindChildRecursive("LoadingAndError").GetComponent<UIPanel>();


        // The active scene named "TestLevel" gets a separate error prefab; every other scene uses
        // Error_Prefab.
        GameObject errorPrefab = ServiceLocator.Resolve<IAssetBundleManager>().ResolveObject<GameObject>
                (
                    "ui_items",
                    SceneManager.GetActiveScene().name == "TestLevel" ? "Error_PrefabForGameLevel" : "Error_Prefab"
                );

        var errorSprite = errorPrefab.transform.FindChildRecursive("ErrorWindow").GetComponent<UISprite>();

        // The tint is applied to the resolved prefab before it is cloned, so the clone inherits
        // the colour; an unrecognized icon throws before anything is added to the scene.
        switch (icon)
        {
            case MessageBoxIcon.Error:
                errorSprite.color = InfoResolver.ThugInfo.UiHelperConfig.ErrorColor;
                break;
            case MessageBoxIcon.Warning:
                errorSprite.color = InfoResolver.ThugInfo.UiHelperConfig.WarningColor;
                break;
            case MessageBoxIcon.Information:
                errorSprite.color = InfoResolver.ThugInfo.UiHelperConfig.InformationColor;
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }

        // Clones under the panel, then destroys the resolved object so only the clone remains.
        GameObject newError = NGUITools.AddChild(LoadingAndError.gameObject, errorPrefab);
        DestroyObject(errorPrefab);

        UILabel errorLabel = newError.transform.FindChildRecursive("ErrorLabel").gameObject.GetComponent<UILabel>();
        errorLabel.text = message;
        UILabel titleLabel = newError.transform.FindChildRecursive("TitleLabel").gameObject.GetComponent<UILabel>();
        titleLabel.text = title;
        // The index order matters below: 0 is Yes, 1 is Ok, 2 is Cancel.
        var Buttons = new UIButton[]
        {
            newError.transform.FindChildRecursive("BtnYes").gameObject.GetComponent<UIButton>()
            ,newError.transform.FindChildRecursive("BtnOk").gameObject.GetComponent<UIButton>()
            ,newError.transform.FindChildRecursive("BtnCancel").gameObject.GetComponent<UIButton>()
        };

        switch (buttonType)
        {
            // Ok shows only the Ok button, which resolves Ok.
            case MessageBoxButtonType.Ok:
                Buttons[0].gameObject.SetActive(false);
                Buttons[2].gameObject.SetActive(false);

                Buttons[1].onClick.Add(new EventDelegate(() =>
                {
                    // Every handler schedules the dialog's destruction before resolving the
                    // promise.
                    DestroyObject(newError);
                    deffered.Resolve(MessageBoxResultType.Ok);
                }));
                break;
            // YesNo hides Ok and relabels the Cancel button, which resolves No, not Cancel.
            case MessageBoxButtonType.YesNo:
                Buttons[1].gameObject.SetActive(false);

                var cancelButtonLabel = Buttons[2].transform.FindChildRecursive("BtnLabel").GetComponent<UILabel>();
                cancelButtonLabel.text = "نه".Persian();

                Buttons[0].onClick.Add(new EventDelegate(() =>
                {
                    DestroyObject(newError);
                    deffered.Resolve(MessageBoxResultType.Yes);
                }));

                Buttons[2].onClick.Add(new EventDelegate(() =>
                {
                    DestroyObject(newError);
                    deffered.Resolve(MessageBoxResultType.No);
                }));
                break;
            // YesNoCancel keeps all three buttons; the Ok button is relabeled and resolves No, so
            // Ok never comes back for this type.
            case MessageBoxButtonType.YesNoCancel:
                var okButtonLabel = Buttons[1].transform.FindChildRecursive("BtnLabel").GetComponent<UILabel>();
                okButtonLabel.text = "نه".Persian();

                Buttons[0].onClick.Add(new EventDelegate(() =>
                {
                    DestroyObject(newError);
                    deffered.Resolve(MessageBoxResultType.Yes);
                }));

                Buttons[1].onClick.Add(new EventDelegate(() =>
                {
                    DestroyObject(newError);
                    deffered.Resolve(MessageBoxResultType.No);
                }));

                Buttons[2].onClick.Add(new EventDelegate(() =>
                {
                    DestroyObject(newError);
                    deffered.Resolve(MessageBoxResultType.Cancel);
                }));
                break;
            default:
                throw new ArgumentOutOfRangeException("buttonType", buttonType, null);
        }
        // The promise settles only on a click; this method has no timeout or rejection path.
        return deffered.Promise();
    }

    public void ShowLoading()
    {
        // Repeat calls while the indicator is shown do nothing, so at most one wait animation
        // exists.
        if (_isLoadingShown)
        {
            return;
        }

        // Uses the same "UI Root" or "UI" fallback as ShowMessage, through Helper.FindGameObject.
        UIPanel LoadingAndError = Helper.FindGameObject(GameObject.Find("UI Root") ?? GameObject.Find("UI"), "LoadingAndError").GetComponent<UIPanel>();


        GameObject loadingPrefab = ServiceLocator.Resolve<IAssetBundleManager>().ResolveObject<GameObject>
                (
                    "ui_items",
                    "PleaseWait_Anim"
                );

        _loading = NGUITools.AddChild(LoadingAndError.gameObject, loadingPrefab);

        DestroyObject(loadingPrefab);

        _isLoadingShown = true;
    }

    public void HideLoading()
    {
        if (!_isLoadingShown)
        {
            return;
        }
        // The flag is cleared first; calling HideLoading while nothing is shown does nothing.
        _isLoadingShown = false;
        DestroyObject(_loading);
    }

    /// <summary>
    /// Fetches server settings first because the popup shows the video reward amount from them; the
    /// popup is built only in the success callback.
    /// </summary>
    private void HandleInsufficientCash(long cost)
    {
        ServiceLocator.Resolve<ISettingService>().ResolveServerSettings()
            .Then((setting) =>
            {
                GameObject UIRoot = GameObject.Find("UI Root") ?? GameObject.Find("UI");

                GameObject popUp = ServiceLocator.Resolve<IAssetBundleManager>().ResolveObject<GameObject>
                        (
                            "ui_items",
                            "NoMoneyCoinPopUp"
                        );

                // Unlike the dialogs, the resolved popup object is itself reparented under the UI
                // root rather than cloned; its scale is reset to one after the parent change.
                popUp.transform.parent = UIRoot.transform;
                popUp.transform.localScale = new Vector3(1, 1, 1);

                UIButton btnWatchVideo = popUp.transform.FindChildRecursive("FreeCoinPopUpVideoButton").GetComponent<UIButton>();
                UIButton btnPurchaseCoin = popUp.transform.FindChildRecursive("ShopMenuCoinsButton").GetComponent<UIButton>();
                UIButton btnClose = popUp.transform.FindChildRecursive("ExitFreeCoinPopUpButton").GetComponent<UIButton>();

                var label = popUp.transform.FindChildRecursive("VideoCoinLabel").GetComponent<UILabel>();

                label.text = setting.VideoCoin.ToString();

                // A completed video credits setting.VideoCoin coins with zero score; a failed one
                // shows an error message. The popup stays open either way, and only the close
                // button destroys it.
                btnWatchVideo.onClick.Add(new EventDelegate(() =>
                {
                    ServiceLocator.Resolve<IAdvertisementService>().ShowVideo(VideoZone.AddCoin)
                    .Then(() =>
                    {
                        ServiceLocator.Resolve<IUserProfileService>().AddScoreAndCoin(0, setting.VideoCoin);
                    },
                    () =>
                    {
                        ServiceLocator.Resolve<IUiHelperService>().ShowMessage(
                        "ویدئو پخش نمی شود.".Persian(),
                        "خطا".Persian(),
                        MessageBoxButtonType.Ok,
                        MessageBoxIcon.Error);
                    });

                }));

                // Goes straight to the coin store scene.
                btnPurchaseCoin.onClick.Add(new EventDelegate(() =>
                {
                    ServiceLocator.Resolve<ISceneLoader>().LoadScene("CoinPurchaseScene");
                }));

                btnClose.onClick.Add(new EventDelegate(() =>
                {
                    DestroyObject(popUp);
                }));
            });
    }


    public Task.ErrorPromise<PurchaseErrorType> PurchaseItem(long itemId, long cost)
    {
        Task.ErrorDeferred<PurchaseErrorType> Result = new Task.ErrorDeferred<PurchaseErrorType>();

        // A balance equal to the cost is enough: with 100 coins an item costing 100 proceeds,
        // while 99 rejects at once with InsufficientCash and opens the popup. The promise is
        // rejected before it is returned.
        if (ServiceLocator.Resolve<IThugStoreService>().Balance < cost)
        {
            Result.Reject(PurchaseErrorType.InsufficientCash);
            HandleInsufficientCash(cost);
            return Result.Promise();
        }

        // Any store failure becomes ServerError; the store's own error detail is not passed on.
        ServiceLocator.Resolve<IThugStoreService>()
            .PurchaseItem(itemId, cost, false)
            .Then(() =>
            {
                Result.Resolve();
            }, () =>
            {
                Result.Reject(PurchaseErrorType.ServerError);
            });

        return Result.Promise();
    }

    /// <summary>
    /// Same flow as PurchaseItem, forwarding to the store's PurchaseSet instead.
    /// </summary>
    public Task.ErrorPromise<PurchaseErrorType> PurchaseSet(long setId, long cost)
    {
        Task.ErrorDeferred<PurchaseErrorType> Result = new Task.ErrorDeferred<PurchaseErrorType>();

        if (ServiceLocator.Resolve<IThugStoreService>().Balance < cost)
        {
            Result.Reject(PurchaseErrorType.InsufficientCash);
            HandleInsufficientCash(cost);
            return Result.Promise();
        }

        ServiceLocator.Resolve<IThugStoreService>()
            .PurchaseSet(setId, cost, false)
            .Then(() =>
            {
                Result.Resolve();
            }, () =>
            {
                Result.Reject(PurchaseErrorType.ServerError);
            });

        return Result.Promise();
    }
}
