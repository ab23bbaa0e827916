/*
 * Keeps a volume per audio category and the vibration setting, and resolves server settings and
 * versions.
 */
using System;
using Audio;

public interface ISettingService
{
    void SetVolume(AudioCategory audioCategory, float volume);
    float GetVolume(AudioCategory audioCategory);
    void SetVibrationValue(bool vibrationValue);
    bool GetVibrationValue();
    void DoVibration();
    /// <summary>
    /// Server settings arrive through a promise.
    /// </summary>
    Task.ComplitionPromise<ServerSetting> ResolveServerSettings();
    Version GetServerCorrespondingVersionToClient();
    int GetBundleVersionCode();
}
