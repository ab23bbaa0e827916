/*
 * Registers the game's implementation type for each service interface with ServiceLocator, then
 * calls FinalizeServices. FinalizeServices creates the services marked for auto-load; the others
 * are created on their first Resolve.
 */
using Audio;
using UserManagement;
using UserProfile;

public static class ServiceInitializer
{
    /// <summary>
    /// Makes repeat calls no-ops, so FinalizeServices runs only once.
    /// </summary>
    private static bool _initialized;

    public static void Initialize()
    {
        if (_initialized)
            return;
        _initialized = true;

        // Register only records the interface-to-type mapping and overwrites any earlier one.
        // Order here does not matter, because dependencies are looked up when a service is
        // resolved.
        ServiceLocator.Register<IAssetBundleManager, AssetBundleManager>();
        ServiceLocator.Register<IUserManagementService, UserManagementService>();
        ServiceLocator.Register<IThugStoreService, ThugStoreService>();
        ServiceLocator.Register<IStorageService, StorageService>();
        ServiceLocator.Register<IConnectionService, ConnectionService>();
        ServiceLocator.Register<IUiHelperService, UiHelperService>();
        ServiceLocator.Register<ISettingService, SettingService>();
        ServiceLocator.Register<ILeaderBoardService, LeaderBoardService>();
        ServiceLocator.Register<IUserProfileService, UserProfileService>();
        ServiceLocator.Register<IAudioService, AudioService>();
        ServiceLocator.Register<ITimeOutService, TimeOutService>();
        ServiceLocator.Register<ISceneLoader, SceneLoader>();
        ServiceLocator.Register<IStatService, StatService>();
        ServiceLocator.Register<IAchievementUiService, AchievementUiService>();
        ServiceLocator.Register<IAdvertisementService, AdvertisementService>();
        ServiceLocator.Register<IAnalyticsService, AnalyticsService>();
        ServiceLocator.Register<ILevelManagementService, LevelManagementService>();
        ServiceLocator.Register<IRewardService, RewardService>();
        ServiceLocator.Register<ISkinnerBoxService, SkinnerBoxService>();
        ServiceLocator.Register<ILocalNotificationService, LocalNotificationService>();

        // Must come after every Register. Auto-load services resolve their Dependent fields at
        // this point and would fail on any interface not yet registered.
        ServiceLocator.FinalizeServices();
    }
}
