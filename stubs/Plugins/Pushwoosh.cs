// Stand-in for the Pushwoosh push SDK. There is no push service: registration is recorded and answered with
// OnFailedToRegisteredForPushNotifications, and no push is ever received.
using System;

public class Pushwoosh
{
    public static string ApplicationCode, GcmProjectNumber;
    static Pushwoosh _instance;
    public static Pushwoosh Instance => _instance ??= new Pushwoosh();

    public event Action<string> OnRegisteredForPushNotifications;
    public event Action<string> OnFailedToRegisteredForPushNotifications;
    public event Action<string> OnPushNotificationsReceived;

    public int BadgeNumber { get; private set; }
    public int RegistrationRequests { get; private set; }

    public void SetBadgeNumber(int number) => BadgeNumber = number;

    public void RegisterForPushNotifications()
    {
        RegistrationRequests++;
        OnFailedToRegisteredForPushNotifications?.Invoke("push service not available");
    }
}
