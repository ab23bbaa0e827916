/*
 * Connects a Unity scene to an Android ad plugin through Unity's Java bridge. On Start it gets the
 * current Unity activity, fetches the plugin singleton, initializes it once and then requests a
 * banner. Every later call goes through the static adadUnityObject, so it needs Initinalize to
 * have run first.
 */
using System;
using UnityEngine;

public class AdadPlugin : MonoBehaviour
{
	public static AndroidJavaObject activity = null;
	public static AndroidJavaClass pluginClass = null;
	/// <summary>
	/// Static, so one initialization is shared by all instances of this component.
	/// </summary>
	public static bool adadInitialized = false;
	public static AndroidJavaObject adadUnityObject = null;



	void Awake()
	{
		
		Debug.Log ("awake");
	}

	// Use this for initialization
	void Start()
	{

		Debug.Log ("start");

		Initinalize ();

		// Must come after Initinalize, which sets adadUnityObject and activity.
		CreateBannerAds (new AdListener());


	}

	public void Initinalize()
	{

		/**
	     * Initialize Sdk
	     */
		if (!adadInitialized)
		{
			AndroidJavaClass unityModule = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
			activity = unityModule.GetStatic<AndroidJavaObject>("currentActivity");
			pluginClass = new AndroidJavaClass("ir.adad.client.AdadUnityPlugin");
			if (pluginClass != null)
			{
				adadUnityObject = pluginClass.CallStatic<AndroidJavaObject>("getInstance");
				adadUnityObject.Call("initializeAdad", new object[] { activity });
				adadInitialized = true;
			}
		}
	}

    

	public void CreateBannerAds(AdListener listener)
	{
		System.Random rnd = new System.Random ();
		// The banner is placed at center-bottom, and the last two arguments are each random values
		// from 0 to 499.
		adadUnityObject.Call("createBannerAds", new object[] {activity, "center", "bottom",listener,0,0,rnd.Next(500),rnd.Next(500)});
        
	}

	public void ChangePosition(){
		System.Random rnd = new System.Random ();
		adadUnityObject.Call("changePosition", new object[] {"center","bottom",0,0,rnd.Next(500),rnd.Next(500)});
	}

	public void DisableBannerAds()
	{
		adadUnityObject.Call("disableBannerAds");
	}

	public void EnableBannerAds()
	{
		adadUnityObject.Call("enableBannerAds");
	}

	public void PrepareInterstitial()
	{
		adadUnityObject.Call("prepareInterstitial", new object[] { new InterstitialAdListener() });
	}

	public void ShowInterstitial()
	{
		adadUnityObject.Call("showInterstitial", new object[] { activity });
	}
}
