/*
 * Gates the launcher's features behind Android runtime permissions, special access screens and
 * device capability checks, all through one held main activity. Each Check method returns true
 * when the Android version predates the permission or access is already held. Otherwise it starts
 * a request, a rationale dialog or a settings screen and returns false, so the caller must stop
 * and act again later. The request code a caller passes goes to the activity; for runtime requests
 * it comes back into OnRequestPermissionsResult, which uses it to reopen the view that asked.
 * Dispose nulls the activity, so methods that use it must not run afterwards.
 */
using Android;
using Android.App;
using Android.Appwidget;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Com.TalmeRex.Launcher.WinX.Utility;
using Com.TalmeRex.Launcher.WinX.Views;
using System;
using System.Threading.Tasks;

namespace Com.TalmeRex.Launcher.WinX.Services
{
    public class PermissionsManager : IDisposable
    {
        /// <summary>
        /// Log tag for the errors caught below.
        /// </summary>
        private static readonly string TAG = "TalmeRexWinX_" + typeof(PermissionsManager).Name;

        private MainActivityBase mainActivity;
        /// <summary>
        /// Request codes that route results back. The switches below branch on them as case labels,
        /// so their values must stay distinct or the code would not compile.
        /// </summary>
        internal const int AllPermissionsRequestIdFromMainActivity = 0;
        internal const int LocationPermissionRequestIdFromLocationView = 101;
        internal const int LocationPermissionRequestIdFromWifiView = 102;
        internal const int LocationPermissionRequestIdFromCellInfoView = 103;
        internal const int LocationPermissionRequestIdFromQuickActionView = 104;
        internal const int LocationPermissionRequestIdFromVolumeView = 105;
        internal const int DoNotDisturbPermissionRequestIdFromVolumeView = 106;
        internal const int FingerPrintAccessPermissionRequestId = 107;
        internal const int CallPermissionRequestIdFromQuickActionView = 108;

        /// <summary>
        /// CheckPermission tests only the first entry of each group, so here fine location decides
        /// for the pair.
        /// </summary>
        private readonly string[] LocationPermissions = { Manifest.Permission.AccessFineLocation, Manifest.Permission.AccessCoarseLocation };
        private readonly string[] StoragePermissions = { Manifest.Permission.ReadExternalStorage, Manifest.Permission.WriteExternalStorage };
        private readonly string[] FingerprintScanPermissions = { Manifest.Permission.UseBiometric };
        private readonly string[] CallPermissions = { Manifest.Permission.CallPhone };
        private readonly string[] AccessNotificatonPermissions = { Manifest.Permission.AccessNotificationPolicy };

        /// <summary>
        /// Eight permissions asked for together under request code 0, which
        /// OnRequestPermissionsResult maps to no view.
        /// </summary>
        private readonly string[] AllPermissions = { Manifest.Permission.AccessCoarseLocation,
            Manifest.Permission.AccessFineLocation, Manifest.Permission.Camera,
            Manifest.Permission.ReadExternalStorage, Manifest.Permission.WriteExternalStorage,
            Manifest.Permission.MediaContentControl, Manifest.Permission.ManageDocuments, Manifest.Permission.AccessNotificationPolicy };

        public PermissionsManager(MainActivityBase mainActivity)
        {
            this.mainActivity = mainActivity;
        }

