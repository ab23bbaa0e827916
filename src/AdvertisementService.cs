/*
 * Shows rewarded videos and a banner ad wall through Android native plugins. It also decides
 * whether a startup video should play and pays that video's reward. Native handles live in static
 * fields that Initialize sets once, and every video and wall call runs Initialize first.
 * Initialize also builds a default wall, so later enable, disable and reposition calls have a
 * banner to act on. Video and startup decisions wait on server settings and report outcomes
 * through promises and analytics calls.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;

public class AdvertisementService : MonoBehaviour, IAdvertisementService
{
    /// <summary>
    /// Once true it stays true for this instance. The native wall state is static and shared, so
    /// another instance can still change it.
    /// </summary>
    private bool _wallAllTimeInActive;
    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {


    }

    private static bool _isInitialized = false;
    private static AndroidJavaObject _activity;
    private static AndroidJavaClass _pluginClass;
    private static AndroidJavaObject _adadUnityObject;
    private static AdListener _adListener;
    /// <summary>
    /// The flag is static, so the body runs at most once per process. It takes the current Unity
    /// activity, gets the plugin singleton and initializes it with the activity. It then creates a
    /// wall from the default info: centered, at the bottom, with zero margins.
    /// </summary>
    private static void Initialize()
    {
        if (_isInitialized)
            return;
        _isInitialized = true;
        AndroidJavaClass player = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        _activity = player.GetStatic<AndroidJavaObject>("currentActivity");
        _pluginClass = new AndroidJavaClass("ir.adad.client.AdadUnityPlugin");
        if (_pluginClass != null)
        {
            _adadUnityObject = _pluginClass.CallStatic<AndroidJavaObject>("getInstance");
            _adadUnityObject.Call("initializeAdad", _activity);
            CreateAddWall(new WallAdvertisementInfo());
        }

        DeveloperInterface.getInstance().init("YOUR_TAPSELL_KEY");
    }

    public Task.Promise ShowVideo(VideoZone videoZone)
    {
        Initialize();
        // The deferred is settled only inside the ad callback, which runs after the server
        // settings resolve.
        var promise = new Task.Deferred();
        ServiceLocator.Resolve<ISettingService>().ResolveServerSettings().Then(setting =>
        {
            ServiceLocator.Resolve<IAnalyticsService>().VideoSeenRequested();
            DeveloperInterface.getInstance().showNewVideo(
                setting.TapsellConfig.MinimumAward,
                setting.TapsellConfig.IsSkipable ? DeveloperInterface.VideoPlay_TYPE_SKIPPABLE : DeveloperInterface.VideoPlay_TYPE_NON_SKIPPABLE,
                (connected, isAvailable, award) =>
                {
                    // A view counts only if all three conditions hold. An award of 0 rejects even
                    // when the video played.
                    if (connected && isAvailable && award > 0)
                    {
                        ServiceLocator.Resolve<IAnalyticsService>().VideoResult(VideoSeenResult.Seen);
                        promise.Resolve();
                    }
                    else
                    {
                        // Only the first failing check is reported. For example, connected true,
                        // available false and award 5 records NotAvailable, not NoAward.
                        if (!connected)
                        {
                            ServiceLocator.Resolve<IAnalyticsService>().VideoResult(VideoSeenResult.NotConnected);
                        }
                        else if (!isAvailable)
                        {
                            ServiceLocator.Resolve<IAnalyticsService>().VideoResult(VideoSeenResult.NotAvailable);
                        }
                        else if (award <= 0)
                        {
                            ServiceLocator.Resolve<IAnalyticsService>().VideoResult(VideoSeenResult.NoAward);
                        }
                        promise.Reject();
                    }
                });
        });
        return promise.Promise();
    }

    public void ShowWall()
    {
        // The flag is checked before Initialize, so a disabled wall never triggers native setup
        // from this call or from the two wall calls below.
        if (_wallAllTimeInActive)
            return;
        Initialize();
        EnableAddadWall();
    }

    public void HideWall()
    {
        if (_wallAllTimeInActive)
            return;
        Initialize();
        DisableAddadWall();
    }

    public void ChangeWallPosition(WallAdvertisementInfo advertisementInfo)
    {
        if (_wallAllTimeInActive)
            return;
        Initialize();
        ChangeAddWallPosition(advertisementInfo);
    }

    public void WallAllTimeInActive()
    {
        _wallAllTimeInActive = true;
    }

    /// <summary>
    /// Resolves true when the startup video is enabled and either no id is stored or the stored id
    /// is lower than the server's id. Stored 3 with server 4 gives true; stored 4 gives false.
    /// Rejects if the settings fail to resolve.
    /// </summary>
    public Task.ComplitionPromise<bool> IsShowAlneNixAdvertisementOnStartupCapable()
    {
        var result = new Task.ComplitionDeferred<bool>();
        ServiceLocator.Resolve<ISettingService>().ResolveServerSettings().Then(setting =>
        {
            var profileService = ServiceLocator.Resolve<UserProfile.IUserProfileService>();
            var lastPlayedVideoId = profileService.GetLastAlneNixAdvertisemntVideoId();
            if (setting.ShowAlneNixVideoOnStartup && (!lastPlayedVideoId.HasValue || lastPlayedVideoId.Value < setting.AlneNixVideoAdvertisementId))
            {
                result.Resolve(true);
            }
            else
            {
                result.Resolve(false);
            }
        },
        () => { result.Reject(); });
        return result.Promise();
    }

    public void ShowAlneNixVideoAdvertisement()
    {
        ServiceLocator.Resolve<ISettingService>().ResolveServerSettings().Then(setting =>
        {
            var profileService = ServiceLocator.Resolve<UserProfile.IUserProfileService>();
            // The id is stored before the scene loads, so from now on the startup check answers
            // false for this id, whether or not the video finishes.
            profileService.SetLastAlneNixAdvertisementVideoId(setting.AlneNixVideoAdvertisementId);
            ServiceLocator.Resolve<ISceneLoader>().LoadScene(SceneLoader.AlneNixVideoScene);
        });
    }

    public void OnAlneNixVideoFinished(bool succeded)
    {
        if (succeded)
        {
            ServiceLocator.Resolve<ISettingService>().ResolveServerSettings().Then(setting =>
                {
                    var profileService = ServiceLocator.Resolve<UserProfile.IUserProfileService>();
                    // Adds no score and the configured award, converted to int, as coins. A failed
                    // video pays nothing.
                    profileService.AddScoreAndCoin(0, (int)setting.AlneNixVideoAdvertisementAward);
                });
        }
    }

    private static void EnableAddadWall()
    {
        _adadUnityObject.Call("enableBannerAds");
    }

    private static void DisableAddadWall()
    {
        _adadUnityObject.Call("disableBannerAds");
    }

    /// <summary>
    /// The listener is kept in a static field so that repositioning can hand the same proxy back to
    /// the plugin. Arguments go in the order activity, horizontal, vertical, listener, then the
    /// left, top, right and bottom margins.
    /// </summary>
    private static void CreateAddWall(WallAdvertisementInfo advertisementInfo)
    {
        _adListener = new AdListener();
        _adadUnityObject.Call("createBannerAds", _activity, advertisementInfo.HorizantalAlignment.ToJavaString(),
                              advertisementInfo.VerticalAlignment.ToJavaString(), _adListener,
                              advertisementInfo.Margin.Left, advertisementInfo.Margin.Top,
                              advertisementInfo.Margin.Right, advertisementInfo.Margin.Bottom);
    }

    /// <summary>
    /// Calls the same create method with new alignment and margins and the listener from the first
    /// creation. It relies on Initialize having run, because the static plugin object is null until
    /// then.
    /// </summary>
    private static void ChangeAddWallPosition(WallAdvertisementInfo advertisementInfo)
    {
        _adadUnityObject.Call("createBannerAds", _activity, advertisementInfo.HorizantalAlignment.ToJavaString(),
                              advertisementInfo.VerticalAlignment.ToJavaString(), _adListener,
                              advertisementInfo.Margin.Left, advertisementInfo.Margin.Top,
                              advertisementInfo.Margin.Right, advertisementInfo.Margin.Bottom);
    }
}

/// <summary>
/// Receives the plugin's callbacks through a Java interface proxy. Unity dispatches each Java call
/// to the method with the same name, and each method here only writes a log line.
/// </summary>
public class AdListener : AndroidJavaProxy
{

    public AdListener()
        : base("ir.adad.client.AdListener")
    {

    }

    void onAdLoaded()
    {
        Debug.Log("Banner ad loaded");
    }

    void onAdFailedToLoad()
    {
        Debug.Log("Banner ad failed to load");
    }

    void onMessageReceive(string message)
    {
        Debug.Log("Message recived: " + message);
    }

    void onRemoveAdsRequested()
    {
        Debug.Log("Banner Ad, remove ads requested");
    }
}

[Serializable]
public class WallAdvertisementInfo
{
    public WallAdverisementHorizantalAlignment HorizantalAlignment;
    public WallAdvertisementVerticalAlignment VerticalAlignment;
    public Margin Margin;

    /// <summary>
    /// These defaults are the wall that Initialize creates before any position is set.
    /// </summary>
    public WallAdvertisementInfo()
    {
        HorizantalAlignment = WallAdverisementHorizantalAlignment.Center;
        VerticalAlignment = WallAdvertisementVerticalAlignment.Bottom;
        Margin = new Margin();
    }
}
