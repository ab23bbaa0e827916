/*
 * Drives the main menu: at Start it looks up scene widgets by name, fills them from resolved
 * services and configuration, and attaches reward, Eidi and advertisement behaviour; the public
 * click handlers mostly load other scenes through ISceneLoader. Start also schedules several
 * asynchronous server-settings callbacks that later fill the news, the register price, the
 * video-coin amounts, the update notice and the wall advertisement. Update runs every frame,
 * refreshing the coin, username, level and rank labels and the Boghche state, recomputing the ad
 * screen position, and consuming push notifications. The widget fields are assigned in Start and
 * read by Update and the handlers, so Start must have run before them.
 */
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UserManagement;
using Audio;
using Info;

public class MainMenuHandler : MonoBehaviour
{
    /// <summary>
    /// Looked up lazily in Update and retried every frame while still null, so a PushNotificator
    /// that appears after this menu starts is still picked up.
    /// </summary>
    private PushNotificator _pushNotificator;
    private UILabel _coinLabel;
    private UILabel _usernameLabel;
    private UIPanel _mainPanel;
    private IThugStoreService _thugStoreService;
    private UIButton _shopButton;
    private UIButton _addCoinButton;
    private UILabel _newsTextLabel;
    private UIPanel _freeCoinPopUp;
    private UILabel _videoCoinLabel;
    private UIWidget _niazmandihaContent;
    private UIWidget _adsPosition;
    /// <summary>
    /// Coin award for one watched video. It stays zero until a settings callback runs
    /// CalculateVideoCoins, and OnVideoClicked grants whatever value it holds when the video
    /// finishes.
    /// </summary>
    private int _videoCoin;
    private Camera _camera;
    /// <summary>
    /// Screen-space position of _adsPosition, rewritten every Update and read by the delayed
    /// wall-advertisement callback in Start for its bottom margin.
    /// </summary>
    private Vector3 _screenPos;
    private UILabel _mesra1;
    private UILabel _mesra2;
    private UILabel _shaer;
    private UITexture _shaerImage;
    private UILabel _version;
    private UILabel _tarikh;
    /// <summary>
    /// Index into Poems chosen at random in Start; OnPoemClicked reuses it, so the link that opens
    /// matches the poem on screen.
    /// </summary>
    private int _poemIndex;
    private GameObject _updatenotif;
    /// <summary>
    /// Null until the delayed settings callback in Start stores it; OnLastNewsClicked does nothing
    /// while it is null or empty.
    /// </summary>
    private string _lastNewsLink;
    private UIWidget _registerButtonContainer;
    private UIButton _startButton;
    private UILabel _usernameTitle;
    private UILabel _videoCoinLabelMainSceen;
    private UILabel _registerPriceLabel;
    private GameObject _boghcheOpen;
    private GameObject _boghcheClose;
    private GameObject _boghcheArrow;
    private UILabel _userLevelLabel;
    private UILabel _userLevelRank;

    public void LoadTestLevelClicked()
    {
        ServiceLocator.Resolve<ISceneLoader>().LoadScene("TestLevel");
    }

    public void PurchaseClicked()
    {
    }

    public void DastmalClicked()
    {
    }

    /// <summary>
    /// Scales the server's base video reward by user level: level is rank / 100, ratio is level /
    /// 50 clamped to 1, and the result is base + ratio * (base * 4 - base). It therefore grows from
    /// the base amount at level 0 to four times the base at level 50 or above. Example: base 10,
    /// rank 2500 gives level 25 and ratio 0.5, so 10 + (int)(0.5 * 30) = 25.
    /// </summary>
    private int CalculateVideoCoins(int baseVideoCoin)
    {
        const int percision = 100;
        const int max = 400;
        const int end = 5 * 10;
        var userRank = ServiceLocator.Resolve<UserProfile.IUserProfileService>().GetUserLevelRank();
        // Integer division drops the remainder, so rank 2599 still counts as level 25, the same
        // level that Update shows in _userLevelLabel.
        var level = userRank / percision;
        var ratio = level / (float)end;
        if (ratio > 1.0f)
        {
            ratio = 1.0f;
        }

        // max / percision is integer division and evaluates to 4. The cast truncates only the
        // added bonus, so base 10 at ratio 0.55 adds (int)16.5 = 16.
        baseVideoCoin += (int)(ratio * (baseVideoCoin * (max / percision) - baseVideoCoin));
        return baseVideoCoin;
    }

