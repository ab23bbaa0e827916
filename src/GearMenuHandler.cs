/*
 * Drives the gear screen where the player picks a weapon level, a power mode and a camera effect
 * before starting a level. Start purges the stored character config, then after a short timeout
 * loads or creates the config for the first playable character and passes it to the weapon and
 * power mode builders; camera effects use the profile's active id instead. Each builder fills a
 * table with rows whose checkmarks are kept in a field, so a click can clear the whole group.
 * Owned rows toggle and save the selection through the profile service, while unowned rows are
 * dimmed and open the purchase scene. The start buttons set the guard ratio on the startup info
 * before loading the level.
 */
using System;
using System.Linq;
using Info;
using UnityEngine;
using UserProfile;
using System.Collections.Generic;
public class GearMenuHandler : MonoBehaviour
{
    /// <summary>
    /// One checkmark per power mode row, indexed like the items passed to ConfigurePowerModes;
    /// click handlers clear all of them before setting one.
    /// </summary>
    private GameObject[] _powerModes;
    /// <summary>
    /// Weapon row checkmarks, one per weapon level row, all cleared on each click of an owned row.
    /// </summary>
    private List<GameObject> _weapons = new List<GameObject>();
    /// <summary>
    /// Camera effect row checkmarks, cleared together in the same way.
    /// </summary>
    private List<GameObject> _postProcesses = new List<GameObject>();
    /// <summary>
    /// Code of the first playable character; every config this screen creates or saves carries it.
    /// </summary>
    private string _characterCode;
    void Start()
    {
        ServiceInitializer.Initialize();
        // Called before the delayed lookup below, which then creates and saves a config if none
        // matches the character code.
        ServiceLocator.Resolve<IUserProfileService>().PurgeCharacterConfig();
        _characterCode = InfoResolver.ThugInfo.PlayableCharacters.First().Code;

        // All row building runs in this callback after a 10 ms timeout, so the tables are still
        // empty when Start returns.
        ServiceLocator.Resolve<ITimeOutService>().TimeOut(TimeSpan.FromMilliseconds(10)).Then(() =>
        {
            var purchasableItemInfos = InfoResolver.ThugInfo.GetPurchasableItemInfos();
            CharacterConfig config = ServiceLocator.Resolve<IUserProfileService>().ResolveCharactersConfig().FirstOrDefault(c => c.CharacterCode == _characterCode);
            // With no stored config for the character, an empty one is saved so the builders below
            // receive a non-null config.
            if (config == null)
            {
                config = new CharacterConfig()
                {
                    CharacterCode = _characterCode,
                };
                ServiceLocator.Resolve<IUserProfileService>().UpdateCharacter(config);
            }

            // Both builders receive the same config object, which their click handlers change and
            // save.
            ConfigureWeapons(purchasableItemInfos.OfType<WeaponPurchasableItem>().ToArray(), config);
            ConfigurePowerModes(purchasableItemInfos.OfType<PowerModePurchasableItem>().ToArray(), config);
            ConfigurePostProcess();

            GameObject prefab = ServiceLocator.Resolve<IAssetBundleManager>().ResolveObject<GameObject>("Characters\\PlayerCharacter\\Kerim\\KerimPreviewCharacter");
            NGUITools.AddChild(GameObject.Find("PreviewCharacterWidget"), prefab);
            UnityEngine.Object.DestroyObject(prefab);
        });
    }

    /// <summary>
    /// Wraps the helper with the resolved scene loader; only the profile button uses it.
    /// </summary>
    private static void CheckRegisteredUserAndLoadScene(string sceneName, ItemPurchaseNavigationPage? navigationPage)
    {
        SceneLoaderHelper.CheckRegisteredUserAndLoadScene(ServiceLocator.Resolve<ISceneLoader>(), sceneName, navigationPage);
    }


