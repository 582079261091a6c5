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
        private static List<IAppUniqueInfo> Apps(Launcher phone, params string[] labels) =>
            phone.Activity.AppService.GetAllInstalledApps().Where(a => labels.Contains(a.Label)).Cast<IAppUniqueInfo>().ToList();

        private static string[] TaskbarPins() => Phone.Run(() =>
        {
            var tray = (Android.Views.ViewGroup)Screen.Find("@id/appsTray");
            return Enumerable.Range(0, tray.ChildCount).Select(i => ((IAppUniqueInfo)tray.GetChildAt(i)).PackageName).ToArray();
        });

        [Fact]
        public void StartShowsTheSavedDesktopAndTaskbar()
        {
            using var phone = new Launcher();
            Phone.Run(() =>
            {
                phone.Activity.AppService.AddAppsToDesktopView(Apps(phone, "Mail"));
                phone.Activity.AppService.PinApps(Apps(phone, "Camera"));
            });
            Phone.Idle();
            phone.Restart();

            Assert.Equal(new[] { "Mail", "Recycle Bin", "This PC" }, Launcher.Texts("view_desktop").OrderBy(t => t));
            Assert.Equal(new[] { "com.example.camera" }, TaskbarPins());
            Assert.NotNull(Screen.Find("@id/windowsFontIconButton"));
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
            Assert.Contains("[activity] android.intent.action.MAIN com.example.mail/com.example.mail.Inbox", phone.TakeOutput());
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
            Assert.False(Launcher.Shows("\"Pin to taskbar\""));
            Screen.Tap("\"Hide\"");

            phone.Restart();
            Assert.Equal(new[] { "com.example.mail" }, TaskbarPins());
            Screen.LongPress(Launcher.Within("appsTray", "iconView"));
            Assert.True(Launcher.Shows("\"Unpin from taskbar\""));
            Screen.Tap("@id/windowsFontIconButton");
            Assert.DoesNotContain("Mail", Launcher.Texts("startButtonWin10"));
            Assert.Contains("Camera", Launcher.Texts("startButtonWin10"));
        }
    }
}
