using System;
using System.Collections.Generic;
using System.Linq;
using Audio;
using Info;
using Newtonsoft.Json;
using UnityEngine;
using UserManagement;
using UserProfile;

public class BaseHUD : HUD
{
    private new BaseGameInfo GameInfo { get { return base.GameInfo.Cast<BaseGameInfo>(); } }
    /// <summary>
    /// GoGo Alpha Changing Curve 
    /// </summary>
    public AnimationCurve GoGoAlpha;
    /// <summary>
    /// GoGo Sound To Play
    /// </summary>
    public AudioData[] GoGoSound;
    /// <summary>
    /// Scale of the Level label for animation
    /// </summary>
    public AnimationCurve LevelScale;
    /// <summary>
    /// Power Up Texture
    /// </summary>
    public UITexture PowerUpShader;
    /// <summary>
    /// Duration of the upgrading highlight
    /// </summary>
    public float TextHighLightDuration;
    /// <summary>
    /// Curve for scale animation of score highlight
    /// </summary>
    public AnimationCurve TextHighLightScale;
    /// <summary>
    /// Color of the time count down when there is 5 seconds left
    /// </summary>
    public Color TimerCounterAlarmColor;
    /// <summary>
    /// Color of the time count down when there is 10 seconds left
    /// </summary>
    public Color TimerCounterWarningColor;
    /// <summary>
    /// Armor object to show on HUD
    /// </summary>
    private GameObject _armor;
    /// <summary>
    /// Character's Balance on HUD
    /// </summary>
    private int _ballance;
    /// <summary>
    /// Slider for Boss Health Bar
    /// </summary>
    private UISlider _bossHealthBarSlider;
    /// <summary>
    /// Sprite for Boss Health Bar
    /// </summary>
    private UISprite _bossHealthBarSprite;
    /// <summary>
    /// Label shows boss name in boss battle
    /// </summary>
    private UILabel _bossName;
    /// <summary>
    /// Label For coin count of hud
    /// </summary>
    private UILabel _coinLabel;
    /// <summary>
    /// Color to reset the combo labels to
    /// </summary>
    private Color _comboBaseColor;
    /// <summary>
    /// label that shows combo multiplier value
    /// </summary>
    private UILabel _comboLable;
    /// <summary>
    /// label that shows combo multiplier X
    /// </summary>
    private UILabel _comboXLable;
    /// <summary>
    /// Label showing Remain Enemy Count
    /// </summary>
    private UILabel _enemyRemainCountLabel;
    /// <summary>
    /// the gogo sprite
    /// </summary>
    private UITexture _gogo;
    /// <summary>
    /// Slider of Health Bar
    /// </summary>
    private UISlider _healthBarSlider;
    /// <summary>
    /// Scale of HealthBar
    /// </summary>
    private float _healthRatio;
    /// <summary>
    /// Post process Manager for red screen when player got damege
    /// </summary>
    private HUDPostProcessManager _hudPostProcessManager;
    /// <summary>
    /// If HUD is initialized or not
    /// </summary>
    private bool _initialized;
    /// <summary>
    /// If can use combo
    /// </summary>
    private bool _isTriggerPowerActionCappable;
    /// <summary>
    /// Level Label In HUD
    /// </summary>
    private UILabel _levelLabel;
    /// <summary>
    /// Level After  Increase Number
    /// </summary>
    private string _levelNew;
    /// <summary>
    /// Level Before Increase Number
    /// </summary>
    private string _levelOld;
    /// <summary>
    /// Textures To Show Chracter Lifes on HUD
    /// </summary>
    private UITexture[] _lifeUiTextures;
    /// <summary>
    /// button of Special Action
    /// </summary>
    private UIButton _powerButton;
    /// <summary>
    /// cool down of special action
    /// </summary>
    private UITexture _powerCoolDownTexture;
    /// <summary>
    /// Revive Deffered
    /// </summary>
    private Task.ComplitionDeferred<ReviveStatus> _reviveDeferred;
    /// <summary>
    /// Label For Gold To Revive
    /// </summary>
    private UILabel _reviveLabelGold;
    /// <summary>
    /// button of revive menu for revive with gold
    /// </summary>
    private UIButton _reviveMe;
    /// <summary>
    /// menu that shows if game is over to revive or not
    /// </summary>
    private UIPanel _reviveMenu;
    /// <summary>
    /// group of text to change position if button not video
    /// </summary>
    private GameObject _reviveTextGroup;
    /// <summary>
    /// Timer For Revive
    /// </summary>
    private object _reviveTimer;
    /// <summary>
    /// Slider Image to show revive time left
    /// </summary>
    private UISlider _reviveTimerBackGround;
    /// <summary>
    /// Label showing Scene Cut Number
    /// </summary>
    private UILabel _sceneNumberLabel;
    /// <summary>
    /// scale parameter manager to do animation
    /// </summary>
    private readonly ScaleManager _scaleManager = new ScaleManager();
    /// <summary>
    /// Ui Elements for scores
    /// </summary>
    private UILabel[] _scores;
    /// <summary>
    /// State of Scores
    /// </summary>
    private string[] _scoresStr;
    /// <summary>
    /// Extra info for text highlight upgrade
    /// </summary>
    private ScoreTextHighLight[] _scoreTextHighLights;

