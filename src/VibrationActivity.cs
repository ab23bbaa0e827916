/*
 * Holds static Android Java handles: a vibration activity class, Unity's player class and its
 * current activity.
 */
using UnityEngine;

public static class VibrationActivity
{
    public static AndroidJavaClass activityClass = new AndroidJavaClass("com.izaron.androideffects.vibration.MyMainActivity");

    public static AndroidJavaClass unityActivityClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
    /// <summary>
    /// Relies on unityActivityClass already existing, which holds because static field initializers
    /// run in textual order.
    /// </summary>
    public static AndroidJavaObject activityObj = unityActivityClass.GetStatic<AndroidJavaObject>("currentActivity");
}