        /// <summary>
        /// Runs after the system permission dialog answers. Only the first grant result is
        /// examined, so in a multi-permission request the first permission alone decides, and a
        /// denial or empty result does nothing. Codes with no case, such as 0 and the fingerprint
        /// code, leave viewId at 0 and nothing reopens. The call code instead calls
        /// QuickActionViewLayout.OpenMobileHotSpotSettings.
        /// </summary>
        public async Task OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            if (grantResults != null && grantResults.Length > 0 && grantResults[0] == Permission.Granted)
            {
                int viewId = 0;
                switch (requestCode)
                {
                    case LocationPermissionRequestIdFromLocationView:
                        viewId = Resource.Id.LocationView;
                        break;
                    case LocationPermissionRequestIdFromWifiView:
                        viewId = Resource.Id.wifiView;
                        break;
                    case LocationPermissionRequestIdFromQuickActionView:
                        viewId = Resource.Id.quickActionOptionsView;
                        break;
                    case LocationPermissionRequestIdFromCellInfoView:
                        viewId = Resource.Id.cellSignalView;
                        break;
                    case LocationPermissionRequestIdFromVolumeView:
                    case DoNotDisturbPermissionRequestIdFromVolumeView:
                        viewId = Resource.Id.volumeView;
                        break;
                    case CallPermissionRequestIdFromQuickActionView:
                        QuickActionViewLayout.OpenMobileHotSpotSettings(mainActivity);
                        break;
                }

                if (viewId != 0)
                {
                    // Reopens the view that asked for the permission so it can load now that
                    // access is granted, as a tap on its taskbar button would.
                    await WindowsTaskBarLayout.OnButtonClickAsync(viewId);
                }
            }
        }

        internal bool CheckFingerprintScanPermission(int permisisonRequestId)
        {
            // The biometric permission exists from Android 9; before it, fingerprint access is
            // granted at install time.
            return CheckPermission(FingerprintScanPermissions, BuildVersionCodes.P, permisisonRequestId);
        }

        /// <summary>
        /// Phone calls became a runtime permission in Android 6 (API 23), so older versions pass at
        /// once.
        /// </summary>
        internal bool CheckPhoneCallPermission(int permisisonRequestId)
        {
            return CheckPermission(CallPermissions, BuildVersionCodes.M, permisisonRequestId);
        }

        /// <summary>
        /// Passes when fine location is granted. A false result only means a request was started,
        /// not that it was denied.
        /// </summary>
        public bool CheckLocationPermission(int permisisonRequestId)
        {
            return CheckPermission(LocationPermissions, BuildVersionCodes.M, permisisonRequestId);
        }

        /// <summary>
        /// Do Not Disturb access is granted by the user in the system's policy access screen, not
        /// as a runtime permission; without it that screen is opened and false returned.
        /// </summary>
        internal bool CheckDontDisurbPermission(int permisisonRequestId)
        {
            // Policy access exists only from Android 6; the system notification manager reports
            // whether the user has granted it.
            if (Build.VERSION.SdkInt < BuildVersionCodes.M || ((NotificationManager)mainActivity.GetSystemService(Context.NotificationService)).IsNotificationPolicyAccessGranted)
            {
                return true;
            }

            // The screen opens as a plain activity, not for a result, so the caller learns of a
            // grant only when it checks again.
            mainActivity.StartActivity(new Intent(Android.Provider.Settings.ActionNotificationPolicyAccessSettings));
            return false;
        }

        /// <summary>
        /// Shared path for runtime permissions: it checks only permissions[0] but requests the
        /// whole array. When the system says a rationale is due, as after an earlier denial, a
        /// dialog shows the request's justification text and the request waits for its OK button;
        /// otherwise the request goes out at once. Either way, false comes back before the user
        /// answers.
        /// </summary>
        private bool CheckPermission(string[] permissions, BuildVersionCodes qualifiedVersion, int permisisonRequestId)
        {
            if (Build.VERSION.SdkInt < qualifiedVersion || mainActivity.CheckSelfPermission(permissions[0]) == Permission.Granted)
            {
                return true;
            }

            if (mainActivity.ShouldShowRequestPermissionRationale(permissions[0]))
            {
                AlertDialog.Builder builder = new AlertDialog.Builder(mainActivity);
                // The message id comes from GetJustificationMessageResourceId, which returns 0 for
                // codes it does not list.
                builder.SetMessage(GetJustificationMessageResourceId(permisisonRequestId)).SetTitle(Resource.String.PermissionRationale);
                builder.SetPositiveButton(Resource.String.okay, (senderAlert, args) =>
                {
                    RequestPermissionFromMainActivity(permissions, permisisonRequestId);
                });
                builder.Create().Show();
                return false;
            }

            RequestPermissionFromMainActivity(permissions, permisisonRequestId);
            return false;
        }