    private void ConfigureWeapons(WeaponPurchasableItem[] weaponPurchasableItems, CharacterConfig characterConfig)
    {
        UITable weaponTable = Helper.FindGameObject(GameObject.Find("UI Root"), "TableOfWeaponSelect")
            .GetComponent<UITable>();
        // Flattens every weapon into one row per level, sorted so owned levels come first: owned
        // keys are Index+1 and unowned keys are (Index+1)*10000. For example, weapon A with stored
        // level 1 and three levels gives keys 1, 2, 30000, and an unbought weapon B with two
        // levels gives 10000, 20000, so the order is A0, A1, B0, B1, A2; OrderBy is stable, so
        // ties keep source order.
        weaponPurchasableItems.SelectMany(item =>
            {
            // Stored level for this weapon type; null means no level of it is owned.
            int? level =
                   ServiceLocator.Resolve<IUserProfileService>()
                       .GetGearLevelBasePurchasableItemLevel(item.GetType());
                // Each level index up to and including the stored level counts as owned.
                return item.GetPurchasableLevelInfos().Cast<WeaponPurchasableLevelInfo>().Select((info, i) => new
                {
                    Item = info,
                    Index = i,
                    IsBouth = level.HasValue && level.Value >= i
                }).Select(purchasable => new
                {
                    Purchasable = item,
                    LevelInfo = purchasable.Item,
                    purchasable.Index,
                    purchasable.IsBouth
                });
            }).OrderBy(arg => arg.IsBouth ? arg.Index + 1 : (arg.Index + 1) * 10000)
            .ToList()
            .ForEach(weaponLevel =>
            {
                // A fresh prefab is resolved for each row; AddChild places an instance under the
                // table, and the resolved object is then destroyed.
                GameObject prefab = ServiceLocator.Resolve<IAssetBundleManager>()
                    .ResolveObject<GameObject>("ui_items", "GearItemSelectRow_Pref");
                GameObject child = NGUITools.AddChild(weaponTable.gameObject, prefab);
                UnityEngine.Object.DestroyObject(prefab);

                UILabel lable = child.transform.FindChildRecursive("ItemLabel").gameObject.GetComponent<UILabel>();
                UILabel levelLable = child.transform.FindChildRecursive("ItemLevelLabel").gameObject.GetComponent<UILabel>();
                UITexture icon = child.transform.FindChildRecursive("ItemIcon").gameObject.GetComponent<UITexture>();
                GameObject itemCheckMark = child.transform.FindChildRecursive("ItemCheckMark").gameObject;
                _weapons.Add(itemCheckMark);
                UIButton button = child.GetComponent<UIButton>();
                lable.text = weaponLevel.LevelInfo.DisplayName;
                // Shows the zero-based level index, so the first level reads 0.
                levelLable.text = weaponLevel.Index.ToString();
                if (!weaponLevel.LevelInfo.ImageBundle.IsEmpty())
                {
                    icon.mainTexture = ServiceLocator.Resolve<IAssetBundleManager>()
                        .ResolveObject(weaponLevel.LevelInfo.ImageBundle);
                }
                // Checked only when both the saved weapon type name and the saved level match this
                // row.
                itemCheckMark.SetActive(characterConfig != null &&
                                        characterConfig.PurchasableWeaponTypeName ==
                                        weaponLevel.Purchasable.GetType().Name &&
                                        characterConfig.PurchasableWeaponLevel == weaponLevel.Index);
                if (itemCheckMark.activeSelf)
                {
                    // Scrolls the selected row into view after 100 ms, later than the
                    // repositionNow set at the end of this method.
                    ServiceLocator.Resolve<ITimeOutService>().TimeOut(TimeSpan.FromMilliseconds(100))
                        .Then(() => { weaponTable.EnsureVisible(child.transform); });
                }
                // Unowned levels are dimmed and open the weapon page of the purchase scene instead
                // of selecting.
                if (!weaponLevel.IsBouth)
                {
                    var sprite = child.GetComponent<UISprite>();
                    sprite.color = new Color32(113, 93, 65, 127);
                    button.onClick.Add(new EventDelegate(() =>
                                                             ServiceLocator.Resolve<ISceneLoader>().LoadSceneEx("ItemPurchaseScene", ItemPurchaseNavigationPage.Weapon)));
                }
                else
                {
                    button.onClick.Add(new EventDelegate(() =>
                    {
                        // Read before all weapon marks are cleared: a click on an unchecked row
                        // selects it, and a click on the checked row clears the selection.
                        bool active = !itemCheckMark.activeSelf;
                        foreach (GameObject mark in _weapons)
                        {
                            mark.SetActive(false);
                        }
                        if (active)
                        {
                            // characterConfig is the captured parameter, so a config created here
                            // is shared by every row handler from this call.
                            if (characterConfig == null)
                            {
                                characterConfig = new CharacterConfig()
                                {
                                    CharacterCode = _characterCode,
                                };
                            }
                            characterConfig.PurchasableWeaponTypeName = weaponLevel.Purchasable.GetType().Name;
                            characterConfig.PurchasableWeaponLevel = weaponLevel.Index;
                            ServiceLocator.Resolve<IUserProfileService>().UpdateCharacter(characterConfig);
                            itemCheckMark.SetActive(true);
                        }
                        else
                        {
                            if (characterConfig == null)
                            {
                                characterConfig = new CharacterConfig()
                                {
                                    CharacterCode = _characterCode,
                                };
                            }
                            // Clearing stores a null type name and level -1, which matches no row
                            // index in the checkmark test above.
                            characterConfig.PurchasableWeaponTypeName = null;
                            characterConfig.PurchasableWeaponLevel = -1;
                            ServiceLocator.Resolve<IUserProfileService>().UpdateCharacter(characterConfig);
                        }
                    }));
                }
            });
        weaponTable.repositionNow = true;
    }

