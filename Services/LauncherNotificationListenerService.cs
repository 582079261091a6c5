/*
 * Batches posted and removed status-bar notifications and hands them to the main activity's
 * notification list, off the binder thread. Each qualifying post or removal is appended under a
 * lock to a shared pending list. The first entry of a batch schedules a WeakHandler callback 3000
 * ms later. That callback copies and clears the list, resets the scheduling flag and passes the
 * copy to ProcessNotificationDataInBackground on a task. On connection, notifications that are
 * already active are replayed through OnNotificationPosted, so they join the first batch. The
 * static ConvertToNotificationData turns one StatusBarNotification into NotificationData, in
 * either a lean or a full form.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Service.Notification;
using Android.Util;
using Android.Widget;
using Com.TalmeRex.Launcher.WinX.Data;
using Com.TalmeRex.Launcher.WinX.Utility;
using Com.TalmeRex.Launcher.WinX.Views.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Com.TalmeRex.Launcher.WinX.Services
{
    /// <summary>
    /// The permission attribute means only a caller holding BIND_NOTIFICATION_LISTENER_SERVICE, in
    /// practice the system, can bind to this exported service.
    /// </summary>
    [Android.App.Service(Label = "Notification Listener", Exported = true, Permission = "android.permission.BIND_NOTIFICATION_LISTENER_SERVICE")]
    [Android.App.IntentFilter(new string[] { "android.service.notification.NotificationListenerService" })]
    public class LauncherNotificationListenerService : NotificationListenerService
    {
        #region Variables
        private const string WhatsappPackage = "com.whatsapp";
        private static readonly string TAG = "TalmeRexWinX_" + typeof(LauncherNotificationListenerService).Name;
        // Compared case-insensitively with the whole value from GetPackageName, including any
        // ":userId" suffix, and applied to both posts and removals.
        private readonly string[] bannedList = new string[] { "android" };
        // Pending entries, read and written only inside lockObject, from the first entry of a
        // batch until DelayedCallback takes them.
        private List<NotificationDataAndAction> notificationDataActionList = new List<NotificationDataAndAction>();
        private WeakHandler handler;
        private static readonly object lockObject = new object();
        // True while a flush is scheduled. AccumulateNotifications sets it and DelayedCallback
        // clears it, both under lockObject, so only one PostDelayed is outstanding at a time.
        private bool collectionStarted;
        
        public static LauncherNotificationListenerService Instance { get; private set; }
        
        #endregion
        public override IBinder OnBind(Intent intent)
        {
            Log.Debug(TAG, "Inside OnBind");
            return base.OnBind(intent);
        }

        public override void OnListenerConnected()
        {
            Log.Debug(TAG, "Inside OnListenerConnected");
            // The handler must exist before the replay below, because every replayed notification
            // goes through AccumulateNotifications, which posts to it.
            InitializeRunnablesIfNull();                
            base.OnListenerConnected();
            // Replays the current notifications as postings, so the first batch holds everything
            // already in the shade.
            PopulateNotifications();
            Instance = this;
        }

        void InitializeRunnablesIfNull()
        {
            
            // Created lazily once. Later calls keep the same handler and callback.
            if (handler == null)
            {
                Action action = new Action(() =>
                {
                    DelayedCallback();
                }
                );

                handler = new WeakHandler(action);
            }

        }

        // The copy and clear happen inside the lock. Entries added while a batch is being
        // processed therefore start a new list, and because collectionStarted is false again, they
        // schedule a new flush.
        private void DelayedCallback()
        {
            Task.Factory.StartNew(new Action(() =>
           {
               try
               {
                   List<NotificationDataAndAction> batch;

                   lock (lockObject)
                   {
                       if (notificationDataActionList == null)
                           notificationDataActionList = new List<NotificationDataAndAction>();

                       batch = notificationDataActionList.ToList(); //clone							
                       notificationDataActionList.Clear();
                       collectionStarted = false;

                   }

                   var mainActivity = MainActivityBase.MainActivityInstance;

                   // Without a main activity or its list, the batch is dropped, since the pending
                   // list was already cleared.
                   if (mainActivity != null && mainActivity.NotificationDataList != null && batch.Count > 0)
                   {
                       Log.Debug(TAG, "DelayedCallback Count:" + batch.Count);
                       mainActivity.NotificationDataList.ProcessNotificationDataInBackground(batch, false);
                   }
               }
               catch (System.Exception ex)
               {
                   Log.Error(TAG, $"DelayedCallback. Exception: {ex}");
               }
           }
            ));
        }

        // Any exception stops the replay and is logged. Entries accumulated before it stay queued.
        private void PopulateNotifications()
        {
            try
            {
                var activeNotifications = GetActiveNotifications();

                if (activeNotifications == null)
                    return;

                foreach (var sbn in activeNotifications)
                {
                    OnNotificationPosted(sbn);
                }
            }
            catch (System.Exception ex)
            {
                Log.Error(TAG, $"PopulateNotifications. Exception: {ex}");
            }
        }
        public override void OnDestroy()
        {
            Instance = null;
            base.OnDestroy();
        }

        // Returns only package name and key when leanConversion is true. Otherwise it returns full
        // display data, or null when there is nothing to show or conversion throws.
        public static NotificationData ConvertToNotificationData(StatusBarNotification sbn, bool leanConversion)
        {
            try
            {
                string packageName = GetPackageName(sbn);

                if (leanConversion)
                {
                    return new NotificationData()
                    {
                        PackageName = packageName,
                        Key = sbn.Key
                    };
                }

                var extras = sbn.Notification.Extras;
                int progress = extras.GetInt("android.progress", 0);
                int progressMax = extras.GetInt("android.progressMax", 0);
                bool progressIndeterminate = extras.GetBoolean("android.progressIndeterminate", false);
                Android.Media.Session.MediaSession.Token? token = (Android.Media.Session.MediaSession.Token?)extras.GetParcelable("android.mediaSession");
                var title = extras.Get("android.title")?.ToString();
                var subtitle = extras.Get("android.subText")?.ToString();
                // For example, title "Mail" with subText "Work" becomes "Mail:Work". Equal values
                // keep "Mail". An empty title takes the subText.
                if (!string.IsNullOrEmpty(title) && !string.IsNullOrEmpty(subtitle) && title != subtitle)
                {
                    title = $"{title}:{subtitle}";
                }
                else if (string.IsNullOrEmpty(title))
                {
                    title = subtitle;
                }

                var text = extras.Get("android.text")?.ToString();
                var bigText = extras.Get("android.bigText")?.ToString();
                // Falls back to the expanded big text when the short text is empty.
                if (string.IsNullOrEmpty(text))
                { text = bigText; }
                Icon smallIconIcon = sbn.Notification.SmallIcon;
                // The small icon is tinted with the theme text colour. The large icon below is
                // built with no tint.
                Bitmap smallIcon = smallIconIcon == null ? null : NotificationItemControl.CreateColoredBitmap(MainActivityBase.MainActivityInstance, smallIconIcon, tintColor: ThemeUtilities.MyTextColor, sbn.PackageName);

                // A picture attached in the extras is preferred over the notification's large
                // icon.
                Bitmap largeIcon = (Bitmap)extras.Get("android.picture");
                if (largeIcon == null)
                {
                    Icon largeIconIcon = sbn.Notification.GetLargeIcon();
                    largeIcon = largeIconIcon == null ? null : NotificationItemControl.CreateColoredBitmap(MainActivityBase.MainActivityInstance, largeIconIcon, null, sbn.PackageName);
                }

                var ticker = sbn.Notification.TickerText?.ToString();
                var contentIntent = sbn.Notification.ContentIntent;
                RemoteViews? customContentView = sbn.Notification.ContentView;

                // A notification with no ticker, picture or large icon, text, title or custom view
                // yields null.
                if (string.IsNullOrEmpty(ticker)
                    && largeIcon == null
                    && string.IsNullOrEmpty(text)
                    && string.IsNullOrEmpty(title)
                    && customContentView == null) //there is no information to display
                    return null;


                // Both values are epoch milliseconds. A zero or negative When falls back to the
                // time the notification was posted.
                long dateTimeTicks = sbn.Notification.When > 0 ? sbn.Notification.When : sbn.PostTime;



                return new NotificationData()
                {
                    Category = sbn.Notification.Category,
                    Key = sbn.Key,
                    PackageName = packageName,
                    When = dateTimeTicks,
                    Title = title,
                    Text = text,
                    Content = ticker,
                    SmallIcon = smallIcon,
                    LargeIcon = largeIcon,
                    Progress = progress,
                    ProgressMax = progressMax,
                    ProgressIsIndeterminate = progressIndeterminate,
                    IsOngoing = sbn.IsOngoing,
                    ContextualActions = sbn.Notification.Actions,
                    ContentIntent = contentIntent,
                    ContentRemoteView = customContentView,
                };
            }
            catch (System.Exception ex)
            {
                Log.Error(TAG, $"ConvertToNotificationData. Exception: {ex}");
                return null;
            }

        }

        public override void OnNotificationPosted(StatusBarNotification sbn)
        {
            base.OnNotificationPosted(sbn);

            var packageName = GetPackageName(sbn);
            // Packages containing "com.whatsapp" whose notification has a null tag are skipped
            // when posted, but let through when removed.
            if (NotificationNotQualified(packageName, sbn.Tag, false)) //whatsapp fix. Only remove null tag when removing.
                return;

            AccumulateNotifications(sbn, NotificationAction.Posted);

        }

        public override void OnNotificationRemoved(StatusBarNotification sbn)
        {
            base.OnNotificationRemoved(sbn);
            string packageName = GetPackageName(sbn);

            try
            {
                if (NotificationNotQualified(packageName, sbn.Tag, true))
                    return;

                AccumulateNotifications(sbn, NotificationAction.Removed);
            }
            catch (System.Exception ex)
            {
                Log.Error(TAG, $"OnNotificationRemoved. Exception: {ex}");
            }
        }

        // Posts at 0 s, 1 s and 2.5 s are all delivered together by the flush scheduled at 0 s,
        // which runs at 3 s.
        void AccumulateNotifications(StatusBarNotification sbn, NotificationAction notificationAction)
        {
            lock (lockObject)
            {
                if (!collectionStarted)
                {
                    collectionStarted = true;
                    InitializeRunnablesIfNull();
                    handler.PostDelayed(3000);
                }


                notificationDataActionList.Add(new NotificationDataAndAction()
                {
                    Sbn = sbn,
                    NotificationAction = notificationAction
                });

            }
        }

        // True means ignore. An empty package name, from a null or failing notification, is always
        // ignored.
        bool NotificationNotQualified(string packageName, string tag, bool forRemoving)
        {
            if (string.IsNullOrEmpty(packageName))
                return true;

            return ((packageName.Contains(WhatsappPackage, StringComparison.OrdinalIgnoreCase) && tag == null && forRemoving == false)
                || bannedList.Any(t => string.Compare(packageName, t, StringComparison.OrdinalIgnoreCase) == 0));
        }

        // Appends the user id for users above 0, so "com.example.app" in user 10 becomes
        // "com.example.app:10" while user 0 stays unchanged. Returns an empty string for null
        // input or on any exception.
        private static string GetPackageName(StatusBarNotification sbn)
        {
            if (sbn == null) return string.Empty;

            try
            {
                string packageName = sbn.PackageName;
                int userId = sbn.UserId;

                if (userId > 0)
                {
                    packageName += $":{userId}";
                }

                return packageName;
            }
            catch
            {
                return string.Empty;
            }
        }
    }
}
