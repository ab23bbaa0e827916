/*
 * Runs a screen with a free box on the left and a purchasable box on the right. Start resolves
 * services and NGUI widgets by name and fills both item grids. It then fetches coin packages
 * asynchronously and builds one purchase row per matching package. Update polls the services every
 * frame for username, balance and box counts, toggling the open buttons and showing a countdown
 * when no free box remains. Opening a box hides both item lists, runs a three-step countdown
 * through chained one-second timeouts, then calls OpenBox and shows the reward until
 * OnReturnSkinnerBoxClicked restores the lists.
 */
using Audio;
using Info;
using System;
using System.Linq;
using UnityEngine;
using UserManagement;

public class SkinnerBoxHandler : Actor
{
    /// <summary>
    /// Built once in Start and reused by every OpenTreasure call, which resets all of its widgets
    /// to the closed state each time.
    /// </summary>
    private OpenTreasurePanel _openTreasurePanel;
    private IUserManagementService _userManagementService;
    private IThugStoreService _thugStoreService;
    private UILabel _coinLabel;
    private UILabel _usernameLabel;
    private IUiHelperService _uiHelperService;
    private GameObject _rightBoghche;
    private GameObject _leftBoghche;
    private UILabel _leftBoghcheRemain;
    private UILabel _leftBoghcheTimer;
    private UIButton _leftOpenTreasureButtn;
    private UIGrid _leftboghcheItemGrid;

    private UILabel _rightBoghcheRemain;
    private UIButton _rightOpenTreasureButtn;
    private UIGrid _rightBoghcheItemGrid;
    private UIGrid _rightBoghchePurchaseGrid;
    private BoxItemInfo _lastBoxItemInfo;
    private Transform _leftTreasureItemListPanel;
    private Transform _rightTreasureItemListPanel;
    /// <summary>
    /// Captured in Start before any reward is shown, so it holds the texture the overlay's item
    /// image starts with; OpenTreasure falls back to it when a reward has no image.
    /// </summary>
    private Texture _skinnerBoxRewardDefaultTexture;

