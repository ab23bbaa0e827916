// Stand-in for the Adad ad SDK's C# side: the interstitial listener proxy handed to its Java side, which is reached
// through AndroidJava* of the engine stand-in and serves no ads, so nothing ever calls the listener.
using UnityEngine;

public class InterstitialAdListener : AndroidJavaProxy
{
    public InterstitialAdListener() : base("ir.adad.client.InterstitialAdListener") { }
}
