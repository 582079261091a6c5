/*
 * OneTimePopulationWorkAsync fills the quick-action panel: notification rows from the shared
 * notification list, then one text button per selected quick action, after which the notifications
 * are marked read. While the panel is visible and not disposed, changes to the notification list
 * rebuild its rows on the UI thread. A torch callback registered in Initialize tracks the
 * flashlight state that the Flashlight action toggles. The static helpers open system settings
 * screens or the notification shade. Dispose unregisters the event and the callback and removes
 * every row.
 */
using Android.Content;
using Android.Hardware.Camera2;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Com.TalmeRex.Launcher.WinX.Data.App;
using Com.TalmeRex.Launcher.WinX.Utility;
using Com.TalmeRex.Launcher.WinX.Views.Controls;
using System;
using System.Threading.Tasks;

namespace Com.TalmeRex.Launcher.WinX.Views
{
    /// <summary>
    /// The quick-action panel of the taskbar (notification centre button): the notifications,
    /// newest first (a tap opens one, its clear button dismisses it), which count as read once
    /// the panel is shown, and a button for each of LauncherSettings.SelectedQuickActions. Also
    /// the system screens its actions open: Bluetooth settings, mobile hotspot settings and
    /// Android's own status bar.
    /// </summary>
    public class QuickActionViewLayout : DynamicViewLayoutBase
    {
        private static readonly string TAG = "TalmeRexWinX_" + typeof(QuickActionViewLayout).Name;

        public QuickActionViewLayout(Context context) : base(context)
        {
        }

        public QuickActionViewLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public QuickActionViewLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        protected QuickActionViewLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        private LinearLayout notificationsContainer;
        private LinearLayout quickActionsContainer;
        /// <summary>
        /// This is kept so Dispose can unregister it and the Flashlight action can read the last
        /// torch state.
        /// </summary>
        private TorchCallback torchCallback;

        protected override int RecurringIntervalInMilliSeconds => 0;

        protected override void Initialize()
        {
            base.Initialize();
            notificationsContainer = FindViewById<LinearLayout>(Resource.Id.notificationsContainer);
            quickActionsContainer = FindViewById<LinearLayout>(Resource.Id.quickActionsContainer);
            // The subscription is made here and removed in Dispose.
            MainActivityBase.NotificationDataList.NotificationDataChangedAsync += NotificationDataList_NotificationDataChangedAsync;
            try
            {
                // torchCallback is assigned before the registration. If registering throws, the
                // error is logged and Enabled stays false.
                torchCallback = new TorchCallback();
                ((CameraManager)MainActivityBase.GetSystemService(Context.CameraService)).RegisterTorchCallback(torchCallback, null);
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"Initialize. Exception: {exception}");
            }
        }

