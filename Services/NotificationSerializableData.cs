using Android.Util;
using Com.TalmeRex.Launcher.WinX.Data;
using Com.TalmeRex.Launcher.WinX.Data.App;
using Com.TalmeRex.Launcher.WinX.Utility;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Com.TalmeRex.Launcher.WinX.Services
{
    /// <summary>
    /// The notifications the listener service has seen, keyed by notification key, and which of
    /// them the user has already read. Badges on app icons and the taskbar's notification glyph
    /// are computed from it. Only the read keys are stored (through
    /// LocalStorageServiceBase.SaveNotificationDataList); the live notifications come back from the
    /// listener, which replays the active ones when it connects. One instance is kept for the
    /// process, because the listener service outlives a recreated activity.
    /// </summary>
    public class NotificationSerializableData
    {
        #region Variables
        private static readonly string TAG = "TalmeRexWinX_" + typeof(NotificationSerializableData).Name;
        private static readonly object instanceLock = new object();
        private static NotificationSerializableData instance;

        private readonly object dataLock = new object();
        private readonly Dictionary<string, NotificationData> notifications = new Dictionary<string, NotificationData>();
        private MainActivityBase mainActivity;
        private LocalStorageServiceBase localStorageService;

        public delegate Task NotificationDataChangedEventHandlerAsync(object sender, AppPackageListEventArgs e);

        /// <summary>
        /// Raised after a batch was applied, with the packages whose notifications changed.
        /// </summary>
        public event NotificationDataChangedEventHandlerAsync NotificationDataChangedAsync;

        /// <summary>
        /// Raised when all notifications were marked as read.
        /// </summary>
        public event EventHandler NotificationsRead;
        #endregion

        #region Getters / Setters
        public static NotificationSerializableData Default => new NotificationSerializableData();

        /// <summary>
        /// Keys of the notifications the user has read. A key posted again is unread again.
        /// </summary>
        [JsonProperty("readKeys")]
        public HashSet<string> ReadNotificationKeys { get; set; } = new HashSet<string>();

        [JsonIgnore]
        public bool IsNotificationListEmpty
        {
            get
            {
                lock (dataLock)
                {
                    return notifications.Count == 0;
                }
            }
        }

        [JsonIgnore]
        public bool UnreadNotifications
        {
            get
            {
                lock (dataLock)
                {
                    return notifications.Keys.Any(t => !ReadNotificationKeys.Contains(t));
                }
            }
        }

        /// <summary>
        /// A copy of the current notifications, newest first.
        /// </summary>
        [JsonIgnore]
        public List<NotificationData> Notifications
        {
            get
            {
                lock (dataLock)
                {
                    return notifications.Values.OrderByDescending(t => t.When).ToList();
                }
            }
        }
        #endregion

        #region Public methods
        /// <summary>
        /// The first call loads the stored data; later calls (a recreated activity) keep the
        /// notifications already collected and point the instance at the new activity and storage.
        /// </summary>
        public static NotificationSerializableData GetInstance(MainActivityBase mainActivity, LocalStorageServiceBase localStorageService)
        {
            lock (instanceLock)
            {
                if (instance == null)
                {
                    instance = localStorageService.LoadNotificationDataList() ?? Default;
                    if (instance.ReadNotificationKeys == null)
                    {
                        instance.ReadNotificationKeys = new HashSet<string>();
                    }
                }
                instance.mainActivity = mainActivity;
                instance.localStorageService = localStorageService;
                return instance;
            }
        }

        /// <summary>
        /// Applies one batch from the listener: a posted notification is added or replaced under its
        /// key and counts as unread, a removed one is dropped. The read keys are saved and
        /// NotificationDataChangedAsync is raised once with the packages that changed.
        /// </summary>
        public void ProcessNotificationDataInBackground(List<NotificationDataAndAction> notificationDataAndActions, bool leanConversion)
        {
            try
            {
                if (notificationDataAndActions == null || notificationDataAndActions.Count == 0)
                {
                    return;
                }

                var changedPackages = new List<string>();
                foreach (var item in notificationDataAndActions)
                {
                    if (item?.Sbn == null)
                    {
                        continue;
                    }

                    // A removal needs only the key and package, so it is always converted lean.
                    bool removed = item.NotificationAction == NotificationAction.Removed;
                    NotificationData data = LauncherNotificationListenerService.ConvertToNotificationData(item.Sbn, leanConversion || removed);
                    if (data == null || string.IsNullOrEmpty(data.Key))
                    {
                        continue;
                    }

                    lock (dataLock)
                    {
                        if (removed)
                        {
                            notifications.Remove(data.Key);
                            ReadNotificationKeys.Remove(data.Key);
                        }
                        else
                        {
                            notifications[data.Key] = data;
                            ReadNotificationKeys.Remove(data.Key);
                        }
                    }

                    if (!changedPackages.Contains(data.PackageName))
                    {
                        changedPackages.Add(data.PackageName);
                    }
                }

                if (changedPackages.Count == 0)
                {
                    return;
                }

                Save();
                NotificationDataChangedAsync?.Invoke(this, new AppPackageListEventArgs(changedPackages));
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"ProcessNotificationDataInBackground. Exception: {exception}");
            }
        }

        /// <summary>
        /// Number of notifications (ongoing ones are not counted) of a package. For an apps
        /// folder, packageName is the folder's id and the count is the sum over the desktop apps
        /// inside it.
        /// </summary>
        public int GetBadgeCount(string packageName, bool isAppsFolder = false)
        {
            try
            {
                if (string.IsNullOrEmpty(packageName))
                {
                    return 0;
                }

                if (isAppsFolder)
                {
                    var desktopApps = mainActivity?.AppService?.GetDesktopApps();
                    if (desktopApps == null)
                    {
                        return 0;
                    }
                    return desktopApps.Where(t => t.ParentId == packageName && t.AppType != AppType.AppsFolder)
                                      .Sum(t => GetBadgeCount(t.PackageName, false));
                }

                lock (dataLock)
                {
                    return notifications.Values.Count(t => !t.IsOngoing && string.Equals(t.PackageName, packageName, StringComparison.Ordinal));
                }
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"GetBadgeCount. Exception: {exception}");
                return 0;
            }
        }

        /// <summary>
        /// Marks every current notification as read, saves, and raises NotificationsRead.
        /// </summary>
        public void MarkNotificationsAsRead()
        {
            try
            {
                lock (dataLock)
                {
                    ReadNotificationKeys.UnionWith(notifications.Keys);
                }
                Save();
                NotificationsRead?.Invoke(this, new EventArgs());
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"MarkNotificationsAsRead. Exception: {exception}");
            }
        }
        #endregion

        #region Private methods
        private void Save()
        {
            lock (dataLock)
            {
                localStorageService?.SaveNotificationDataList(this);
            }
        }
        #endregion
    }
}