    private void ConfigurePowerModes(PowerModePurchasableItem[] powerModePurchasableItems, CharacterConfig characterConfig)
    {
        // Sized to the item count so that index i holds the checkmark of item i.
        _powerModes = new GameObject[powerModePurchasableItems.Length];
        UITable powerModeTable = Helper.FindGameObject(GameObject.Find("UI Root"), "TableOfPowerSelect").GetComponent<UITable>();
        for (var i = 0; i < powerModePurchasableItems.Length; i++)
        {
            PowerModePurchasableItem purchasable = powerModePurchasableItems[i];
            GameObject prefab = ServiceLocator.Resolve<IAssetBundleManager>().ResolveObject<GameObject>("ui_items", "GearItemSelectRow_Pref");
            GameObject child = NGUITools.AddChild(powerModeTable.gameObject, prefab);
            UnityEngine.Object.DestroyObject(prefab);

            var lable = child.transform.FindChildRecursive("ItemLabel").gameObject.GetComponent<UILabel>();
            var levelLable = child.transform.FindChildRecursive("ItemLevelLabel").gameObject.GetComponent<UILabel>();
            var icon = child.transform.FindChildRecursive("ItemIcon").gameObject.GetComponent<UITexture>();
            GameObject itemCheckMark = child.transform.FindChildRecursive("ItemCheckMark").gameObject;
            _powerModes[i] = itemCheckMark;
            // Null means this power mode is not owned.
            int? level = ServiceLocator.Resolve<IUserProfileService>().GetGearLevelBasePurchasableItemLevel(purchasable.GetType());
            // Stays 0 for unowned items, so they show level 0 and the first level's icon.
            int label = 0;
            UIButton button = child.GetComponent<UIButton>();
            var spawnablePowerModeName = purchasable.GetType().Name;
            if (!level.HasValue)
            {
                var sprite = child.GetComponent<UISprite>();
                sprite.color = new Color32(113, 93, 65, 127);
                button.onClick.Add(
                    new EventDelegate(() => ServiceLocator.Resolve<ISceneLoader>().LoadSceneEx("ItemPurchaseScene", ItemPurchaseNavigationPage.PowerMode)));
            }
            else
            {
                // Owned items show their stored level, which also selects the level info used for
                // the icon below.
                label = level.Value;
                button.onClick.Add(new EventDelegate(() =>
                {
                    // Unlike the weapon rows, the toggle follows the saved type name rather than
                    // the checkmark. Clicking the saved mode stores an empty string and leaves
                    // every mark off; any other click saves this mode and checks its row.
                    Array.ForEach(_powerModes, o => o.SetActive(false));
                    if (characterConfig != null && characterConfig.PurchasablePowerModeTypeName == spawnablePowerModeName)
                    {
                        characterConfig.PurchasablePowerModeTypeName = string.Empty;
                        ServiceLocator.Resolve<IUserProfileService>().UpdateCharacter(characterConfig);
                    }
                    else
                    {
                        if (characterConfig == null)
                        {
                            characterConfig = new CharacterConfig()
                            {
                                CharacterCode = _characterCode,
                            };
                        }
                        characterConfig.PurchasablePowerModeTypeName = spawnablePowerModeName;
                        ServiceLocator.Resolve<IUserProfileService>().UpdateCharacter(characterConfig);
                        itemCheckMark.SetActive(true);
                    }
                }));
            }
            lable.text = purchasable.DisplayName;
            levelLable.text = label.ToString();
            var levels = purchasable.GetPurchasableLevelInfos();
            // Guards the index, so a stored level past the end of the level list leaves the
            // default icon.
            if (levels.Length > label)
            {
                var powerModeInfo = (PowerModePurchasableLevelInfo)levels[label];
                if (!powerModeInfo.ImageBundle.IsEmpty())
                {
                    icon.mainTexture = ServiceLocator.Resolve<IAssetBundleManager>().ResolveObject(powerModeInfo.ImageBundle);
                }
            }
            itemCheckMark.SetActive(characterConfig != null && characterConfig.PurchasablePowerModeTypeName == spawnablePowerModeName);
            if (itemCheckMark.activeSelf)
            {
                ServiceLocator.Resolve<ITimeOutService>().TimeOut(TimeSpan.FromMilliseconds(100)).Then(() =>
                {
                    powerModeTable.EnsureVisible(child.transform);
                });
            }
        }
        powerModeTable.repositionNow = true;
    }

