/*
 * Fills the cell panel's four text views from the telephone service on each recurring pass of the
 * base class, which is set to repeat every 5000 ms, while the one-time pass does nothing. Each
 * pass reads the carrier, the signal label, the call state label and the roaming flag again. A
 * disposed view gets false without any reading. Otherwise the result is true, even when a read
 * throws; the error is logged and the texts set before it stay.
 */
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Widget;
using System;
using System.Threading.Tasks;

namespace Com.TalmeRex.Launcher.WinX.Views
{
    /// <summary>
    /// The cell signal panel of the taskbar: the carrier, the signal bars, the call state and
    /// whether the phone roams, as TelephoneService reports them. It refreshes every 5 seconds
    /// while shown.
    /// </summary>
    public class CellSignalViewLayout : DynamicViewLayoutBase
    {
        private static readonly string TAG = "TalmeRexWinX_" + typeof(CellSignalViewLayout).Name;

        public CellSignalViewLayout(Context context) : base(context)
        {
        }

        public CellSignalViewLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public CellSignalViewLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        protected CellSignalViewLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// 5000 ms between recurring passes, so the bars and call state lag the phone by at most
        /// about five seconds.
        /// </summary>
        protected override int RecurringIntervalInMilliSeconds => 5000;

        protected override Task OneTimePopulationWorkAsync()
        {
            return Task.CompletedTask;
        }

        protected override Task<bool> RecurringPopulationWorkAsync()
        {
            // A disposed view must not touch its child views, so the service is not read at all.
            if (IsDisposed)
            {
                return Task.FromResult(false);
            }

            try
            {
                var telephoneService = MainActivityBase.TelephoneService;
                FindViewById<TextView>(Resource.Id.cellInfo_carrierName).Text = telephoneService.CarrierName;
                FindViewById<TextView>(Resource.Id.cellInfo_signal).Text = telephoneService.GetCellSignalLabel();
                FindViewById<TextView>(Resource.Id.cellInfo_callState).Text = telephoneService.GetCallStateLabel();
                // The roaming bool picks one of two string resources instead of being shown as
                // true or false.
                FindViewById<TextView>(Resource.Id.cellInfo_roaming).Text = MainActivityBase.GetString(telephoneService.Roaming ? Resource.String.cellInfo_roaming : Resource.String.cellInfo_notRoaming);
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"RecurringPopulationWorkAsync. Exception: {exception}");
            }
            // True even after a logged exception, so a failed read does not change what the pass
            // reports.
            return Task.FromResult(true);
        }
    }
}
