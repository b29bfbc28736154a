// Stand-in for the Area730 Android local notifications plug-in: scheduled notifications are kept in a static list.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Area730.Notifications
{
    /// <summary>
    /// Stores scheduled notifications in a static list, each stamped to fire at now plus its delay,
    /// and never displays them; Host.onReset empties the list.
    /// </summary>
    public class Notification
    {
        internal int id;
        internal string title, body, ticker, smallIcon, largeIcon;
        internal int defaults;
        internal bool alertOnlyOnce, repeating, autoCancel;
        internal TimeSpan delay;
        internal DateTime fireTimeUtc;
    }

    public class NotificationBuilder
    {
        readonly Notification n = new Notification();

        public NotificationBuilder(int id, string title, string body)
        {
            n.id = id;
            n.title = title;
            n.body = body;
        }

        public NotificationBuilder setTicker(string ticker) { n.ticker = ticker; return this; }
        public NotificationBuilder setDefaults(int defaults) { n.defaults = defaults; return this; }
        public NotificationBuilder setAlertOnlyOnce(bool alertOnce) { n.alertOnlyOnce = alertOnce; return this; }
        public NotificationBuilder setDelay(TimeSpan delay) { n.delay = delay; return this; }
        public NotificationBuilder setRepeating(bool isRepeating) { n.repeating = isRepeating; return this; }
        public NotificationBuilder setAutoCancel(bool autoCancel) { n.autoCancel = autoCancel; return this; }
        public NotificationBuilder setSmallIcon(string smallIcon) { n.smallIcon = smallIcon; return this; }
        public NotificationBuilder setLargeIcon(string largeIcon) { n.largeIcon = largeIcon; return this; }

        public Notification build() { return n; }
    }

    public class AndroidNotifications
    {
        internal static readonly List<Notification> scheduled = new List<Notification>();

        static AndroidNotifications() { Host.onReset += scheduled.Clear; }

        public static void scheduleNotification(Notification notification)
        {
            notification.fireTimeUtc = DateTime.UtcNow + notification.delay;
            scheduled.Add(notification);
        }

        public static void cancelAll() { scheduled.Clear(); }

        // Removes the ones already shown (their time has come) from the notification bar.
        public static void clearAll() { scheduled.RemoveAll(x => x.fireTimeUtc <= DateTime.UtcNow); }
    }
}
