// Stand-in for the Tapsell rewarded-video SDK (DeveloperInterface). No ad network: every request is answered
// "connected, no video available, award 0", so no award is ever granted. Calls are recorded.
using System;
using System.Collections.Generic;

public class DeveloperInterface
{
    public const int VideoPlay_TYPE_SKIPPABLE = 1;
    public const int VideoPlay_TYPE_NON_SKIPPABLE = 2;
    static DeveloperInterface _instance;
    public readonly List<string> Calls = new List<string>();
    public string Key { get; private set; }

    public static DeveloperInterface getInstance() => _instance ??= new DeveloperInterface();

    public void init(string key) { Key = key; Calls.Add("init " + key); }

    public void showNewVideo(int minimumAward, int playType, Action<bool, bool, int> onResult)
    {
        Calls.Add($"showNewVideo {minimumAward} {playType}");
        onResult?.Invoke(true, false, 0);
    }

    public void notifyCtaAvailability(string message) => Calls.Add("notifyCtaAvailability " + message);
    public void notifyVideo(string message) => Calls.Add("notifyVideo " + message);
}