    /// <summary>
    /// ThugStore Service
    /// </summary>
    private IThugStoreService _thugStoreService;
    /// <summary>
    /// label detection time left tp finish a level
    /// </summary>
    private UILabel _timeCounterLabel;
    /// <summary>
    /// Color of time left when time has enough time to pass a level normally
    /// </summary>
    private Color _timerCounterBaseColor;
    /// <summary>
    /// UserManagement Service
    /// </summary>
    private IUserManagementService _userManagementService;
    /// <summary>
    /// button of revive menu to watch a video and revive
    /// </summary>
    private UIButton _watchVideo;
    /// <summary>
    /// cool down label of weapoon
    /// </summary>
    private UITexture _weaponCoolDown;
    /// <summary>
    /// charge of weapon
    /// </summary>
    private UITexture _weaponCoolDownCharge;
    /// <summary>
    /// label of weapon left count
    /// </summary>
    private UILabel _weaponCounter;
    /// <summary>
    /// List of powerup snames in the list and game objects
    /// </summary>
    private Dictionary<Type, GameObject> _spawnedPowerupMap = new Dictionary<Type, GameObject>();

    /// <summary>
    /// PowerUp Info
    /// </summary>
    public Info.PowerUpInfo PowerUp { get; set; }
    /// <summary>
    /// initializing hud , getting all data
    /// </summary>
    public override void InitializeHUD()
    {
        // Initializing runs only once; a second call returns before subscribing events or looking
        // up objects again.
        if (this._initialized)
        {
            return;
        }

        // The scene-over handler plays the "Gogo" prompt between scene cuts.
        SceneCutSpawner.SceneOver += this.SceneCutSpawnerOnSceneOver;

        this._gogo = GameObject.Find("Gogo").GetComponent<UITexture>();

        this._gogo.gameObject.SetActive(false);

        ServiceLocator.Resolve<ISceneLoader>().RequestExit += this.OnRequestExit;

        // grabbing references
        this._healthBarSlider = GameObject.Find("HealthBar").GetComponent<UISlider>();

        this._enemyRemainCountLabel = GameObject.Find("EnemyRemainCount").GetComponent<UILabel>();
        this._sceneNumberLabel = GameObject.Find("SceneNumber").GetComponent<UILabel>();
        this._reviveTimerBackGround = GameObject.Find("HUD UI Root").transform.FindChildRecursive("ReviveTimerBackGround").GetComponent<UISlider>();

        this._lifeUiTextures = new[]
        {
            GameObject.Find("LifeI").GetComponent<UITexture>(),
            GameObject.Find("LifeII").GetComponent<UITexture>(),
            GameObject.Find("LifeIII").GetComponent<UITexture>(),
        };

        // The ten score digit labels are children named "0" to "9" of "Score", in display order
        // from the leftmost digit.
        this._scores = Enumerable.Range(0, 10).Select(i =>
             GameObject.Find("Score").transform.FindChild(i.ToString()).GetComponent<UILabel>()
            ).ToArray();

        this._reviveMenu = GameObject.Find("HUD UI Root").transform.FindChildRecursive("RevivePanel").GetComponent<UIPanel>();
        this._reviveMenu.gameObject.SetActive(false);
        this._reviveLabelGold = this._reviveMenu.transform.FindChildRecursive("ReviveLabelGold").GetComponent<UILabel>();
        this._reviveMe = this._reviveMenu.transform.FindChildRecursive("ReviveMe").GetComponent<UIButton>();
        this._watchVideo = this._reviveMenu.transform.FindChildRecursive("WatchVideo").GetComponent<UIButton>();
        this._reviveTextGroup = this._reviveMenu.transform.FindChildRecursive("ReviveTextGroup").gameObject;
        this._hudPostProcessManager = GameObject.Find("HUDCamera").GetComponent<HUDPostProcessManager>();

        this._powerButton = GameObject.Find("Power1Btn").GetComponent<UIButton>();
        this._powerCoolDownTexture = this._powerButton.transform.FindChildRecursive("PowerBtn1CoolDown").GetComponent<UITexture>();

        this.PowerUpShader = GameObject.Find("HUD UI Root").transform.FindChildRecursive("PowerUpShader").GetComponent<UITexture>();
        this._levelLabel = GameObject.Find("LevelLabel").gameObject.GetComponent<UILabel>();

        var levelRank = ServiceLocator.Resolve<IUserProfileService>().GetUserLevelRank();
        // The level label shows the rank in whole hundreds; old and new values start equal so no
        // pulse runs on the first frame.
        this._levelLabel.text = (levelRank / 100).ToString();
        this._levelNew = this._levelLabel.text;
        this._levelOld = this._levelLabel.text;

        this._weaponCoolDown = GameObject.Find("WeaponCoollDown").GetComponent<UITexture>();
        this._weaponCoolDownCharge = GameObject.Find("WeaponCoollDownCharge").GetComponent<UITexture>();
        this._weaponCounter = GameObject.Find("WeaponCounter").GetComponent<UILabel>();
        this._comboXLable = GameObject.Find("Combo").transform.FindChildRecursive("X").GetComponent<UILabel>();
        this._comboLable = GameObject.Find("Combo").transform.FindChildRecursive("ComboNumber").GetComponent<UILabel>();
        this._comboBaseColor = this._comboLable.color;

        this._coinLabel = GameObject.Find("CoinCount").GetComponent<UILabel>();

        this._thugStoreService = ServiceLocator.Resolve<IThugStoreService>();
        this._ballance = this._thugStoreService.Balance;

        this._armor = GameObject.Find("Armor").gameObject;

        //Load Preview Characters
        var character = ServiceLocator.Resolve<IAssetBundleManager>().ResolveObject<GameObject>(@"Characters\PlayerCharacter\Kerim\KerimPreviewCharacter");
        NGUITools.AddChild(GameObject.Find("PreviewCharacterSprite"), character);
        DestroyObject(character);

        if (PlayerController.Pawn.Cast<BasePawn>().Gaurd <= 0)
        {
            this._armor.SetActive(false);
        }

        if (this.PlayerController.Pawn != null && this.PlayerController.Pawn.InventoryManager.ActiveInventory != null)
        {
            // The weapon's level info is read through reflection from a property named
            // "PurchasableLevelInfo", so the active inventory type must have that property.
            var info = (WeaponPurchasableLevelInfo)this.PlayerController.Pawn.InventoryManager.ActiveInventory.GetType().GetProperty("PurchasableLevelInfo").GetValue(this.PlayerController.Pawn.InventoryManager.ActiveInventory, null);

            if (!info.ImageBundle.IsEmpty())
            {
                this._weaponCoolDown.mainTexture = ServiceLocator.Resolve<IAssetBundleManager>().ResolveObject<Texture>(info.ImageBundle);
            }
        }
        else
        {
            this._weaponCoolDown.gameObject.SetActive(false);
        }

        // Without a power action type there is nothing to trigger, so the power button is hidden.
        if (GameInfo.PowerActionType == null)
        {
            this._powerButton.gameObject.SetActive(false);
        }
        else
        {
            if (!GameInfo.PowerModePurchasableLevelInfo.ImageBundle.IsEmpty())
            {
                this._powerButton.transform.FindChildRecursive("PowerIcon").GetComponent<UITexture>().mainTexture =
                    ServiceLocator.Resolve<IAssetBundleManager>().ResolveObject<Texture>(GameInfo.PowerModePurchasableLevelInfo.ImageBundle);

                this._powerButton.transform.FindChildRecursive("PowerBackIcon").GetComponent<UITexture>().mainTexture =
                    ServiceLocator.Resolve<IAssetBundleManager>().ResolveObject<Texture>(GameInfo.PowerModePurchasableLevelInfo.BackImageBundle);
            }
        }
        var theBossName = GameObject.Find("BossName");
        var theBossHealthBar = GameObject.Find("BossHealthBar");
        this._bossName = theBossName.GetComponent<UILabel>();
        this._bossHealthBarSlider = theBossHealthBar.GetComponent<UISlider>();
        this._bossHealthBarSlider.gameObject.SetActive(false);
        this._bossName.gameObject.SetActive(false);

        this._timeCounterLabel = GameObject.Find("TimerCount").GetComponent<UILabel>();

        // Initialized is set before the first score update so the flag matches the state once the
        // labels are filled.
        this._initialized = true;

        // scores
        this._scoresStr = this._scores.Select(label => string.Empty).ToArray();
        // Each digit gets a highlight entry paired with its label; starting at the full duration
        // means it is not running.
        this._scoreTextHighLights = this._scores.Select(label => new ScoreTextHighLight { Time = TimeSpan.FromSeconds(this.TextHighLightDuration), Label = label }).ToArray();
        // The timer's starting color is kept to restore once more than 10 seconds remain.
        this._timerCounterBaseColor = this._timeCounterLabel.color;
        this.UpdateScores(true);

        this.ConfigureHealthBarSize();

        base.InitializeHUD();
    }

