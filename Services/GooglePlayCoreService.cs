/*
 * Wraps the Play Core update and review managers, which the constructor creates. Each public
 * method starts a Play task and handles its result in a callback through the nested
 * OnSuccessListener, which turns the Java listener interface into a C# action. The callbacks check
 * the result's type and that mainActivity is still set, because a result can arrive after Dispose
 * has cleared it. Failures are logged and never rethrown, and a failed task has no listener, so
 * the caller sees nothing.
 */
using Android.Util;
using System;
using System.Threading.Tasks;
using Xamarin.Google.Android.Play.Core.AppUpdate;
using Xamarin.Google.Android.Play.Core.Install.Model;
using Xamarin.Google.Android.Play.Core.Review;
using Xamarin.Google.Android.Play.Core.Tasks;

namespace Com.TalmeRex.Launcher.WinX.Services
{
    /// <summary>
    /// Google Play Core: the in-app update (a flexible update is started when Play reports a
    /// newer version) and the in-app review (Play decides whether the review card shows).
    /// </summary>
    public class GooglePlayCoreService : IDisposable
    {
        #region Variables
        private static readonly string TAG = "TalmeRexWinX_" + typeof(GooglePlayCoreService).Name;

        /// <summary>
        /// Request code of the update flow (above 99, see ActivityRequestCodes).
        /// </summary>
        private const int UpdateRequestCode = 1500;

        private MainActivityBase mainActivity;
        private IAppUpdateManager appUpdateManager;
        private IReviewManager reviewManager;
        private bool disposedValue;
        #endregion

        #region Constructors
        public GooglePlayCoreService(MainActivityBase mainActivity)
        {
            this.mainActivity = mainActivity;
            try
            {
                // If creation throws, both managers stay null, and the null-conditional calls in
                // the public methods then do nothing.
                appUpdateManager = AppUpdateManagerFactory.Create(mainActivity);
                reviewManager = ReviewManagerFactory.Create(mainActivity);
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"GooglePlayCoreService. Exception: {exception}");
            }
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Asks Play whether a newer version is available and, if so, starts the flexible update.
        /// </summary>
        public async Task CheckIfLauncherRequiresUpdateAsync()
        {
            try
            {
                // Task.Delay(0) returns an already completed task, so the rest of the method runs
                // synchronously on the calling thread.
                await Task.Delay(0);
                // The returned task completes once the listener is attached, not when Play
                // answers; the update check goes on in the callback.
                appUpdateManager?.AppUpdateInfo.AddOnSuccessListener(new OnSuccessListener(result =>
                {
                    try
                    {
                        var appUpdateInfo = result as AppUpdateInfo;
                        // All four checks must pass. For example, an update that is available but
                        // allowed only as Immediate is skipped, because the flow below is started
                        // as Flexible.
                        if (appUpdateInfo != null
                            && appUpdateInfo.UpdateAvailability() == UpdateAvailability.UpdateAvailable
                            && appUpdateInfo.IsUpdateTypeAllowed(AppUpdateType.Flexible)
                            && mainActivity != null)
                        {
                            // The outcome of the update flow comes back to the activity as an
                            // activity result with request code 1500.
                            appUpdateManager.StartUpdateFlowForResult(appUpdateInfo, AppUpdateType.Flexible, mainActivity, UpdateRequestCode);
                        }
                    }
                    catch (Exception exception)
                    {
                        Log.Error(TAG, $"CheckIfLauncherRequiresUpdateAsync. Exception: {exception}");
                    }
                }));
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"CheckIfLauncherRequiresUpdateAsync. Exception: {exception}");
            }
        }

        /// <summary>
        /// Requests the review flow and launches it; Play shows the card only when its quota
        /// allows.
        /// </summary>
        public void LaunchReview()
        {
            try
            {
                // Same pattern as the update check: the review info arrives in the callback, and
                // LaunchReview returns at once.
                reviewManager?.RequestReviewFlow().AddOnSuccessListener(new OnSuccessListener(result =>
                {
                    try
                    {
                        var reviewInfo = result as ReviewInfo;
                        // A result of another type, or an activity already cleared by Dispose,
                        // skips the launch.
                        if (reviewInfo != null && mainActivity != null)
                        {
                            reviewManager.LaunchReviewFlow(mainActivity, reviewInfo);
                        }
                    }
                    catch (Exception exception)
                    {
                        Log.Error(TAG, $"LaunchReview. Exception: {exception}");
                    }
                }));
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"LaunchReview. Exception: {exception}");
            }
        }
        #endregion

        #region Dispose
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // After these are cleared, later calls do nothing, and callbacks still pending
                    // find mainActivity null and skip their work.
                    appUpdateManager = null;
                    reviewManager = null;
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

        /// <summary>
        /// Play Core task listener that hands the result to an action.
        /// </summary>
        private class OnSuccessListener : Java.Lang.Object, IOnSuccessListener
        {
            /// <summary>
            /// The action runs on the thread Play Core uses to deliver task results.
            /// </summary>
            private readonly Action<Java.Lang.Object> onSuccess;

            public OnSuccessListener(Action<Java.Lang.Object> onSuccess)
            {
                this.onSuccess = onSuccess;
            }

            public void OnSuccess(Java.Lang.Object result)
            {
                // A null action makes the callback do nothing.
                onSuccess?.Invoke(result);
            }
        }
    }
}
