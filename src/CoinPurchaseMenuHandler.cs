/*
 * Builds and runs the coin shop screen. Start resolves the services and the current coin-purchase
 * discount and shows a loading indicator. It then loads the package infos and starts the market;
 * only when both succeed does it store the infos, set _systemInitialized and call
 * ArrangeCoinPackage to fill the grid with one prefab per package. Update refreshes the username
 * and balance labels every frame. Once initialized, it either polls for a discount to appear,
 * rebuilding the grid when one does, or counts down the active discount. Each buy button starts a
 * purchase and shows a message box for every error except cancellation.
 */
using UserManagement;
using Info;
using UnityEngine;
using System;
using System.Linq;

public class CoinPurchaseMenuHandler : MonoBehaviour
{

private IUserManagementService _userManagementService;

private UILabel _coinLabel;
private UILabel _usernameLabel;

private IThugStoreService _thugStoreService;
private IUiHelperService _uiHelperService;
private PackageInfo[] _infos;
/// <summary>
/// Discount from the store service. EmptyDiscount() decides whether base or discount packages are
/// listed, and Update fetches it again while it is empty.
/// </summary>
private DiscountInfo _cointPurchaseDiscount;
private GameObject _discountPanel;
private UILabel _discountTimer;
private UILabel _discountLabel;

/// <summary>
/// Becomes true only after the package infos load and the market starts. ArrangeCoinPackage reads
/// _infos, so Update must not reach it before this is set.
/// </summary>
private bool _systemInitialized;

