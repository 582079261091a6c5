/*
 * Checks desktop, taskbar, tiles, start list, backup and billing through MainActivity's services
 * and screen. Each test builds a fresh Launcher and often sets state directly through AppService
 * on the UI thread via Phone.Run. It then waits for idle so the state is saved, and calls Restart
 * where a test needs it read back from storage. TaskbarPins and State turn what the launcher shows
 * or holds into plain values the asserts compare.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.Runtime;
using Com.TalmeRex.Launcher.WinX.Data.App;
using Xunit;

namespace Com.TalmeRex.Launcher.WinX.Tests
{
    /// <summary>One test a job of the start, through MainActivity on the stand-in phone.</summary>
    public class LauncherJobsTests
    {
        /// <summary>
        /// Picks installed apps by their exact label; a label that matches none just adds nothing
        /// to the list.
        /// </summary>
        private static List<IAppUniqueInfo> Apps(Launcher phone, params string[] labels) =>
            phone.Activity.AppService.GetAllInstalledApps().Where(a => labels.Contains(a.Label)).Cast<IAppUniqueInfo>().ToList();

        private static string[] TaskbarPins()
        {
            Phone.Idle();
            var tray = (Android.Views.ViewGroup)Screen.Find("@id/appsTray");
            // Each child of the tray is an IAppUniqueInfo; their package names are read on the UI
            // thread in tray order.
            return Phone.Run(() => Enumerable.Range(0, tray.ChildCount).Select(i => ((IAppUniqueInfo)tray.GetChildAt(i)).PackageName).ToArray());
        }

        [Fact]
        public void StartShowsTheSavedDesktopAndTaskbar()
        {
            using var phone = new Launcher();
            Phone.Run(() =>
            {
                // AppService calls run on the UI thread through Phone.Run.
                phone.Activity.AppService.AddAppsToDesktopView(Apps(phone, "Mail"));
                phone.Activity.AppService.PinApps(Apps(phone, "Camera"));
            });
            // Waiting for idle lets the change be saved before Restart reloads it.
            Phone.Idle();
            phone.Restart();

            // Recycle Bin and This PC are on the desktop along with the added app; texts are
            // sorted because their order is not part of the check.
            Assert.Equal(new[] { "Mail", "Recycle Bin", "This PC" }, Launcher.Texts("view_desktop").OrderBy(t => t));
            Assert.Equal(new[] { "com.example.camera" }, TaskbarPins());
            Assert.NotNull(Screen.Find("@id/windowsFontIconButton"));
            // The date and time button shows one text that holds a time with a colon.
            Assert.Contains(":", Launcher.Texts("dateTimeButton").Single());
        }

        [Fact]
        public void TappingAnIconLaunchesItsApp()
        {
            using var phone = new Launcher();
            Phone.Run(() =>
            {
                phone.Activity.AppService.AddAppsToDesktopView(Apps(phone, "Mail"));
                phone.Activity.AppService.PinApps(Apps(phone, "Camera"));
            });
            Phone.Idle();
            phone.TakeOutput();

            Screen.Tap("\"Mail\"");
            // The intent names the package and activity given for Mail in device.json.
            Assert.Contains("[activity] android.intent.action.MAIN com.example.mail/com.example.mail.Inbox", phone.TakeOutput());
            // Camera is the only pin, so the first icon in the tray is its icon.
            Screen.Tap(Launcher.Within("appsTray", "iconView"));
            Assert.Contains("com.example.camera/com.example.camera.Camera", phone.TakeOutput());
            Screen.Tap("@id/windowsFontIconButton");
            Screen.Tap("\"Browser\"");
            Assert.Contains("com.example.browser/com.example.browser.Main", phone.TakeOutput());
        }

        [Fact]
        public void AnIconMenuItemChangesWhatItSaysAndPersists()
        {
            using var phone = new Launcher();
            Screen.Tap("@id/windowsFontIconButton");
            Screen.LongPress("\"Mail\"");
            Screen.Tap("\"Pin to taskbar\"");
            Screen.LongPress("\"Mail\"");
            // Once Mail is pinned, its menu no longer offers to pin it.
            Assert.False(Launcher.Shows("\"Pin to taskbar\""));
            Screen.Tap("\"Hide\"");

            phone.Restart();
            Assert.Equal(new[] { "com.example.mail" }, TaskbarPins());
            // After Restart the pin comes back from storage, and the tray icon's menu now offers
            // unpinning.
            Screen.LongPress(Launcher.Within("appsTray", "iconView"));
            Assert.True(Launcher.Shows("\"Unpin from taskbar\""));
            Screen.Tap("@id/windowsFontIconButton");
            Assert.DoesNotContain("Mail", Launcher.Texts("startButtonWin10"));
            Assert.Contains("Camera", Launcher.Texts("startButtonWin10"));
        }

        [Fact]
        public void AnInstalledAppIsNewAndCanBePinnedAndUninstallingRemovesItFromDesktopTaskbarAndTiles()
        {
            using var phone = new Launcher();
            Phone.Install("com.example.games", "Games");
            Screen.Tap("@id/windowsFontIconButton");
            // A new install is listed under the New header with a Clear entry, before the B group.
            Assert.Equal(new[] { "New", "Clear", "Games", "B" }, Launcher.Texts("layout_appsStatCollectionView").Take(4));
            Screen.LongPress("\"Games\"");
            Screen.Tap("\"Pin to taskbar\"");
            Phone.Run(() =>
            {
                phone.Activity.AppService.AddAppsToDesktopView(Apps(phone, "Games"));
                // With false the app goes to the Start tiles, not the taskbar, as the State check
                // in the backup test shows.
                phone.Activity.AppService.PinApps(Apps(phone, "Games"), false);
            });
            Assert.Contains("com.example.games", TaskbarPins());
            Assert.Contains("Games", Launcher.Texts("view_desktop"));
            Assert.Contains("Games", Launcher.Texts("layout_pinnedAppsContainer"));

            // Uninstalling removes the app from taskbar, desktop and start list.
            Phone.Uninstall("com.example.games");
            Assert.DoesNotContain("com.example.games", TaskbarPins());
            Assert.DoesNotContain("Games", Launcher.Texts("view_desktop"));
            Assert.DoesNotContain("Games", Launcher.Texts("startButtonWin10"));

            Phone.Install("com.example.note", "Note");
            // Notes is the app from device.json; the new app is labelled "Note", so Apps picks
            // only the first.
            Phone.Run(() => phone.Activity.AppService.AddAppsToDesktopView(Apps(phone, "Notes")));
            Phone.Uninstall("com.example.note");
            // Uninstalling com.example.note leaves com.example.notes on the desktop, though one
            // package name starts with the other.
            Assert.Contains("Notes", Launcher.Texts("view_desktop"));
        }

        /// <summary>The layout, tiles, pins, hidden apps, a custom label and a setting, as a test checks them.</summary>
        private static string State(Launcher phone) => Phone.Run(() =>
        {
            var apps = phone.Activity.AppService;
            // Labels are sorted and joined with commas, for example "Post,Recycle Bin,This PC".
            string Labels(IEnumerable<App> list) => string.Join(",", list.Select(a => a.Label).OrderBy(l => l));
            return $"desktop {Labels(apps.GetDesktopApps())}; tiles {Labels(apps.GetTiledApps())}; taskbar {Labels(apps.GetPinnedApps())}; " +
                $"list {Labels(apps.GetAllInstalledApps())}; transparency {phone.Activity.LauncherSettings.TransparencyPercentage}";
        });

        /// <summary>Runs one of the storage service's tasks as the Personalize launcher page does, on the UI thread, to its end.</summary>
        private static void RunAsThePageDoes(Launcher phone, bool disposeServices, System.Func<Services.LocalStorageServiceBase, Task> work)
        {
            var task = Phone.Run(() =>
            {
                // These are the same flags Quit sets, so the services are let go as on a restart.
                phone.Activity.AppServiceNeedsDisposingBeforeRestart = disposeServices;
                phone.Activity.IconPackServiceNeedsDisposingBeforeRestart = disposeServices;
                // The task is started on the UI thread and returned without being waited on there.
                return work(phone.Activity.LocalStorageService);
            });
            // Idle drives the task to its end, and the task must then have finished without fault
            // or cancel.
            Phone.Idle();
            Assert.True(task.IsCompletedSuccessfully);
        }

        [Fact]
        public void BackupResetAndRestoreGiveBackSettingsLayoutAndMetadata()
        {
            using var phone = new Launcher();
            Phone.Run(() =>
            {
                var apps = phone.Activity.AppService;
                apps.AddAppsToDesktopView(Apps(phone, "Mail"));
                apps.PinApps(Apps(phone, "Camera"));
                apps.PinApps(Apps(phone, "Browser"), false);
                apps.HideApp("com.example.notes");
                // The custom label Post shows in place of Mail, and the hidden Notes drops out of
                // the list.
                apps.UpdateLabelOfCustomMetadata(Apps(phone, "Mail")[0], "Post");
                phone.Activity.LauncherSettings.SetTransparency(40);
            });
            var saved = State(phone);
            Assert.Equal("desktop Post,Recycle Bin,This PC; tiles Browser; taskbar Camera; list Browser,Camera,Post; transparency 40", saved);

            string path = null;
            RunAsThePageDoes(phone, false, async storage =>
            {
                // The backup folder is asked for first, and the settings are then written into it.
                path = await phone.Activity.MemoryService.GetLauncherBackupPathAsync(true);
                await storage.BackupSettingsAsync(path, null);
            });
            Assert.Contains("[toast] Backup saved in", phone.TakeOutput());
            // The backup writes six .bk files into that folder.
            Assert.Equal(6, Directory.GetFiles(path, "*.bk").Length);

            RunAsThePageDoes(phone, true, storage => { storage.ResetSettings(); return Task.CompletedTask; });
            // Reset empties tiles and taskbar, brings back Mail's label and the hidden Notes, and
            // sets transparency to 0.
            Assert.Equal("desktop Recycle Bin,This PC; tiles ; taskbar ; list Browser,Camera,Mail,Notes; transparency 0", State(phone));

            RunAsThePageDoes(phone, true, storage => storage.RestoreSettingsAsync(path, null));
            // Restore from the same folder gives back the state saved before the backup.
            Assert.Equal(saved, State(phone));
        }

        [Fact]
        public void BillingReportsUnpaidAndThePurchaseFlowEndsWithoutAPurchase()
        {
            using var phone = new Launcher();
            var billing = (Services.BillingService)phone.Activity.BillingService;
            // Purchase details are fetched on the UI thread and finish by idle.
            Phone.Run(() => billing.FetchPurchaseDetailsAsync(true));
            Phone.Idle();
            // With false, the check only reports that there is no subscription.
            Assert.False(Phone.Run(() => billing.DoesUserHaveActiveSubscription(false)));

            // With true, the check also opens a dialog whose OK leads to a list with the premium
            // SKU.
            Assert.False(Phone.Run(() => billing.DoesUserHaveActiveSubscription(true)));
            Screen.Tap("@id/ok_button");
            Phone.Idle();
            Screen.Tap("\"" + Services.BillingService.PREMIUM_MEMBERSHIP_SKU + "\"");
            var output = phone.TakeOutput();
            Assert.Contains("[activity] billing " + Services.BillingService.PREMIUM_MEMBERSHIP_SKU, output);
            // Tapping the SKU starts the billing activity; it ends with a cancel toast and the
            // paid flag stays false.
            Assert.Contains("[toast] The purchase was cancelled.", output);
            Assert.False(phone.Activity.LauncherSettings.HasUserPaid);
        }
    }
}
