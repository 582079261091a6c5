using Android.Content;
using Android.Runtime;
using Android.Util;
using Com.TalmeRex.Launcher.WinX.Utility;
using System;
using System.Threading.Tasks;

namespace Com.TalmeRex.Launcher.WinX.Services
{
    /// <summary>
    /// Catches exceptions nothing else handled (on any thread, and faulted tasks nobody
    /// awaited) and stores the report, so that on the next start the user is asked whether to
    /// send it by e-mail. Handled, benign faults are only logged.
    /// </summary>
    public class ExceptionHandler : IDisposable
    {
        #region Variables
        private static readonly string TAG = "TalmeRexWinX_" + typeof(ExceptionHandler).Name;
        private MainActivityBase mainActivity;
        private bool disposedValue;
        #endregion

        #region Constructors
        public ExceptionHandler(MainActivityBase mainActivity)
        {
            this.mainActivity = mainActivity;
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;
            AndroidEnvironment.UnhandledExceptionRaiser += AndroidEnvironment_UnhandledExceptionRaiser;
        }
        #endregion

        #region Public methods
        /// <summary>
        /// A fault that was handled but is worth a look: it is logged with where it happened.
        /// </summary>
        public static void SendEmailForBenignExceptions(MainActivityBase mainActivity, string message)
        {
            Log.Error(TAG, $"SendEmailForBenignExceptions. {message}");
        }

        /// <summary>
        /// If the last run crashed, asks (on the UI thread) whether to e-mail the crash report;
        /// yes opens the e-mail app with the report. The stored report is cleared either way.
        /// </summary>
        public void CheckLastLoadCrashMessageAndAskEmailPermission()
        {
            try
            {
                var localStorageService = mainActivity?.LocalStorageService;
                string crashMessage = localStorageService?.AppCrashMessageFromLastRun;
                if (string.IsNullOrEmpty(crashMessage))
                {
                    return;
                }

                // Null is ignored by the setter, so an empty string clears the report.
                localStorageService.AppCrashMessageFromLastRun = string.Empty;

                var activity = mainActivity;
                activity.RunOnUiThread(() =>
                {
                    activity.ShowDialogForConfirmation(() => SendCrashReportEmail(activity, crashMessage), null,
                        Resource.String.crashReport_title, Resource.String.crashReport_askToSendEmail);
                });
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"CheckLastLoadCrashMessageAndAskEmailPermission. Exception: {exception}");
            }
        }
        #endregion

        #region Private methods
        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            StoreCrashMessage(e.ExceptionObject?.ToString());
        }

        private void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            StoreCrashMessage(e.Exception?.ToString());
        }

        private void AndroidEnvironment_UnhandledExceptionRaiser(object sender, RaiseThrowableEventArgs e)
        {
            StoreCrashMessage(e.Exception?.ToString());
        }

        private void StoreCrashMessage(string crashMessage)
        {
            try
            {
                Log.Error(TAG, $"Unhandled exception: {crashMessage}");
                if (mainActivity?.LocalStorageService != null && !string.IsNullOrEmpty(crashMessage))
                {
                    mainActivity.LocalStorageService.AppCrashMessageFromLastRun = crashMessage;
                }
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"StoreCrashMessage. Exception: {exception}");
            }
        }

        private static void SendCrashReportEmail(MainActivityBase activity, string crashMessage)
        {
            var intent = new Intent(Intent.ActionSend);
            intent.SetType("message/rfc822");
            intent.PutExtra(Intent.ExtraSubject, activity.GetString(Resource.String.crashReport_title));
            intent.PutExtra(Intent.ExtraText, crashMessage);
            activity.TryStartActivity(Intent.CreateChooser(intent, activity.GetString(Resource.String.crashReport_title)), Resource.String.errorMessage_actionFailed, "SendCrashReportEmail", false);
        }
        #endregion

        #region Dispose
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    AppDomain.CurrentDomain.UnhandledException -= CurrentDomain_UnhandledException;
                    TaskScheduler.UnobservedTaskException -= TaskScheduler_UnobservedTaskException;
                    AndroidEnvironment.UnhandledExceptionRaiser -= AndroidEnvironment_UnhandledExceptionRaiser;
                    mainActivity = null;
                }
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
