/*
 * Builds a store screen from locally configured purchasable items, merged with server prices and
 * ownership, and lets the player buy sets, single items and leveled upgrades. Start resolves the
 * services, requests the server collection, fills each tab's table, then opens the tab named by
 * the scene loader's last context. Each row's cost label is registered in _costInfos with its
 * server price, so OnOffVideoClicked can change _off after a watched ad and
 * RecalculateAllCostLables can rewrite every registered label. Purchases go through the UI helper
 * service; on success the row's buy button is disabled and the purchase is applied to the
 * character through CharacterConfigHelper. Update refreshes the username and coin balance every
 * frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Info;
using UnityEngine;
using UserManagement;
using UserProfile;

public class ItemPurchaseHandler : MonoBehaviour
{
    /// <summary>
    /// Fraction that CalculateCost divides out of every server price to get the displayed figure;
    /// with 0.2 and _off at 0, a server price of 80 displays as about 80 / 0.8 = 100.
    /// </summary>
    private float _totalOff = 0.2f;
    /// <summary>
    /// One displayed cost label: whether it belongs to a set, the item id, the label, and
    /// MainPrice, the undiscounted server price from which the label is recomputed whenever _off
    /// changes.
    /// </summary>
    private class CostInfo
    {
        public bool IsSet { get; set; }
        public long ItemId { get; set; }
        public UILabel Label { get; set; }
        public long MainPrice { get; set; }
    }

    /// <summary>
    /// Keyed by the label component itself, so each instantiated row gets its own entry; the
    /// Configure methods add to it with Add, while FillLevelBasePurchasableItems uses the indexer
    /// so a row's entry can be replaced when its next level's price changes.
    /// </summary>
    private Dictionary<UILabel, CostInfo> _costInfos = new Dictionary<UILabel, CostInfo>();
    private PresentationItemCategory _presentationItemCategory;

    private IUserManagementService _userManagementService;
    private IThugStoreService _thugStoreService;

    private UILabel _coinLabel;
    private UILabel _usernameLabel;
    private UILabel _offRatio;
    private UIButton _offButton;

    private IUiHelperService _uiHelperService;

    /// <summary>
    /// Current video discount fraction, 0 until an ad is watched; CalculateCost multiplies by (1 -
    /// _off), so 0.2 cancels the 0.2 of _totalOff and shows the server price itself.
    /// </summary>
    private float _off;
    /// <summary>
    /// Number of successfully watched discount videos; it selects the next case in
    /// OnOffVideoClicked.
    /// </summary>
    private int _videoSeenCount = 0;
    private GameObject _clickHereLabel;

    // Use this for initialization
    void Start()
    {

        // Runs before any ServiceLocator.Resolve below so the resolved services are registered
        // first.
        ServiceInitializer.Initialize();
        _userManagementService = ServiceLocator.Resolve<IUserManagementService>();

        // Looked up once here; Update writes to these labels every frame, so it depends on Start
        // having assigned them.
        _coinLabel = GameObject.Find("CoinLabel").GetComponent<UILabel>();
        _usernameLabel = GameObject.Find("UsernameLabel").GetComponent<UILabel>();

        _thugStoreService = ServiceLocator.Resolve<IThugStoreService>();

        _uiHelperService = ServiceLocator.Resolve<IUiHelperService>();

        _offRatio = GameObject.Find("OffRatio").GetComponent<UILabel>();
        _offButton = GameObject.Find("OffVideo").GetComponent<UIButton>();
        _clickHereLabel = GameObject.Find("ClickHereLabel");

        // The loading overlay stays up until one of the two callbacks of the request below hides
        // it.
        _uiHelperService.ShowLoading();

        // Every list is built only from this response; nothing is shown in the tables until the
        // server answers.
        _thugStoreService.ResolvePurchaseItemInfoes()
            .Then(
            collection =>
            {
                _uiHelperService.HideLoading();
                // The set and custom lists receive both dictionaries: the set preview prices
                // member items from the item dictionary, and a custom item counts as owned when
                // its set is owned.
                ConfigureSetList(collection.PurchaseSetInfos, collection.PurchaseItemInfos);
                ConfigureCustomesList(collection.PurchaseItemInfos, collection.PurchaseSetInfos);
                ConfigureWeaponList(collection.PurchaseItemInfos);
                ConfigurePowerList(collection.PurchaseItemInfos);
                ConfigureToolList(collection.PurchaseItemInfos);
                ConfigurePostProcessList(collection.PurchaseItemInfos);

                // Context left by the scene that loaded this one; when it is an
                // ItemPurchaseNavigationPage, the matching tab's UIToggle is switched on so the
                // store opens on that tab, otherwise the default tab stays selected.
                object lastLoadExConext = ServiceLocator.Resolve<ISceneLoader>().ResolveLastLoadExContext();
                if (lastLoadExConext != null && lastLoadExConext is ItemPurchaseNavigationPage)
                {
                    switch ((ItemPurchaseNavigationPage) lastLoadExConext)
                    {
                        case ItemPurchaseNavigationPage.Weapon:
                            var toggleWeapon = Helper.FindGameObject(GameObject.Find("UI Root"), "itemList04")
                                .GetComponent<UIToggle>();
                            toggleWeapon.value = true;
                            break;
                        case ItemPurchaseNavigationPage.PowerMode:
                            var powerToggle = Helper.FindGameObject(GameObject.Find("UI Root"), "itemList03")
                                .GetComponent<UIToggle>();
                            powerToggle.value = true;
                            break;
                        case ItemPurchaseNavigationPage.Sets:
                            var setToggle = Helper.FindGameObject(GameObject.Find("UI Root"), "itemList01")
                                .GetComponent<UIToggle>();
                            setToggle.value = true;
                            break;
                        case ItemPurchaseNavigationPage.CameraEffect:
                            var cameraEffectCustomToggle = Helper.FindGameObject(GameObject.Find("UI Root"), "itemList06")
                                .GetComponent<UIToggle>();
                            cameraEffectCustomToggle.value = true;
                            break;
                        // Any other page value throws here, inside the success callback, after all
                        // lists have already been built.
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                    
                }
                
            },
            () =>
            {
                // Failure path: hides the loading overlay and shows an error message box with a
                // single Ok button; no list is built.
                _uiHelperService.HideLoading();
                _uiHelperService.ShowMessage("خطا در ارتباط با سرور".Persian(), "خطا".Persian(), MessageBoxButtonType.Ok,
                    MessageBoxIcon.Error);
            }
            );

    }

    /// <summary>
    /// Fills the sets table with one row per set in the local config, using the server price and
    /// ownership when the set id is present in infos, otherwise the configured cost and not owned.
    /// Clicking the row opens a preview panel listing the set's member items priced from
    /// purchasableInfos; the row's buy button and the preview's buy button share one purchase
    /// callback.
    /// </summary>
    private void ConfigureSetList(Dictionary<long, PurchaseSetInfo> infos,
        Dictionary<long, PurchaseItemInfo> purchasableInfos)
    {
        var SetsTable = Helper.FindGameObject(GameObject.Find("UI Root"), "SetsTable").GetComponent<UITable>();
        foreach (var setInfo in InfoResolver.ThugInfo.PurchasableItemConfig.PurchasableSetInfos)
        {
            // Declared before the row-click closure so that closure can call it; it is assigned
            // further down in the same iteration, before any click can reach it.
            EventDelegate.Callback OnBuyClicked = null;

            var cost = setInfo.Cost;
            // Captured by both the preview closure and the purchase callback, so after a
            // successful purchase any preview opened later shows its buy button disabled.
            var isOwnedByUser = false;
            if (infos.ContainsKey(setInfo.Id))
            {
                cost = infos[setInfo.Id].Cost;
                isOwnedByUser = infos[setInfo.Id].OwendByUser;
            }
            

            var go =
                ServiceLocator.Resolve<IAssetBundleManager>()
                    .ResolveObject<GameObject>("ui_items", "PurchaseItem_Prefab");

            
            

            // AddChild instantiates a copy of the prefab under the table; the resolved object is
            // destroyed once the copy exists.
            var itemPrefab = NGUITools.AddChild(SetsTable.gameObject, go);
            GameObject.DestroyObject(go);

            var txtSetCost = itemPrefab.transform.FindChildRecursive("Cost").gameObject.GetComponent<UILabel>();

            // Registered with the undiscounted cost so a later change of _off can recompute this
            // label.
            _costInfos.Add(txtSetCost, new CostInfo() { IsSet = true, ItemId = setInfo.Id, Label = txtSetCost, MainPrice = cost });

            txtSetCost.text = CalculateCost(cost, true, setInfo.Id).ToString();

            var ItemImage = itemPrefab.transform.FindChildRecursive("ItemImage").gameObject.GetComponent<UITexture>();
            if (!setInfo.ImageBundle.IsEmpty())
            {
                ItemImage.mainTexture =
                    ServiceLocator.Resolve<IAssetBundleManager>().ResolveObject(setInfo.ImageBundle);
            }
            var ItemLabel = itemPrefab.transform.FindChildRecursive("ItemLabel").gameObject.GetComponent<UILabel>();

            ItemLabel.text = setInfo.Name;

            var btnBuy = itemPrefab.transform.FindChildRecursive("BtnBuy").gameObject.GetComponent<UIButton>();

            
            var itemButton = itemPrefab.GetComponent<UIButton>();
            // Per-iteration copies captured by the click closure, so each row's preview refers to
            // its own set.
            var id = setInfo.Id;
            var setInfoCopy = setInfo;
            // Each click builds a new preview panel; the resolved object itself is reparented
            // under UI Root rather than copied, and either the close button or the buy button
            // destroys it.
            itemButton.onClick.Add(new EventDelegate(() =>
                {
                    var SetPreviewPanel =
                    ServiceLocator.Resolve<IAssetBundleManager>()
                        .ResolveObject<GameObject>("ui_items", "SetPreviewPanel");
                    

                    SetPreviewPanel.transform.parent = GameObject.Find("UI Root").transform;
                    SetPreviewPanel.transform.localScale = new Vector3(1, 1, 1);
                    SetPreviewPanel.transform.localPosition = Vector3.zero;

                    // Member items are custom items whose SetId equals this set's id; with none,
                    // the panel lists no rows and the sum shows 0.
                    var allSubItems = InfoResolver.ThugInfo.GetPurchasableItemInfos().OfType<CustomPurchasableItem>().Where(info => info.SetId == id).ToArray();
                    var ItemsInPack = Helper.FindGameObject(SetPreviewPanel, "PanelOfSetDetail").GetComponent<UIGrid>();

                    if (!setInfoCopy.ImageBundle.IsEmpty())
                    {
                        var PreviewCatImage = Helper.FindGameObject(SetPreviewPanel, "SetPreviewTexture")
                            .GetComponent<UITexture>();
                        PreviewCatImage.mainTexture =
                            ServiceLocator.Resolve<IAssetBundleManager>().ResolveObject(setInfoCopy.ImageBundle);
                    }

                    
                    var buySetBtn = Helper.FindGameObject(SetPreviewPanel, "BuySetBtn").GetComponent<UIButton>();
                    // Reads the captured ownership flag at click time, so a set bought earlier in
                    // this session stays disabled in its preview.
                    buySetBtn.isEnabled = !isOwnedByUser;

                    

                    var closePreviewPanel =
                            Helper.FindGameObject(SetPreviewPanel, "CloseSetPreview")
                                .GetComponent<UIButton>();
                    
                    closePreviewPanel.onClick.Add(new EventDelegate(() =>
                    {
                        DestroyObject(SetPreviewPanel);
                    }));

                    var detailSetTitle = Helper.FindGameObject(SetPreviewPanel, "SetTitle").GetComponent<UILabel>();
                    detailSetTitle.text = setInfoCopy.Name;

                    var detailSetCost = Helper.FindGameObject(SetPreviewPanel, "SetCost").GetComponent<UILabel>();
                    detailSetCost.text = CalculateCost(cost, true, id).ToString();

                    // The panel is destroyed before the purchase starts, so this panel can't be
                    // used to start the purchase a second time.
                    buySetBtn.onClick.Add(new EventDelegate(() =>
                    {
                        DestroyObject(SetPreviewPanel);
                        OnBuyClicked();
                    }));

                    // Running total of the member items' displayed prices, shown beside the set's
                    // price; two members with server prices 40 and 60 and _off at 0 add up to
                    // about 50 + 75 = 125.
                    var counter = 0L;
                    foreach (var item in allSubItems)
                    {
                        var itemCost = item.Cost;
                        var itemOwnedByUser = false;
                        // Server price and ownership replace the configured values when the server
                        // knows the item.
                        if (purchasableInfos.ContainsKey(item.Id))
                        {
                            itemCost = (int) purchasableInfos[item.Id].Cost;
                            itemOwnedByUser = purchasableInfos[item.Id].OwendByUser;
                        }

                        counter += CalculateCost(itemCost, false, item.Id);

                        var subItemPrefab =
                            ServiceLocator.Resolve<IAssetBundleManager>()
                                .ResolveObject<GameObject>("ui_items", "SetDetailItemRow");

                        var singleItemDetailRow = NGUITools.AddChild(ItemsInPack.gameObject, subItemPrefab);
                        GameObject.DestroyObject(subItemPrefab);

                        var singleCost =
                                singleItemDetailRow.transform.FindChildRecursive("ItemCost")
                                    .gameObject.GetComponent<UILabel>();

                            singleCost.text = CalculateCost(itemCost, false, item.Id).ToString();

                            if (!item.ImageBundle.IsEmpty())
                            {
                                var singleImage =
                                    singleItemDetailRow.transform.FindChildRecursive("ItemImage")
                                        .gameObject.GetComponent<UITexture>();
                                singleImage.mainTexture =
                                    ServiceLocator.Resolve<IAssetBundleManager>().ResolveObject(item.ImageBundle);
                            }
                            
                    }

                    // Asks the grid to lay out the rows just added; the tables below are
                    // repositioned the same way after their loops.
                    ItemsInPack.repositionNow = true;

                    var sumItemCost = Helper.FindGameObject(SetPreviewPanel, "SumItemCost")
                        .GetComponent<UILabel>();
                    sumItemCost.text = counter.ToString();
                }));


            // A set already owned gets a disabled buy button on its row.
            btnBuy.isEnabled = !isOwnedByUser;
            
            var purchaseId = setInfo.Id;
            // Purchase callback shared by the row button and the preview's buy button; it sends
            // the discounted price computed at click time, so a discount gained after the list was
            // built is applied.
            OnBuyClicked = new EventDelegate.Callback(() =>
                    {
                        _uiHelperService.ShowLoading();
                        _uiHelperService.PurchaseSet(purchaseId, CalculateCost(cost, true, purchaseId))
                            .Then(() =>
                            {
                                _uiHelperService.HideLoading();
                                ReduceCoinForOff(cost, true, purchaseId);
                                // On success the row button is disabled and the shared ownership
                                // flag set, then the set's config entry, found again by id in the
                                // same config list, is applied to the character.
                                btnBuy.isEnabled = false;
                                isOwnedByUser = true;
                                CharacterConfigHelper.ConfigPurchasableSetOnCharacter(ServiceLocator.Resolve<IUserProfileService>(), InfoResolver.ThugInfo.PurchasableItemConfig.PurchasableSetInfos.First(info => info.Id == purchaseId));
                            },
                                (error) =>
                                {
                                    // On failure the loading overlay is hidden and an error
                                    // message box is shown; the button stays enabled so the
                                    // purchase can be retried.
                                    _uiHelperService.HideLoading();
                                    _uiHelperService.ShowMessage("خطا در خرید".Persian(),
                                    "خطا".Persian(), MessageBoxButtonType.Ok,
                                    MessageBoxIcon.Error);
                                        
                                });
                    });
            btnBuy.onClick.Add(new EventDelegate(OnBuyClicked));
        }

        SetsTable.repositionNow = true;
    }

    /// <summary>
    /// Fills the camera-effects table with the post-process items from the local config, each
    /// priced and marked owned from infos when the server lists it. Buying sends the discounted
    /// price; on success the button is disabled and the item is applied to the character.
    /// </summary>
    private void ConfigurePostProcessList(Dictionary<long, PurchaseItemInfo> infos)
    {
        var CustomesTable = Helper.FindGameObject(GameObject.Find("UI Root"), "CameraEffectsTable").GetComponent<UITable>();
        

        foreach (var x in InfoResolver.ThugInfo.PurchasableItemConfig.PostProcessPurchasableItems)
        {
            long cost = x.Cost;
            var isOwnedByUser = false;
            if (infos.ContainsKey(x.Id))
            {
                cost = infos[x.Id].Cost;
                isOwnedByUser = infos[x.Id].OwendByUser;
            }

            var go =
                ServiceLocator.Resolve<IAssetBundleManager>()
                    .ResolveObject<GameObject>("ui_items", "PurchaseItem_Prefab");
            var itemPrefab = NGUITools.AddChild(CustomesTable.gameObject, go);
            GameObject.DestroyObject(go);

            var costLabel = itemPrefab.transform.FindChildRecursive("Cost").gameObject.GetComponent<UILabel>();

            // Registered with the undiscounted cost so a discount change recomputes this label.
            _costInfos.Add(costLabel, new CostInfo() { IsSet = false, ItemId = x.Id, Label = costLabel, MainPrice = cost });

            costLabel.text = CalculateCost(cost, false, x.Id).ToString();

            var ItemImage = itemPrefab.transform.FindChildRecursive("ItemImage").gameObject.GetComponent<UITexture>();
            if (!x.ImageBundle.IsEmpty())
            {
                ItemImage.mainTexture =
                    ServiceLocator.Resolve<IAssetBundleManager>().ResolveObject(x.ImageBundle);
            }
            var ItemLabel = itemPrefab.transform.FindChildRecursive("ItemLabel").gameObject.GetComponent<UILabel>();
            ItemLabel.text = x.Name;

            var btnBuy = itemPrefab.transform.FindChildRecursive("BtnBuy").gameObject.GetComponent<UIButton>();
            btnBuy.isEnabled = !isOwnedByUser;

            var purchaseId = x.Id;
            // Captured so the success callback applies this iteration's config entry to the
            // character.
            var postProcessPurchasableItem = x;
            btnBuy.onClick.Add(new EventDelegate(() =>
            {
                _uiHelperService.ShowLoading();
                _uiHelperService.PurchaseItem(purchaseId, CalculateCost(cost, false, purchaseId))
                    .Then(() =>
                    {
                        _uiHelperService.HideLoading();
                        ReduceCoinForOff(cost, false, purchaseId);
                        btnBuy.isEnabled = false;
                        CharacterConfigHelper.ConfigPurchasableItemOnCharacter(ServiceLocator.Resolve<IUserProfileService>(), postProcessPurchasableItem);
                    },
                        (error) =>
                        {
                            _uiHelperService.HideLoading();
                            _uiHelperService.ShowMessage("خطا در خرید".Persian(),
                            "خطا".Persian(), MessageBoxButtonType.Ok,
                            MessageBoxIcon.Error);
                                
                        });
            }));
        }

        CustomesTable.repositionNow = true;
    }

    /// <summary>
    /// Fills the custom items table from the local config, using server price and ownership when
    /// present, and also treating an item as owned when the set it belongs to is owned.
    /// </summary>
    private void ConfigureCustomesList(Dictionary<long, PurchaseItemInfo> infos, Dictionary<long, PurchaseSetInfo> purchasableSetInfoes)
    {
        var CustomesTable = Helper.FindGameObject(GameObject.Find("UI Root"), "CustomesTable").GetComponent<UITable>();
        

        foreach (var x in InfoResolver.ThugInfo.PurchasableItemConfig.CustomPurchasableItems)
        {
            long cost = x.Cost;
            var isOwnedByUser = false;
            if (infos.ContainsKey(x.Id))
            {
                cost = infos[x.Id].Cost;
                // Owned when the server marks the item owned, or when it belongs to a set (SetId
                // above 0) that the server lists as owned; both checks run only when the server
                // knows the item, otherwise it stays unowned at its configured cost.
                isOwnedByUser = infos[x.Id].OwendByUser || (x.SetId > 0 && purchasableSetInfoes.ContainsKey(x.SetId) && purchasableSetInfoes[x.SetId].OwendByUser);
            }

            var go =
                ServiceLocator.Resolve<IAssetBundleManager>()
                    .ResolveObject<GameObject>("ui_items", "PurchaseItem_Prefab");
            var itemPrefab = NGUITools.AddChild(CustomesTable.gameObject, go);
            GameObject.DestroyObject(go);

            var costLabel = itemPrefab.transform.FindChildRecursive("Cost").gameObject.GetComponent<UILabel>();

            _costInfos.Add(costLabel, new CostInfo() {IsSet = false, ItemId = x.Id, Label = costLabel, MainPrice = cost});

            costLabel.text = CalculateCost(cost, false, x.Id).ToString();

            var ItemImage = itemPrefab.transform.FindChildRecursive("ItemImage").gameObject.GetComponent<UITexture>();
            if (!x.ImageBundle.IsEmpty())
            {
                ItemImage.mainTexture =
                    ServiceLocator.Resolve<IAssetBundleManager>().ResolveObject(x.ImageBundle);
            }
            var ItemLabel = itemPrefab.transform.FindChildRecursive("ItemLabel").gameObject.GetComponent<UILabel>();
            ItemLabel.text = x.Name;

            var btnBuy = itemPrefab.transform.FindChildRecursive("BtnBuy").gameObject.GetComponent<UIButton>();
            btnBuy.isEnabled = !isOwnedByUser;

            var purchaseId = x.Id;
            btnBuy.onClick.Add(new EventDelegate(() =>
            {
                _uiHelperService.ShowLoading();
                _uiHelperService.PurchaseItem(purchaseId, CalculateCost(cost, false, purchaseId))
                    .Then(() =>
                    {
                        _uiHelperService.HideLoading();
                        btnBuy.isEnabled = false;
                        // The item bought is found again by id in the custom config list and
                        // applied to the character.
                        CharacterConfigHelper.ConfigPurchasableItemOnCharacter(ServiceLocator.Resolve<IUserProfileService>(), InfoResolver.ThugInfo.PurchasableItemConfig.CustomPurchasableItems.First(item => item.Id == purchaseId));
                    },
                        (error) =>
                        {
                            _uiHelperService.HideLoading();
                            _uiHelperService.ShowMessage("خطا در خرید".Persian(),
                            "خطا".Persian(), MessageBoxButtonType.Ok,
                            MessageBoxIcon.Error);
                                
                        });
            }));
        }

        CustomesTable.repositionNow = true;
    }

    /// <summary>
    /// Power-mode items are shown as leveled rows through FillLevelBasePurchasableItems.
    /// </summary>
    private void ConfigurePowerList(Dictionary<long, PurchaseItemInfo> infos)
    {
        var PowerTable = Helper.FindGameObject(GameObject.Find("UI Root"), "PowerTable").GetComponent<UITable>();
        

        var powerPurchasableInfos =
            InfoResolver.ThugInfo.GetPurchasableItemInfos().OfType<PowerModePurchasableItem>().ToArray();
        FillLevelBasePurchasableItems(infos, powerPurchasableInfos.Cast<LevelBasePurchasableItem>().ToArray(), PowerTable);
    }

    /// <summary>
    /// Weapon items are shown as leveled rows through FillLevelBasePurchasableItems.
    /// </summary>
    private void ConfigureWeaponList(Dictionary<long, PurchaseItemInfo> infos)
    {
        var WeaponsTable = Helper.FindGameObject(GameObject.Find("UI Root"), "WeaponsTable").GetComponent<UITable>();
        

        var weaponPurchasableInfos =
            InfoResolver.ThugInfo.GetPurchasableItemInfos().OfType<WeaponPurchasableItem>().ToArray();
        FillLevelBasePurchasableItems(infos, weaponPurchasableInfos.Cast<LevelBasePurchasableItem>().ToArray(), WeaponsTable);
    }

    private void ConfigureToolList(Dictionary<long, PurchaseItemInfo> infos)
    {
        var ToolTable = Helper.FindGameObject(GameObject.Find("UI Root"), "ToolsTable").GetComponent<UITable>();
        

        // The tools tab mixes health and life items; both are cast to the common leveled type so
        // one builder serves them.
        var toolsPurchasableInfos =
            InfoResolver.ThugInfo.GetPurchasableItemInfos()
                .Where(info => info is HealthPurchasableItem || info is LifePurchasableItem)
                .Cast<LevelBasePurchasableItem>()
                .ToArray();

        FillLevelBasePurchasableItems(infos, toolsPurchasableInfos, ToolTable);
    }

    /// <summary>
    /// Marks a level tile as owned by tinting its button green; called while building the rows and
    /// again after each level purchase.
    /// </summary>
    private void MakeLevelPurchasableStatusPurchased(GameObject g)
    {
        var btnBuy = g.GetComponent<UIButton>();
        btnBuy.defaultColor = Color.green;
    }

    /// <summary>
    /// Builds one row per leveled item, with a grid of level tiles and a buy button for the next
    /// level. The owned level comes from the profile service per item type, and null means no level
    /// is owned. Level n of an item has server id Id + n, so with Id 300 and level 1 owned the
    /// button buys id 302. userLevel, levelCost, serverItemId and purchasableAttributes are
    /// captured by the closures and updated after each purchase, so the same button keeps buying
    /// the following level.
    /// </summary>
    private void FillLevelBasePurchasableItems(Dictionary<long, PurchaseItemInfo> infos, LevelBasePurchasableItem[] levelBasePurchasableItems, UITable baseTable)
    {
        foreach (var purchasableItem in levelBasePurchasableItems)
        {
            var go =
                ServiceLocator.Resolve<IAssetBundleManager>()
                    .ResolveObject<GameObject>("ui_items", "PurchasableItemRow_Prefab");
            var itemPrefab = NGUITools.AddChild(baseTable.gameObject, go);
            // The resolved row prefab is destroyed once AddChild has made its copy; the level and
            // attribute prefabs below are handled the same way.
            GameObject.DestroyObject(go);

            var itemLabel = itemPrefab.transform.FindChildRecursive("ItemLabel").gameObject.GetComponent<UILabel>();
            itemLabel.text = purchasableItem.DisplayName;

            var btnBuy = itemPrefab.transform.FindChildRecursive("BtnBuy").gameObject.GetComponent<UIButton>();
            var costLabel = itemPrefab.transform.FindChildRecursive("CostLabel").gameObject.GetComponent<UILabel>();
            var coinLabel = itemPrefab.transform.FindChildRecursive("CoinLabel").gameObject.GetComponent<UILabel>();
            var buyLabel = itemPrefab.transform.FindChildRecursive("BuyLabel").gameObject.GetComponent<UILabel>();

            var userLevel = ServiceLocator.Resolve<IUserProfileService>()
                .GetLevelBasePurchasableItemLevel(purchasableItem.GetType());

            var purchasableLevelInfos = purchasableItem.GetPurchasableLevelInfos();
            var LevelsGrid = itemPrefab.transform.FindChildRecursive("Levels").gameObject.GetComponent<UIGrid>();

            // Attributes at the owned level, used as the old values in the attribute popup; null
            // when nothing is owned.
            var purchasableAttributes = userLevel == null ? null : purchasableItem.ResolveLevelBaseAttributes(levelBasePurchasableItems, userLevel.Value);

            var purchasableItemCopy = purchasableItem;

            var purchasableLevelGameObject = new List<GameObject>();
            // Levels are added from highest to lowest, so purchasableLevelGameObject[0] holds the
            // top level and level n sits at Count - n - 1.
            for (int i = purchasableLevelInfos.Length - 1; i >= 0; i--)
            {
                var levelPrefab =
                    ServiceLocator.Resolve<IAssetBundleManager>()
                        .ResolveObject<GameObject>("ui_items", "PurchasableLevel_Prefab");
                var singleLevelGameObject = NGUITools.AddChild(LevelsGrid.gameObject, levelPrefab);

                purchasableLevelGameObject.Add(singleLevelGameObject);

                GameObject.DestroyObject(levelPrefab);

                var itemImage = singleLevelGameObject.transform.FindChildRecursive("LevelImage").gameObject.GetComponent<UITexture>();
                var purchasableLevelInfo = purchasableLevelInfos[i];
                if (!purchasableLevelInfo.ImageBundle.IsEmpty())
                {
                    itemImage.mainTexture =
                        ServiceLocator.Resolve<IAssetBundleManager>().ResolveObject(purchasableLevelInfo.ImageBundle);
                }
                var levelNumberLabel =
                    singleLevelGameObject.transform.FindChildRecursive("LevelNumberLabel")
                        .gameObject.GetComponent<UILabel>();

                // Tiles are numbered from 0, matching the level index added to the item id for
                // server ids.
                levelNumberLabel.text = i.ToString();

                var levelNumberBtn = singleLevelGameObject.GetComponent<UIButton>();
                // Every level up to and including the owned one is shown as purchased.
                if (userLevel != null && i <= userLevel)
                {
                    MakeLevelPurchasableStatusPurchased(singleLevelGameObject);
                }

                var indexCopy = i;
                // A tile click opens an attribute popup for that level, reparented under UI Root
                // and destroyed by its close button; each click builds a new popup.
                levelNumberBtn.onClick.Add(new EventDelegate(() =>
                {
                    var PurchasableLevelAttributes =
                        ServiceLocator.Resolve<IAssetBundleManager>()
                            .ResolveObject<GameObject>("ui_items", "PurchasableLevelAttributes_Prefab");

                    PurchasableLevelAttributes.transform.parent = GameObject.Find("UI Root").transform;
                    PurchasableLevelAttributes.transform.localScale = new Vector3(1, 1, 1);
                    PurchasableLevelAttributes.transform.localPosition = Vector3.zero;

                    var itemTitle =
                        PurchasableLevelAttributes.transform.FindChildRecursive("ItemTitle")
                            .gameObject.GetComponent<UILabel>();

                    var itemLevel =
                        PurchasableLevelAttributes.transform.FindChildRecursive("ItemLevelIndex")
                            .gameObject.GetComponent<UILabel>();

                    var itemImageLevel =
                        PurchasableLevelAttributes.transform.FindChildRecursive("PanelBackLeftTexture")
                            .gameObject.GetComponent<UITexture>();
                    if (!purchasableLevelInfo.ImageBundle.IsEmpty())
                    {
                        itemImageLevel.mainTexture =
                        ServiceLocator.Resolve<IAssetBundleManager>().ResolveObject(purchasableLevelInfo.ImageBundle);
                    }

                    itemTitle.text = purchasableLevelInfo.DisplayName;
                    itemLevel.text = indexCopy.ToString();

                    var closeAttrBtn =
                        Helper.FindGameObject(PurchasableLevelAttributes, "ClosePurchasableLevelAttributes")
                            .GetComponent<UIButton>();

                    closeAttrBtn.onClick.Add(new EventDelegate(() =>
                    {
                        DestroyObject(PurchasableLevelAttributes);
                    }));

                    //ItemDescription

                    var itemDescription =
                        PurchasableLevelAttributes.transform.FindChildRecursive("ItemDescription")
                            .gameObject.GetComponent<UILabel>();
                    itemDescription.text = purchasableLevelInfo.Description;

                    var tableOfAttributeRow =
                        PurchasableLevelAttributes.transform.FindChildRecursive("TableOfAttributeRow")
                            .gameObject.GetComponent<UITable>();

                    // Attributes at the clicked level supply the new values; each one adds a row
                    // with an old and a new slider.
                    var itemLevelAttr = purchasableItemCopy.ResolveLevelBaseAttributes(levelBasePurchasableItems, indexCopy);
                    var tableOfAttributes =
                        PurchasableLevelAttributes.transform.FindChildRecursive("TableOfAttributeRow")
                            .gameObject.GetComponent<UITable>();

                    foreach (var attribute in itemLevelAttr)
                    {
                        var attributeCopy = attribute;
                        var attributePrefab =
                        ServiceLocator.Resolve<IAssetBundleManager>()
                            .ResolveObject<GameObject>("ui_items", "PurchasableAttributeRow");

                        var singleAttributeGameObject = NGUITools.AddChild(tableOfAttributes.gameObject,
                            attributePrefab);

                        GameObject.DestroyObject(attributePrefab);

                        //AttributeTitle
                        var attributeTitle =
                        singleAttributeGameObject.transform.FindChildRecursive("AttributeTitle")
                                .gameObject.GetComponent<UILabel>();

                        var attributeLevelIndex =
                        singleAttributeGameObject.transform.FindChildRecursive("LabelNumberNewLabel")
                                .gameObject.GetComponent<UILabel>();

                        attributeLevelIndex.text = indexCopy.ToString();



                        attributeTitle.text = attributeCopy.DisplayName.Persian();

                        var oldValue =
                        singleAttributeGameObject.transform.FindChildRecursive("OldScrollBackGround")
                                .gameObject.GetComponent<UISlider>();
                        var newValue =
                        singleAttributeGameObject.transform.FindChildRecursive("NewScrollBackGround")
                                .gameObject.GetComponent<UISlider>();
                        // With nothing owned the old slider starts at 0; otherwise it shows the
                        // same-named attribute at the owned level, and First throws if that level
                        // has no attribute with this name.
                        if (purchasableAttributes == null)
                        {
                            oldValue.value = 0;
                        }
                        else
                        {
                            var oldValueAttr = purchasableAttributes.First(info => info.Name == attributeCopy.Name);
                            oldValue.value = oldValueAttr.ResolveFloatValue();
                        }
                        newValue.value = attributeCopy.ResolveFloatValue();
                    }


                    tableOfAttributeRow.repositionNow = true;


                }));

            }

            LevelsGrid.repositionNow = true;
            // At the last level nothing remains to buy, so the button is disabled and the cost and
            // coin labels are hidden by zero alpha.
            if (userLevel != null &&
                userLevel == purchasableLevelInfos.Length - 1)
            {
                //This IS MAX!
                btnBuy.isEnabled = false;

                costLabel.alpha = 0;
                coinLabel.alpha = 0;
            }
            else
            {
                // An item with no levels gets no price and no purchase handler.
                if (purchasableLevelInfos.Length == 0)
                {
                    continue;
                }

                // Next level to buy: 0 when nothing is owned, otherwise owned level + 1, so owning
                // level 1 makes it 2.
                var index = 0;
                if (userLevel != null)
                {
                    index = userLevel.Value + 1;
                }

                // Once any level is owned, the buy caption is replaced with a different Persian
                // text.
                if (index > 0)
                {
                    buyLabel.text = "ارتقا".Persian();
                }

                // Configured cost of the next level, replaced by the server price of id Id + index
                // when the server lists it.
                long levelCost = purchasableLevelInfos[index].Cost;
                var purchasableItemCopy1 = purchasableItem;
                var serverItemId = purchasableItem.Id + index;
                if (infos.ContainsKey(serverItemId))
                {
                    levelCost = infos[serverItemId].Cost;
                }

                var j = 0;
                if (userLevel != null)
                {
                    j = userLevel.Value + 1;
                }
                // Set through the indexer so the label's entry holds the next level's price; j
                // always equals index here.
                _costInfos[costLabel] = new CostInfo() { IsSet = false, ItemId = purchasableItem.Id + j, Label = costLabel, MainPrice = levelCost };
                costLabel.text = CalculateCost(levelCost, false, purchasableItem.Id + j).ToString();

                btnBuy.onClick.Add(new EventDelegate(() =>
                {
                    _uiHelperService.ShowLoading();
                    // Recomputed from userLevel at click time, because the success callback below
                    // advances userLevel.
                    var nLevelIndex = 0;
                    if (userLevel != null)
                    {
                        nLevelIndex = userLevel.Value + 1;
                    }
                    _uiHelperService.PurchaseItem(purchasableItemCopy1.Id + nLevelIndex, CalculateCost(levelCost, false, purchasableItemCopy1.Id + nLevelIndex))
                        .Then(() =>
                        {
                            _uiHelperService.HideLoading();
                            ReduceCoinForOff(levelCost, false, purchasableItemCopy1.Id + nLevelIndex);
                            // Advances the owned level (null becomes 0, otherwise +1), then
                            // refreshes the old-value attributes used by popups and tints the
                            // newly owned tile.
                            userLevel = userLevel == null ? 0 : userLevel.Value + 1;
                            purchasableAttributes = purchasableItemCopy1.ResolveLevelBaseAttributes(levelBasePurchasableItems, userLevel.Value);
                            // With 3 levels the list is ordered level 2, 1, 0; after buying level
                            // 1 the index is 3 - 1 - 1 = 1.
                            MakeLevelPurchasableStatusPurchased(purchasableLevelGameObject[purchasableLevelGameObject.Count - userLevel.Value - 1]);
                            serverItemId = purchasableItemCopy1.Id + userLevel.Value;

                            if (userLevel != null &&
                                userLevel == purchasableLevelInfos.Length - 1)
                            {
                                //This IS MAX!
                                btnBuy.isEnabled = false;

                                costLabel.alpha = 0;
                                coinLabel.alpha = 0;
                            }
                            else
                            {

                                // Prices the following level; nLevelIndex equals the new userLevel
                                // here, so the server id checked is serverItemId + 1, the same id
                                // stored in _costInfos.
                                levelCost = purchasableLevelInfos[userLevel.Value + 1].Cost;

                                if (infos.ContainsKey(purchasableItemCopy1.Id + nLevelIndex + 1))
                                {
                                    levelCost = infos[purchasableItemCopy1.Id + nLevelIndex + 1].Cost;
                                }
                                _costInfos[costLabel] = new CostInfo() { IsSet = false, ItemId = serverItemId + 1, Label = costLabel, MainPrice = levelCost };
                                costLabel.text = CalculateCost(levelCost, false, serverItemId+1).ToString();

                                // After the first level is bought the caption switches as well,
                                // matching the build-time rule for index above 0.
                                if (userLevel != null && userLevel == 0)
                                {
                                    buyLabel.text = "ارتقا".Persian();
                                }
                            }

                            // Applies the item at its new level to the character, after the row
                            // has been updated.
                            CharacterConfigHelper.ConfigPurchasableItemOnCharacter(ServiceLocator.Resolve<IUserProfileService>(), purchasableItemCopy1, userLevel.Value);
                        }, (error) =>
                        {
                            _uiHelperService.HideLoading();
                            _uiHelperService.ShowMessage("خطا در خرید".Persian(),
                            "خطا".Persian(), MessageBoxButtonType.Ok,
                            MessageBoxIcon.Error);
                               
                        });
                }));
            }
        }

        baseTable.repositionNow = true;
    }
    /// <summary>
    /// Builds a characters table from server records whose category is named "characters" with type
    /// 1; prices are shown as the server sends them, without CalculateCost, and the labels are not
    /// registered for recalculation.
    /// </summary>
    private void ConfigureCharactersList(PurchaseItemInfo[] infos)
    {
        var CharacterPanelTable = Helper.FindGameObject(GameObject.Find("UI Root"), "CharacterPanel").GetComponent<UITable>();

        foreach (var x in infos.Where(info => info.Category.name == "characters" && info.Category.type == 1))
        {
            var go =
                ServiceLocator.Resolve<IAssetBundleManager>()
                    .ResolveObject<GameObject>("ui_items", "PurchaseItem_Prefab");
            var itemPrefab = NGUITools.AddChild(CharacterPanelTable.gameObject, go);
            GameObject.DestroyObject(go);

            var costLabel = itemPrefab.transform.FindChildRecursive("Cost").gameObject.GetComponent<UILabel>();

            costLabel.text = x.Cost.ToString();
            var itemCost = x.Cost;

            var ItemImage = itemPrefab.transform.FindChildRecursive("ItemImage").gameObject.GetComponent<UITexture>();
            if (!x.ImageBundle.IsEmpty())
            {
                ItemImage.mainTexture =
                    ServiceLocator.Resolve<IAssetBundleManager>().ResolveObject(x.ImageBundle);
            }
            var ItemLabel = itemPrefab.transform.FindChildRecursive("ItemLabel").gameObject.GetComponent<UILabel>();
            ItemLabel.text = x.Name;

            var btnBuy = itemPrefab.transform.FindChildRecursive("BtnBuy").gameObject.GetComponent<UIButton>();

            btnBuy.isEnabled = !x.OwendByUser;

            var purchaseId = x.Id;
            btnBuy.onClick.Add(new EventDelegate(() =>
            {
                _uiHelperService.ShowLoading();
                _uiHelperService.PurchaseItem(purchaseId, itemCost)
                    .Then(() =>
                    {
                        _uiHelperService.HideLoading();
                        btnBuy.isEnabled = false;
                    },
                        (error) =>
                        {
                            _uiHelperService.HideLoading();
                            _uiHelperService.ShowMessage("خطا در خرید".Persian(),
                               "خطا".Persian(), MessageBoxButtonType.Ok,
                               MessageBoxIcon.Error);
                                
                        });
            }));
        }

        CharacterPanelTable.repositionNow = true;
    }

    // Update is called once per frame
    void Update()
    {
        // Every frame the username and coin balance are read again from their services.
        _usernameLabel.text = ServiceLocator.Resolve<IUserManagementService>().Username.SingleLine().Persian();

        _coinLabel.text = ServiceLocator.Resolve<IThugStoreService>().Balance.ToString();

    }

    /// <summary>
    /// Displayed price is serverCost / (1 - _totalOff) * (1 - _off); isSet and itemId do not affect
    /// the result. With 80, _off 0 gives about 100 and _off 0.2 gives about 80; the cast truncates
    /// toward zero, so float rounding can leave a result one below.
    /// </summary>
    private long CalculateCost(long serverCost, bool isSet, long itemId)
    {
        return (long)(serverCost / (1.0f - _totalOff) * (1 - _off));
    }

    private void ReduceCoinForOff(long serverCost, bool isSet, long itemId)
    {
        var newCost = CalculateCost(serverCost, isSet, itemId);
    }

    /// <summary>
    /// Rewrites every registered label from its stored MainPrice with the current _off; called
    /// after a watched video changes the discount.
    /// </summary>
    private void RecalculateAllCostLables()
    {
        foreach (var costInfo in _costInfos)
        {
            costInfo.Key.text = CalculateCost(costInfo.Value.MainPrice, costInfo.Value.IsSet, costInfo.Value.ItemId).ToString();
        }
    }

    /// <summary>
    /// Loads the main menu scene by name through the scene loader; the handlers below do the same
    /// for their scenes.
    /// </summary>
    public void OnReturnToMainMenuClicked()
    {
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

    public void OnStartClicked()
    {
        ServiceLocator.Resolve<ISceneLoader>().LoadScene("LevelSelectionScene");
    }

    /// <summary>
    /// Plays an ad video; each successful view sets the next discount step and the ratio label
    /// text. Cases 0 to 3 set _off to 0.1, 0.15, 0.17 and 0.19; case 4 sets 0.2 and turns off the
    /// offer button, its hint label and its scale tween. The counter increments after every
    /// success, so any later success matches no case and leaves _off unchanged.
    /// </summary>
    public void OnOffVideoClicked()
    {
        ServiceLocator.Resolve<IAdvertisementService>().ShowVideo(VideoZone.PurchaseDiscount)
            .Then(() =>
            {
                switch (_videoSeenCount)
                {
                    case 0:
                        _off = 0.1f;
                        _offRatio.text = "15";
                        break;
                    case 1:
                        _off = 0.15f;
                        _offRatio.text = "17";
                        break;
                    case 2:
                        _off = 0.17f;
                        _offRatio.text = "19";

                        break;
                    case 3:
                        _off = 0.19f;
                        _offRatio.text = "20";

                        break;
                    case 4:
                        _off = 0.2f;
                        _offButton.isEnabled = false;
                        _clickHereLabel.SetActive(false);
                        _offButton.GetComponent<TweenScale>().enabled = false;
                        break;
                }
                _videoSeenCount++;
                // Every registered cost label is recomputed with the new _off; labels in open
                // preview panels are not in _costInfos.
                RecalculateAllCostLables();
            }
            , () =>
            {
                // Failure shows an error message box with an Ok button; its result callback does
                // nothing.
                ServiceLocator.Resolve<IUiHelperService>().ShowMessage("ویدئو پخش نمی شود.".Persian(), "خطا".Persian(),
                            MessageBoxButtonType.Ok, MessageBoxIcon.Error).Then((MessageBoxResultType type) =>
                            {

                            });
            });
    }
}
