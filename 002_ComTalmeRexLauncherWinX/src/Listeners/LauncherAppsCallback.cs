using Android.Content.PM;
using Android.OS;
using Android.Util;
using Com.TalmeRex.Launcher.WinX.Services;
using System;

namespace Com.TalmeRex.Launcher.WinX.Listeners
{
    /// <summary>
    /// Follows the app changes that come without a package broadcast: apps on removable storage
    /// becoming available or unavailable. Added, removed and changed packages come through
    /// AppChangeReceiver.
    /// </summary>
    public class LauncherAppsCallback : LauncherApps.Callback
    {
        private static readonly string TAG = "TalmeRexWinX_" + typeof(LauncherAppsCallback).Name;

        private AppServiceBase appService;

        public LauncherAppsCallback(AppServiceBase appService)
        {
            this.appService = appService;
        }

        public override void OnPackageAdded(string packageName, UserHandle user)
        {
        }

        public override void OnPackageRemoved(string packageName, UserHandle user)
        {
        }

        public override void OnPackageChanged(string packageName, UserHandle user)
        {
        }

        public override void OnPackagesAvailable(string[] packageNames, UserHandle user, bool replacing)
        {
            ReloadApps();
        }

        public override void OnPackagesUnavailable(string[] packageNames, UserHandle user, bool replacing)
        {
            ReloadApps();
        }

        private void ReloadApps()
        {
            try
            {
                appService?.LoadApps();
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"ReloadApps. Exception: {exception}");
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                appService = null;
            }

            base.Dispose(disposing);
        }
    }
}