    private void Start()
    {
        // Runs before any other ServiceLocator.Resolve call in Start.
        ServiceInitializer.Initialize();
        if (ServiceLocator.Resolve<IUserManagementService>().IsRegistered)
        {
            // Only registered users are checked for a reward. The callback runs when the reward
            // promise resolves: the first switch builds the cause message, the second builds the
            // matching panel.
            ServiceLocator.Resolve<IRewardService>().CheckForReward().Then(result =>
                {
                    var rewardCauseMessage = string.Empty;
                    // With RewardType.None the cause message stays empty and the cause switch is
                    // skipped. With any other type, an unrecognised cause type throws inside the
                    // callback before a panel is built.
                    if (result.RewardType != RewardType.None)
                    {
                        switch (result.RewardCause.RewardCauseType)
                        {
                            case RewardCauseType.UserRank:
                                // First throws when no configured rank has the current rank id, so
                                // the rank table has to contain every id the profile service can
                                // return.
                                var currentUserRankId = ServiceLocator.Resolve<UserProfile.IUserProfileService>().GetUserRankId();
                                rewardCauseMessage = string.Format("باریکلا لول لاتیت رسید به {0}",
                                    InfoResolver.ThugInfo.UserRankInfo.Ranks.First(rank => rank.Id == currentUserRankId).Name.DePersian());
                                break;
                            case RewardCauseType.GameLevel:
                                const string levelCompletedTextTemplate = "باریکلا مرحله  {0} رو رد کردی";
                                // Flattens all level categories and picks the level whose Id
                                // equals the last game level id. First throws if no category holds
                                // it.
                                var levelPassed = InfoResolver.ThugInfo.GameLevelConfig.GameLevelCategories
                                                                .SelectMany(category => category.GameLevelInfos)
                                                                .First(info => info.Id == ServiceLocator.Resolve<ILevelManagementService>().GetLastGameLevelId());
                                rewardCauseMessage = string.Format(levelCompletedTextTemplate, levelPassed.Name.DePersian());
                                break;
                            case RewardCauseType.StarCollected:
                                var gameSavedData = ServiceLocator.Resolve<ILevelManagementService>().ResolveGameSavedData();
                                rewardCauseMessage = string.Format("باریکلا  {0} ستاره جمع کردی", gameSavedData.TotalStars);
                                break;
                            default:
                                throw new ArgumentOutOfRangeException();
                        }
                    }
                    
                    switch (result.RewardType)
                    {
                        case RewardType.None:
                            break;
                        case RewardType.Discount:
                            // Discount rewards load RewardPanel from the "ui_items" bundle and
                            // parent it under MainPanel, the same as the Item case below.
                            var panel = ServiceLocator.Resolve<IAssetBundleManager>().ResolveObject<GameObject>("ui_items", "RewardPanel");
                            panel.transform.parent = GameObject.Find("MainPanel").transform;
                            // The panel resets its scale after reparenting, as the Item panel
                            // below does.
                            panel.transform.localScale = new Vector3(1f,1f,1f);
                            // Both reward images get the offer image only when its name is
                            // non-empty; otherwise the panel keeps the textures it loaded with.
                            if (!result.RewardOfferInfo.Image.IsEmpty())
                            {
                                var image = ServiceLocator.Resolve<IAssetBundleManager>().ResolveObject<Texture>(result.RewardOfferInfo.Image);
                                panel.transform.FindChildRecursive("RewardImage1").GetComponent<UITexture>().mainTexture = image;
                                panel.transform.FindChildRecursive("RewardImage2").GetComponent<UITexture>().mainTexture = image;
                            }
                            var rewardText = string.Format("{0}% تو خرید سکه تخفیف گرفتی", result.RewardOfferInfo.Discount);
                            panel.transform.FindChildRecursive("RewardText").GetComponent<UILabel>().text = rewardCauseMessage.Persian() + "\n" + rewardText.Persian();
                            // The button destroys the panel before loading CoinPurchaseScene, so
                            // the panel is gone whether or not the scene load replaces this menu.
                            panel.transform.FindChildRecursive("RewardButton").GetComponent<UIButton>().onClick.Add(new EventDelegate(() =>
                                {
                                    GameObject.DestroyObject(panel);
                                    ServiceLocator.Resolve<ISceneLoader>().LoadScene("CoinPurchaseScene");
                                }));
                            break;
                        case RewardType.Item:
                            var itemPanel = ServiceLocator.Resolve<IAssetBundleManager>().ResolveObject<GameObject>("ui_items", "RewardPanel");
                            itemPanel.transform.parent = GameObject.Find("MainPanel").transform;
                            itemPanel.transform.localScale = new Vector3(1f,1f,1f);
                            // The image name comes from the reward item itself. An empty name
                            // leaves the default textures, as in the Discount case.
                            var rewardItemAsset = result.RewardItemInfo.ResolveImage();
                            if (!rewardItemAsset.IsEmpty())
                            {
                                var image = ServiceLocator.Resolve<IAssetBundleManager>().ResolveObject<Texture>(rewardItemAsset);
                                itemPanel.transform.FindChildRecursive("RewardImage1").GetComponent<UITexture>().mainTexture = image;
                                itemPanel.transform.FindChildRecursive("RewardImage2").GetComponent<UITexture>().mainTexture = image;
                            }
                            // A coin reward names its coin count where an item's name stands.
                            var name = result.RewardItemInfo.RewardItemType == RewardItemType.Coin ? string.Format("{0} سکه", result.RewardItemInfo.CoinCount)
                                : (result.RewardItemInfo.IsSet ? InfoResolver.ThugInfo.PurchasableItemConfig.PurchasableSetInfos.First(info => info.Id == result.RewardItemInfo.PurchaseItemId).Name : InfoResolver.ThugInfo.GetPurchaseItemInfoName(result.RewardItemInfo.PurchaseItemId)).DePersian();
                            const string template = "{0} به مدت {1} ساعت واست باز شد";
                            // RentDuration is divided by 3600 as a float, so 7200 shows 2 and 5400
                            // shows 1.5 in the hour slot of the template.
                            var itemRewardText = string.Format(template, name, result.RewardItemInfo.RentDuration/(60f*60));
                            itemPanel.transform.FindChildRecursive("RewardText").GetComponent<UILabel>().text = rewardCauseMessage.Persian() + "\n" + itemRewardText.Persian();
                            itemPanel.transform.FindChildRecursive("RewardButton").GetComponent<UIButton>().onClick.Add(new EventDelegate(() =>
                                {
                                    GameObject.DestroyObject(itemPanel);
                                    // Sets the startup level to the last playable level before
                                    // loading TestLevel, so this button leads straight into play
                                    // rather than to level selection.
                                    LevelStartupInfo.Instance.LevelData.GameLevelId = ServiceLocator.Resolve<ILevelManagementService>().GetLastPlayableGameLevelId();
                                    ServiceLocator.Resolve<ISceneLoader>().LoadScene("TestLevel");
                                }));
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                });
        }

        // Achievements are reclaimed only for registered users, just like the reward check above.
        if (ServiceLocator.Resolve<IUserManagementService>().IsRegistered)
        {
            ServiceLocator.Resolve<UserProfile.IUserProfileService>().ReclaimAllAchievements();
        }

        // Subscribed here and removed in OnDestroy. Without the removal the loader's event would
        // keep calling into this handler after the menu is destroyed.
        ServiceLocator.Resolve<ISceneLoader>().RequestExit += OnRequestExit;

        var eideeContainer = GameObject.Find("Logo").transform.FindChildRecursive("SabzeEyd").gameObject;
        var eideeLabel = eideeContainer.transform.FindChildRecursive("SabzeEydLabel").GetComponent<UILabel>();
        var eideeButton = eideeContainer.GetComponent<UIButton>();

        // If the Eidi is not yet taken, clicking calls GetEidi and then hides the label and the
        // button. Once it has been taken, both are hidden at startup. eideeButton's GameObject is
        // the container itself.
        if (!ServiceLocator.Resolve<UserProfile.IUserProfileService>().IsEidiTaken())
        {
            eideeContainer.GetComponent<UIButton>().onClick.Add(new EventDelegate(() =>
                {
                    ServiceLocator.Resolve<UserProfile.IUserProfileService>().GetEidi();
                    eideeLabel.gameObject.SetActive(false);
                    eideeButton.gameObject.SetActive(false);
                }));
        } else
        {
            eideeLabel.gameObject.SetActive(false);
            eideeButton.gameObject.SetActive(false);
        }

        // Each Update switches these three children of BoghcheMadarBozorg according to the free
        // Skinner box count.
        _boghcheOpen = GameObject.Find("BoghcheMadarBozorg").transform.FindChildRecursive("BoghcheEnable").gameObject;
        _boghcheClose = GameObject.Find("BoghcheMadarBozorg").transform.FindChildRecursive("BoghcheDisable").gameObject;
        _boghcheArrow = GameObject.Find("BoghcheMadarBozorg").transform.FindChildRecursive("BoghcheArrow").gameObject;

        _userLevelLabel = GameObject.Find("AvatarButton").transform.FindChildRecursive("LevelNumber").GetComponent<UILabel>();
        _userLevelRank = GameObject.Find("AvatarButton").transform.FindChildRecursive("RankLabel").GetComponent<UILabel>();


        // Keeps the arrow hidden until the first Update decides whether a free box is available.
        _boghcheArrow.SetActive(false);


        _thugStoreService = ServiceLocator.Resolve<IThugStoreService>();

        _startButton = GameObject.Find("StartButton").GetComponent<UIButton>();
        _shopButton = GameObject.Find("ShopButton").GetComponent<UIButton>();
        _coinLabel = GameObject.Find("CoinLabel").GetComponent<UILabel>();
        _usernameLabel = GameObject.Find("UsernameLabel").GetComponent<UILabel>();
        _mainPanel = GameObject.Find("MainPanel").GetComponent<UIPanel>();

        // Kerim's preview object comes from the asset bundle manager and is passed to
        // NGUITools.AddChild under PreviewCharacterSprite. The object returned here is destroyed
        // later in Start.
        var kerimMainMenu = ServiceLocator.Resolve<IAssetBundleManager>().ResolveObject<GameObject>("Characters\\PlayerCharacter\\Kerim\\KerimPreviewCharacter");
        NGUITools.AddChild(GameObject.Find("PreviewCharacterSprite"), kerimMainMenu);

        _newsTextLabel = GameObject.Find("NewsText").GetComponent<UILabel>();


        _shaer = GameObject.Find("SherByTitle").GetComponent<UILabel>();
        _mesra1 = GameObject.Find("Mesra1").GetComponent<UILabel>();
        _mesra2 = GameObject.Find("Mesra2").GetComponent<UILabel>();

        _shaerImage = GameObject.Find("Aks_Shaer").GetComponent<UITexture>();

        // Next(Length) yields an index from 0 to Length - 1. With an empty Poems array Next
        // returns 0, and the indexing below then throws.
        var rand = new System.Random();
        var r = rand.Next(InfoResolver.ThugInfo.Poems.Length);
        _poemIndex = r;
        _shaer.text = InfoResolver.ThugInfo.Poems[r].PoemBy;
        _mesra1.text = InfoResolver.ThugInfo.Poems[r].Mesra1;
        _mesra2.text = InfoResolver.ThugInfo.Poems[r].Mesra2;
        _shaerImage.mainTexture = InfoResolver.ThugInfo.Poems[r].Image.texture;


        _registerButtonContainer = GameObject.Find("RegisterButtonContainer").GetComponent<UIWidget>();
        // The register button is hidden for registered users and the username title for
        // unregistered ones, so exactly one of the two stays visible.
        if (ServiceLocator.Resolve<IUserManagementService>().IsRegistered)
        {
            _registerButtonContainer.gameObject.SetActive(false);
        }

        _usernameTitle = GameObject.Find("UsernameTitle").GetComponent<UILabel>();
        if (!ServiceLocator.Resolve<IUserManagementService>().IsRegistered)
        {
            _usernameTitle.gameObject.SetActive(false);
        }

        _registerPriceLabel = GameObject.Find("UI Root").transform.FindChildRecursive("RegisterPriceLabel").GetComponent<UILabel>();

        _version = GameObject.Find("VersionNumber").GetComponent<UILabel>();
        var version = ServiceLocator.Resolve<ISettingService>().GetServerCorrespondingVersionToClient();
        // Shows only major and minor of the server-corresponding client version, for example
        // "1.4".
        _version.text = string.Format("{0}.{1}", version.Major, version.Minor);

        _tarikh = GameObject.Find("Tarikh").GetComponent<UILabel>();
        var persianCalendar = new PersianCalendar();
        var todayDate = DateTime.Now;

        // Builds the date label from the Persian calendar: year modulo 100, month title, day. A
        // year ending in 05 shows as 5, with no leading zero.
        _tarikh.text = string.Format("{0} {1} {2}",
                                    persianCalendar.GetYear(todayDate) % 100,
                                    GetMonthTitle(persianCalendar.GetMonth(todayDate)).Persian(),
                                    persianCalendar.GetDayOfMonth(todayDate));

        _updatenotif = GameObject.Find("UI Root").transform.FindChildRecursive("UpdateNotif").gameObject;

        // The free-coin popup starts hidden; OnFreeCoinClicked shows it and OnVideoClicked hides
        // it again.
        _freeCoinPopUp = GameObject.Find("UI Root").transform.FindChildRecursive("FreeCoinPopUp").gameObject.GetComponent<UIPanel>();
        _freeCoinPopUp.gameObject.SetActive(false);
        _videoCoinLabel = _freeCoinPopUp.transform.FindChildRecursive("VideoCoinLabel").gameObject.GetComponent<UILabel>();
        _videoCoinLabelMainSceen = GameObject.Find("VideoCoinLabelMainSceen").gameObject.GetComponent<UILabel>();

        // First settings callback: the register price and the main-screen video-coin label. The
        // popup's own label is filled only by OnFreeCoinClicked.
        ServiceLocator.Resolve<ISettingService>().ResolveServerSettings().Then(setting =>
            {
                _registerPriceLabel.text = setting.StartMoney.ToString();
                _videoCoin = CalculateVideoCoins(setting.VideoCoin);
                _videoCoinLabelMainSceen.text = _videoCoin.ToString();
            });

        _niazmandihaContent = GameObject.Find("UI Root").transform.FindChildRecursive("NiazmandihaContent").gameObject.GetComponent<UIWidget>();
        _adsPosition = GameObject.Find("UI Root").transform.FindChildRecursive("AdsPosition").gameObject.GetComponent<UIWidget>();
        // Second settings callback: the news text, tinted with NewsLinkColor only when a link
        // exists. The link itself is stored later, in the delayed callback below.
        ServiceLocator.Resolve<ISettingService>()
                      .ResolveServerSettings()
                      .Then(setting =>
                              {
                                  _newsTextLabel.text = setting.LastNews.Persian();
                                  if (!string.IsNullOrEmpty(setting.LastNewsLink))
                                  {
                                      _newsTextLabel.color = InfoResolver.ThugInfo.NewsLinkColor;
                                  }
                              });

        // Update uses this camera to project _adsPosition into screen space.
        _camera = GameObject.Find("UI Root").transform.FindChildRecursive("Camera").gameObject.GetComponent<Camera>();

        // Destroys the object resolved for the Kerim preview, well after NGUITools.AddChild has
        // been given it.
        GameObject.DestroyObject(kerimMainMenu);
        var userManagementService = ServiceLocator.Resolve<IUserManagementService>();
        var connectionService = ServiceLocator.Resolve<IConnectionService>();
        // Login is attempted only for registered users.
        if (userManagementService.IsRegistered)
        {
            connectionService.Login();
        }

        // After a 0.1 second timeout the settings are resolved once more. This pass stores the
        // news link, shows the update notice when the server version differs from the client's,
        // and sets up the wall and startup video advertisements.
        ServiceLocator.Resolve<ITimeOutService>()
                      .TimeOut(TimeSpan.FromSeconds(0.1))
                      .Then(() =>
                            ServiceLocator.Resolve<ISettingService>()
                                          .ResolveServerSettings()
                                          .Then(setting =>
                                              {
                                                  _lastNewsLink = setting.LastNewsLink;
                                                  if (setting.Version != ServiceLocator.Resolve<ISettingService>().GetServerCorrespondingVersionToClient())
                                                  {
                                                      _updatenotif.SetActive(true);
                                                  }

                                                  {
                                                      // When the wall is active, the Niazmandiha content
                                                      // is hidden and the wall is shown, then moved to the
                                                      // bottom centre after a further 0.1 seconds. The
                                                      // margin lambda reads _screenPos when it runs, so it
                                                      // uses the position Update last computed rather than
                                                      // the one at scheduling time.
                                                      if (setting.IsWallAdvertisementActive)
                                                      {
                                                          _niazmandihaContent.gameObject.SetActive(false);
                                                          ServiceLocator.Resolve<IAdvertisementService>().ShowWall();
                                                          ServiceLocator.Resolve<ITimeOutService>().TimeOut(TimeSpan.FromSeconds(0.1)).Then(() => ServiceLocator.Resolve<IAdvertisementService>().ChangeWallPosition(new WallAdvertisementInfo
                                                              {
                                                                  HorizantalAlignment = WallAdverisementHorizantalAlignment.Center,
                                                                  VerticalAlignment = WallAdvertisementVerticalAlignment.Bottom,
                                                                  Margin = new Margin
                                                                      {
                                                                          Bottom = (int)_screenPos.y
                                                                      }
                                                              }));
                                                      }
                                                      else
                                                      {
                                                          ServiceLocator.Resolve<IAdvertisementService>().WallAllTimeInActive();
                                                      }
                                                  }

                                                  // If a startup video can be shown, its id is
                                                  // recorded, the movie is played, and the award is
                                                  // added as coins with zero score, for registered
                                                  // users only.
                                                  ServiceLocator.Resolve<IAdvertisementService>().IsShowAlneNixAdvertisementOnStartupCapable().Then(b =>
                                                      {
                                                          if (b)
                                                          {
                                                              ServiceLocator.Resolve<UserProfile.IUserProfileService>().SetLastAlneNixAdvertisementVideoId(setting.AlneNixVideoAdvertisementId);
                                                              Handheld.PlayFullScreenMovie(setting.AlneNixVideoUrl, Color.black, FullScreenMovieControlMode.Full, FullScreenMovieScalingMode.AspectFit);
                                                              if (ServiceLocator.Resolve<IUserManagementService>().IsRegistered)
                                                              {
                                                                  ServiceLocator.Resolve<UserProfile.IUserProfileService>().AddScoreAndCoin(0, setting.AlneNixVideoAdvertisementAward);
                                                              }
                                                          }
                                                      });
                                              })
                      );
        // Music starts last, after all other setup and scheduling in Start.
        var audioService = ServiceLocator.Resolve<IAudioService>();
        audioService.InitializeMusicSource();
        audioService.SetMusicState(MusicState.Menu, true);
    }

    /// <summary>
    /// Maps Persian calendar months 1 to 12 to their titles. Any other number gives an empty
    /// string, which PersianCalendar.GetMonth from Start never produces.
    /// </summary>
    private string GetMonthTitle(int month)
    {
        switch (month)
        {
            case 1:
                return "فروردین";

            case 2:
                return "اردیبهشت";

            case 3:
                return "خرداد";

            case 4:
                return "تیر";

            case 5:
                return "مرداد";

            case 6:
                return "شهریور";

            case 7:
                return "مهر";

            case 8:
                return "آبان";

            case 9:
                return "آذر";

            case 10:
                return "دی";

            case 11:
                return "بهمن";

            case 12:
                return "اسفند";

            default:
                return string.Empty;
        }
    }

    private void OnDestroy()
    {
        ServiceLocator.Resolve<ISceneLoader>().RequestExit -= OnRequestExit;
    }

    private void OnRequestExit(object sender, EventArgs eventArgs)
    {
        
    }
    
    private void Awake()
    {
    }

    private void Update()
    {
        // Depends on _camera and _adsPosition from Start; the result feeds the wall advertisement
        // margin.
        _screenPos = _camera.WorldToScreenPoint(_adsPosition.transform.position);

        if (_pushNotificator == null)
        {
            _pushNotificator = FindObjectOfType<PushNotificator>();
        }

        // LastNotificationInfo is cleared before the one-second timeout is scheduled, so each
        // notification is handled once even though Update keeps running.
        if (_pushNotificator != null && _pushNotificator.LastNotificationInfo != null)
        {
            var info = _pushNotificator.LastNotificationInfo;
            _pushNotificator.LastNotificationInfo = null;
            ServiceLocator.Resolve<ITimeOutService>().TimeOut(TimeSpan.FromSeconds(1)).Then(() =>
                {
                    switch (info.NotificationType)
                    {
                        case PushNotificator.NotificationType.None:
                            break;
                        case PushNotificator.NotificationType.ApplicationUpdate:

                            ServiceLocator.Resolve<IUiHelperService>()
                                          .ShowMessage("ورژن جدید بازی در کافه بازار موجود است.به روز شود".Persian(), info.MessageCaption.Persian(),
                                                       MessageBoxButtonType.YesNo, MessageBoxIcon.Information)
                                          .Then(type =>
                                              {
                                                  // Only Yes opens the store page; None, Ok, Cancel
                                                  // and No do nothing, and any other value throws.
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
                                                          Application.OpenURL("market://details?id=com.alnenix.thugs");
                                                          break;
                                                      default:
                                                          throw new ArgumentOutOfRangeException("type", type, null);
                                                  }
                                              });
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                });
        }

        // Balance and username are re-read every frame, so changes made by other code appear
        // without an explicit refresh.
        _coinLabel.text = _thugStoreService.Balance.ToString();
        _usernameLabel.text = ServiceLocator.Resolve<IUserManagementService>().Username.SingleLine().Persian();

        // One or more free Skinner boxes shows the open Boghche with its arrow. Zero shows the
        // closed one and hides the arrow.
        if (ServiceLocator.Resolve<ISkinnerBoxService>().BoxCount(InfoResolver.ThugInfo.SkinnerBoxInfo.Free.Id) > 0)
        {
            _boghcheOpen.SetActive(true);
            _boghcheClose.SetActive(false);

            _boghcheArrow.SetActive(true);
        }
        else
        {
            _boghcheOpen.SetActive(false);
            _boghcheClose.SetActive(true);

            _boghcheArrow.SetActive(false);
        }

        // Same level rule as CalculateVideoCoins: rank / 100 in integer arithmetic, so rank 2599
        // shows 25.
        _userLevelLabel.text =
            (ServiceLocator.Resolve<UserProfile.IUserProfileService>().GetUserLevelRank() / 100).ToString();

        // First throws every frame if the current rank id has no entry in Ranks.
        _userLevelRank.text =
            InfoResolver.ThugInfo.UserRankInfo.Ranks.First(
                rank => rank.Id == ServiceLocator.Resolve<UserProfile.IUserProfileService>().GetUserRankId()).Name;
    }

    public void OnExitClicked()
    {
        Application.Quit(); // In Mobile we have to close the app completely.
    }

    public void OnProfileNavigationRequested()
    {
        CheckRegisteredUserAndLoadScene("ProfileScene");
    }

    /// <summary>
    /// Forwards the scene name and optional navigation page, together with the resolved loader, to
    /// SceneLoaderHelper. The profile, leaderboard, coin purchase, free coin and SkinnerBox
    /// handlers all navigate through it.
    /// </summary>
    private static void CheckRegisteredUserAndLoadScene(string sceneName, ItemPurchaseNavigationPage? navigationPage = null)
    {
        SceneLoaderHelper.CheckRegisteredUserAndLoadScene(ServiceLocator.Resolve<ISceneLoader>(), sceneName, navigationPage);
    }

    /// <summary>
    /// Behaves identically to OnLeaderBoardClicked.
    /// </summary>
    public void OnLeadorBoardClicked()
    {
        CheckRegisteredUserAndLoadScene("LeaderBoardScene");
    }

    public void OnShopClicked()
    {
    }

    public void OnExitShopClicked()
    {
    }

    public void OnStartClicked()
    {
        // A DebugGameLevelId of 0 takes the normal route to level selection. Any other id is
        // written into LevelStartupInfo and skips straight to GearScene with that level.
        if (InfoResolver.ThugInfo.Debug.DebugGameLevelId == 0)
        {
            ServiceLocator.Resolve<ISceneLoader>().LoadScene("LevelSelectionScene");
        }
        else
        {
            LevelStartupInfo.Instance.LevelData.GameLevelId = InfoResolver.ThugInfo.Debug.DebugGameLevelId;
            ServiceLocator.Resolve<ISceneLoader>().LoadScene("GearScene");
        }
        // Copies the pressed colour into defaultColor, so the start button keeps its pressed look
        // after the click.
        _startButton.defaultColor = _startButton.pressed;
    }

    public void OnFreeCoinClicked()
    {
        // Fetches the settings again and recomputes the reward, so both labels show the current
        // rank's amount. The popup opens only when video ads are active; otherwise the click goes
        // on to the free coin scene.
        ServiceLocator.Resolve<ISettingService>()
                      .ResolveServerSettings()
                      .Then(setting =>
                          {
                              _videoCoin = CalculateVideoCoins(setting.VideoCoin);
                              _videoCoinLabel.text = _videoCoin.ToString();
                              _videoCoinLabelMainSceen.text = _videoCoin.ToString();

                              if (setting.IsVideoAdvertisementActive)
                              {
                                  _freeCoinPopUp.gameObject.SetActive(true);
                              }
                              else
                              {
                                  OnFreeCoinSceneClicked();
                              }
                          });
    }

    public void OnFreeCoinSceneClicked()
    {
        CheckRegisteredUserAndLoadScene("FreeCoinScene");
    }

    public void OnVideoClicked()
    {
        // The popup closes before playback. On success _videoCoin is added as coins with zero
        // score, read when the video finishes; on failure an error message is shown instead.
        _freeCoinPopUp.gameObject.SetActive(false);
        ServiceLocator.Resolve<IAdvertisementService>().ShowVideo(VideoZone.AddCoin)
                      .Then(() => ServiceLocator.Resolve<UserProfile.IUserProfileService>().AddScoreAndCoin(0, _videoCoin), ()
                          => ServiceLocator.Resolve<IUiHelperService>().ShowMessage("ویدئو پخش نمی شود.".Persian(), "خطا".Persian(),
                                                                                    MessageBoxButtonType.Ok,
                                                                                    MessageBoxIcon.Error));
    }

    public void OnSettingsClicked()
    {
        ServiceLocator.Resolve<ISceneLoader>().LoadScene("SettingsScene");
    }

    public void OnRateClicked()
    {
        // Claims RankUsAchievement only once; the store page opens on every click.
        if (!ServiceLocator.Resolve<UserProfile.IUserProfileService>().IsAchievementClaimed<RankUsAchievement>())
        {
            ServiceLocator.Resolve<UserProfile.IUserProfileService>().ClaimAchievement<RankUsAchievement>();
        }
        Application.OpenURL("market://details?id=com.alnenix.thugs");
    }

    public void OnUpdateClicked()
    {
        Application.OpenURL("market://details?id=com.alnenix.thugs");
    }

    public void OnPoemClicked()
    {
        // Uses the index chosen in Start, so it opens the address of the poem currently displayed.
        Application.OpenURL(InfoResolver.ThugInfo.Poems[_poemIndex].Address);
    }

    public void OnLastNewsClicked()
    {
        if (!string.IsNullOrEmpty(_lastNewsLink))
        {
            Application.OpenURL(_lastNewsLink);
        }
    }

    public void OnCoinClicked()
    {
        // Closes the shop popup through its PopUpWindowToggle before navigating away.
        _shopButton.GetComponent<PopUpWindowToggle>().DeactivatorClicked();

        CheckRegisteredUserAndLoadScene("CoinPurchaseScene");
    }

    public void OnItemClicked()
    {
        _shopButton.GetComponent<PopUpWindowToggle>().DeactivatorClicked(); 
        // Unlike OnCoinClicked, this loads ItemPurchaseScene directly on the Sets page, without
        // going through CheckRegisteredUserAndLoadScene.
        ServiceLocator.Resolve<ISceneLoader>().LoadSceneEx("ItemPurchaseScene", ItemPurchaseNavigationPage.Sets);
    }

    public void OnLeaderBoardClicked()
    {
        CheckRegisteredUserAndLoadScene("LeaderBoardScene");
    }

    public void OnAboutClicked()
    {
        ServiceLocator.Resolve<ISceneLoader>().LoadScene("AboutUsScene");
    }

    public void OnItemBtnClicked()
    {
    }

    public void OnRegisterClicked()
    {
        // A second load of ItemPurchaseScene on the Sets page is chained to the promise returned
        // by loading RegisterScene.
        ServiceLocator.Resolve<ISceneLoader>().LoadSceneEx("RegisterScene").Then(o => ServiceLocator.Resolve<ISceneLoader>().LoadSceneEx("ItemPurchaseScene", ItemPurchaseNavigationPage.Sets));
    }

    public void OnLoadSkinnerBox()
    {
        CheckRegisteredUserAndLoadScene("SkinnerBoxScene");
    }
}