    private void Start()
    {
        ServiceInitializer.Initialize();
        _userManagementService = ServiceLocator.Resolve<IUserManagementService>();
        // GameObject.Find searches only active objects by name, so these labels and panels must be
        // active and named exactly this when the scene starts.
        _coinLabel = GameObject.Find("CoinLabel").GetComponent<UILabel>();
        _usernameLabel = GameObject.Find("UsernameLabel").GetComponent<UILabel>();
        _thugStoreService = ServiceLocator.Resolve<IThugStoreService>();
        _uiHelperService = ServiceLocator.Resolve<IUiHelperService>();

        _leftBoghche = GameObject.Find("LeftBoghche");
        _rightBoghche = GameObject.Find("RightBoghche");

        // The remaining widgets are found by name beneath the two panel roots;
        // GetComponent<Transform> on a Transform returns that same Transform.
        _leftTreasureItemListPanel = _leftBoghche.transform.FindChildRecursive("LeftTreasureItemListPanel").GetComponent<Transform>();
        _rightTreasureItemListPanel = _rightBoghche.transform.FindChildRecursive("RightTreasureItemListPanel").GetComponent<Transform>();

        _leftBoghcheRemain = _leftBoghche.transform.FindChildRecursive("LeftBoghcheRemain").GetComponent<UILabel>();
        _leftBoghcheTimer = _leftBoghche.transform.FindChildRecursive("LeftBoghcheTimer").GetComponent<UILabel>();
        _leftOpenTreasureButtn = _leftBoghche.transform.FindChildRecursive("LeftOpenTreasureButtn").GetComponent<UIButton>();
        _leftboghcheItemGrid = _leftBoghche.transform.FindChildRecursive("LeftBoghcheItemGrid").GetComponent<UIGrid>();

        _rightBoghcheRemain = _rightBoghche.transform.FindChildRecursive("RightBoghcheRemain").GetComponent<UILabel>();
        _rightOpenTreasureButtn = _rightBoghche.transform.FindChildRecursive("RightOpenTreasureButtn").GetComponent<UIButton>();
        _rightBoghcheItemGrid = _rightBoghche.transform.FindChildRecursive("RightBoghcheItemGrid").GetComponent<UIGrid>();

        // The purchase-row grid is looked up scene-wide rather than under the right panel.
        _rightBoghchePurchaseGrid = GameObject.Find("BoghcheKhafanRowGrid").GetComponent<UIGrid>();

        // The panel's constructor looks up the overlay under "UI Root" immediately, so that object
        // must exist by the time Start runs.
        _openTreasurePanel = new OpenTreasurePanel();

        // Both item grids are filled synchronously; this filling does not touch the overlay, so
        // the texture read next is still the overlay's initial one.
        FillSkinnerBoxItems(InfoResolver.ThugInfo.SkinnerBoxInfo.Free, _leftboghcheItemGrid);
        FillSkinnerBoxItems(InfoResolver.ThugInfo.SkinnerBoxInfo.Purchasable, _rightBoghcheItemGrid);
        _skinnerBoxRewardDefaultTexture = _openTreasurePanel.ItemImage.mainTexture;

        // The loading indicator stays visible until the package request settles; both the success
        // and the failure callbacks hide it.
        ServiceLocator.Resolve<IUiHelperService>().ShowLoading();
        ServiceLocator.Resolve<IThugStoreService>().ResolveCoinPackageInfoes()
            .Then(delegate (PackageInfo[] infos)
            {
                // When at least one free box is already available on arrival, one cue from the
                // FreeSkinnerExists audio set is played.
                if (ServiceLocator.Resolve<ISkinnerBoxService>().BoxCount(InfoResolver.ThugInfo.SkinnerBoxInfo.Free.Id) > 0)
                {
                    ServiceLocator.Resolve<IAudioService>().Play(new GameAudioPlayBackInfo()
                    {
                        Actor = this,
                        AudioData = this.Random(InfoResolver.ThugInfo.SkinnerBoxInfo.FreeSkinnerExists),
                        GameCategory = AudioGameCategory.FreeSkinnerExists,
                    });
                }

                ServiceLocator.Resolve<IUiHelperService>().HideLoading();
                // Keeps only packages that carry info, are of type SkinnerBox and target the
                // purchasable box; the null check on info runs before any of its fields are read.
                var coinpackageInfo = infos
                    .Where(info => info.info != null && info.info.PackageType == PackageType.SkinnerBox &&
                                   info.info.SkinnerBoxId == InfoResolver.ThugInfo.SkinnerBoxInfo.Purchasable.Id).ToArray();

                // Rows are added in ascending SkinnerBoxCount order: packages with counts 10, 1
                // and 5 are added as 1, 5, 10.
                foreach (var packageInfo in coinpackageInfo.OrderBy(info => info.info.SkinnerBoxCount))
                {
                    // The prefab is resolved anew for each row and cloned under the grid by
                    // AddChild; the resolved object is destroyed right after, so only the child
                    // copy remains.
                    var itemPrefab = ServiceLocator.Resolve<IAssetBundleManager>().ResolveObject<GameObject>
                                (
                                    "ui_items",
                                    "BoghcheKhafanRow_Prefab"
                                );

                    var newItem = NGUITools.AddChild(_rightBoghchePurchaseGrid.gameObject, itemPrefab);

                    DestroyObject(itemPrefab);
                    var itemCount = newItem.transform.FindChildRecursive("BoghcheKhafanCount");
                    // The row shows the box count and the store price as plain ToString output,
                    // with no formatting.
                    itemCount.GetComponent<UILabel>().text = packageInfo.info.SkinnerBoxCount.ToString();
                    var itemPrice = newItem.transform.FindChildRecursive("BoghcheKhafanPrice");
                    itemPrice.GetComponent<UILabel>().text = packageInfo.price.ToString();
                    var button = newItem.GetComponent<UIButton>();
                    // A per-iteration local, so each click handler captures its own package
                    // whatever foreach capture rules the compiler applies.
                    var purchasePackage = packageInfo;

                    // A click buys the coin pack through the store. Only after that succeeds is
                    // the box purchase registered with the box service, passing the whole package.
                    button.onClick.Add(new EventDelegate(() =>
                    {
                        _uiHelperService.ShowLoading();
                        ServiceLocator.Resolve<IThugStoreService>().PurchaseCoinPack(purchasePackage.id)
                            .Then(() =>
                            {
                                _uiHelperService.HideLoading();
                                ServiceLocator.Resolve<ISkinnerBoxService>().PurchaseBox(purchasePackage.info.SkinnerBoxId,
                                    purchasePackage);
                            },
                            (e) =>
                            {
                                _uiHelperService.HideLoading();
                                // A cancelled purchase closes silently. BazzarError shows a
                                // two-line message joined by "\n\r", and every other error shows a
                                // single generic line.
                                if (e != PurchaseCoinErrorResult.Canceled)
                                    _uiHelperService.ShowMessage(
                                        e == PurchaseCoinErrorResult.BazzarError
                                            ? "خطا در سیستم بازار.".Persian() + "\n\r" + "بازی را دوباره باز کنید.".Persian()
                                            : "خطا در خرید".Persian(),
                                        "خطا".Persian(),
                                        MessageBoxButtonType.Ok,
                                        MessageBoxIcon.Error);
                            });
                    }));

                }

                // Requested once after all rows are added, so the grid lays them out in one pass.
                _rightBoghchePurchaseGrid.repositionNow = true;
            },
            () =>
            {
                // On failure no purchase rows are built; only the loading indicator is removed.
                ServiceLocator.Resolve<IUiHelperService>().HideLoading();
            });
    }

