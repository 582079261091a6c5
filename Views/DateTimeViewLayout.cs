/*
 * Fills the taskbar's date and time panel through the DynamicViewLayoutBase hooks.
 * OneTimePopulationWorkAsync sizes the calendar from the launcher settings and moves it to today.
 * RecurringPopulationWorkAsync runs at the 1000 ms interval set here and writes the current time
 * and date into two text views. Each call looks its views up by id.
 */
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Widget;
using Com.TalmeRex.Launcher.WinX.Utility;
using System;
using System.Threading.Tasks;

namespace Com.TalmeRex.Launcher.WinX.Views
{
    /// <summary>
    /// The date and time panel of the taskbar: the time and date in the launcher's culture, and
    /// a month calendar sized by LauncherSettings.CalendarWidth and CalendarHeight. The time
    /// refreshes every second while shown.
    /// </summary>
    public class DateTimeViewLayout : DynamicViewLayoutBase
    {
        private static readonly string TAG = "TalmeRexWinX_" + typeof(DateTimeViewLayout).Name;

        public DateTimeViewLayout(Context context) : base(context)
        {
        }

        public DateTimeViewLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public DateTimeViewLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        protected DateTimeViewLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        protected override int RecurringIntervalInMilliSeconds => 1000;

        /// <summary>
        /// Each opening sizes the calendar and selects today.
        /// </summary>
        protected override Task OneTimePopulationWorkAsync()
        {
            try
            {
                var calendarView = FindViewById<CalendarView>(Resource.Id.calendarView);
                var layoutParameters = calendarView.LayoutParameters;
                layoutParameters.Width = MainActivityBase.LauncherSettings.CalendarWidth;
                layoutParameters.Height = MainActivityBase.LauncherSettings.CalendarHeight;
                calendarView.LayoutParameters = layoutParameters;
                // CalendarView.Date takes milliseconds since the Unix epoch, which is why
                // DateTimeOffset.Now is converted.
                calendarView.Date = DateTimeOffset.Now.ToUnixTimeMilliseconds();
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"OneTimePopulationWorkAsync. Exception: {exception}");
            }
            return Task.CompletedTask;
        }

        protected override Task<bool> RecurringPopulationWorkAsync()
        {
            // The method stops before touching any view once disposed. This is the only path that
            // returns false; every other run returns true.
            if (IsDisposed)
            {
                return Task.FromResult(false);
            }

            // Both texts use the same now, so the time and the date come from one instant.
            var now = DateTime.Now;
            // The time view gets format "{1}" and the date view gets "{0}", both passed to
            // DateTimeToLocalString with the activity.
            FindViewById<TextView>(Resource.Id.dateTimeView_time).Text = BaseUtilities.DateTimeToLocalString(MainActivityBase, now, "{1}");
            FindViewById<TextView>(Resource.Id.dateTimeView_date).Text = BaseUtilities.DateTimeToLocalString(MainActivityBase, now, "{0}");
            return Task.FromResult(true);
        }
    }
}
