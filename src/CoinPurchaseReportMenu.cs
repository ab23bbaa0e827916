/*
 * Lets the user report a coin purchase by entering a token. Start loads the package infos and
 * fills the grid with one report prefab per package that is not a Discount package, cheapest
 * first. Each button sends its package id together with the current token text to
 * ReportPurchaseCoinPack. On success, a SkinnerBox package also calls PurchaseBox; then the
 * balance label is refreshed and a success box is shown. Each failure result maps to its own error
 * box. Update keeps the username and balance labels current every frame.
 */
using System.Linq;
using UserManagement;
using UnityEngine;
using Info;
using System;

public class CoinPurchaseReportMenu : MonoBehaviour {
    
private IUserManagementService _userManagementService;

private UILabel _coinLabel;
private UILabel _usernameLabel;

private IThugStoreService _thugStoreService;
private IUiHelperService _uiHelperService;

/// <summary>
/// Its value is read when a button is clicked, not when the list is built, so the token can be
/// typed after the packages appear.
/// </summary>
private UIInput _tokenInput;
    // Use this for initialization
	void Start () {
	
        // Services are initialized before any of them is resolved.
        ServiceInitializer.Initialize();

        _userManagementService = ServiceLocator.Resolve<IUserManagementService>();

        _coinLabel = GameObject.Find("CoinLabel").GetComponent<UILabel>();

        _usernameLabel = GameObject.Find("UsernameLabel").GetComponent<UILabel>();

        _tokenInput = GameObject.Find("ReporToken").GetComponent<UIInput>();
        _thugStoreService = ServiceLocator.Resolve<IThugStoreService>();
        _uiHelperService = ServiceLocator.Resolve<IUiHelperService>();
        _uiHelperService.ShowLoading();
        _thugStoreService.ResolveCoinPackageInfoes().Then(infos =>
        {
            _uiHelperService.HideLoading();
            var uiWrapContent = Helper.FindGameObject(GameObject.Find("UI Root"), "CoinPackListPanel").GetComponent<UIGrid>();

            // Every package whose type is not Discount is listed, ordered by price.
            foreach (var packageInfo in infos.Where(info=>info.info.PackageType!=PackageType.Discount).OrderBy(info=>info.price))
            {
                // The click closure reads pckInfo after the loop has ended, so each iteration
                // keeps its own copy.
                var pckInfo = packageInfo;


                var prefaPackage = ServiceLocator.Resolve<IAssetBundleManager>().ResolveObject<GameObject>("ui_items","ReportPurchaseCoinPack_Prefab");
                var coinPack = NGUITools.AddChild(uiWrapContent.gameObject,prefaPackage);
                // AddChild has already made an instance under the grid, so the resolved object is
                // destroyed.
                GameObject.DestroyObject(prefaPackage);


                var coinPriceLabel = coinPack.transform.FindChildRecursive("CoinPriceLabel").gameObject.GetComponent<UILabel>();
                coinPriceLabel.text = pckInfo.price.ToString();

                var coinValueLabel = coinPack.transform.FindChildRecursive("ValueLabel").gameObject.GetComponent<UILabel>();
                coinValueLabel.text = pckInfo.value.ToString();

                var coinPackImage = coinPack.transform.FindChildRecursive("CoinPackImage").gameObject.GetComponent<UITexture>();
                if (!pckInfo.icon.IsEmpty())
                {
                    coinPackImage.mainTexture =
                        ServiceLocator.Resolve<IAssetBundleManager>().ResolveObject<Texture>(pckInfo.icon);
                }

                var coinPriceBackground = coinPack.transform.FindChildRecursive("CoinPriceBack").gameObject.GetComponent<UITexture>();

                // SkinnerBox packages reuse the same prefab but replace the unit label, show
                // SkinnerBoxCount instead of value, and replace any icon set above with a fixed
                // texture.
                if (pckInfo.info.PackageType == PackageType.SkinnerBox)
                {
                    var coinUnitLabel = coinPack.transform.FindChildRecursive("TalaBekharLabel").gameObject.GetComponent<UILabel>();
                    coinUnitLabel.text = "بقچه".Persian();
                    coinValueLabel.text = pckInfo.info.SkinnerBoxCount.ToString();
                    coinPackImage.mainTexture = ServiceLocator.Resolve<IAssetBundleManager>().ResolveObject<Texture>("ui_items", "BoghcheBaste");
                }



                var btnPurchase = coinPack.transform.FindChildRecursive("BtnBuy").gameObject.GetComponent<UIButton>();
                btnPurchase.isEnabled = true;
                // Captured per button, so each report names its own package.
                var coinPurchaseId = pckInfo.id;
                btnPurchase.onClick.Add(new EventDelegate(() =>
                {
                    _uiHelperService.ShowLoading();
                    _thugStoreService.ReportPurchaseCoinPack(coinPurchaseId, _tokenInput.value).Then(() =>
                    {
                        _uiHelperService.HideLoading();
                        // After a successful report, a SkinnerBox package also calls PurchaseBox
                        // with its SkinnerBoxId and the package itself.
                        if (pckInfo.info.PackageType == PackageType.SkinnerBox)
                        {
                            ServiceLocator.Resolve<ISkinnerBoxService>()
                                .PurchaseBox(pckInfo.info.SkinnerBoxId, pckInfo);
                        }
                                                // The balance label is set immediately rather than
                                                // waiting for the next Update.
                                                _coinLabel.text = _thugStoreService.Balance.ToString();
                        _uiHelperService.ShowMessage("اطلاعات ثبت شد".Persian(), "موفقیت".Persian(), MessageBoxButtonType.Ok, MessageBoxIcon.Information);
                    }, e =>
                    {
                        _uiHelperService.HideLoading();
                        // Each known result shows its own error box. Any other value throws inside
                        // the callback, after the loading indicator is already hidden.
                        switch (e)
                        {
                            case ReportPurchaseResult.Failed:
                                _uiHelperService.ShowMessage("خطا در ارتباط با سرور".Persian(), "خطا".Persian(), MessageBoxButtonType.Ok, MessageBoxIcon.Error);
                                break;
                            case ReportPurchaseResult.InvalidPurchaseToken:
                                _uiHelperService.ShowMessage("توکن وارد شده صحیح نمی باشد".Persian()+"\n"+"یا بسته انتخابی مشکل دارد".Persian(), "خطا".Persian(), MessageBoxButtonType.Ok, MessageBoxIcon.Error);
                                break;
                            case ReportPurchaseResult.TokenUsed:
                                _uiHelperService.ShowMessage("این توکن قبلا استفاده شده".Persian(), "خطا".Persian(), MessageBoxButtonType.Ok, MessageBoxIcon.Error);
                                break;
                            default:
                                throw new ArgumentOutOfRangeException("e", e, null);
                        }
                        
                    });
                }));
            }

            // Tells the UIGrid to lay out the new children.
            uiWrapContent.repositionNow = true;

        }, () =>
        {
            _uiHelperService.HideLoading();
            _uiHelperService.ShowMessage("خطا در ارتباط با سرور".Persian(), "خطا".Persian(), MessageBoxButtonType.Ok, MessageBoxIcon.Error);
             
        });
	}
	private void Update()
	{
        _usernameLabel.text = _userManagementService.Username.SingleLine().Persian();
        _coinLabel.text = _thugStoreService.Balance.ToString();

	}

    public void OnReturnToMainMenuClicked()
    {
        ServiceLocator.Resolve<ISceneLoader>().LoadScene("MainMenuScene");
    }

    public void OnProfileNavigationRequested()
    {
        ServiceLocator.Resolve<ISceneLoader>().LoadScene("ProfileScene");
    }
}
