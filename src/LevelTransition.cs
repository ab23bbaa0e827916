/*
 * Bootstraps the app from the loading scene. Services are initialized, system settings applied,
 * and the logo and progress bar are sized from the UI root. Assets then load, with progress shown
 * through the label, the bar and the logo fill. After a short timeout, a first start goes straight
 * into the first configured level, and any other start opens the main menu.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using Info;
using UnityEngine;

public class LevelTransition : MonoBehaviour
{
	private void Start()
	{
		// Runs before every ServiceLocator lookup that follows.
		ServiceInitializer.Initialize();
	    
	    IntializeSystem();
		
		var loaderLabel = GameObject.Find("ProgressLabel").GetComponent<UILabel>();
		var loaderProgressBar = GameObject.Find("LoaderBackground").GetComponent<UIProgressBar>();
		var logo = GameObject.Find("Logo").GetComponent<UITexture>();
		var logoBack = GameObject.Find("Logo_Back").GetComponent<UITexture>();
		logoBack.alpha = 0.3f;
		var logoTex = (Texture2D)logo.mainTexture;
		
		// The logo is fitted into a box one fifth the size of the UI root.
		var screenWidth = GameObject.Find("UI Root").GetComponent<UIPanel>().width * 0.2f;
		var screenHeight = GameObject.Find("UI Root").GetComponent<UIPanel>().height * 0.2f;
		
		logo.transform.position = Vector3.zero;
		logoBack.transform.position = Vector3.zero;
		float textureWidth = logoTex.width;
		float textureHeight = logoTex.height;

		// Fits the logo inside the box while keeping the texture's aspect ratio. For example, a
		// 200x100 box and a 512x512 texture give ratio 2 against 1, so the else branch sets the
		// height to 100 and the width to 100.
		if (screenWidth / screenHeight < textureWidth / textureHeight)
		{
			logo.width = (int)screenWidth;
			logo.height = (int)(screenWidth * textureHeight / textureWidth);
		}
		else
		{
			logo.height = (int)screenHeight;
			logo.width = (int)(screenHeight * textureWidth / textureHeight);
		}

		logoBack.width = logo.width;
		logoBack.height = logo.height;

		// Places the bar at the logo's bottom edge, as wide as the logo and 1% of the box height
		// tall.
		loaderProgressBar.transform.localPosition = new Vector3(0, -logo.height / 2f);
		loaderProgressBar.backgroundWidget.width = logo.width;
		loaderProgressBar.backgroundWidget.height = (int)(screenHeight * 0.010);

		ServiceLocator.Resolve<IAssetBundleManager>().LoadAllAssets(delegate (float f)
		{
			// f runs as a fraction, so 0.37 shows as the label 37.
			loaderLabel.text = ((int)(f * 100)).ToString();
			loaderProgressBar.value = f;
			logo.fillAmount = f;
		}).Then(delegate
		{
			ServiceLocator.Resolve<ITimeOutService>().TimeOut(TimeSpan.FromSeconds(.1f)).Then(delegate
			{
				var profileService = ServiceLocator.Resolve<UserProfile.IUserProfileService>();

				// A first start skips the menu: it sets the first configured level in
				// LevelStartupInfo and then loads TestLevel.
				if (profileService.IsFirstApplicationStart(true))
				{
					LevelStartupInfo.Instance.LevelData.GameLevelId = InfoResolver.ThugInfo.GameLevelConfig.GameLevelCategories.SelectMany(category => category.GameLevelInfos).First().Id;
					ServiceLocator.Resolve<ISceneLoader>().LoadScene("TestLevel");
					return;
				}

				ServiceLocator.Resolve<ISceneLoader>().LoadScene("MainMenuScene");
			});
		});
	}
    
    private void IntializeSystem()
    {
        // Caps the frame rate at 30 and keeps the screen from sleeping.
        Application.targetFrameRate = 30;
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        
        // Creates a home-screen shortcut through an Android Java class on first start. Any
        // exception is logged, so startup continues.
        try
        {
            if (ServiceLocator.Resolve<UserProfile.IUserProfileService>().IsFirstApplicationStart(false))
            {
                AndroidJavaClass unity = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                AndroidJavaObject activity = unity.GetStatic<AndroidJavaObject>("currentActivity");
        
                AndroidJavaClass shotcutCreator = (new AndroidJavaClass("com.alnenix.thug.ShortcutUtil"));
                shotcutCreator.CallStatic("createShortcut", new object[] {activity, "لوتی ها"});
            }
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    [DllImport("native")]
    private static extern byte Change(byte data);
}
