using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using System;
using System.Threading.Tasks;

namespace Com.TalmeRex.Launcher.WinX.Views
{
    /// <summary>
    /// The quick-action panel of the taskbar (notification centre button), with the system screens
    /// its actions open: Bluetooth settings, mobile hotspot settings and Android's own status bar.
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

        protected override int RecurringIntervalInMilliSeconds => 0;

        protected override Task OneTimePopulationWorkAsync()
        {
            return Task.CompletedTask;
        }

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
