/*
 * Checks rules beneath the launcher's visible jobs: loading repairs out-of-range settings, taskbar
 * pins keep their order across a restart, restore copes with a missing folder and a partial
 * backup, and the paid check follows the billing client's purchase list. Each test owns a Launcher
 * that using disposes, runs launcher calls through Phone.Run and takes their results from its
 * return value. Calls that start work without awaiting it are followed by Phone.Idle before the
 * asserts.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.BillingClient.Api;
using Android.Runtime;
using Com.TalmeRex.Launcher.WinX.Data.Settings;
using Com.TalmeRex.Launcher.WinX.Services;
using Xunit;

namespace Com.TalmeRex.Launcher.WinX.Tests
{
    /// <summary>The rules under the jobs: what storage repairs and keeps, restore's error paths, the paid check.</summary>
    public class StorageRulesTests
    {
        [Fact]
        public void LoadedSettingsAreRepairedWhereOutOfRange()
        {
            using var phone = new Launcher();
            // Values are saved and loaded straight back, so the asserts see only the loader's
            // repair: 2 by 13 cells becomes 4 by 5, sizes 1 and 10000 go to the device minimum and
            // maximum, 95 percent to the device cap, 24 hours to 1, theme "2" to ThemeColors[2],
            // and an unparseable tile colour to the first TileColors entry.
            var loaded = Phone.Run(() =>
            {
                var settings = LauncherSettings.DefaultSettings;
                settings.CellsCountX = 2;
                settings.CellsCountY = 13;
                settings.DesktopAppSize = 1;
                settings.StartPanelAppSize = 10000;
                settings.TransparencyPercentage = 95;
                settings.SlideshowTimerHours = 24;
                settings.ThemeColor = "2";
                settings.TilesColor = "not a colour";
                phone.Activity.LocalStorageService.SaveSettings(settings);
                return phone.Activity.LocalStorageService.LoadLauncherSettings();
            });
            var device = phone.Activity.DeviceConstants;
            Assert.Equal((4, 5), (loaded.CellsCountX, loaded.CellsCountY));
            Assert.Equal((device.AppMinSize, device.AppMaxSize), (loaded.DesktopAppSize, loaded.StartPanelAppSize));
            Assert.Equal((device.MaxTransparencyPercentage, 1), (loaded.TransparencyPercentage, loaded.SlideshowTimerHours));
            Assert.Equal((PersonalizeSettingsData.ThemeColors[2], PersonalizeSettingsData.TileColors[0]), (loaded.ThemeColor, loaded.TilesColor));
        }

        [Fact]
        public void TaskbarPinsKeepTheirOrderAcrossARestart()
        {
            using var phone = new Launcher();
            Phone.Run(() =>
            {
                var apps = phone.Activity.AppService;
                apps.PinApps(apps.GetAllInstalledApps().Cast<Data.App.IAppUniqueInfo>().ToList());
                apps.MovePinnedAppUp(apps.GetPinnedApps().Last(), true);
            });
            // The order is checked only after a restart, so the moved order must have been saved
            // and not only held in memory.
            phone.Restart();
            Assert.Equal(new[] { "Browser", "Camera", "Notes", "Mail" }, phone.Activity.AppService.GetPinnedApps().Select(a => a.Label));
        }

        [Fact]
        public void RestoreFromAMissingFolderChangesNothingAndAPartialBackupRestoresWhatItHas()
        {
            using var phone = new Launcher();
            var first = phone.Activity;
            // Restore always runs on the first activity, even after phone.Activity has been
            // replaced, and its Task is not awaited.
            Task Restore(string path) => Phone.Run(() => first.LocalStorageService.RestoreSettingsAsync(path, null));
            Restore(Path.Combine(phone.Storage, "nothing here"));
            Phone.Idle();
            Assert.Contains("[toast] No backup found in", phone.TakeOutput());
            Assert.Same(first, phone.Activity);

            string path = Phone.Run(() => first.MemoryService.GetLauncherBackupPathAsync(true)).Result;
            Phone.Run(() => first.LauncherSettings.SetTransparency(30));
            Phone.Run(() => first.LocalStorageService.BackupSettingsAsync(path, null));
            Phone.Idle();
            // Keeping one backup file and deleting the rest makes a partial backup; the asserts
            // below show that file brings back the transparency of 30 while the single pin set
            // afterwards survives.
            foreach (var file in Directory.GetFiles(path).Where(f => !f.EndsWith("D6ABF106.bk"))) File.Delete(file);
            Phone.Run(() =>
            {
                first.LauncherSettings.SetTransparency(10);
                first.AppService.PinApps(first.AppService.GetAllInstalledApps().Take(1).Cast<Data.App.IAppUniqueInfo>().ToList());
                first.AppServiceNeedsDisposingBeforeRestart = true;
            });
            Restore(path);
            Phone.Idle();
            Assert.NotSame(first, phone.Activity);
            Assert.Equal(30, phone.Activity.LauncherSettings.TransparencyPercentage);
            Assert.Single(phone.Activity.AppService.GetPinnedApps());
        }

        [Fact]
        public void APurchaseCountsAsPaidAndARefundCountsOnlyOnceTheStoreListedItsProducts()
        {
            // TestPurchases is static, so the finally block clears it for other tests even when an
            // assert fails.
            BillingClient.TestPurchases.Add(new Purchase(BillingService.PREMIUM_MEMBERSHIP_SKU, DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()));
            try
            {
                using var phone = new Launcher();
                var billing = phone.Activity.BillingService;
                Assert.True(Phone.Run(() => billing.DoesUserHaveActiveSubscription(false)));

                BillingClient.TestPurchases.Clear();
                // With the list now empty, a fetch passed false keeps the earlier paid answer and
                // a fetch passed true drops it, matching the test name's rule that a refund counts
                // only once products are listed.
                Phone.Run(() => billing.FetchPurchaseDetailsAsync(false));
                Phone.Idle();
                Assert.True(Phone.Run(() => billing.DoesUserHaveActiveSubscription(false)));
                Phone.Run(() => billing.FetchPurchaseDetailsAsync(true));
                Phone.Idle();
                Assert.False(Phone.Run(() => billing.DoesUserHaveActiveSubscription(false)));
            }
            finally
            {
                BillingClient.TestPurchases.Clear();
            }
        }
    }
}
