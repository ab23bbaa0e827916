// Stand-in for the Tapsell rewarded-video SDK (DeveloperInterface). No ad network: every request is answered
// "connected, no video available, award 0", so no award is ever granted. Calls are logged.
using System;
using UnityEngine;

public class DeveloperInterface
{
    public const int VideoPlay_TYPE_SKIPPABLE = 1;
    public const int VideoPlay_TYPE_NON_SKIPPABLE = 2;
    static DeveloperInterface _instance;

    public static DeveloperInterface getInstance() => _instance ??= new DeveloperInterface();

    public void init(string key) => Debug.Log("Tapsell init " + key);

    public void showNewVideo(int minimumAward, int playType, Action<bool, bool, int> onResult)
    {
        Debug.Log($"Tapsell showNewVideo {minimumAward} {playType}");
        onResult?.Invoke(true, false, 0);
    }

    public void notifyCtaAvailability(string message) => Debug.Log("Tapsell notifyCtaAvailability " + message);
    public void notifyVideo(string message) => Debug.Log("Tapsell notifyVideo " + message);
}
