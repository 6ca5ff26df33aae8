// Stand-in for Assets.SimpleAndroidNotifications.NotificationManager (Android notifications plugin; the real plugin is not available here). Nothing is shown.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.SimpleAndroidNotifications
{
    /// <summary>
    /// Keeps the scheduled notifications and logs them; none is ever delivered.
    /// </summary>
    public static class NotificationManager
    {
        public class Notification
        {
            public int Id;
            public DateTime FireTime;
            public string Title;
            public string Message;
            public Color SmallIconColor;
            public NotificationIcon SmallIcon;
        }

        private static int nextId = 1;
        private static readonly List<Notification> scheduled = new List<Notification>();

        public static IList<Notification> Scheduled
        {
            get { return scheduled.AsReadOnly(); }
        }

        /// <summary>
        /// Schedules a notification after delay; returns its id.
        /// </summary>
        public static int SendWithAppIcon(TimeSpan delay, string title, string message, Color smallIconColor, NotificationIcon smallIcon = NotificationIcon.Bell)
        {
            Notification notification = new Notification
            {
                Id = nextId++,
                FireTime = DateTime.Now + delay,
                Title = title,
                Message = message,
                SmallIconColor = smallIconColor,
                SmallIcon = smallIcon
            };
            scheduled.Add(notification);
            Debug.Log("[Notification] in " + delay.TotalSeconds + " s: " + title + ": " + message);
            return notification.Id;
        }

        public static void CancelAll()
        {
            Debug.Log("[Notification] " + scheduled.Count + " cancelled");
            scheduled.Clear();
        }
    }
}
