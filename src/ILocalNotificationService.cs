/*
 * Posts a named local notification with a title, a label and a duration.
 */
using System;

public interface ILocalNotificationService
{
    void Notify(string notifyName, string title, string label, TimeSpan duration);
}
