/*
 * Reads and writes local preferences through the storage service and applies volume changes to the
 * audio service. Server settings are fetched once and cached. ResolveServerSettings gives each
 * caller its own promise. The first caller starts the request and callers during it queue behind
 * it. All queued promises get the parsed settings, or defaults when the request fails. The service
 * also records which announcement ids were shown.
 */
#region using
using System;
using Audio;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Task;

#endregion

public class SettingService : MonoBehaviour, ISettingService
{
    #region Fields

    [Dependent]
    private IStorageService _storageService;
    [Dependent]
    private IAudioService _audioService;

    private readonly List<ComplitionDeferred<ServerSetting>> _suspendeDeferreds = new List<ComplitionDeferred<ServerSetting>>();

    private ServerSetting _serverSetting;

    #endregion Fields

    #region Constructors

    public SettingService()
    {
    }

    #endregion Constructors

    #region Private Methods

    /// <summary>
    /// Stores a default record when none exists, then reads again, so callers get a stored instance
    /// to change and write back.
    /// </summary>
    private SettingInfo ResolveSettingInfo()
    {
        var settingInfo = this._storageService.ResolveData<SettingInfo>();
        if (settingInfo == null)
            _storageService.UpdateData(new SettingInfo());

        return _storageService.ResolveData<SettingInfo>();
    }

    #endregion Private Methods

    #region Others

    public void SetVolume(AudioCategory audioCategory, float volume)
    {
        var settingInfo = ResolveSettingInfo();
        // Assigning through the indexer adds a missing category. GetVolume on a missing category
        // throws KeyNotFoundException.
        settingInfo.Volumes[audioCategory] = volume;
        _storageService.UpdateData(settingInfo);
        // Saved first, then applied to the live audio.
        _audioService.UpdateVolume(audioCategory, volume);
    }

    public float GetVolume(AudioCategory audioCategory)
    {
        return ResolveSettingInfo().Volumes[audioCategory];
    }



    public void SetGamma(float gamma)
    {
        var settingInfo = ResolveSettingInfo();
        settingInfo.Gamma = gamma;
        _storageService.UpdateData(settingInfo);
    }

    public float GetGamma()
    {
        return ResolveSettingInfo().Gamma;
    }

    public void SetVibrationValue(bool vibrationValue)
    {
        var settingInfo = ResolveSettingInfo();
        settingInfo.VibrationValue = vibrationValue;
        _storageService.UpdateData(settingInfo);
    }

    public bool GetVibrationValue()
    {
        return ResolveSettingInfo().VibrationValue;
    }

    public void DoVibration()
    {
        Handheld.Vibrate();
    }

    public ComplitionPromise<ServerSetting> ResolveServerSettings()
    {
        var complitionDeferred = new ComplitionDeferred<ServerSetting>();
        // Once cached, every call resolves at once with the same instance.
        if (_serverSetting != null)
        {
            complitionDeferred.Resolve(_serverSetting);
            return complitionDeferred.Promise();
        }


        // A non-empty waiting list means a request is in flight, so this caller joins it instead
        // of sending another.
        if (_suspendeDeferreds.Count > 0)
        {
            _suspendeDeferreds.Add(complitionDeferred);
            return complitionDeferred.Promise();
        }

          
        _suspendeDeferreds.Add(complitionDeferred);

        ServiceLocator.Resolve<IConnectionService>()
            .Get<ServerSettingInfoes>(new MethodData { PersistType = PersistType.Save, ServiceAddress = "params/settings", ContainLoginInfo = false }, new Dictionary<string, object>())
                .Then(serverSettingInfoes =>
                {
                    // The list is copied and cleared before resolving. A callback that calls
                    // ResolveServerSettings again then sees the cached value and no old waiters.
                    var complitionDeferreds = _suspendeDeferreds.ToList();
                    _suspendeDeferreds.Clear();
                    _serverSetting = ServerSetting.FromSerSettingInfoes(serverSettingInfoes);
                    complitionDeferreds.ForEach(waiter => waiter.Resolve(_serverSetting));
                }, o =>
                {
                    var complitionDeferreds = this._suspendeDeferreds.ToList();
                    this._suspendeDeferreds.Clear();
                    // Failure resolves with defaults rather than rejecting and caches nothing, so
                    // the next call sends the request again.
                    complitionDeferreds.ForEach(waiter => waiter.Resolve(new ServerSetting()));
                });


        return complitionDeferred.Promise();
    }

    /// <summary>
    /// Fixed client version, used as ServerSetting's default Version.
    /// </summary>
    public Version GetServerCorrespondingVersionToClient()
    {
        return new Version(1, 6, 0);
    }
    public int GetBundleVersionCode()
    {
        return 7;
    }

    /// <summary>
    /// Adds the id at most once, then saves. ServerSetting parsing reads this record to mark an
    /// announcement as shown.
    /// </summary>
    public void UpdateAnnounceShown(int id)
    {
        var storageService = ServiceLocator.Resolve<IStorageService>();
        var announceShown = storageService.ResolveData<AnnounceShown>();
        if (announceShown == null)
            announceShown = new AnnounceShown();
        if (!announceShown.Ids.Contains(id))
            announceShown.Ids.Add(id);
        storageService.UpdateData(announceShown);
    }

    #endregion
}
