using Android.App;
using Android.Graphics;
using Android.Widget;
using Newtonsoft.Json;

namespace Com.TalmeRex.Launcher.WinX.Data
{
    /// <summary>
    /// One notification as the launcher shows it, converted from a StatusBarNotification by
    /// LauncherNotificationListenerService.ConvertToNotificationData. Only the key and package
    /// identify it; the rest is what the notification centre and the badges display.
    /// </summary>
    public class NotificationData
    {
        /// <summary>
        /// Badges show at most two digits; larger counts read "99+".
        /// </summary>
        public const int MaxBadgeCountShown = 99;

        public string Key { get; set; }
        public string PackageName { get; set; }
        public string Category { get; set; }
        public string Title { get; set; }
        public string Text { get; set; }
        public string Content { get; set; }

        /// <summary>
        /// Milliseconds since the Unix epoch, as Android gives Notification.When.
        /// </summary>
        public long When { get; set; }
        public int Progress { get; set; }
        public int ProgressMax { get; set; }
        public bool ProgressIsIndeterminate { get; set; }
        public bool IsOngoing { get; set; }

        [JsonIgnore]
        public Bitmap SmallIcon { get; set; }
        [JsonIgnore]
        public Bitmap LargeIcon { get; set; }
        [JsonIgnore]
        public Notification.Action[] ContextualActions { get; set; }
        [JsonIgnore]
        public PendingIntent ContentIntent { get; set; }
        [JsonIgnore]
        public RemoteViews ContentRemoteView { get; set; }

        /// <summary>
        /// Text of an app's badge: the count itself, or "99+" above MaxBadgeCountShown. A count of
        /// 0 or less gives an empty text (the badge is hidden then).
        /// </summary>
        public static string GetBadgeCountText(int badgeCount)
        {
            if (badgeCount <= 0)
            {
                return string.Empty;
            }
            return badgeCount > MaxBadgeCountShown ? $"{MaxBadgeCountShown}+" : badgeCount.ToString();
        }
    }
}
