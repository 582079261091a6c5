using Android.Service.Notification;
using Com.TalmeRex.Launcher.WinX.Utility;

namespace Com.TalmeRex.Launcher.WinX.Data
{
    /// <summary>
    /// One posted or removed notification, collected by the listener service into a batch for
    /// NotificationSerializableData.ProcessNotificationDataInBackground.
    /// </summary>
    public class NotificationDataAndAction
    {
        public StatusBarNotification Sbn { get; set; }
        public NotificationAction NotificationAction { get; set; }
    }
}
