/*
 * Drives the profile screen: Start sets up services, makes sure a saved config exists for the
 * first playable character, fills the rank and XP widgets and spawns a preview character, then
 * fetches purchase info from the store service and, only on success, builds a PurchaseItemManager
 * that fills the item tables. Update copies the username and coin balance into labels every frame,
 * and the button handlers load scenes or play a touch sound. Inside the manager, single items and
 * sets share the character config's PurchasableIds array as the record of what is equipped. Every
 * equip or unequip edits that array, saves it with UpdateCharacter and rewrites the affected row
 * labels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// Scene component whose public On...Clicked methods are the button handlers; Start must finish its
/// synchronous part before Update runs, since Update reads services and labels assigned there.
/// </summary>
public class ProfileMenuHandler : MonoBehaviour
{
    private PresentationItemCategory _presentationItemCategory;
    private UILabel _usernameLabel;
    private UserManagement.IUserManagementService _userManagementService;
    private IUiHelperService _uiHelperService;
    private IThugStoreService _thugStoreService;
    private UILabel _coinLabel;
    private string _characterCode;
    private CharacterPreview _characterPreview;
    /// <summary>
    /// The same instance is handed to PurchaseItemManager, which edits its PurchasableIds in place
    /// and saves it, so this field always reflects the latest equip state.
    /// </summary>
    private UserProfile.CharacterConfig _characterConfig;
    private UISlider _xpBar;
    private UILabel _levelTitleLabel;
    /// <summary>
    /// AudioSource on the touch area object; its clip is replaced on every tap.
    /// </summary>
    private AudioSource _characterTouchArea;
    private UILabel _userRankLabel;
    private PseudoRandom _pseudoRandom = new PseudoRandom();
    /// <summary>
    /// Stays null until the purchase info request succeeds; on failure no item rows are built.
    /// </summary>
    private PurchaseItemManager _purchaseItemManager;

    private void Start ()
    {
        // Must run before any ServiceLocator.Resolve call below.
        ServiceInitializer.Initialize();
        // First() throws if the playable character list is empty.
        _characterCode = InfoResolver.ThugInfo.PlayableCharacters.First().Code;
        _characterConfig =
            ServiceLocator.Resolve<UserProfile.IUserProfileService>()
                .ResolveCharactersConfig()
                .FirstOrDefault(config => config.CharacterCode == _characterCode);
        // With no stored config for this character, a config with only the code set is created and
        // saved right away, so the manager always gets a non-null config.
        if (_characterConfig == null)
        {
            _characterConfig = new UserProfile.CharacterConfig {CharacterCode = _characterCode};
            ServiceLocator.Resolve<UserProfile.IUserProfileService>().UpdateCharacter(_characterConfig);
        }
        _userManagementService = ServiceLocator.Resolve<UserManagement.IUserManagementService>();
        _uiHelperService = ServiceLocator.Resolve<IUiHelperService>();
        _thugStoreService = ServiceLocator.Resolve<IThugStoreService>();
        _usernameLabel = GameObject.Find("UsernameLabel").GetComponent<UILabel>();
        _coinLabel = GameObject.Find("CoinLabel").GetComponent<UILabel>();
        _xpBar = GameObject.Find("XpBar").GetComponent<UISlider>();
        _userRankLabel = GameObject.Find("UserRank").GetComponent<UILabel>();
        // First() throws if the profile's rank id matches no configured rank.
        _userRankLabel.text =
            InfoResolver.ThugInfo.UserRankInfo.Ranks.First(
                rank => rank.Id == ServiceLocator.Resolve<UserProfile.IUserProfileService>().GetUserRankId()).Name;
        // The value packs level and progress together: for an integer 250, the bar gets 250 % 100
        // / 100f = 0.5 and the level label shows 250 / 100 = "2".
        var userXp = ServiceLocator.Resolve<UserProfile.IUserProfileService>().GetUserLevelRank();
        _xpBar.value = (userXp%100)/100f;
        _levelTitleLabel = GameObject.Find("LevelTitleLabel").GetComponent<UILabel>();
        _levelTitleLabel.text = (userXp/100).ToString();
        _characterTouchArea = GameObject.Find("CharacterTouchArea").GetComponent<AudioSource>();
        // The resolved asset is cloned under the preview widget, then the resolved object itself
        // is destroyed; the clone keeps the CharacterPreview used for redraws.
        var kerim =
            ServiceLocator.Resolve<IAssetBundleManager>()
                .ResolveObject<GameObject>(@"Characters\PlayerCharacter\Kerim\KerimPreviewCharacter");
        var kerimPreview = NGUITools.AddChild(GameObject.Find("PreviewCharacterWidget"), kerim);
        _characterPreview = kerimPreview.GetComponentInChildren<CharacterPreview>();
        Object.DestroyObject(kerim);
        // Both callbacks below hide this overlay, so it never stays up after the request ends.
        _uiHelperService.ShowLoading();
        ServiceLocator.Resolve<IThugStoreService>()
            .ResolvePurchaseItemInfoes()
            .Then(infos =>
            {
                _uiHelperService.HideLoading();
                // Building the manager creates every item row at once, so the tables are empty
                // until this callback runs.
                _purchaseItemManager = new PurchaseItemManager(infos, _characterConfig, _characterPreview);
            },
                () =>
                {
                    _uiHelperService.HideLoading();
                    _uiHelperService.ShowMessage("خطا در خرید".Persian(), "خطا".Persian(), MessageBoxButtonType.Ok,
                        MessageBoxIcon.Error);
                });
	}

    /// <summary>
    /// Polled every frame, so name or balance changes made elsewhere (for example after a purchase)
    /// show without any event wiring.
    /// </summary>
    void Update()
    {
        _usernameLabel.text = _userManagementService.Username.SingleLine().Persian();
        _coinLabel.text = _thugStoreService.Balance.ToString();
    }

    /// <summary>
    /// The four handlers below each just load a scene by name through the scene loader.
    /// </summary>
    public void OnReturnToMainMenuClicked()
    {
        ServiceLocator.Resolve<ISceneLoader>().LoadScene("MainMenuScene");
    }

    public void OnCoinClicked()
    {
        ServiceLocator.Resolve<ISceneLoader>().LoadScene("CoinPurchaseScene");
    }

    public void OnStartClicked()
    {
        ServiceLocator.Resolve<ISceneLoader>().LoadScene("LevelSelectionScene");
    }

    public void OnCompletionProfileClicked()
    {
        ServiceLocator.Resolve<ISceneLoader>().LoadScene("CompletionProfile");
    }

    /// <summary>
    /// Picks one entry from the configured touch list, loads its clip and plays it; assigning a new
    /// clip and calling Play restarts playback if a tap comes during a previous sound.
    /// </summary>
    public void OnCharacterTouchAreaClicked()
    {
        var characterPreviewTouch = InfoResolver.ThugInfo.MenuTouch.CharacterPreviewTouch;
        var touchAudio = _pseudoRandom.Random(characterPreviewTouch);
        _characterTouchArea.clip = ServiceLocator.Resolve<IAssetBundleManager>().ResolveObject<AudioClip>(touchAudio.AudioAsset);
        _characterTouchArea.Play();
    }

    /// <summary>
    /// Owns every purchasable row on the screen. Single items and sets reach back into its private
    /// fields (tables, config, preview, server data) and call OnItemsEquiped and RefreshSets to
    /// keep each other consistent.
    /// </summary>
    private class PurchaseItemManager
    {
        /// <summary>
        /// Server-side ownership and prices, keyed by item id and by set id.
        /// </summary>
        private readonly ServerPurchaseItemCollection _serverPurchaseItemCollection;
        private readonly UserProfile.CharacterConfig _characterConfig;
        private readonly CharacterPreview _characterPreview;
        /// <summary>
        /// Holds single items first, then sets, in config order.
        /// </summary>
        private List<PurchasableData> _purchasableDatas;
        private UITable _hatTable;
        private UITable _mustachTable;
        private UITable _suteTable;
        private UITable _pantsTable;
        /// <summary>
        /// Sets go into the table named "OtherTable".
        /// </summary>
        private UITable _setTable;
        /// <summary>
        /// Shared by all owned items and sets; each owned entry adds one extra row here besides its
        /// category row.
        /// </summary>
        private UITable _purchasedTable;

        public PurchaseItemManager(ServerPurchaseItemCollection serverPurchaseItemCollection,
            UserProfile.CharacterConfig characterConfig, CharacterPreview characterPreview)
        {
            _purchasableDatas = new List<PurchasableData>();
            _serverPurchaseItemCollection = serverPurchaseItemCollection;
            _characterConfig = characterConfig;
            _characterPreview = characterPreview;
            _hatTable = Helper.FindGameObject(GameObject.Find("UI Root"), "HatTable").GetComponent<UITable>();
            _mustachTable = Helper.FindGameObject(GameObject.Find("UI Root"), "MustachTable").GetComponent<UITable>();
            _suteTable = Helper.FindGameObject(GameObject.Find("UI Root"), "SuteTable").GetComponent<UITable>();
            _pantsTable = Helper.FindGameObject(GameObject.Find("UI Root"), "PantsTable").GetComponent<UITable>();
            _setTable = Helper.FindGameObject(GameObject.Find("UI Root"), "OtherTable").GetComponent<UITable>();
            _purchasedTable = Helper.FindGameObject(GameObject.Find("UI Root"), "PurchasedItemsTable").GetComponent<UITable>();

            // Groups single items by SetId so each set can get its members; a SetId of 0 or less
            // means the item belongs to no set. For items with SetIds 3, 3 and 0, the map ends up
            // as {3: [first, second]} while all three still go into the list.
            var customSetDictionary = new Dictionary<long, List<CustomPurchasableData>>();
            foreach (var customPurchasableItem in InfoResolver.ThugInfo.PurchasableItemConfig.CustomPurchasableItems)
            {
                var customPurchasableData = new CustomPurchasableData(this, customPurchasableItem);
                _purchasableDatas.Add(customPurchasableData);
                if(customPurchasableItem.SetId > 0)
                {
                    if(!customSetDictionary.ContainsKey(customPurchasableItem.SetId))
                    {
                        customSetDictionary[customPurchasableItem.SetId] = new List<CustomPurchasableData>();
                    }
                    customSetDictionary[customPurchasableItem.SetId].Add(customPurchasableData);
                }
            }
            // Each set gets an array of its member items, or an empty array if none name its id.
            foreach (var purchasableSetInfo in InfoResolver.ThugInfo.PurchasableItemConfig.PurchasableSetInfos)
            {
                var customPurchasableDatas = new CustomPurchasableData[0];
                if(customSetDictionary.ContainsKey(purchasableSetInfo.Id))
                {
                    customPurchasableDatas = customSetDictionary[purchasableSetInfo.Id].ToArray();
                }
                var setData = new SetData(this, customPurchasableDatas, purchasableSetInfo);
                _purchasableDatas.Add(setData);
            }
            // Rows are built only after every set exists, because a single item's status reads its
            // Set back-reference, which the SetData constructor assigns.
            foreach (var purchasableData in _purchasableDatas)
            {
                purchasableData.PopulateItem();
            }
        }

        /// <summary>
        /// Keeps one equipped item per character part: every other item whose PartName matches any
        /// of the just-equipped items is unequipped, while the equipped items themselves are
        /// skipped. Equipping hat B while hat A is on removes A's id. Ends by saving the config.
        /// </summary>
        private void OnItemsEquiped(CustomPurchasableData[] customPurchasableDatas)
        {
            var localCustomPurchasableDatasToProcess = _purchasableDatas.OfType<CustomPurchasableData>().Where(
                data =>
                    customPurchasableDatas.Any(
                        purchasableData =>
                            purchasableData.CustomPurchasableItem.CharacterPartConfig.PartName ==
                            data.CustomPurchasableItem.CharacterPartConfig.PartName) &&
                    !customPurchasableDatas.Contains(data)).ToArray();
            foreach (var localCustomPurchasableData in localCustomPurchasableDatasToProcess)
            {
                localCustomPurchasableData.UnEquip();
            }
            ServiceLocator.Resolve<UserProfile.IUserProfileService>().UpdateCharacter(_characterConfig);
        }

        /// <summary>
        /// A set's status is derived from its members' ids, so sets must be rechecked after any
        /// member changes.
        /// </summary>
        private void RefreshSets()
        {
            var setDatas = _purchasableDatas.OfType<SetData>();
            foreach (var setData in setDatas)
            {
                setData.Refresh();
            }
        }

        /// <summary>
        /// Drives the buy button label and which branch PurchaseButtonToggled takes.
        /// </summary>
        enum ItemStatus
        {
            Equiped,
            NotEquiped,
            NotPurchased,
        }

        /// <summary>
        /// Base for single items and sets: holds the display data and every UI row built for one
        /// entry, and keeps the rows' labels in step with GetItemStatus.
        /// </summary>
        private abstract class PurchasableData
        {
            private ProfileMenuItem[] _profileMenuItems;
            protected ProfileMenuData ProfileMenuData;

            public abstract void PurchaseButtonToggled();
            protected abstract ProfileMenuData ResolveProfileMenuData();
            protected abstract ProfileMenuItem[] ResolveProfileMenuItems();
            protected abstract ItemStatus GetItemStatus();

            /// <summary>
            /// Equipped and not-equipped both mean the entry is owned.
            /// </summary>
            public bool IsOwnedByUser()
            {
                return GetItemStatus() != ItemStatus.NotPurchased;
            }

            /// <summary>
            /// Adds a row after purchase; PopulateItem must have run first, since the existing row
            /// array is extended.
            /// </summary>
            protected void AddProfileMenuItem(ProfileMenuItem profileMenuItem)
            {
                var itemStatus = GetItemStatus();
                InternalSetProfileMenuItem(profileMenuItem, itemStatus);
                _profileMenuItems = _profileMenuItems.Concat(new[] { profileMenuItem }).ToArray();
            }

            /// <summary>
            /// Called again on every refresh, so the click handler is attached only the first time
            /// per row; without the DelegateAssigned check each refresh would add another handler
            /// and one click would fire several toggles.
            /// </summary>
            private void InternalSetProfileMenuItem(ProfileMenuItem profileMenuItem, ItemStatus itemStatus)
            {
                profileMenuItem.SetProfileMenuData(ProfileMenuData);
                switch(itemStatus)
                {
                    case ItemStatus.Equiped:
                        profileMenuItem.BuyLabel.text = "بکن".Persian();
                        break;
                    case ItemStatus.NotEquiped:
                        profileMenuItem.BuyLabel.text = "تن بزن".Persian();
                        break;
                    case ItemStatus.NotPurchased:
                        profileMenuItem.BuyLabel.text = "خرید".Persian();
                        break;
                    default:
                        // Reached only if a value outside the three enum members is passed.
                        throw new ArgumentOutOfRangeException();
                }
                if (!profileMenuItem.DelegateAssigned)
                {
                    profileMenuItem.BuyButton.onClick.Add(new EventDelegate(PurchaseButtonToggled));
                    profileMenuItem.DelegateAssigned = true;
                }
            }

            /// <summary>
            /// Display data is resolved before the rows because InternalSetProfileMenuItem writes
            /// it into each row; the row set itself depends on ownership at this moment.
            /// </summary>
            public void PopulateItem()
            {
                ProfileMenuData = ResolveProfileMenuData();
                _profileMenuItems = ResolveProfileMenuItems();
                var itemStatus = GetItemStatus();
                foreach (var profileMenuItem in _profileMenuItems)
                {
                    InternalSetProfileMenuItem(profileMenuItem, itemStatus);
                }
            }

            /// <summary>
            /// Rewrites labels on existing rows only; it never adds or removes rows.
            /// </summary>
            public void Refresh()
            {
                var itemStatus = GetItemStatus();
                foreach (var profileMenuItem in _profileMenuItems)
                {
                    InternalSetProfileMenuItem(profileMenuItem, itemStatus);
                }
            }
        }

        /// <summary>
        /// A bundle of single items bought with one purchase and equipped or removed together.
        /// </summary>
        private class SetData : PurchasableData
        {
            private bool _IsItemPurchased;
            private readonly PurchaseItemManager _purchaseItemManager;
            private readonly CustomPurchasableData[] _customPurchasableDatas;

            public SetData(PurchaseItemManager purchaseItemManager, CustomPurchasableData[] customPurchasableDatas, Info.PurchasableSetInfo purchasableSetInfo)
            {
                // Ownership is read from the server data by set id; the loop then points each
                // member back at this set, which their status checks need.
                _IsItemPurchased = purchaseItemManager._serverPurchaseItemCollection.PurchaseSetInfos[purchasableSetInfo.Id].OwendByUser;
                PurchasableSetInfo = purchasableSetInfo;
                _purchaseItemManager = purchaseItemManager;
                _customPurchasableDatas = customPurchasableDatas;
                foreach (var customPurchasableData in customPurchasableDatas)
                {
                    customPurchasableData.Set = this;
                }
            }

            public Info.PurchasableSetInfo PurchasableSetInfo { get; private set; }

            /// <summary>
            /// Acts on all members at once according to the set's current status.
            /// </summary>
            public override void PurchaseButtonToggled()
            {
                var itemStatus = GetItemStatus();
                switch (itemStatus)
                {
                    case ItemStatus.Equiped:
                        // Unequip does not save, so the config is saved once here after all
                        // members are removed.
                        foreach (var customPurchasableData in _customPurchasableDatas)
                        {
                            customPurchasableData.UnEquip();
                        }
                        ServiceLocator.Resolve<UserProfile.IUserProfileService>().UpdateCharacter(_purchaseItemManager._characterConfig);
                        Refresh();
                        _purchaseItemManager._characterPreview.ConfigCharacterDisplay();
                        break;
                    case ItemStatus.NotEquiped:
                        // Equip(false) skips per-item conflict handling; one OnItemsEquiped call
                        // with the whole member array then removes conflicting items without
                        // members removing each other, and saves.
                        foreach (var customPurchasableData in _customPurchasableDatas)
                        {
                            customPurchasableData.Equip(false);
                        }
                        _purchaseItemManager.OnItemsEquiped(_customPurchasableDatas);
                        _purchaseItemManager.RefreshSets();
                        _purchaseItemManager._characterPreview.ConfigCharacterDisplay();
                        break;
                    case ItemStatus.NotPurchased:
                        // Buys the set at the displayed cost; on success each member is marked
                        // purchased (adding its own purchased row), the set gets its purchased
                        // row, and all members are equipped as in the not-equipped branch.
                        ServiceLocator.Resolve<IUiHelperService>().ShowLoading();
                        ServiceLocator.Resolve<IUiHelperService>()
                            .PurchaseSet(PurchasableSetInfo.Id, ProfileMenuData.Cost)
                            .Then(() =>
                                  {
                                      ServiceLocator.Resolve<IUiHelperService>().HideLoading();
                                      foreach (var customPurchasableData in _customPurchasableDatas)
                                      {
                                          customPurchasableData.SetStatusPurchased();
                                      }
                                      AddProfileMenuItem(new ProfileMenuItem(_purchaseItemManager._purchasedTable));
                                      _IsItemPurchased = true;
                                      foreach (var customPurchasableData in _customPurchasableDatas)
                                      {
                                          customPurchasableData.Equip(false);
                                      }
                                      _purchaseItemManager.OnItemsEquiped(_customPurchasableDatas);
                                      _purchaseItemManager.RefreshSets();
                                      _purchaseItemManager._characterPreview.ConfigCharacterDisplay();
                                  },
                                  error =>
                                  {
                                      ServiceLocator.Resolve<IUiHelperService>().HideLoading();
                                      // Only ServerError shows a message here; any other
                                      // error type only closes the loading overlay.
                                      if (error == PurchaseErrorType.ServerError)
                                      {
                                          ServiceLocator.Resolve<IUiHelperService>()
                                              .ShowMessage("خطا در ارتباط با سرور".Persian(), "خطا".Persian(),
                                                  MessageBoxButtonType.Ok,
                                                  MessageBoxIcon.Error);
                                      }
                                  });
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

            /// <summary>
            /// A price from the server overrides the configured one when the set id is present; the
            /// result is cast to int for display.
            /// </summary>
            protected override ProfileMenuData ResolveProfileMenuData()
            {
                var cost = PurchasableSetInfo.Cost;
                if (_purchaseItemManager._serverPurchaseItemCollection.PurchaseSetInfos.ContainsKey(PurchasableSetInfo.Id))
                {
                    cost =
                        _purchaseItemManager._serverPurchaseItemCollection.PurchaseSetInfos[PurchasableSetInfo.Id]
                            .Cost;
                }
                return new ProfileMenuData
                {
                    Cost = (int)cost,
                    Image = PurchasableSetInfo.ImageBundle,
                    ItemName = PurchasableSetInfo.Name,
                };
            }

            /// <summary>
            /// One row in the sets table, plus one in the purchased table when already owned.
            /// </summary>
            protected override ProfileMenuItem[] ResolveProfileMenuItems()
            {
                var items = new List<ProfileMenuItem>();
                var profileMenuItem = new ProfileMenuItem(_purchaseItemManager._setTable);
                items.Add(profileMenuItem);
                if (IsOwnedByUser())
                {
                    items.Add(new ProfileMenuItem(_purchaseItemManager._purchasedTable));
                }
                return items.ToArray();
            }

            /// <summary>
            /// A set counts as owned if bought directly or if every member was bought singly: with
            /// two members and only one bought, it is NotPurchased. It is Equiped only when every
            /// member id is in PurchasableIds. With an empty member array Any is false and All is
            /// true, so it reports Equiped.
            /// </summary>
            protected override ItemStatus GetItemStatus()
            {
                if (!_IsItemPurchased)
                {
                    if (_customPurchasableDatas.Any(data => !data.IsInternalPurchased()))
                    {
                        return ItemStatus.NotPurchased;
                    }
                }
                if (_customPurchasableDatas.All(
                    data => _purchaseItemManager._characterConfig.PurchasableIds.Contains(data.CustomPurchasableItem.Id)))
                {
                    return ItemStatus.Equiped;
                }
                return ItemStatus.NotEquiped;
            }
        }

        /// <summary>
        /// A single wearable item, optionally a member of one set.
        /// </summary>
        private class CustomPurchasableData : PurchasableData
        {
            private bool _IsItemPurchased;
            private readonly PurchaseItemManager _purchaseItemManager;

            public CustomPurchasableData(PurchaseItemManager purchaseItemManager, Info.CustomPurchasableItem customPurchasableItem)
            {
                _purchaseItemManager = purchaseItemManager;
                CustomPurchasableItem = customPurchasableItem;
                // Indexes the server data by item id directly, so the constructor throws if the id
                // is absent.
                _IsItemPurchased = purchaseItemManager._serverPurchaseItemCollection.PurchaseItemInfos[
                    customPurchasableItem.Id].OwendByUser;
            }

            public Info.CustomPurchasableItem CustomPurchasableItem { get; private set; }

            /// <summary>
            /// Null when the item belongs to no set.
            /// </summary>
            public SetData Set { get; set; }

            public bool IsInternalPurchased()
            {
                return _IsItemPurchased;
            }

            /// <summary>
            /// Toggles by current status; unlike the set version, equipping here propagates
            /// conflict removal and saving through Equip(true).
            /// </summary>
            public override void PurchaseButtonToggled()
            {
                switch (GetItemStatus())
                {
                    case ItemStatus.Equiped:
                        UnEquip();
                        // UnEquip does not save, so the config is saved here.
                        ServiceLocator.Resolve<UserProfile.IUserProfileService>().UpdateCharacter(_purchaseItemManager._characterConfig);
                        _purchaseItemManager._characterPreview.ConfigCharacterDisplay();
                        break;
                    case ItemStatus.NotEquiped:
                        Equip(true);
                        _purchaseItemManager._characterPreview.ConfigCharacterDisplay();
                        break;
                    case ItemStatus.NotPurchased:
                        ServiceLocator.Resolve<IUiHelperService>().ShowLoading();
                        ServiceLocator.Resolve<IUiHelperService>().PurchaseItem(CustomPurchasableItem.Id, ProfileMenuData.Cost)
                            .Then(() =>
                                {
                                    ServiceLocator.Resolve<IUiHelperService>().HideLoading();
                                    // Marking as purchased first adds the purchased row;
                                    // Equip(true) then removes same-part items, saves and
                                    // refreshes sets.
                                    SetStatusPurchased();
                                    Equip(true);
                                    _purchaseItemManager._characterPreview.ConfigCharacterDisplay();
                                }, error =>
                                    {
                                        ServiceLocator.Resolve<IUiHelperService>().HideLoading();
                                        if (error == PurchaseErrorType.ServerError)
                                        {
                                            ServiceLocator.Resolve<IUiHelperService>()
                                                .ShowMessage("خطا در ارتباط با سرور".Persian(), "خطا".Persian(),
                                                             MessageBoxButtonType.Ok,
                                                             MessageBoxIcon.Error);
                                        }
                                    });
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

            /// <summary>
            /// Returns early when already purchased, so a set purchase that includes an already
            /// owned item adds no duplicate purchased row.
            /// </summary>
            public void SetStatusPurchased()
            {
                if(_IsItemPurchased) return;
                AddProfileMenuItem(new ProfileMenuItem(_purchaseItemManager._purchasedTable));
                _IsItemPurchased = true;
                Refresh();
            }

            /// <summary>
            /// Adds this item's id once, replacing the array rather than mutating it. With
            /// propagate false, the caller must handle same-part conflicts, saving and set refresh
            /// itself, as SetData does.
            /// </summary>
            public void Equip(bool propagate)
            {
                if (!_purchaseItemManager._characterConfig.PurchasableIds.Contains(CustomPurchasableItem.Id))
                {
                    _purchaseItemManager._characterConfig.PurchasableIds =
                        _purchaseItemManager._characterConfig.PurchasableIds.Concat(new[] {CustomPurchasableItem.Id})
                            .ToArray();
                }
                if (propagate)
                {
                    _purchaseItemManager.OnItemsEquiped(new[] { this });
                    _purchaseItemManager.RefreshSets();
                }
                Refresh();
            }

            /// <summary>
            /// Removes one occurrence of the id; if the id is absent only the labels are refreshed.
            /// </summary>
            public void UnEquip()
            {
                if (_purchaseItemManager._characterConfig.PurchasableIds.Contains(CustomPurchasableItem.Id))
                {
                    var purchasableIdsList =
                        _purchaseItemManager._characterConfig.PurchasableIds.ToList();
                    purchasableIdsList.Remove(CustomPurchasableItem.Id);
                    _purchaseItemManager._characterConfig.PurchasableIds = purchasableIdsList.ToArray();
                }
                Refresh();
                // Sets holding this item may drop from equipped to not equipped, so their labels
                // are refreshed. The caller saves the change.
                _purchaseItemManager.RefreshSets();
            }

            /// <summary>
            /// Same price rule as for sets, looked up by item id.
            /// </summary>
            protected override ProfileMenuData ResolveProfileMenuData()
            {
                long cost = CustomPurchasableItem.Cost;
                if (_purchaseItemManager._serverPurchaseItemCollection.PurchaseItemInfos.ContainsKey(CustomPurchasableItem.Id))
                {
                    cost =
                        _purchaseItemManager._serverPurchaseItemCollection.PurchaseItemInfos[CustomPurchasableItem.Id]
                            .Cost;
                }
                return new ProfileMenuData
                {
                    Cost = (int)cost,
                    Image = CustomPurchasableItem.ImageBundle,
                    ItemName = CustomPurchasableItem.GetName(),
                };
            }

            /// <summary>
            /// Chooses the category table for this item's main row; None throws with a message and
            /// any other unlisted value throws ArgumentOutOfRangeException.
            /// </summary>
            private UITable ResolveUiTableFromProfileCategory()
            {
                switch (CustomPurchasableItem.ProfileCategory)
                {
                    case Info.ProfileCategory.None:
                        throw new Exception("None Profile Category not supported");
                    case Info.ProfileCategory.Hat:
                        return _purchaseItemManager._hatTable;
                    case Info.ProfileCategory.Mustach:
                        return _purchaseItemManager._mustachTable;
                    case Info.ProfileCategory.Sute:
                        return _purchaseItemManager._suteTable;
                    case Info.ProfileCategory.Pants:
                        return _purchaseItemManager._pantsTable;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

            /// <summary>
            /// One row in the category table, plus a purchased-table row when already owned.
            /// </summary>
            protected override ProfileMenuItem[] ResolveProfileMenuItems()
            {
                var items = new List<ProfileMenuItem>();
                var profileMenuItem = new ProfileMenuItem(ResolveUiTableFromProfileCategory());
                items.Add(profileMenuItem);
                if (IsOwnedByUser())
                {
                    items.Add(new ProfileMenuItem(_purchaseItemManager._purchasedTable));
                }
                return items.ToArray();
            }

            /// <summary>
            /// An item not bought on its own still counts as owned when its set is owned, so it can
            /// be equipped alone. Equipped state comes only from PurchasableIds.
            /// </summary>
            protected override ItemStatus GetItemStatus()
            {
                if (!_IsItemPurchased)
                {
                    if (Set == null || !Set.IsOwnedByUser())
                    {
                        return ItemStatus.NotPurchased;
                    }
                }
                if (_purchaseItemManager._characterConfig.PurchasableIds.Contains(CustomPurchasableItem.Id))
                {
                    return ItemStatus.Equiped;
                }
                return ItemStatus.NotEquiped;
            }
        }

        /// <summary>
        /// One UI row: the prefab is cloned into the given table and its child widgets are found by
        /// name.
        /// </summary>
        private class ProfileMenuItem
        {
            public ProfileMenuItem(UITable table)
            {
                var gameObject = ServiceLocator.Resolve<IAssetBundleManager>()
                    .ResolveObject<GameObject>("ui_items", "ProfilePurchaseItem_Prefab");
                var root = NGUITools.AddChild(table.gameObject, gameObject);
                Root = root;
                // The resolved asset is destroyed after cloning; the row keeps only the clone.
                Object.DestroyObject(gameObject);
                CostLabel = root.transform.FindChildRecursive("CostLabel")
                    .gameObject.GetComponent<UILabel>();
                ItemNameLabel = root.transform.FindChildRecursive("ItemLabel")
                    .gameObject.GetComponent<UILabel>();
                Image = root.transform.FindChildRecursive("ItemImage")
                    .gameObject.GetComponent<UITexture>();
                BuyButton = root.transform.FindChildRecursive("BtnBuy").gameObject.GetComponent<UIButton>();
                BuyLabel = root.transform.FindChildRecursive("BuyLabel").gameObject.GetComponent<UILabel>();
                // Makes the NGUI table lay out its children again, including the new row.
                table.repositionNow = true;
            }

            public UILabel CostLabel { get; private set; }

            public UILabel ItemNameLabel { get; private set; }

            public UITexture Image { get; private set; }

            public UIButton BuyButton { get; private set; }

            public UILabel BuyLabel { get; private set; }
            public GameObject Root { get; private set; }

            /// <summary>
            /// Set by InternalSetProfileMenuItem after the click handler is first attached.
            /// </summary>
            public bool DelegateAssigned { get; set; }

            /// <summary>
            /// The texture is loaded only when image info is given; otherwise the prefab's texture
            /// stays.
            /// </summary>
            public void SetProfileMenuData(ProfileMenuData profileMenuData)
            {
                CostLabel.text = profileMenuData.Cost.ToString();
                ItemNameLabel.text = profileMenuData.ItemName;
                if (!profileMenuData.Image.IsEmpty())
                    Image.mainTexture = ServiceLocator.Resolve<IAssetBundleManager>().ResolveObject<Texture>(profileMenuData.Image);
            }
        }

        /// <summary>
        /// Values shown in a row; Cost holds the int-cast price.
        /// </summary>
        private class ProfileMenuData
        {
            public int Cost { get; set; }

            public string ItemName { get; set; }

            public AssetPrefabInfo Image { get; set; }
        }
    }
}
