/*
 * Adjusts the base app service with one-time data updates and a fixed set of help videos. Each
 * processing hook runs its base implementation first, then applies a change only while the stored
 * feature version is below a threshold. AnyOtherProcessing switches the legacy Windows 10 style to
 * Win10Modern. The desktop, tiled and pinned hooks each reassign the icon of the This PC shortcut
 * and save that collection. InitializeYoutubeVideos fills the welcome and release video
 * collections before the base initialization runs.
 */
using Android.Content.Res;
using Com.TalmeRex.Launcher.WinX.Api;
using Com.TalmeRex.Launcher.WinX.Data.App;
using Com.TalmeRex.Launcher.WinX.Utility;
using System.Collections.Generic;

namespace Com.TalmeRex.Launcher.WinX.Services
{
    public class AppService : AppServiceBase
    {
        #region Overridden Methods

        /// <summary>
        /// The style switch only runs when storage is below feature version 7. A stored version of
        /// 7 or higher leaves the user's style as it is.
        /// </summary>
        protected override void AnyOtherProcessing()
        {
            base.AnyOtherProcessing();

            // The version comes from local storage, so this check only matches data written before
            // version 7. Once storage reports 7 or more, the block is skipped.
            if (mainActivity.LocalStorageService.FeatureVersion < 7)
            {
                if (mainActivity.LauncherSettings.IsLegacyWindows10Mode)
                {
                    mainActivity.LauncherSettings.UpdateLauncherStyleSetting(LauncherStyle.Win10Modern);
                }
            }
        }

        /// <summary>
        /// The shortcut is looked up in the desktopApps collection, not in initialDesktopApps. It
        /// matches on the This PC package name with a null second key.
        /// </summary>
        protected override void DesktopAppsProcessing(List<DesktopApp> initialDesktopApps)
        {
            base.DesktopAppsProcessing(initialDesktopApps);

            if (mainActivity.LocalStorageService.FeatureVersion < 8)
            {
                var appUniqueInfo = new AppUniqueInfo(ThisPCShortcutPackageName, null);
                var desktopApp = FindUniqueItem(desktopApps, appUniqueInfo);

                if (desktopApp is not null)
                {
                    // The icon is reassigned and saved only when the shortcut exists. If it is
                    // missing, nothing is written to storage.
                    desktopApp.IconResource = Resource.Drawable.vault_round;
                    SaveDesktopAppsToStorage();
                }
            }
        }

        /// <summary>
        /// This does the same icon update as the desktop hook, but searches GetTiledApps() and
        /// saves only the tiled collection.
        /// </summary>
        protected override void TiledAppsProcessing(List<App> tiledpApps)
        {
            base.TiledAppsProcessing(tiledpApps);

            if (mainActivity.LocalStorageService.FeatureVersion < 8)
            {
                var appUniqueInfo = new AppUniqueInfo(ThisPCShortcutPackageName, null);
                var tiledApp = FindUniqueItem(GetTiledApps(), appUniqueInfo);

                if (tiledApp is not null)
                {
                    tiledApp.IconResource = Resource.Drawable.vault_round;
                    SaveTiledAppsToStorage();
                }
            }
        }

        /// <summary>
        /// This does the same icon update again, but for GetPinnedApps(), saving only the pinned
        /// collection.
        /// </summary>
        protected override void PinnedAppsProcessing(List<App> pinnedApps)
        {
            base.PinnedAppsProcessing(pinnedApps);

            if (mainActivity.LocalStorageService.FeatureVersion < 8)
            {
                var appUniqueInfo = new AppUniqueInfo(ThisPCShortcutPackageName, null);
                var pinnedApp = FindUniqueItem(GetPinnedApps(), appUniqueInfo);

                if (pinnedApp is not null)
                {
                    pinnedApp.IconResource = Resource.Drawable.vault_round;
                    SavePinnedAppsToStorage();
                }
            }
        }

        /// <summary>
        /// Welcome videos are keyed 1 and 2. Release videos are appended in the order written here.
        /// Each entry is a web-type DesktopApp whose PackageName holds the video address and whose
        /// Label comes from string resources.
        /// </summary>
        protected override void InitializeYoutubeVideos()
        {
            WelcomeVideoApps.Add(1, new DesktopApp()
            {
                PackageName = "https://youtu.be/DxV63Qr2zio",
                Label = mainActivity.GetString(Api.Resource.String.helpPage_introduction_video),
                AppType = AppType.Web,
            });

            WelcomeVideoApps.Add(2, new DesktopApp()
            {
                PackageName = "https://youtu.be/46vxcOUP65o",
                Label = mainActivity.GetString(Api.Resource.String.paymentControl_viewPremiumFeatures),
                AppType = AppType.Web,
            });

            // The format resource is read once and reused, and string.Format puts the version text
            // into each label. For example, "22.5" is placed into the release-version format for
            // the first entry.
            var releaseVideoFormat = mainActivity.GetString(Api.Resource.String.helpPage_releaseVersion_videoFormat);

            VersionReleaseVideoApps.Add(new DesktopApp()
            {
                PackageName = "https://youtu.be/zIW0VsoELSg",
                Label = string.Format(releaseVideoFormat, "22.5"),
                AppType = AppType.Web
            });

            VersionReleaseVideoApps.Add(new DesktopApp()
            {
                PackageName = "https://youtu.be/GlQmJpEkWH0",
                Label = string.Format(releaseVideoFormat, "22.2"),
                AppType = AppType.Web
            });

            VersionReleaseVideoApps.Add(new DesktopApp()
            {
                PackageName = "https://youtu.be/lr1KsIu7QrM",
                Label = string.Format(releaseVideoFormat, "21.9"),
                AppType = AppType.Web
            });

            VersionReleaseVideoApps.Add(new DesktopApp()
            {
                PackageName = "https://youtu.be/C7E4SDEuMm4",
                Label = string.Format(releaseVideoFormat, "21.2"),
                AppType = AppType.Web
            });

            // The base call comes last, so the base implementation already sees the entries added
            // above.
            base.InitializeYoutubeVideos();
        }

        #endregion Overridden Methods
    }
}
