// Stand-in for the Unity engine's local notifications (UnityEngine.LocalNotification, NotificationServices):
// what is scheduled is kept, to be read back, and never shown (there is no device).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class LocalNotification
    {
        public DateTime fireDate;
        public string alertAction;
        public string alertBody;
    }

    public static class NotificationServices
    {
        static readonly List<LocalNotification> s_scheduled = new List<LocalNotification>();

        public static LocalNotification[] scheduledLocalNotifications { get { return s_scheduled.ToArray(); } }
        public static void ScheduleLocalNotification(LocalNotification notification) { s_scheduled.Add(notification); }
        public static void CancelAllLocalNotifications() { s_scheduled.Clear(); }
    }
}