        /// <summary>
        /// Both storage permissions must be granted. Unlike CheckPermission, this shows no
        /// rationale and goes straight to the request.
        /// </summary>
        internal bool CheckStoragePermission(int permisisonRequestId)
        {
            if (Build.VERSION.SdkInt < BuildVersionCodes.M || mainActivity.CheckSelfPermission(StoragePermissions[0]) == Permission.Granted && mainActivity.CheckSelfPermission(StoragePermissions[1]) == Permission.Granted)
            {
                return true;
            }

            RequestPermissionFromMainActivity(StoragePermissions, permisisonRequestId);
            return false;
        }

        /// <summary>
        /// Maps each request code to its rationale string; code 0 and any unlisted code fall to the
        /// default and get 0.
        /// </summary>
        private int GetJustificationMessageResourceId(int permissionRequestId)
        {
            switch (permissionRequestId)
            {
                case LocationPermissionRequestIdFromLocationView:
                    return Resource.String.LocationPermissionJustificationFromLocationView;
                case LocationPermissionRequestIdFromWifiView:
                    return Resource.String.LocationPermissionJustificationFromWifiView;
                case LocationPermissionRequestIdFromQuickActionView:
                    return Resource.String.LocationPermissionJustificationFromQuickActionView;
                case LocationPermissionRequestIdFromCellInfoView:
                    return Resource.String.LocationPermissionJustificationFromCellInfoView;
                case LocationPermissionRequestIdFromVolumeView:
                    return Resource.String.LocationPermissionJustificationFromVolumeView;
                case FingerPrintAccessPermissionRequestId:
                    return Resource.String.BiometricAccessPermissionRequestId;
                case DoNotDisturbPermissionRequestIdFromVolumeView:
                    return Resource.String.DoNotDisturbPermissionJustificationFromVolumeView;
                case CallPermissionRequestIdFromQuickActionView:
                    return Resource.String.CallPermissionRequestId;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Below Android 6, permissions are granted at install, so there is nothing to ask for.
        /// </summary>
        public void RequestAllNeededPermissions()
        {
            if (Build.VERSION.SdkInt < BuildVersionCodes.M)
            {
                return;
            }

            RequestPermissionFromMainActivity(AllPermissions, AllPermissionsRequestIdFromMainActivity);
        }

        /// <summary>
        /// Every runtime request goes through here, and the answer arrives later through the
        /// activity's permission result callback. If the request throws, the error is passed as
        /// text to ExceptionHandler.SendEmailForBenignExceptions and not rethrown, so callers never
        /// see it.
        /// </summary>
        private void RequestPermissionFromMainActivity(string[] permissions, int requestCode)
        {
            try
            {
                mainActivity.RequestPermissions(permissions, requestCode);
            }
            catch (Exception ex)
            {
                string method = "PermissionsManager.RequestPermissionFromMainActivity";
                string msg = $"Method: {method}, Error: {ex}";
                ExceptionHandler.SendEmailForBenignExceptions(mainActivity, msg);
            }
        }

        /// <summary>
        /// Opens the notification listener settings screen only when the launcher's listener is not
        /// enabled.
        /// </summary>
        private void CheckNLSettings()
        {
            if (!IsNotificationServiceEnabled())
            {
                mainActivity.StartActivity(new Android.Content.Intent("android.settings.ACTION_NOTIFICATION_LISTENER_SETTINGS"));
            }
        }

        /// <summary>
        /// The secure setting lists enabled notification listener components as text. This tests
        /// whether that text contains the simple class name of LauncherNotificationListenerService;
        /// a null setting gives false.
        /// </summary>
        public bool IsNotificationServiceEnabled()
        {
            string service = typeof(LauncherNotificationListenerService).Name;
            var enabledListeners = Android.Provider.Settings.Secure.GetString(mainActivity.ContentResolver, "enabled_notification_listeners");
            return enabledListeners != null && enabledListeners.Contains(service);
        }

        /// <summary>
        /// Storage access for backups and the file explorer. Below Android 11 it is the read and
        /// write storage permission pair; from Android 11 on it is all-files access, which only
        /// the system settings screen can grant, so that screen is opened for a result under the
        /// request code.
        /// </summary>
        public bool CheckWriteStoragePermission(int permisisonRequestId)
        {
            if (Build.VERSION.SdkInt < BuildVersionCodes.R)
            {
                return CheckStoragePermission(permisisonRequestId);
            }

            if (Android.OS.Environment.IsExternalStorageManager)
            {
                return true;
            }

            try
            {
                Intent intent = new Intent(Android.Provider.Settings.ActionManageAppAllFilesAccessPermission, Android.Net.Uri.Parse("package:" + mainActivity.PackageName));
                // The outcome goes to the activity's result callback under this request code, not
                // to OnRequestPermissionsResult. A failure to open the screen is only logged; both
                // paths return false.
                mainActivity.StartActivityForResult(intent, permisisonRequestId);
            }
            catch (Exception ex)
            {
                Android.Util.Log.Error(TAG, $"CheckWriteStoragePermission. Exception: {ex}");
            }

            return false;
        }

        /// <summary>
        /// Whether the launcher may change system settings (needed to switch Wi-Fi on old
        /// Android). When it may not, the system screen that grants it is opened and false is
        /// returned.
        /// </summary>
        public bool CheckSystemWritePermission()
        {
            if (Build.VERSION.SdkInt < BuildVersionCodes.M || Android.Provider.Settings.System.CanWrite(mainActivity))
            {
                return true;
            }

            try
            {
                // The screen opens without a result, so the caller must check again once the user
                // returns. If it cannot start, the error is logged and false is still returned.
                Intent intent = new Intent(Android.Provider.Settings.ActionManageWriteSettings, Android.Net.Uri.Parse("package:" + mainActivity.PackageName));
                mainActivity.StartActivity(intent);
            }
            catch (Exception ex)
            {
                Android.Util.Log.Error(TAG, $"CheckSystemWritePermission. Exception: {ex}");
            }

            return false;
        }

        /// <summary>
        /// These two ask the package manager whether the hardware feature exists, not whether any
        /// permission is held.
        /// </summary>
        public bool IsBluetoothFeatureAvailable()
        {
            return mainActivity.PackageManager.HasSystemFeature(PackageManager.FeatureBluetooth);
        }

        public bool IsTelephonyFeatureAvailable()
        {
            return mainActivity.PackageManager.HasSystemFeature(PackageManager.FeatureTelephony);
        }

        /// <summary>
        /// True when some app on the device offers shortcuts to add.
        /// </summary>
        public bool DoesPickShortcutIntentExistOnDevice()
        {
            return DoesIntentExistOnDevice(new Intent(Intent.ActionCreateShortcut));
        }

        public bool DoesPickWidgetIntentExistOnDevice()
        {
            return DoesIntentExistOnDevice(new Intent(AppWidgetManager.ActionAppwidgetPick));
        }

        public bool DoesLanguageSettingsIntentExistOnDevice()
        {
            return DoesIntentExistOnDevice(new Intent(Android.Provider.Settings.ActionLocaleSettings));
        }

        /// <summary>
        /// ResolveActivity with no flags returns null when no installed activity handles the
        /// intent. An exception is logged and also counts as absent.
        /// </summary>
        private bool DoesIntentExistOnDevice(Intent intent)
        {
            try
            {
                return mainActivity.PackageManager.ResolveActivity(intent, (PackageInfoFlags)0) != null;
            }
            catch (Exception ex)
            {
                Android.Util.Log.Error(TAG, $"DoesIntentExistOnDevice. Exception: {ex}");
                return false;
            }
        }

        /// <summary>
        /// Drops the activity, so a manager kept after the activity's teardown does not hold it.
        /// </summary>
        public void Dispose()
        {
            mainActivity = null;
        }
    }
}