    /// <summary>
    /// Adds one BoghcheItem_Prefab clone per item to the grid, sets its image and up to two name
    /// lines, and repositions the grid once at the end.
    /// </summary>
    private void FillSkinnerBoxItems(Info.BoxInfo boxInfo, UIGrid skinnerBoxItemGrid)
    {
        foreach (BoxItemInfo boxItem in boxInfo.Items)
        {
            GameObject itemPrefab = ServiceLocator.Resolve<IAssetBundleManager>().ResolveObject<GameObject>
                (
                    "ui_items",
                    "BoghcheItem_Prefab"
                );

            GameObject newBoghcheItem = NGUITools.AddChild(skinnerBoxItemGrid.gameObject, itemPrefab);

            DestroyObject(itemPrefab);

            Transform boghcheItemImage = newBoghcheItem.transform.FindChildRecursive("BoghcheItemImage");
            UITexture texture = boghcheItemImage.GetComponent<UITexture>();

            var assetPrefabInfo = boxItem.GetImage();
            // An empty image reference leaves the prefab's own texture in place.
            if (!assetPrefabInfo.IsEmpty())
            {
                texture.mainTexture = ServiceLocator.Resolve<IAssetBundleManager>().ResolveObject<Texture>(assetPrefabInfo);
            }

            // The name is split on '\n' into at most two visible lines. "A\nB" fills both labels,
            // "A" fills the first and clears the second, and "A\nB\nC" fills only the first
            // because the second label needs exactly two parts.
            var labels = boxItem.GetName().Split(new char[] { '\n' });

            if (labels.Length >= 1)
            {
                Transform boghcheItemLabel1 = newBoghcheItem.transform.FindChildRecursive("BoghcheItemLabel1");
                boghcheItemLabel1.GetComponent<UILabel>().text = labels[0];
            }
            else
            {
                Transform boghcheItemLabel1 = newBoghcheItem.transform.FindChildRecursive("BoghcheItemLabel1");
                boghcheItemLabel1.GetComponent<UILabel>().text = string.Empty;
            }


            if (labels.Length == 2)
            {
                Transform boghcheItemLabel2 = newBoghcheItem.transform.FindChildRecursive("BoghcheItemLabel2");
                boghcheItemLabel2.GetComponent<UILabel>().text = labels[1];
            }
            else
            {
                Transform boghcheItemLabel2 = newBoghcheItem.transform.FindChildRecursive("BoghcheItemLabel2");
                boghcheItemLabel2.GetComponent<UILabel>().text = string.Empty;
            }
        }

        skinnerBoxItemGrid.repositionNow = true;
    }

