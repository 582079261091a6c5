using Android.App;
using Android.Content;
using Android.Hardware.Fingerprints;
using Android.Util;
using Com.TalmeRex.Launcher.WinX.Data.App;
using Com.TalmeRex.Launcher.WinX.Utility;
using System;

namespace Com.TalmeRex.Launcher.WinX.Services
{
    /// <summary>
    /// Guards secure folders and items: an action runs only after the user confirmed who they
    /// are. The system's confirm-credential screen is used, which takes the fingerprint when one
    /// is enrolled and otherwise the screen lock (PIN, pattern or password). A device with neither
    /// cannot confirm anything, so the action does not run and the user is told why.
    /// </summary>
    public class SecurityService : IDisposable
    {
        #region Variables
        private static readonly string TAG = "TalmeRexWinX_" + typeof(SecurityService).Name;
        private MainActivityBase mainActivity;
        private KeyguardManager keyguardManager;
        private Action pendingCallback;
        private bool disposedValue;
        #endregion

        #region Constructors
        public SecurityService(MainActivityBase mainActivity)
        {
            this.mainActivity = mainActivity;
            try
            {
                keyguardManager = (KeyguardManager)mainActivity.GetSystemService(Context.KeyguardService);
                mainActivity.ActivityResultCalled += MainActivity_ActivityResultCalled;
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"SecurityService. Exception: {exception}");
            }
        }
        #endregion

        #region Getters / Setters
        /// <summary>
        /// Whether a fingerprint is enrolled on the device.
        /// </summary>
        public bool IsFingerprintEnrolled
        {
            get
            {
                try
                {
                    var fingerprintManager = (FingerprintManager)mainActivity.GetSystemService(Context.FingerprintService);
                    return fingerprintManager != null && fingerprintManager.IsHardwareDetected && fingerprintManager.HasEnrolledFingerprints;
                }
                catch (Exception exception)
                {
                    Log.Error(TAG, $"IsFingerprintEnrolled. Exception: {exception}");
                    return false;
                }
            }
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Asks the user to confirm with fingerprint or screen lock; callback runs once the
        /// confirmation succeeded. Cancelling, or a device without fingerprint and screen lock,
        /// leaves it unrun.
        /// </summary>
        public void ShowSecurityDialog(Action callback)
        {
            try
            {
                if (!IsFingerprintEnrolled && (keyguardManager == null || !keyguardManager.IsDeviceSecure))
                {
                    Log.Warn(TAG, "ShowSecurityDialog. No fingerprint enrolled and no screen lock set.");
                    BaseUtilities.ShowToast(mainActivity, Resource.String.securityService_noFingerprintOrScreenLock);
                    return;
                }

                Intent intent = keyguardManager.CreateConfirmDeviceCredentialIntent((string)null, (string)null);
                if (intent == null)
                {
                    BaseUtilities.ShowToast(mainActivity, Resource.String.securityService_noFingerprintOrScreenLock);
                    return;
                }

                pendingCallback = callback;
                if (!mainActivity.TryStartActivityForResult(intent, ActivityRequestCodes.CONFIRM_DEVICE_CREDENTIALS, Resource.String.errorMessage_actionFailed, "ShowSecurityDialog"))
                {
                    pendingCallback = null;
                }
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"ShowSecurityDialog. Exception: {exception}");
            }
        }
        #endregion

        #region Private methods
        private void MainActivity_ActivityResultCalled(object sender, ActivityResultEventArgs e)
        {
            if (e.RequestCode != ActivityRequestCodes.CONFIRM_DEVICE_CREDENTIALS)
            {
                return;
            }

            Action callback = pendingCallback;
            pendingCallback = null;
            try
            {
                if (e.ResultCode == Result.Ok)
                {
                    callback?.Invoke();
                }
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"MainActivity_ActivityResultCalled. Exception: {exception}");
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
                    if (mainActivity != null)
                    {
                        mainActivity.ActivityResultCalled -= MainActivity_ActivityResultCalled;
                    }
                    pendingCallback = null;
                    keyguardManager = null;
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