    /// <summary>
    /// Method for calling charecter power action
    /// </summary>
    public void OnPowerOneClicked()
    {
        GameInfo.TriggerPowerAction();
    }

    /// <summary>
    /// Method for pausing game 
    /// </summary>
    public void OnPauseClicked()
    {
        Actor.Pause();
    }

    public void OnSkipTutorialClicked()
    {
        // Skipping, with its sound, only happens while a control tutorial is active.
        if (this.GameInfo.ControlTutorialManager != null)
        {
            ServiceLocator.Resolve<IAudioService>().Play(new GameAudioPlayBackInfo
            {
                Actor = this,
                AudioPriority = AudioPriority.Critical,
                AudioData = this.Random(InfoResolver.ThugInfo.TutorialConfig.TutorialSkip),
                GameCategory = AudioGameCategory.TutorialSkip,
            });
            this.GameInfo.ControlTutorialManager.SkipTutorial();
        }
    }

    /// <summary>
    /// Method that calls when player die
    /// </summary>
    public void OnDown()
    {
        Actor.Pause();
        this._reviveMenu.gameObject.SetActive(true);

    }

    /// <summary>
    /// Method for unpausing game
    /// </summary>
    public void OnResumeClicked()
    {
        Actor.Resume();
        // Resuming also turns off the damage screen effect.
        this._hudPostProcessManager.IsActive = false;

    }