    /// <summary>
    /// Runs every frame with no caching: each call resolves the services and rewrites every label,
    /// so button and timer state always follows the services' current values.
    /// </summary>
    private void Update()
    {
        _usernameLabel.text = ServiceLocator.Resolve<IUserManagementService>().Username.SingleLine().Persian();
        _coinLabel.text = ServiceLocator.Resolve<IThugStoreService>().Balance.ToString();
        // The right open button is enabled exactly when at least one purchasable box is owned.
        int boxCount = ServiceLocator.Resolve<ISkinnerBoxService>().BoxCount(InfoResolver.ThugInfo.SkinnerBoxInfo.Purchasable.Id);
        _rightBoghcheRemain.text = boxCount.ToString();
        if (boxCount == 0)
        {
            _rightOpenTreasureButtn.isEnabled = false;
        }
        else
        {
            _rightOpenTreasureButtn.isEnabled = true;
        }
        int leftBoxCount = ServiceLocator.Resolve<ISkinnerBoxService>().BoxCount(InfoResolver.ThugInfo.SkinnerBoxInfo.Free.Id);
        // With no free box left, the open button is disabled and the remaining-count label is
        // swapped for a timer showing the delay until the next box.
        if (leftBoxCount == 0)
        {
            _leftOpenTreasureButtn.isEnabled = false;
            _leftBoghcheTimer.gameObject.SetActive(true);
            _leftBoghcheRemain.gameObject.SetActive(false);

            TimeSpan boxActivityDelay = ServiceLocator.Resolve<ISkinnerBoxService>().GetBoxActivityDelay(InfoResolver.ThugInfo.SkinnerBoxInfo.Free.Id);
            // Fractional seconds are truncated, then split by 60 twice, and hours are not wrapped
            // at 24. Example: 3725.9 s truncates to 3725, giving 5 s, 62 min carried, 2 min and 1
            // h, shown as "01:02:05"; 90000 s shows "25:00:00".
            int timeLeft = (int)boxActivityDelay.TotalSeconds;
            int seconds = timeLeft % 60; timeLeft = timeLeft / 60;
            int minutes = timeLeft % 60; timeLeft = timeLeft / 60;
            int hours = timeLeft;
            _leftBoghcheTimer.text = String.Format("{0:00}:{1:00}:{2:00}", hours, minutes, seconds);
        }
        else
        {
            _leftOpenTreasureButtn.isEnabled = true;
            _leftBoghcheTimer.gameObject.SetActive(false);
            _leftBoghcheRemain.gameObject.SetActive(true);
        }
        // The count text is written even while its label is hidden, so it is current when the
        // label is shown again.
        _leftBoghcheRemain.text = leftBoxCount.ToString();
    }

    public void OnReturnToMainMenuClicked()
    {
        // Scene changes go through the scene loader by scene name, so renaming a scene requires
        // changing these strings.
        ServiceLocator.Resolve<ISceneLoader>().LoadScene("MainMenuScene");
    }
    public void OnCoinClicked()
    {
        ServiceLocator.Resolve<ISceneLoader>().LoadScene("CoinPurchaseScene");
    }

    public void OnProfileNavigationRequested()
    {
        ServiceLocator.Resolve<ISceneLoader>().LoadScene("ProfileScene");
    }

    public void OnOpenLeftTreasure()
    {
        // The left button opens the free box.
        OpenTreasure(InfoResolver.ThugInfo.SkinnerBoxInfo.Free);
    }

    public void OnOpenRightTreasure()
    {
        // The right button opens the purchasable box.
        OpenTreasure(InfoResolver.ThugInfo.SkinnerBoxInfo.Purchasable);
    }