    // Use this for initialization
private void Start()
{

    ServiceInitializer.Initialize();

    _userManagementService = ServiceLocator.Resolve<IUserManagementService>();

    _coinLabel = GameObject.Find("CoinLabel").GetComponent<UILabel>();

    _usernameLabel = GameObject.Find("UsernameLabel").GetComponent<UILabel>();

    _thugStoreService = ServiceLocator.Resolve<IThugStoreService>();
    _uiHelperService = ServiceLocator.Resolve<IUiHelperService>();

    _cointPurchaseDiscount = ServiceLocator.Resolve<IThugStoreService>().GetCointPurchaseDiscount();

    _discountPanel = GameObject.Find("DiscountPanel");
    _discountTimer = GameObject.Find("DiscountTimer").GetComponent<UILabel>();
    _discountLabel = GameObject.Find("DiscountLabel").GetComponent<UILabel>();

    // With no discount the panel is hidden; otherwise its labels start blank until Update fills
    // them.
    if (_cointPurchaseDiscount.EmptyDiscount())
    {
        _discountPanel.SetActive(false);
    }
    else
    {
        _discountTimer.text = string.Empty;
        _discountLabel.text = string.Empty;
    }
    _uiHelperService.ShowLoading();
    // The promises are nested: infos first, then the market. A market failure only hides the
    // loading indicator, which leaves the grid empty and _systemInitialized false. Only a failure
    // to load the infos shows an error box.
    _thugStoreService.ResolveCoinPackageInfoes().Then(infos =>
    {
        _thugStoreService.StartMarket().Then(() =>
        {
            _uiHelperService.HideLoading();
            _systemInitialized = true;
            _infos = infos;
            ArrangeCoinPackage();
        }, () =>

        {
            _uiHelperService.HideLoading();
        });
    }, () =>
    {
        _uiHelperService.HideLoading();
        _uiHelperService.ShowMessage("خطا در ارتباط با سرور".Persian(), "خطا".Persian(), MessageBoxButtonType.Ok, MessageBoxIcon.Error);
    });


}

/// <summary>
/// Rebuilds the grid from _infos. With no discount it keeps Base packages; otherwise it keeps
/// Discount packages whose Discount equals the current DiscountRatio, so a ratio of 20 keeps only
/// discount packages with Discount 20. Old children are removed first, so repeated calls do not
/// stack duplicates.
/// </summary>
private void ArrangeCoinPackage()
{
    PackageInfo[] filteredPackageInfos;
    if (_cointPurchaseDiscount.EmptyDiscount())
    {
        filteredPackageInfos = _infos.Where(info => info.info.PackageType == PackageType.Base).ToArray();

    }
    else
    {
        filteredPackageInfos = _infos.Where(info => info.info.PackageType == PackageType.Discount && info.info.Discount == _cointPurchaseDiscount.DiscountRatio).ToArray();
    }

    var uiWrapContent = Helper.FindGameObject(GameObject.Find("UI Root"), "CoinPackListPanel").GetComponent<UIGrid>();

        var oldChildren = uiWrapContent.transform.Children().ToArray();
        foreach (var oldChild in oldChildren)
        {
            // Destruction is deferred to the end of the frame, so the child is detached first to
            // take it out of the grid before the reposition below.
            oldChild.parent = null;
            GameObject.DestroyObject(oldChild.gameObject);
        }

    // Listed cheapest first.
    foreach (var packageInfo in filteredPackageInfos.OrderBy(info => info.price))
    {
        // Local copy for the click closure created below.
        var pckInfo = packageInfo;


        var prefaPackage = ServiceLocator.Resolve<IAssetBundleManager>().ResolveObject<GameObject>("ui_items", pckInfo.info.PackageType == PackageType.Discount ? "PurchaseCoinDiscount_Prefab" : "PurchaseCoinPack_Prefab");
        var coinPack = NGUITools.AddChild(uiWrapContent.gameObject, prefaPackage);
        // NGUITools.AddChild has already made an instance under the grid, so the resolved object
        // is destroyed.
        GameObject.DestroyObject(prefaPackage);

        var coinPriceLabel = coinPack.transform.FindChildRecursive("CoinPriceLabel").gameObject.GetComponent<UILabel>();
        // A Base pack shows only its own price. A discount pack shows its own price as the
        // discounted one and the price of the package whose id equals BasePackage as the original.
        // First throws if no package in _infos has that id.
        if (pckInfo.info.PackageType == PackageType.Base)
        {

            coinPriceLabel.text = pckInfo.price.ToString();

        }
        else
        {
            var coinPriceLabelDiscount = coinPack.transform.FindChildRecursive("CoinPriceLabelDiscount").GetComponent<UILabel>();

            var offRatio = coinPack.transform.FindChildRecursive("OffRatio").GetComponent<UILabel>();
            offRatio.text = pckInfo.info.Discount.ToString();
            var basePackage = _infos.First(info => info.id == pckInfo.info.BasePackage);
            coinPriceLabelDiscount.text = pckInfo.price.ToString();
            coinPriceLabel.text = basePackage.price.ToString();

        }
        var coinValueLabel = coinPack.transform.FindChildRecursive("ValueLabel").gameObject.GetComponent<UILabel>();
        coinValueLabel.text = pckInfo.value.ToString();

        var coinPackImage = coinPack.transform.FindChildRecursive("CoinPackImage").gameObject.GetComponent<UITexture>();
        if (!pckInfo.icon.IsEmpty())
        {
            coinPackImage.mainTexture = ServiceLocator.Resolve<IAssetBundleManager>().ResolveObject<Texture>(pckInfo.icon);
        }

        var coinPriceBackground = coinPack.transform.FindChildRecursive("CoinPriceBack").gameObject.GetComponent<UITexture>();


        var btnPurchase = coinPack.transform.FindChildRecursive("BtnBuy").gameObject.GetComponent<UIButton>();
        btnPurchase.isEnabled = true;
        // Captured per button, so each click buys its own package.
        var coinPurchaseId = pckInfo.id;
        btnPurchase.onClick.Add(new EventDelegate(() =>
        {
                _uiHelperService.ShowLoading();
                _thugStoreService.PurchaseCoinPack(coinPurchaseId).Then(() =>
            {
                _uiHelperService.HideLoading();
            }, e =>
            {
                _uiHelperService.HideLoading();
                // Cancellation closes silently. One specific error value gets a two-line message;
                // any other error gets a general purchase error.
                if (e != PurchaseCoinErrorResult.Canceled)
                {
                    _uiHelperService.ShowMessage(e == PurchaseCoinErrorResult.BazzarError ? 
                    "خطا در سیستم بازار.".Persian()+"\n\r"+"بازی را دوباره باز کنید.".Persian() :
                     "خطا در خرید".Persian(),
                     "خطا".Persian(), MessageBoxButtonType.Ok, MessageBoxIcon.Error);
                }
            });
            }));
    }

    // Tells the UIGrid to lay out the new children.
    uiWrapContent.repositionNow = true;
}

private void Update()
{
    _usernameLabel.text = _userManagementService.Username.SingleLine().Persian();
    _coinLabel.text = _thugStoreService.Balance.ToString();

    if (!_systemInitialized)
    {
        return;
    }
    // While no discount exists, it is fetched again every frame, and the grid is rebuilt with
    // discount packages as soon as one appears.
    if (_cointPurchaseDiscount.EmptyDiscount())
    {
        _discountPanel.SetActive(false);
        _cointPurchaseDiscount = ServiceLocator.Resolve<IThugStoreService>().GetCointPurchaseDiscount();
        if (!_cointPurchaseDiscount.EmptyDiscount())
        {
            ArrangeCoinPackage();
        }
    }
    else
    {
        _discountPanel.SetActive(true);
        // The remaining seconds are split into hours, minutes and seconds by integer division. For
        // example, 3725 s gives 01:02:05. Hours do not wrap at 24, so 90000 s shows 25:00:00.
        var dTime = (int)(_cointPurchaseDiscount.ExpireTime - DateTime.Now).TotalSeconds;
        var seconds = dTime % 60;
        dTime = dTime / 60;

        var minutes = dTime % 60;
        dTime = dTime / 60;

        var hours = dTime;

        _discountTimer.text = string.Format("{0:00}:{1:00}:{2:00}", hours, minutes, seconds);
        _discountLabel.text = _cointPurchaseDiscount.DiscountRatio.ToString();
    }
}

public void OnReturnToMainMenuClicked()
{
    ServiceLocator.Resolve<ISceneLoader>().LoadScene("MainMenuScene");
}

public void OnProfileNavigationRequested()
{
    ServiceLocator.Resolve<ISceneLoader>().LoadScene("ProfileScene");
}

public void OnCoinReportClicked()
{
    ServiceLocator.Resolve<ISceneLoader>().LoadScene("CoinPurchaseReport");
}
}