    /// <summary>
    /// Method for playing again when result page is showing
    /// </summary>
    public void OnAgainClicked()
    {
        Actor.Resume();
        // Leaving or retrying drops the coins and score held for the last scene cut, and time is
        // resumed first since the game may be paused.
        SceneCutSpawner.PurgeLastCoinScore();
        // Retrying saves the level's data marked as reset before the level scene reloads.
        ServiceLocator.Resolve<IUserProfileService>().SaveSceneSavedData(LevelStartupInfo.Instance.LevelData, new SceneSavedData { Reseted = true });
        ServiceLocator.Resolve<ISceneLoader>().LoadScene("TestLevel");
    }

    public void OnChangeWeapon()
    {
        Actor.Resume();
        SceneCutSpawner.PurgeLastCoinScore();
        ServiceLocator.Resolve<ISceneLoader>().LoadScene("GearScene");
    }

    /// <summary>
    /// Method for comeback to main menu when result page is showing
    /// </summary>
    public void OnMainMenuClicked()
    {
        Actor.Resume();

        SceneCutSpawner.PurgeLastCoinScore();
        ServiceLocator.Resolve<ISceneLoader>().LoadScene("MainMenuScene");
    }

    /// <summary>
    /// Method for reviving player with gold 
    /// </summary>
    public void OnReviveMeClicked()
    {
        // The menu is closed and the countdown stopped before the coins are charged and the
        // promise resolved, so the countdown cannot also resolve it with None.
        this.FinalRevive();
        // The revive price is taken as a negative coin amount with zero score.
        ServiceLocator.Resolve<IUserProfileService>().AddScoreAndCoin(0, -GameInfo.GetRevivePrice());
        this._reviveDeferred.Resolve(ReviveStatus.Coin);
    }

    /// <summary>
    /// Method for watching video to revive player
    /// </summary>
    public void OnVideoClicked()
    {
        this.RemoveTimer(this._reviveTimer);
        // The countdown stops while the advert plays so it cannot expire underneath the video. On
        // success the player is revived through the video route.
        ServiceLocator.Resolve<IAdvertisementService>().ShowVideo(VideoZone.Revive).Then(() =>
        {
            this.FinalRevive();
            this._reviveDeferred.Resolve(ReviveStatus.Video);
        },
        () => ServiceLocator.Resolve<IUiHelperService>().ShowMessage("ویدئو پخش نمی شود.".Persian(), "خطا".Persian(), MessageBoxButtonType.Ok, MessageBoxIcon.Error).Then(
            type =>
            {
                // If the video cannot play, a message is shown, and once it is dismissed the
                // countdown restarts from empty rather than resuming.
                this._reviveTimerBackGround.value = 0;
                this._reviveTimer = this.SetTimer(TimeSpan.FromMilliseconds(100), () =>
                {
                    this._reviveTimerBackGround.value += 0.03f;

                    if (this._reviveTimerBackGround.value >= 1f)
                    {
                        this.RemoveTimer(this._reviveTimer);
                        this._reviveTimerBackGround.value = 0;
                        this._reviveDeferred.Resolve(ReviveStatus.None);
                    }
                });
            }));
    }

