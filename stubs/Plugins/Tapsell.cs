// Stand-in for the Tapsell rewarded-video SDK (DeveloperInterface). No ad network: every request is answered
// "connected, no video available, award 0", so no award is granted. Only a test's own call to
// PlayNextVideoForTest makes the single next video play to its end with the minimum award asked for. Calls are logged.
using System;
using UnityEngine;

public class DeveloperInterface
{
    public const int VideoPlay_TYPE_SKIPPABLE = 1;
    public const int VideoPlay_TYPE_NON_SKIPPABLE = 2;
    static DeveloperInterface _instance;
    static bool _playNext;

    public static DeveloperInterface getInstance() => _instance ??= new DeveloperInterface();

    public void init(string key) => Debug.Log("Tapsell init " + key);

    public void showNewVideo(int minimumAward, int playType, Action<bool, bool, int> onResult)
    {
        Debug.Log($"Tapsell showNewVideo {minimumAward} {playType}");
        var play = _playNext;
        _playNext = false;
        onResult?.Invoke(true, play, play ? minimumAward : 0);
    }

    public void notifyCtaAvailability(string message) => Debug.Log("Tapsell notifyCtaAvailability " + message);
    public void notifyVideo(string message) => Debug.Log("Tapsell notifyVideo " + message);

    public static void PlayNextVideoForTest() => _playNext = true;
}
