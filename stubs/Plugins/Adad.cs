// Stand-in for the Adad ad SDK's C# side: the interstitial listener proxy (Java calls its methods by name).
// The Java side is reached through AndroidJava* of the engine stand-in, which serves no ads.
using UnityEngine;

public class InterstitialAdListener : AndroidJavaProxy
{
    public InterstitialAdListener() : base("ir.adad.client.InterstitialAdListener") { }

    void onAdLoaded() => Debug.Log("Interstitial ad loaded");
    void onAdFailedToLoad() => Debug.Log("Interstitial ad failed to load");
    void onMessageReceive(string message) => Debug.Log("Interstitial message: " + message);
    void onRemoveAdsRequested() => Debug.Log("Interstitial, remove ads requested");
}
