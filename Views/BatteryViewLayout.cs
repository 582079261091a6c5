using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Widget;
using System;
using System.Threading.Tasks;

namespace Com.TalmeRex.Launcher.WinX.Views
{
    /// <summary>
    /// The battery panel of the taskbar: the level glyph and percentage, as the taskbar button
    /// shows them, and whether the battery charges. It refreshes every 5 seconds while shown.
    /// </summary>
    public class BatteryViewLayout : DynamicViewLayoutBase
    {
        private static readonly string TAG = "TalmeRexWinX_" + typeof(BatteryViewLayout).Name;

        public BatteryViewLayout(Context context) : base(context)
        {
        }

        public BatteryViewLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public BatteryViewLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        protected BatteryViewLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        protected override int RecurringIntervalInMilliSeconds => 5000;

        protected override Task OneTimePopulationWorkAsync()
        {
            return Task.CompletedTask;
        }

        protected override Task<bool> RecurringPopulationWorkAsync()
        {
            if (IsDisposed)
            {
                return Task.FromResult(false);
            }

            try
            {
                // The glyph and percentage views are the taskbar's, so its refresh fills them.
                WindowsTaskBarLayout.RefreshBatteryButtonIcon(this, MainActivityBase);
                var batteryManager = (BatteryManager)MainActivityBase.GetSystemService(Context.BatteryService);
                FindViewById<TextView>(Resource.Id.batteryChargingText).Text = MainActivityBase.GetString(batteryManager.IsCharging ? Resource.String.battery_charging : Resource.String.battery_notCharging);
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"RecurringPopulationWorkAsync. Exception: {exception}");
            }
            return Task.FromResult(true);
        }
    }
}