    /// <summary>
    /// Method for showing revive menu
    /// </summary>
    public Task.ComplitionPromise<ReviveStatus> ShowReviveMenu(RevivePossible revivePossible)
    {
        // The layout depends on which revive routes are allowed: with one route the remaining
        // button is centred at x 0, with both they sit at -0.8 and 0.8. Any other value throws.
        switch (revivePossible)
        {
            case RevivePossible.Video:
                this._reviveMe.gameObject.SetActive(false);
                this._watchVideo.gameObject.SetActive(true);
                this._watchVideo.transform.position = new Vector3(0, this._watchVideo.transform.position.y);
                // The text group holds the gold price, so it is hidden when only a video revive is
                // offered.
                this._reviveTextGroup.SetActive(false);
                break;
            case RevivePossible.Coin:
                this._watchVideo.gameObject.SetActive(false);
                this._reviveMe.gameObject.SetActive(true);
                this._reviveMe.transform.position = new Vector3(0, this._reviveMe.transform.position.y);
                this._reviveTextGroup.SetActive(true);
                break;
            case RevivePossible.Both:
                this._reviveMe.gameObject.SetActive(true);
                this._watchVideo.gameObject.SetActive(true);
                this._watchVideo.transform.position = new Vector3(0.8f, this._watchVideo.transform.position.y);
                this._reviveMe.transform.position = new Vector3(-0.8f, this._reviveMe.transform.position.y);
                this._reviveTextGroup.SetActive(true);
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
        // A new deferred is created each time the menu opens, so each caller gets its own promise;
        // the buttons resolve whichever deferred is current.
        this._reviveDeferred = new Task.ComplitionDeferred<ReviveStatus>();
        this._reviveMenu.gameObject.SetActive(true);
        this._reviveLabelGold.text = GameInfo.GetRevivePrice().ToString();

        // The revive countdown ticks every 100 milliseconds adding 0.03, so the slider reaches 1
        // after 34 ticks, about 3.4 seconds, and the promise then resolves with None.
        this._reviveTimer = this.SetTimer(TimeSpan.FromMilliseconds(100), () =>
        {
            this._reviveTimerBackGround.value += 0.03f;
            if (this._reviveTimerBackGround.value >= 1f)
            {
                this.RemoveTimer(this._reviveTimer);
                this._reviveTimerBackGround.value = 0;
                this._reviveDeferred.Resolve(ReviveStatus.None);
            }
        });

        return this._reviveDeferred.Promise();
    }

    public void OnPlayerGetDamage()
    {
        // The armor icon pulses when the player is hit.
        this._scaleManager.AddScaleParamer(new ScaleParameterInfo(this._armor.transform, 0.5f, 0.2f));
    }
    /// <summary>
    /// Method for clearing lifes in HUD
    /// </summary>
    public void ClearLifes()
    {
        foreach (var uiTexture in this._lifeUiTextures)
        {
            uiTexture.alpha = 0;
        }
    }
    /// <summary>
    /// Method for calling when cool down ready is clicked
    /// </summary>
    public void CoolDownClicked()
    {
        if (this.GameInfo.PlayerController.Pawn != null)
        {
            this.GameInfo.PlayerController.Pawn.Cast<PlayerPawn>().PowerModeNotReady();
        }
    }
    /// <summary>
    /// changing level label If Level Changed
    /// </summary>
    public void OnSceneChanged()
    {

        // The scene number label pulses when the scene cut changes.
        this._scaleManager.AddScaleParamer(new ScaleParameterInfo(this._sceneNumberLabel.transform, 0.5f, 0.2f));

    }
    protected override void BeginPlay()
    {
        base.BeginPlay();
    }

    protected override void EndPlay()
    {
        // Unsubscribes from exit requests when this HUD is destroyed.
        ServiceLocator.Resolve<ISceneLoader>().RequestExit -= this.OnRequestExit;
    }

    protected override void Tick()
    {
        base.Tick();
        // Nothing updates before initialize, since the references it uses are still unset.
        if (!this._initialized)
        {
            return;
        }

        this.UpdateScores(false);
        this.UpdateBossHealth();
        this._scaleManager.Tick();
        if (this.PlayerController != null)
        {
            if (this.PlayerController.Pawn != null)
            {
                if (this.PlayerController.Pawn.Cast<BasePawn>().Gaurd <= 0)
                {
                    this._armor.SetActive(false);
                }
                this.RefreshCombo();
                this.RefreshPowerUps();
                this.RefreshWeapon();
                this.RefreshCoin();
                // Health is shown as a fraction of max health.
                this._healthBarSlider.value = this.PlayerController.Pawn.Health / this.PlayerController.Pawn.MaxHealth;
                this._enemyRemainCountLabel.text = this.SceneCutSpawner.RemainEnemyCount.ToString();
                this._sceneNumberLabel.text = this.SceneCutSpawner.CurrentSceneCutIndex.ToString();
                // A life icon is shown for each remaining life, up to the three icons; lives
                // beyond three are not shown.
                for (var i = 0; i < this._lifeUiTextures.Length; i++)
                {
                    if (i < this.GameInfo.Lifes)
                    {
                        this._lifeUiTextures[i].alpha = 1.0f;
                    }
                    else
                    {
                        this._lifeUiTextures[i].alpha = 0f;
                    }
                }

                this.UpdateTimeCounter();

                //Level Label In HUD
                this._levelOld = this._levelLabel.text;
                var levelRank = ServiceLocator.Resolve<IUserProfileService>().GetUserLevelRank();
                this._levelLabel.text = (levelRank / 100).ToString();
                this._levelNew = this._levelLabel.text;

                // The level shown is the rank divided by 100 in integer steps, so a pulse runs
                // only when the rank crosses a multiple of 100; for example 1299 to 1300 shows 12
                // then 13.
                if (this._levelOld != this._levelNew)
                {
                    // The base scale is captured before the pulse starts so the label always
                    // returns to it rather than to a mid-animation scale.
                    var baseScale = this._levelLabel.transform.localScale;
                    this.EveryFrame(span =>
                    {
                        // The pulse lasts until the time of the curve's last key; past that the
                        // label is put back to the scale it had when the change was seen and the
                        // per-frame callback ends by returning true.
                        if (span.TotalSeconds > this.LevelScale.keys.Last().time)
                        {
                            this._levelLabel.transform.localScale = baseScale;
                            return true;
                        }
                        var scale = this.LevelScale.Evaluate((float)span.TotalSeconds);
                        this._levelLabel.transform.localScale = baseScale * scale;
                        return false;
                    });

                }

                if (this.GameInfo.PowerActionType != null)
                {
                    if (!this.GameInfo.CanTriggerPowerAction())
                    {
                        this.SetPowerActionEnabality(false);
                    }

                    // While a power action object exists in the scene the power is in use, so the
                    // cooldown overlay stays full and the button disabled until it is gone.
                    if (FindObjectOfType<BasePowerAction>() != null)
                    {
                        //Charged like crazy thing
                        this._powerCoolDownTexture.fillAmount = 1;
                        this.SetPowerActionEnabality(false);
                    }
                    else
                    {
                        // The cooldown ratio grows towards 1 as the power recharges; the overlay
                        // shows the part still missing, so a cooldown of 3 of 4 fills the overlay
                        // to 0.25.
                        var value = this.GameInfo.PowerModeCoolDown / this.GameInfo.PowerModeCoolDownMax;
                        // The button is enabled only when the cooldown is full and the game info
                        // also allows a trigger; either condition alone keeps it disabled.
                        if (this.GameInfo.PowerModeCoolDown >= this.GameInfo.PowerModeCoolDownMax && this.GameInfo.CanTriggerPowerAction())
                        {
                            this.SetPowerActionEnabality(true);
                            this._powerCoolDownTexture.fillAmount = 0;
                        }
                        else
                        {
                            this._powerCoolDownTexture.fillAmount = 1 - value;
                            this.SetPowerActionEnabality(false);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Method for creating new health size ,regarding to maximum healt
    /// </summary>
    private void ConfigureHealthBarSize()
    {
        var current = this.GameInfo.PlayerController.Pawn.MaxHealth;
        var max = InfoResolver.ThugInfo.PurchasableItemConfig.HealthPurchasableItem.PurchasableLevelInfos.Max(info => info.MaxHealth);
        var healthBarSprite = this._healthBarSlider.GetComponent<UISprite>();
        var healthBarForeground = healthBarSprite.transform.FindChild("Foreground").GetComponent<UISprite>();
        // The frame margin around the foreground is measured before resizing and subtracted again
        // afterwards, so the border keeps its pixel size whatever the bar width.
        var extra = healthBarSprite.width - healthBarForeground.width;

        this._healthRatio = current / max;
        // The bar width is scaled by this character's max health against the largest max health
        // any health upgrade level offers; for example, with 200 of 400 a 300 pixel bar becomes
        // 150. This relies on both values being floating point, or the ratio would truncate.
        healthBarSprite.width = (int)(healthBarSprite.width * current / max);
        healthBarForeground.width = healthBarSprite.width - extra;
    }

    /// <summary>
    /// Method for playing Gogo! sound and animation When Scne Is Over
    /// </summary>
    private void SceneCutSpawnerOnSceneOver(object sender, EventArgs eventArgs)
    {
        if (!this.LevelInfo.Finished)
        {
            // Nothing plays once the level is finished. The prompt waits half a second, then fades
            // by the alpha curve for 2 seconds and is hidden.
            this.SetTimer(TimeSpan.FromMilliseconds(500), () =>
            {
                ServiceLocator.Resolve<IAudioService>().Play(new GameAudioPlayBackInfo
                {
                    Actor = this,
                    AudioData = this.Random(this.GoGoSound),
                    GameCategory = AudioGameCategory.Hud
                });
                this._gogo.alpha = 0;
                this._gogo.gameObject.SetActive(true);
                this.EveryFrame(span =>
                {
                    if (span <= TimeSpan.FromSeconds(2))
                    {
                        this._gogo.alpha = this.GoGoAlpha.Evaluate((float)span.TotalSeconds);
                        return false;
                    }
                    this._gogo.gameObject.SetActive(false);
                    return true;
                });
            }, true);
        }
    }

    /// <summary>
    /// Method for reviving the player
    /// </summary>
    private void FinalRevive()
    {
        this._reviveMenu.gameObject.SetActive(false);
        this._reviveTimerBackGround.value = 0;
        this.RemoveTimer(this._reviveTimer);
    }
    /// <summary>
    /// Method for updating scores every frame
    /// </summary>
    private void UpdateScores(bool firstTime)
    {
        // The combined score is padded to exactly ten digits, one per label found under "Score";
        // for example 4213 becomes "0000004213". A total past ten digits would give a longer
        // string and index past the ten labels.
        var score = (ServiceLocator.Resolve<IUserManagementService>().Score + this.GameInfo.ScoreWhilePlaying).ToString("0000000000");

        for (var i = 0; i < score.Length; i++)
        {
            this._scores[i].text = score[i].ToString();

            // On the first pass the digits are only recorded, so the starting score does not
            // trigger highlights.
            if (firstTime)
            {
                this._scoresStr[i] = this._scores[i].text;
            }
            else
            {
                // A digit whose character changed since the last frame restarts its highlight from
                // zero, so only the digits that actually moved pulse; for example 0999 to 1000
                // restarts all four low digits.
                if (this._scoresStr[i] != this._scores[i].text)
                {
                    this._scoreTextHighLights[i].Time = TimeSpan.Zero;
                }
                this._scoresStr[i] = this._scores[i].text;
            }
        }

        if (!firstTime)
        {
            foreach (var scoreTextHighLight in this._scoreTextHighLights)
            {
                // A highlight runs while its elapsed time is within TextHighLightDuration; after
                // that the label is held at unit scale. Each highlight starts at the full duration
                // on initialize, so nothing pulses until a digit first changes.
                if (scoreTextHighLight.Time <= TimeSpan.FromSeconds(this.TextHighLightDuration))
                {
                    scoreTextHighLight.Time += TimeSpan.FromSeconds(Time.deltaTime);
                    var value = this.TextHighLightScale.Evaluate((float)scoreTextHighLight.Time.TotalSeconds);
                    scoreTextHighLight.Label.transform.localScale = new Vector3(value, value, value);
                }
                else
                {
                    scoreTextHighLight.Label.transform.localScale = new Vector3(1, 1, 1);
                }
            }
        }
    }
    /// <summary>
    /// Method for upadating boss health and labels on hUD
    /// </summary>
    private void UpdateBossHealth()
    {
        // Only the first living boss pawn is shown; with none the boss name and bar are hidden.
        var bossController = this.GameInfo.AiControllers
            .FirstOrDefault(controller => controller.Pawn != null && controller.Pawn.Cast<BasePawn>().CharacterInfo.Cast<AiCharacterInfo>().CharacterType == AiCharacterType.Boss);
        if (bossController != null)
        {
            this._bossName.gameObject.SetActive(true);
            this._bossHealthBarSlider.gameObject.SetActive(true);
            this._bossName.text = bossController.Pawn.Cast<BasePawn>().CharacterInfo.DisplayName;
            // A boss with zero or negative max health shows an empty bar instead of dividing by
            // zero.
            this._bossHealthBarSlider.value = bossController.Pawn.MaxHealth <= 0 ? 0 : bossController.Pawn.Health / bossController.Pawn.MaxHealth;
        }
        else
        {
            this._bossHealthBarSlider.gameObject.SetActive(false);
            this._bossName.gameObject.SetActive(false);
        }
    }
    /// <summary>
    /// Method for refreshing coin balance for actor
    /// </summary>
    private void RefreshCoin()
    {
        if (this._coinLabel != null)
        {
            // The coin label shows the stored balance plus coins collected in this level.
            var newVal = this._thugStoreService.Balance + this.GameInfo.CoinWhilePlaying;
            if (newVal != this._ballance)
            {
                this._ballance = newVal;
            }

            this._coinLabel.text = newVal.ToString();
        }
    }

    private void RefreshCombo()
    {
        var comboValue = this.PlayerController.Cast<BasePlayerController>().GetComboScoreMultiplier();
        // With no combo multiplier the number reads 1 in the X label's color; with one it reads
        // the value in the original color.
        if (!comboValue.HasValue)
        {
            // Reset meter to the X label color
            this._comboLable.color = this._comboXLable.color;
            this._comboLable.text = "1";
        }
        else
        {
            // Update meter color and text value
            this._comboLable.color = this._comboBaseColor;
            this._comboLable.text = comboValue.Value.ToString();
        }
    }

    /// <summary>
    /// Method for refreshing weapon situation
    /// </summary>
    private void RefreshWeapon()
    {
        if (this.PlayerController.Pawn.InventoryManager.ActiveInventory == null)
        {
            this._weaponCoolDown.gameObject.SetActive(false);
            return;
        }
        else
        {
            this._weaponCoolDown.gameObject.SetActive(true);
        }
        if (this.PlayerController.Pawn.InventoryManager.ActiveInventory.Cast<PlayerWeapon>().IsReady)
        {
            this._weaponCoolDown.alpha = 1;
            // The counter shows uses left as the level's use count minus uses already triggered.
            this._weaponCounter.text = (this.PlayerController.Pawn.InventoryManager.ActiveInventory.Cast<PlayerWeapon>().WeaponPurchasableLevelInfo.UseCount - this.PlayerController.Pawn.InventoryManager.ActiveInventory.Cast<PlayerWeapon>().TriggerUseCount).ToString();
        }
        else
        {
            this._weaponCoolDown.alpha = 1;
            this._weaponCounter.text = "0";
        }
        // The charge fill is only updated when the weapon has a positive cooldown, which also
        // avoids dividing by zero.
        if (this.PlayerController.Pawn.InventoryManager.ActiveInventory.Cast<PlayerWeapon>().WeaponPurchasableLevelInfo.CoolDown > 0)
        {
            this._weaponCoolDownCharge.fillAmount = 1 - (this.PlayerController.Pawn.InventoryManager.ActiveInventory.Cast<PlayerWeapon>().TriggerCoolDown / this.PlayerController.Pawn.InventoryManager.ActiveInventory.Cast<PlayerWeapon>().WeaponPurchasableLevelInfo.CoolDown);
        }
    }

    /// <summary>
    /// Method for setting the power button
    /// </summary>
    private void SetPowerActionEnabality(bool enabality)
    {
        // The cooldown overlay is shown exactly when the button is disabled.
        this._powerButton.isEnabled = enabality;
        this._powerCoolDownTexture.gameObject.SetActive(!enabality);
    }

    /// <summary>
    /// Method for reseting powerup life time
    /// </summary>
    public void PowerUpReset(PowerUp.IPowerUp powerUp)
    {
        this._spawnedPowerupMap[powerUp.GetType()].transform.FindComponentRecursive<ThugPowerUp>().ResetLifeTime();
    }

    /// <summary>
    /// Method for show powerup on game called when game powerup started on character
    /// </summary>
    public void PowerUpStarted(PowerUp.IPowerUp powerUp)
    {
        var grid = GameObject.Find("UI").transform.FindChildRecursive("PowerUpIconDisplayGrid").GetComponent<UIGrid>();
        var powerUpIconPrefab = ServiceLocator.Resolve<IAssetBundleManager>().ResolveObject<GameObject>(@"ui_items", "PowerUpIconDisplayPrefab");
        var powerUpIcon = NGUITools.AddChild(grid.gameObject, powerUpIconPrefab);
        DestroyObject(powerUpIconPrefab);

        var powerUpObjectPrefab = ServiceLocator.Resolve<IAssetBundleManager>().ResolveObject<GameObject>(powerUp.PowerUpInfo.Prefab);
        var powerUpCoolDown = powerUpIcon.transform.FindChildRecursive("PowerUpCoolDown").gameObject;
        var powerUpObject = NGUITools.AddChild(powerUpIcon, powerUpObjectPrefab);
        var thugPowerUp = powerUpObject.GetComponent<ThugPowerUp>();
        // The icon's power-up object is given the configured fixed duration.
        thugPowerUp.UseFixDuration = true;
        thugPowerUp.FixDuration = powerUp.PowerUpInfo.Duration;
        // The icon is stored by the power-up's runtime type, so only one icon per type is tracked;
        // finishing or resetting a power-up looks it up by that same type and needs it to be
        // present.
        this._spawnedPowerupMap[powerUp.GetType()] = powerUpIcon;

        // The object is a child of an NGUI widget, where local units are pixels, so it is scaled
        // up to be visible as an icon.
        powerUpObject.transform.localScale = new Vector3(80, 80, 80);
        DestroyObject(powerUpObjectPrefab);

        var label = powerUpIcon.transform.FindChildRecursive("Label").gameObject.GetComponent<UILabel>();
        label.text = powerUp.PowerUpInfo.DisplayName;
        // The grid is told to lay its children out again after an icon is added or removed.
        grid.repositionNow = true;
    }

    public void PowerUpFinished(Type powerUpType, PowerUpInfo powerUpInfo)
    {
        DestroyObject(this._spawnedPowerupMap[powerUpType]);
        this._spawnedPowerupMap.Remove(powerUpType);

        var grid = GameObject.Find("UI").transform.FindChildRecursive("PowerUpIconDisplayGrid").GetComponent<UIGrid>();
        grid.repositionNow = true;
    }

    /// <summary>
    /// Method for refreshing Powerup bars state
    /// </summary>
    private void RefreshPowerUps()
    {
        foreach (var pair in this._spawnedPowerupMap)
        {
            var timeoutInfo = this.GameInfo.PlayerController.Pawn.Cast<PlayerPawn>().GetPowerupTimeoutInfo(pair.Key);
            if (timeoutInfo == null)
            {
                continue;
            }
            // The fill is the share of the power-up's duration still remaining; for example 3
            // seconds into a 10 second power-up gives 0.7. Power-ups with no timeout info keep
            // their current fill.
            var fraction = (float)((timeoutInfo.Duration - timeoutInfo.Position).TotalSeconds) / (float)(timeoutInfo.Duration.TotalSeconds);
            var cooldown = pair.Value.transform.FindChildRecursive("PowerUpCoolDown").GetComponent<UITexture>();
            cooldown.fillAmount = fraction;
        }

        if (this.PowerUp == null)
        {
            this.PowerUpShader.gameObject.SetActive(false);
            return;
        }

        this.PowerUpShader.gameObject.SetActive(true);
        this.PowerUpShader.color = this.PowerUp.ColorTint;
    }
    private void UpdateTimeCounter()
    {
        this._timeCounterLabel.text = ((int)this.GameInfo.Timer).ToString();

        // The timer is truncated to whole seconds before both the text and the thresholds, so 5.9
        // seconds shows 5 and uses the alarm color; 6 to 10 use the warning color.
        if ((int)this.GameInfo.Timer <= 5)
        {
            this._timeCounterLabel.color = this.TimerCounterAlarmColor;
        }
        else if ((int)this.GameInfo.Timer <= 10)
        {
            this._timeCounterLabel.color = this.TimerCounterWarningColor;

        }
        else
        {
            this._timeCounterLabel.color = this._timerCounterBaseColor;
        }
    }


    private void Start()
    {
        this.BeginPlay();

    }

    private void Update()
    {
        this.InternalTick();

    }

    private void OnDestroy()
    {
        this.EndPlay();
    }

    private void OnRequestExit(object sender, EventArgs eventArgs)
    {
        // An exit request only resumes the game if it is paused; otherwise it is ignored.
        if (!Actor.Paused)
        {
            return;
        }

        this.OnResumeClicked();
    }

    private class ScoreTextHighLight
    {
        public TimeSpan Time { get; set; }

        public UILabel Label { get; set; }
    }
}