    private void ConfigurePostProcess()
    {
        // Camera effects come straight from the config list, and ownership is checked per item id
        // rather than by type.
        UITable postProcessTable = GameObject.Find("TableOfCameraEffect").GetComponent<UITable>();
        foreach (var purchasable in InfoResolver.ThugInfo.PurchasableItemConfig.PostProcessPurchasableItems)
        {
            bool purchased = ServiceLocator.Resolve<IUserProfileService>()
                .IsGearNoneLevelBasePurchaseItemPurchased(purchasable.Id);
            GameObject prefab = ServiceLocator.Resolve<IAssetBundleManager>().ResolveObject<GameObject>("ui_items", "GearCameraEffect_Pref");
            GameObject child = NGUITools.AddChild(postProcessTable.gameObject, prefab);
            GameObject itemCheckMark = child.transform.FindChildRecursive("ItemCheckMark").gameObject;
            UnityEngine.Object.DestroyObject(prefab);
            if (!purchasable.ImageBundle.IsEmpty())
            {
                var icon = child.transform.FindChildRecursive("ItemIcon").gameObject.GetComponent<UITexture>();
                icon.mainTexture = ServiceLocator.Resolve<IAssetBundleManager>().ResolveObject(purchasable.ImageBundle);
            }
            var lable = child.transform.FindChildRecursive("ItemLabel").gameObject.GetComponent<UILabel>();
            lable.text = purchasable.Name;
            UIButton button = child.GetComponent<UIButton>();
            long purchaseId = purchasable.Id;
            _postProcesses.Add(itemCheckMark);
            // The active id is kept in the profile, not in the character config; a null id checks
            // no row.
            long? activePostProcessId = ServiceLocator.Resolve<IUserProfileService>().GetActivePostProcessId();
            itemCheckMark.SetActive(activePostProcessId == purchaseId && activePostProcessId != null);
            if (itemCheckMark.activeSelf)
            {
                ServiceLocator.Resolve<ITimeOutService>().TimeOut(TimeSpan.FromMilliseconds(100)).Then(() =>
                {
                    postProcessTable.EnsureVisible(child.transform);
                });
            }
            if (!purchased)
            {
                var sprite = child.GetComponent<UISprite>();
                sprite.color = new Color32(113, 93, 65, 127);
                button.onClick.Add(new EventDelegate(() => ServiceLocator.Resolve<ISceneLoader>().LoadSceneEx("ItemPurchaseScene", ItemPurchaseNavigationPage.CameraEffect)));
            }
            else
            {
                button.onClick.Add(new EventDelegate(() =>
                {
                    // Same toggle as the weapon rows: an unchecked row becomes the active effect,
                    // and the checked row sets the active id to null.
                    bool active = !itemCheckMark.activeSelf;
                    foreach (GameObject mark in _postProcesses)
                    {
                        mark.SetActive(false);
                    }
                    if (active)
                    {
                        ServiceLocator.Resolve<IUserProfileService>().SetActivePostProcessId(purchaseId);
                        itemCheckMark.SetActive(true);
                    }
                    else
                    {
                        ServiceLocator.Resolve<IUserProfileService>().SetActivePostProcessId(null);
                    }
                }));
            }
        }
        postProcessTable.repositionNow = true;
    }

