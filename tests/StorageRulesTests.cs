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
            phone.Restart();
            Assert.Equal(new[] { "Browser", "Camera", "Notes", "Mail" }, phone.Activity.AppService.GetPinnedApps().Select(a => a.Label));
        }
    }
}
