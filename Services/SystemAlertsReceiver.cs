using Android.Content;
using Android.Util;
using System;

namespace Com.TalmeRex.Launcher.WinX.Services
{
    /// <summary>
    /// Receives the system's alert broadcasts the launcher reacts to: battery low and okay again,
    /// charger connected and disconnected, and airplane mode switched. Each is passed on as
    /// SystemAlertsReceived with the broadcast's action.
    /// </summary>
    public class SystemAlertsReceiver : BroadcastReceiver
    {
        private static readonly string TAG = "TalmeRexWinX_" + typeof(SystemAlertsReceiver).Name;

        public event MainActivity.SystemAlertsEventHandler SystemAlertsReceived;

        public IntentFilter IntentFilter
        {
            get
            {
                var intentFilter = new IntentFilter();
                intentFilter.AddAction(Intent.ActionBatteryLow);
                intentFilter.AddAction(Intent.ActionBatteryOkay);
                intentFilter.AddAction(Intent.ActionPowerConnected);
                intentFilter.AddAction(Intent.ActionPowerDisconnected);
                intentFilter.AddAction(Intent.ActionAirplaneModeChanged);
                return intentFilter;
            }
        }

        public override void OnReceive(Context context, Intent intent)
        {
            try
            {
                if (intent?.Action == null)
                {
                    return;
                }
                SystemAlertsReceived?.Invoke(this, new SystemAlertsEventArgs(intent.Action));
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"OnReceive. Exception: {exception}");
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                SystemAlertsReceived = null;
            }
            base.Dispose(disposing);
        }
    }
}