    void Update()
    {
    }


    public void OnStartGameClicked()
    {
        // A plain start sets the ratio to 0; the video path sets it to 1, but only after the video
        // plays.
        LevelStartupInfo.Instance.GaurdRatio = 0;
        ServiceLocator.Resolve<ISceneLoader>().LoadScene("TestLevel");
    }

    public void OnStartGameVideoClicked()
    {
        // The first callback runs when the video plays and starts the level; the second shows an
        // error message box and stays on this screen.
        ServiceLocator.Resolve<IAdvertisementService>().ShowVideo(VideoZone.ShiedInGear).Then(() =>
        {
            LevelStartupInfo.Instance.GaurdRatio = 1;
            ServiceLocator.Resolve<ISceneLoader>().LoadScene("TestLevel");
        }, () =>
        {
            ServiceLocator.Resolve<IUiHelperService>()
                .ShowMessage("ویدئو پخش نمی شود.".Persian(), "خطا".Persian(), MessageBoxButtonType.Ok, MessageBoxIcon.Error)
                .Then(type =>
                {
                });
        });
    }

    public void OnReturnToMainMenuClicked()
    {
        ServiceLocator.Resolve<ISceneLoader>().LoadScene("LevelSelectionScene");
    }

    public void OnProfileNavigationRequested()
    {
        // Passes no purchase page, so only the registered-user check precedes opening the profile.
        CheckRegisteredUserAndLoadScene("ProfileScene", null);
    }

    public void OnWeaponShopBtnClicked()
    {
        // Each shop button opens the purchase scene on the page for its gear group.
        ServiceLocator.Resolve<ISceneLoader>().LoadSceneEx("ItemPurchaseScene", ItemPurchaseNavigationPage.Weapon);
    }

    public void OnPowerShopBtnClicked()
    {
    ServiceLocator.Resolve<ISceneLoader>().LoadSceneEx("ItemPurchaseScene", ItemPurchaseNavigationPage.PowerMode);
    }

    public void OnCameraEffectBtnClicked()
    {
    ServiceLocator.Resolve<ISceneLoader>().LoadSceneEx("ItemPurchaseScene", ItemPurchaseNavigationPage.CameraEffect);
    }
}
