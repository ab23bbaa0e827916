/*
 * Schedules an Android local notification through a Java plugin class. CancelAll is called first,
 * then sendNotification with the delay truncated to whole seconds, so a 90.9 second delay becomes
 * 90.
 */
using System;
using UnityEngine;

[Service(AutoLoad = true)]
public class LocalNotificationService : MonoBehaviour, ILocalNotificationService
{
    public void Notify(string notifyName, string title, string label, TimeSpan duration)
    {
        using (AndroidJavaObject notifier = new AndroidJavaObject("com.zeljkosassets.notifications.Notifier"))
        {
            notifier.CallStatic("CancelAll");
            notifier.CallStatic("sendNotification", notifyName, title, label, (int)duration.TotalSeconds);
        }
    }
}
