/*
 * Builds a panel whose two buttons open system settings screens through the shared MainActivity
 * instance. Initialize finds both buttons and hooks async click handlers, each of which awaits a
 * press effect before starting its activity. OneTimePopulationWorkAsync reads the
 * notification-access permission to set the listener button's latched state and icon, while the
 * recurring hooks do no work. Dispose detaches each button's handler by pairing it with the same
 * method that Initialize attached.
 */
using Android.Content;
using Android.Provider;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Com.TalmeRex.Launcher.WinX;
using Com.TalmeRex.Launcher.WinX.Data.Settings;
using Com.TalmeRex.Launcher.WinX.Utility;
using Com.TalmeRex.Launcher.WinX.Views.Adapters;
using Com.TalmeRex.Launcher.WinX.Views.Controls;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using static Com.TalmeRex.Launcher.WinX.MainActivity;

namespace Com.TalmeRex.Launcher.WinX.Views
{
    /// <summary>
    /// Panel with two buttons that open the system notification-listener access screen and the
    /// system application settings screen. All its state is read once, in
    /// OneTimePopulationWorkAsync.
    /// </summary>
    public class NotificationViewLayout : DynamicViewLayoutBase
    {
        CompoundButtonControl notificationListnerSettings;
        CompoundButtonControl appsNotificationSettings;
        /// <summary>
        /// This is read on every access rather than cached, so each click and population pass uses
        /// whatever instance MainActivityInstance holds at that moment.
        /// </summary>
        MainActivity mainActivity => MainActivity.MainActivityInstance;
        public NotificationViewLayout(Context context) : base(context)
        {
        }

        public NotificationViewLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public NotificationViewLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        protected NotificationViewLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        protected override void Initialize()
        {
            base.Initialize();

            notificationListnerSettings = FindViewById<CompoundButtonControl>(Resource.Id.cb_notificationListenerSettings);
            // The field is kept because OneTimePopulationWorkAsync later sets this button's
            // latched state and icon.
            BaseUtilities.ConfigureAsyncButtonHandlers(notificationListnerSettings, NotificationListerSettings_Click);

            appsNotificationSettings = FindViewById<CompoundButtonControl>(Resource.Id.cb_appsNotificationSettings);
            BaseUtilities.ConfigureAsyncButtonHandlers(appsNotificationSettings, AppsNotificationsSettings_Click);
            // Only this button is stretched to the parent's width; the listener button keeps the
            // width its layout gives it.
            appsNotificationSettings.SetWidth(ViewGroup.LayoutParams.MatchParent);
        }

        private async void NotificationListerSettings_Click(object sender, EventArgs e)
        {
            // The press effect is awaited first, so the settings screen opens only after that call
            // completes.
            await BaseUtilities.ShowPressEffectAsync(sender as View);
            // This action string is the value of Settings.ActionNotificationListenerSettings.
            this.mainActivity.StartActivity(new Intent("android.settings.ACTION_NOTIFICATION_LISTENER_SETTINGS"));
        }

        private async void AppsNotificationsSettings_Click(object sender, EventArgs e)
        {
            await BaseUtilities.ShowPressEffectAsync(sender as View);
            // The activity is started from MainActivity rather than from this view's own context.
            this.mainActivity.StartActivity(new Intent(Android.Provider.Settings.ActionApplicationSettings));
        }

        /// <summary>
        /// Zero is the interval this panel reports to the base class, and
        /// RecurringPopulationWorkAsync has no work to repeat anyway.
        /// </summary>
        protected override int RecurringIntervalInMilliSeconds => 0;

        protected async override Task OneTimePopulationWorkAsync()
        {
            // Task.Delay(0) returns an already completed task, so the rest of the method runs
            // synchronously on the calling thread.
            await Task.Delay(0);

            // The latched state follows whether notification access is granted when this runs. The
            // icon is picked from Latched after it is set, so the two always agree.
            bool enabled = mainActivity.PermissionsManager.IsNotificationServiceEnabled();
            notificationListnerSettings.Latched = enabled;
            notificationListnerSettings.ButtonIcon = notificationListnerSettings.Latched ? "{mdi_bell #FFFFFF}" : "{mdi_bell_off #FFFFFF}";
        }

        protected async override Task<bool> RecurringPopulationWorkAsync()
        {
            await Task.Delay(0);
            // No work is done here, and false is handed back to the base class on every call.
            return false;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Each removal passes the same method group used in Initialize, so the handlers
                // detached match those attached.
                BaseUtilities.RemoveButtonHandlers(notificationListnerSettings, NotificationListerSettings_Click);
                BaseUtilities.RemoveButtonHandlers(appsNotificationSettings, AppsNotificationsSettings_Click);
            }
            // Base disposal runs last, after the handlers are detached, and it runs whether or not
            // disposing is true.
            base.Dispose(disposing);
        }
    }
}
