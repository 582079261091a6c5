using Android.App;
using Android.App.Admin;
using Android.Content;
using Android.Util;
using Com.TalmeRex.Launcher.WinX.Utility;
using System;

namespace Com.TalmeRex.Launcher.WinX.Services
{
    /// <summary>
    /// Device administration for the launcher, used only to lock the screen (double tap on the
    /// desktop, the lock quick action). Until the user has made the launcher a device admin,
    /// locking asks for that first through the system's add-device-admin screen.
    /// </summary>
    public class DeviceAdminService : IDisposable
    {
        #region Variables
        private static readonly string TAG = "TalmeRexWinX_" + typeof(DeviceAdminService).Name;
        private MainActivityBase mainActivity;
        private DevicePolicyManager devicePolicyManager;
        private ComponentName adminComponent;
        private bool disposedValue;
        #endregion

        #region Constructors
        public DeviceAdminService(MainActivityBase mainActivity)
        {
            this.mainActivity = mainActivity;
            try
            {
                devicePolicyManager = (DevicePolicyManager)mainActivity.GetSystemService(Context.DevicePolicyService);
                adminComponent = new ComponentName(mainActivity, Java.Lang.Class.FromType(typeof(LauncherDeviceAdminReceiver)));
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"DeviceAdminService. Exception: {exception}");
            }
        }
        #endregion

        #region Public methods
        public bool IsAdminActive()
        {
            try
            {
                return devicePolicyManager != null && devicePolicyManager.IsAdminActive(adminComponent);
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"IsAdminActive. Exception: {exception}");
                return false;
            }
        }

        /// <summary>
        /// Asks the user to make the launcher a device admin. True when it already is one or the
        /// system screen that asks was opened; false when that screen cannot be opened.
        /// </summary>
        public bool EnableActiveAdmin()
        {
            try
            {
                if (IsAdminActive())
                {
                    return true;
                }

                var intent = new Intent(DevicePolicyManager.ActionAddDeviceAdmin);
                intent.PutExtra(DevicePolicyManager.ExtraDeviceAdmin, adminComponent);
                return mainActivity.TryStartActivityForResult(intent, ActivityRequestCodes.ADD_DEVICE_ADMIN, Resource.String.errorMessage_actionFailed, "EnableActiveAdmin");
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"EnableActiveAdmin. Exception: {exception}");
                return false;
            }
        }

        public void DisableActiveAdmin()
        {
            try
            {
                if (IsAdminActive())
                {
                    devicePolicyManager.RemoveActiveAdmin(adminComponent);
                }
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"DisableActiveAdmin. Exception: {exception}");
            }
        }

        /// <summary>
        /// Locks the screen now; without admin rights the user is asked to grant them instead.
        /// </summary>
        public void LockScreen()
        {
            try
            {
                if (IsAdminActive())
                {
                    devicePolicyManager.LockNow();
                }
                else
                {
                    EnableActiveAdmin();
                }
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"LockScreen. Exception: {exception}");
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
                    devicePolicyManager = null;
                    adminComponent = null;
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

    /// <summary>
    /// The device admin component the launcher registers; the only policy it uses is locking the
    /// screen (res/xml/device_admin.xml, force-lock).
    /// </summary>
    [BroadcastReceiver(Label = "@string/app_name", Permission = "android.permission.BIND_DEVICE_ADMIN", Exported = true)]
    [MetaData("android.app.device_admin", Resource = "@xml/device_admin")]
    [IntentFilter(new[] { "android.app.action.DEVICE_ADMIN_ENABLED" })]
    public class LauncherDeviceAdminReceiver : DeviceAdminReceiver
    {
    }
}
