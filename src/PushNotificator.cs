/*
 * Sets up Pushwoosh on Start: it configures the codes, clears the badge, and subscribes the
 * callbacks before registering, so no registration result arrives without a handler. Each received
 * payload is parsed as JSON into LastNotificationInfo and replaces the previous one.
 */
using UnityEngine;

public class PushNotificator : MonoBehaviour
{
    public NotificationInfo LastNotificationInfo;

    void Start()
    {
        Pushwoosh.ApplicationCode = "YOUR_PUSHWOOSH_APP_CODE";

        Pushwoosh.GcmProjectNumber = "YOUR_GCM_PROJECT_NUMBER";


        Pushwoosh.Instance.SetBadgeNumber(0);

        Pushwoosh.Instance.OnRegisteredForPushNotifications += OnRegisteredForPushNotifications;
        Pushwoosh.Instance.OnFailedToRegisteredForPushNotifications += OnFailedToRegisteredForPushNotifications;
        Pushwoosh.Instance.OnPushNotificationsReceived += OnPushNotificationsReceived;

        Pushwoosh.Instance.RegisterForPushNotifications();
    }

    void OnRegisteredForPushNotifications(string token)
    {
    }

    void OnFailedToRegisteredForPushNotifications(string error)
    {
    }

    void OnPushNotificationsReceived(string payload)
    {
        // JsonUtility fills public fields by exact name, so the payload keys must match
        // NotificationType, MessageCaption and title.
        LastNotificationInfo = JsonUtility.FromJson<NotificationInfo>(payload);
    }

    public enum NotificationType
    {
        None,
        ApplicationUpdate,
    }

    public class NotificationInfo
    {
        public NotificationType NotificationType;
        public string MessageCaption;
        public string title;
    }
}