    /// <summary>
    /// Performs no count check itself; Update disables the matching open button whenever that box
    /// count is zero.
    /// </summary>
    private void OpenTreasure(Info.BoxInfo boxInfo)
    {
        // Resets the overlay to its closed state on every open, since the previous opening left
        // the reward widgets visible; the back button stays hidden until the reward appears.
        _rightTreasureItemListPanel.gameObject.SetActive(false);
        _leftTreasureItemListPanel.gameObject.SetActive(false);
        _openTreasurePanel.Root.SetActive(true);
        _openTreasurePanel.CountDownLablel.gameObject.SetActive(true);
        _openTreasurePanel.ClosedBoghche.gameObject.SetActive(true);
        _openTreasurePanel.OpenedBoghche.gameObject.SetActive(false);
        _openTreasurePanel.ItemImage.gameObject.SetActive(false);
        _openTreasurePanel.ItemNameLabel.gameObject.SetActive(false);
        _openTreasurePanel.SkinnerBackButton.gameObject.SetActive(false);
        _openTreasurePanel.CountDownLablel.text = "3";

        // The first cue plays at once. Each nested one-second timeout then plays the next cue and
        // lowers the label, so the reward appears about three seconds after the click.
        ServiceLocator.Resolve<IAudioService>()
            .Play(new GameAudioPlayBackInfo()
            {
                Actor = this,
                AudioData = this.Random(InfoResolver.ThugInfo.SkinnerBoxInfo.SkinnerCounter3),
                GameCategory = AudioGameCategory.SkinnerCounter3,
            });

        ServiceLocator.Resolve<ITimeOutService>()
            .TimeOut(TimeSpan.FromSeconds(1))
            .Then(() =>
              {
                  ServiceLocator.Resolve<IAudioService>()
                  .Play(new GameAudioPlayBackInfo()
                  {
                      Actor = this,
                      AudioData = this.Random(InfoResolver.ThugInfo.SkinnerBoxInfo.SkinnerCounter2)
,
                      GameCategory = AudioGameCategory.SkinnerCounter2,
                  });

                  _openTreasurePanel.CountDownLablel.text = "2";
                  ServiceLocator.Resolve<ITimeOutService>()
                  .TimeOut(TimeSpan.FromSeconds(1))
                  .Then(() =>
                    {
                        ServiceLocator.Resolve<IAudioService>()
                        .Play(new GameAudioPlayBackInfo()
                        {
                            Actor = this,
                            AudioData = this.Random(InfoResolver.ThugInfo.SkinnerBoxInfo.SkinnerCounter1),
                            GameCategory = AudioGameCategory.SkinnerCounter1,
                        });

                        _openTreasurePanel.CountDownLablel.text = "1";
                        ServiceLocator.Resolve<ITimeOutService>()
                        .TimeOut(TimeSpan.FromSeconds(1))
                        .Then(() =>
                        {
                            ServiceLocator.Resolve<IAudioService>()
                            .Play(new GameAudioPlayBackInfo()
                            {
                                Actor = this,
                                AudioData = this.Random(InfoResolver.ThugInfo.SkinnerBoxInfo.SkinnerOnReward),
                                GameCategory = AudioGameCategory.SkinnerOnReward,
                            });

                            _openTreasurePanel.CountDownLablel.gameObject.SetActive(false);
                            _openTreasurePanel.ClosedBoghche.gameObject.SetActive(false);
                            _openTreasurePanel.OpenedBoghche.gameObject.SetActive(true);
                            _openTreasurePanel.ItemImage.gameObject.SetActive(true);
                            _openTreasurePanel.ItemNameLabel.gameObject.SetActive(true);
                            _openTreasurePanel.SkinnerBackButton.gameObject.SetActive(true);

                            // OpenBox is called only after the third timeout, so the box is
                            // consumed and the reward chosen at the end of the countdown, not at
                            // the click.
                            var itemReward = ServiceLocator.Resolve<ISkinnerBoxService>()
                                .OpenBox(boxInfo.Id);
                            _lastBoxItemInfo = itemReward;
                            var image = itemReward.GetImage();
                            // The fallback matters because ItemImage is reused: without it, a
                            // reward lacking an image would show the previous reward's texture.
                            if (!image.IsEmpty())
                            {
                                _openTreasurePanel.ItemImage.mainTexture =
                                    ServiceLocator.Resolve<IAssetBundleManager>().ResolveObject<Texture>(image);
                            }
                            else
                            {
                                _openTreasurePanel.ItemImage.mainTexture = _skinnerBoxRewardDefaultTexture;
                            }

                            _openTreasurePanel.ItemNameLabel.text = itemReward.GetName();
                        });
                    });
              });

    }

    /// <summary>
    /// Only the lists and the overlay root are toggled; the overlay's inner widgets are reset by
    /// the next OpenTreasure call.
    /// </summary>
    public void OnReturnSkinnerBoxClicked()
    {
        _rightTreasureItemListPanel.gameObject.SetActive(true);
        _leftTreasureItemListPanel.gameObject.SetActive(true);
        _openTreasurePanel.Root.SetActive(false);
    }

    /// <summary>
    /// Finds the OpeningBoghche overlay under "UI Root" once, at construction, and exposes its
    /// widgets by name; the constructor assigns every property.
    /// </summary>
    private class OpenTreasurePanel
    {
        public OpenTreasurePanel()
        {
            var root = GameObject.Find("UI Root").transform.FindChildRecursive("OpeningBoghche").gameObject;
            Root = root;
            CountDownLablel =
                root.transform.FindChildRecursive("CountDown").GetComponent<UILabel>();

            ItemNameLabel =
                root.transform.FindChildRecursive("ItemName").GetComponent<UILabel>();

            ClosedBoghche =
                root.transform.FindChildRecursive("BoghcheBaste").GetComponent<UITexture>();

            OpenedBoghche =
                root.transform.FindChildRecursive("BoghcheBaz").GetComponent<UITexture>();

            ItemImage =
                root.transform.FindChildRecursive("ItemImage").GetComponent<UITexture>();

            SkinnerBackButton =
                root.transform.FindChildRecursive("SkinnerBackButton").GetComponent<UIButton>();
        }
        public UILabel ItemNameLabel { get; private set; }
        public UILabel CountDownLablel { get; private set; }
        public UITexture ClosedBoghche { get; private set; }
        public UITexture OpenedBoghche { get; private set; }
        public UITexture ItemImage { get; private set; }
        public UIButton SkinnerBackButton { get; set; }
        public GameObject Root { get; private set; }
    }
}