        /// <summary>
        /// Lists the notifications and the quick-action buttons, then marks the notifications read.
        /// </summary>
        protected override Task OneTimePopulationWorkAsync()
        {
            try
            {
                // Notifications are rebuilt first, then the quick-action buttons.
                PopulateNotifications();

                // The old buttons and their handlers are removed first, so repeated population
                // does not stack rows.
                RemoveRows(quickActionsContainer, QuickActionButton_Click);
                var labels = Resources.GetStringArray(Resource.Array.quickAction_labels);
                // Each selected action is an int that indexes the labels array and is stored in
                // Tag for the click handler. For example, action 3 gets labels[3].
                foreach (int quickAction in MainActivityBase.LauncherSettings.SelectedQuickActions)
                {
                    var button = new TextView(Context) { Text = labels[quickAction], Tag = quickAction };
                    BaseUtilities.ConfigureAsyncButtonHandlers(button, QuickActionButton_Click);
                    quickActionsContainer.AddView(button);
                }

                // Notifications are marked read only after the list has been rendered.
                MainActivityBase.NotificationDataList.MarkNotificationsAsRead();
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"OneTimePopulationWorkAsync. Exception: {exception}");
            }
            return Task.CompletedTask;
        }

        private void PopulateNotifications()
        {
            // Notification rows have no handler of this class to detach.
            RemoveRows(notificationsContainer, null);
            foreach (var notificationData in MainActivityBase.NotificationDataList.Notifications)
            {
                // The row is inflated against the container for its layout params but not attached
                // there; AddView attaches it.
                var row = (NotificationItemControl)LayoutInflater.From(Context).Inflate(Resource.Layout.notification_item, notificationsContainer, false);
                row.Initialize(notificationData);
                notificationsContainer.AddView(row);
            }
        }

        /// <summary>
        /// A notification that came or went while the panel is shown changes its list at once.
        /// </summary>
        private async Task NotificationDataList_NotificationDataChangedAsync(object sender, AppPackageListEventArgs e)
        {
            await Task.Delay(0);
            // The rebuild touches views, so it is posted to the UI thread.
            MainActivityBase.RunOnUiThread(() =>
            {
                try
                {
                    // A disposed or hidden panel skips the rebuild; the next population lists the
                    // notifications again.
                    if (!IsDisposed && Visibility == ViewStates.Visible)
                    {
                        PopulateNotifications();
                    }
                }
                catch (Exception exception)
                {
                    Log.Error(TAG, $"NotificationDataList_NotificationDataChangedAsync. Exception: {exception}");
                }
            });
        }

        /// <summary>
        /// Children are walked from the last to the first, so removing by index never shifts a
        /// child not yet visited. Each row loses the handler, leaves the container and is disposed.
        /// </summary>
        private static void RemoveRows(LinearLayout container, EventHandler handler)
        {
            for (int i = container.ChildCount - 1; i >= 0; i--)
            {
                var row = container.GetChildAt(i);
                BaseUtilities.RemoveButtonHandlers(row, handler);
                container.RemoveViewAt(i);
                row.Dispose();
            }
        }

        /// <summary>
        /// Each action goes through the member that already does it; the others make the plain
        /// Android call their name says.
        /// </summary>
        private async void QuickActionButton_Click(object sender, EventArgs e)
        {
            var mainActivity = MainActivityBase;
            try
            {
                // Tag holds the int set in OneTimePopulationWorkAsync, read as a QuickActionType.
                // A value with no case does nothing.
                switch ((QuickActionType)(int)((View)sender).Tag)
                {
                    case QuickActionType.Search:
                        await BaseUtilities.ShowPressEffectAsync(sender as View);
                        await WindowsTaskBarLayout.OnButtonClickAsync(Resource.Id.cortanaView);
                        break;
                    case QuickActionType.Power_Solid:
                        // The panels close before the app leaves for a system screen; the
                        // lock-screen and screensaver actions do the same.
                        BaseUtilities.UpdateDynamicViewsVisibility(mainActivity, null, out _);
                        mainActivity.TryStartActivity(new Intent(Intent.ActionPowerUsageSummary), Resource.String.quick_action_errorMessage, "QuickActionButton_Click");
                        break;
                    case QuickActionType.AndroidSettings_Solid:
                        WindowsStartViewLayoutBase.OnSettingsButtonClick(sender, e);
                        break;
                    case QuickActionType.LockScreen_Solid:
                        BaseUtilities.UpdateDynamicViewsVisibility(mainActivity, null, out _);
                        mainActivity.DeviceAdminService.LockScreen();
                        break;
                    case QuickActionType.Wifi_Solid:
                        mainActivity.LauncherWifiService.WifiSettingsToggle();
                        break;
                    case QuickActionType.Sound_Solid:
                        VolumeViewLayout.StepRingerMode(mainActivity);
                        break;
                    case QuickActionType.Flashlight_Solid:
                        var cameraManager = (CameraManager)mainActivity.GetSystemService(Context.CameraService);
                        // The first camera id is used, and the torch is set to the opposite of the
                        // last state the callback reported.
                        cameraManager.SetTorchMode(cameraManager.GetCameraIdList()[0], !torchCallback.Enabled);
                        break;
                    case QuickActionType.ScreenOrientation_Solid:
                        // Auto-rotate is a system setting, so the launcher needs the right to
                        // write settings; without it the screen that grants it opens.
                        if (mainActivity.PermissionsManager.CheckSystemWritePermission())
                        {
                            // The setting reads as 0 when it is missing. A value of 1 is written
                            // back as 0, and any other value becomes 1.
                            var autoRotate = Android.Provider.Settings.System.GetInt(mainActivity.ContentResolver, Android.Provider.Settings.System.AccelerometerRotation, 0);
                            Android.Provider.Settings.System.PutInt(mainActivity.ContentResolver, Android.Provider.Settings.System.AccelerometerRotation, autoRotate == 1 ? 0 : 1);
                        }
                        break;
                    case QuickActionType.Notifications_Solid:
                        ExpandAndroidStatusBar(mainActivity);
                        break;
                    case QuickActionType.WinXSettingsPanel_Solid:
                        WindowsStartViewLayoutBase.OnPersonalizeButtonClickAsync(sender, e);
                        break;
                    case QuickActionType.ScreensaverActivation_Solid:
                        BaseUtilities.UpdateDynamicViewsVisibility(mainActivity, null, out _);
                        mainActivity.TryStartActivity(new Intent(Android.Provider.Settings.ActionDreamSettings), Resource.String.quick_action_errorMessage, "QuickActionButton_Click");
                        break;
                }
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"QuickActionButton_Click. Exception: {exception}");
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Each step checks for null, so disposing a panel that was never fully initialized
                // does not throw there.
                if (MainActivityBase?.NotificationDataList != null)
                {
                    MainActivityBase.NotificationDataList.NotificationDataChangedAsync -= NotificationDataList_NotificationDataChangedAsync;
                }
                if (torchCallback != null)
                {
                    ((CameraManager)Context.GetSystemService(Context.CameraService))?.UnregisterTorchCallback(torchCallback);
                    torchCallback = null;
                }
                // Setting notificationsContainer to null marks the rows as removed, so a second
                // Dispose skips this block.
                if (notificationsContainer != null)
                {
                    RemoveRows(notificationsContainer, null);
                    RemoveRows(quickActionsContainer, QuickActionButton_Click);
                    notificationsContainer = null;
                    quickActionsContainer = null;
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Keeps the torch state as the system reports it.
        /// </summary>
        private class TorchCallback : CameraManager.TorchCallback
        {
            public bool Enabled { get; private set; }

            /// <summary>
            /// The camera service calls this whenever the torch mode changes.
            /// </summary>
            public override void OnTorchModeChanged(string cameraId, bool enabled)
            {
                Enabled = enabled;
            }
        }

        /// <summary>
        /// Nothing recurs; the result is always false.
        /// </summary>
        protected override Task<bool> RecurringPopulationWorkAsync()
        {
            return Task.FromResult(false);
        }

        /// <summary>
        /// Opens the system Bluetooth settings; the panels close first.
        /// </summary>
        public static void GoToBluetoothSettings(MainActivityBase mainActivity)
        {
            Utility.BaseUtilities.UpdateDynamicViewsVisibility(mainActivity, null, out _);
            mainActivity.TryStartActivity(new Intent(Android.Provider.Settings.ActionBluetoothSettings), null, "GoToBluetoothSettings");
        }

        /// <summary>
        /// Opens the system tethering (mobile hotspot) settings.
        /// </summary>
        public static void OpenMobileHotSpotSettings(MainActivityBase mainActivity)
        {
            Utility.BaseUtilities.UpdateDynamicViewsVisibility(mainActivity, null, out _);
            // The intent names the tethering screen of the Settings app by explicit class name and
            // passes no error message.
            var intent = new Intent(Intent.ActionMain);
            intent.SetClassName("com.android.settings", "com.android.settings.TetherSettings");
            mainActivity.TryStartActivity(intent, null, "OpenMobileHotSpotSettings");
        }

        /// <summary>
        /// Pulls down Android's notification shade through the status bar service.
        /// </summary>
        public static void ExpandAndroidStatusBar(MainActivityBase mainActivity)
        {
            try
            {
                // The status bar service is reached by reflection: expandNotificationsPanel is
                // looked up by name and invoked. Any failure, such as a missing method or missing
                // permission, is logged.
                var statusBarService = (Java.Lang.Object)mainActivity.GetSystemService("statusbar");
                var expandMethod = statusBarService.Class.GetMethod("expandNotificationsPanel");
                expandMethod.Invoke(statusBarService);
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"ExpandAndroidStatusBar. Exception: {exception}");
            }
        }
    }
}
