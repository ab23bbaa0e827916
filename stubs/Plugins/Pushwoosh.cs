// Stand-in for the Pushwoosh push SDK. There is no push service: registration is logged and answered with
// OnFailedToRegisteredForPushNotifications. A push arrives only when a caller standing in for the push service
// hands its payload to Deliver.
using System;
using UnityEngine;

public class Pushwoosh
{
    public static string ApplicationCode, GcmProjectNumber;
    static Pushwoosh _instance;
    public static Pushwoosh Instance => _instance ??= new Pushwoosh();

    public event Action<string> OnRegisteredForPushNotifications;
    public event Action<string> OnFailedToRegisteredForPushNotifications;
    public event Action<string> OnPushNotificationsReceived;

    public void SetBadgeNumber(int number) => Debug.Log("Pushwoosh badge " + number);

    public void RegisterForPushNotifications()
    {
        Debug.Log("Pushwoosh register");
        OnFailedToRegisteredForPushNotifications?.Invoke("push service not available");
    }

    public void Deliver(string payload)
    {
        Debug.Log("Pushwoosh push " + payload);
        OnPushNotificationsReceived?.Invoke(payload);
    }
}
