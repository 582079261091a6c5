using Android.Content;
using Android.Content.PM;
using Android.Util;
using Com.TalmeRex.Launcher.WinX.Utility;
using System;

namespace Com.TalmeRex.Launcher.WinX.Services
{
    /// <summary>
    /// Offers, once, to make this launcher the device's home app when another one is the default.
    /// </summary>
    public class DefaultLauncherManager : IDisposable
    {
        private static readonly string TAG = "TalmeRexWinX_" + typeof(DefaultLauncherManager).Name;

        private MainActivity mainActivity;
        private bool disposedValue;

        public DefaultLauncherManager(MainActivity mainActivity)
        {
            this.mainActivity = mainActivity;
        }

        /// <summary>
        /// True when the home intent resolves to this launcher.
        /// </summary>
        private bool IsThisLauncherDefault()
        {
            var homeIntent = new Intent(Intent.ActionMain);
            homeIntent.AddCategory(Intent.CategoryHome);
            var resolveInfo = mainActivity.PackageManager.ResolveActivity(homeIntent, PackageInfoFlags.MatchDefaultOnly);
            return resolveInfo?.ActivityInfo?.PackageName == mainActivity.PackageName;
        }

        /// <summary>
        /// When this launcher is not the home app and the user was not asked before, asks whether
        /// to change it and opens the system's home app setting on yes. The question is asked only
        /// once either way.
        /// </summary>
        public void MakeThisLauncherDefault()
        {
            try
            {
                var localStorageService = mainActivity.LocalStorageService;
                if (localStorageService.AskedQuestionAboutLauncherChange || IsThisLauncherDefault())
                {
                    return;
                }

                localStorageService.AskedQuestionAboutLauncherChange = true;
                BaseUtilities.ShowDialogForConfirmation(mainActivity,
                    positiveClickFunction: OpenHomeSettings,
                    null,
                    titleId: Resource.String.defaultLauncher_dialogTitle,
                    Resource.String.defaultLauncher_dialogMessage);
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"MakeThisLauncherDefault. Exception: {exception}");
            }
        }

        private void OpenHomeSettings()
        {
            var intent = new Intent(Android.Provider.Settings.ActionHomeSettings);
            intent.AddFlags(ActivityFlags.NewTask);
            mainActivity?.TryStartActivity(intent, Resource.String.error_cantopen_app, "DefaultLauncherManager.OpenHomeSettings", false);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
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
    }
}
