/*
 * Opens launcher windows and dialogs through MainActivity and checks what they show and store:
 * folder back navigation, show-desktop hiding and restoring, help and about pages, the hidden-apps
 * gesture, icon packs and custom icons, the transparency bar, the premium gate, confirmation and
 * colour dialogs, and the desktop double tap. OpenWindow creates windows directly and WindowTitles
 * reads open windows' titles in order. AddIconPacks and Png seed device.json and asset files that
 * a later phone.Restart picks up, and several stored effects are checked after a restart so they
 * must come from storage.
 */
using System.IO;
using System.Linq;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Com.TalmeRex.Launcher.WinX.Data.App;
using Com.TalmeRex.Launcher.WinX.FileExplorer;
using Com.TalmeRex.Launcher.WinX.Services;
using Com.TalmeRex.Launcher.WinX.Utility;
using Com.TalmeRex.Launcher.WinX.Views.Controls;
using Xunit;

namespace Com.TalmeRex.Launcher.WinX.Tests
{
    /// <summary>Windows, Personalize, Help, the premium gate and the desktop's double tap, through MainActivity on the stand-in phone.</summary>
    public class WindowsJobsTests
    {
        /// <summary>
        /// Windows open on the right desktop; Phone.Idle follows because the creation call's Task
        /// is not awaited.
        /// </summary>
        private static void OpenWindow(Launcher phone, string windowType, string windowId, object input)
        {
            Phone.Run(() => phone.Activity.WindowsManagerBase.CreateNewWindowAsync(windowType, windowId, DesktopAffiliation.Right, input));
            Phone.Idle();
        }

        /// <summary>
        /// Probes windowTitle#1 to #9 in order and stops at the first one not shown, so at most
        /// nine titles are read and a gap ends the list.
        /// </summary>
        private static string[] WindowTitles() => Enumerable.Range(1, 9).Select(n => "@id/windowTitle#" + n).TakeWhile(Launcher.Shows)
            .Select(t => Phone.Run(() => ((Android.Widget.TextView)Screen.Find(t)).Text)).ToArray();

        /// <summary>Adds icon-pack apps to the device; the first has a 48 px icon for Mail.</summary>
        private static void AddIconPacks(params string[] labels)
        {
            var deviceJson = Path.Combine(Device.Folder, "device.json");
            // Inserts one app entry per label right after the text "apps": [ in device.json, each
            // declaring the THEMES action and ending with a comma so it joins the array's existing
            // items; if that exact text is missing, nothing is added.
            File.WriteAllText(deviceJson, File.ReadAllText(deviceJson).Replace("\"apps\": [", "\"apps\": [ " + string.Concat(labels.Select(l =>
                $"{{ \"package\": \"com.example.{l.ToLowerInvariant()}\", \"activity\": \"com.example.{l.ToLowerInvariant()}.{l}\", \"label\": \"{l}\", \"actions\": [ \"org.adw.launcher.THEMES\" ] }},"))));
            // Only the first label gets files: its folder under apps holds assets/appfilter.xml,
            // mapping Mail's component to the drawable mail, and res/drawable/mail.png, 48 px
            // square.
            var pack = Directory.CreateDirectory(Path.Combine(Device.Folder, "apps", "com.example." + labels[0].ToLowerInvariant(), "assets")).Parent.FullName;
            File.WriteAllText(Path.Combine(pack, "assets", "appfilter.xml"), "<resources><item component=\"ComponentInfo{com.example.mail/com.example.mail.Inbox}\" drawable=\"mail\" /></resources>");
            Png(Path.Combine(pack, "res", "drawable", "mail.png"), 48);
        }

        private static void Png(string file, int size)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            using var stream = File.Create(file);
            // Writes a blank size-by-size ARGB PNG at quality 100 after creating its folder.
            Bitmap.CreateBitmap(size, size, Bitmap.Config.Argb8888).Compress(Bitmap.CompressFormat.Png, 100, stream);
        }

        [Fact]
        public void BackInAFolderWindowGoesUpAFolder()
        {
            using var phone = new Launcher();
            var documents = Directory.CreateDirectory(Path.Combine(phone.Storage, "Documents")).FullName;
            // The navigation step starts at Documents, so Back leaves the folder window on its
            // parent, titled This PC.
            OpenWindow(phone, WindowsManagerBase.FolderWindow, documents, new NavigationStep(StorageMediaType.None, documents, string.Empty, documents));
            Assert.Equal(new[] { "Documents" }, WindowTitles());

            Phone.Back();
            Assert.Equal(new[] { "This PC" }, WindowTitles());
        }

        [Fact]
        public void ShowDesktopTwiceRestoresEveryWindowWithTheActiveOneOnTop()
        {
            using var phone = new Launcher();
            OpenWindow(phone, WindowsManagerBase.HelpPageWindow, WindowsManagerBase.HelpPageWindow, null);
            OpenWindow(phone, WindowsManagerBase.PersonalizeWindow, WindowsManagerBase.PersonalizeWindow, 3);
            // Both Home presses run inside one Phone.Run so they count as one double press.
            void DoubleHome() => Phone.Run(() => { Phone.Home(); Phone.Home(); });

            DoubleHome();
            Assert.Empty(WindowTitles());
            DoubleHome();
            // The second double press restores every window in opening order, and the last opened,
            // the Gestures page from Personalize input 3, stays active.
            Assert.Equal(new[] { "Help", "Gestures" }, WindowTitles());
            Assert.Equal("Gestures", Phone.Run(() => phone.Activity.WindowsManagerBase.ActiveView.Name));
        }

        [Fact]
        public void AHelpVideoOpensItsLinkAndAboutNamesTheDeviceSize()
        {
            using var phone = new Launcher();
            Screen.Tap("@id/windowsFontIconButton");
            Screen.Tap("@id/cb_launcherHelp");
            Assert.Equal(new[] { "Help" }, WindowTitles());
            phone.TakeOutput();

            Screen.Tap("\"What is new in 22.5\"");
            // Tapping a help video launches a VIEW intent for its link.
            Assert.Contains("[activity] android.intent.action.VIEW https://youtu.be/zIW0VsoELSg", phone.TakeOutput());

            Screen.Tap("@id/windowsFontIconButton");
            Screen.Tap("@id/cb_launcherAbout");
            // The about label ends with the device size name and locale.
            Assert.EndsWith(":Normal (en-US)", Launcher.Texts("label_about_version").Single());
        }

        [Fact]
        public void TheShowHiddenAppsGestureOpensTheHiddenAppsPageWhichUnhidesAnApp()
        {
            using var phone = new Launcher();
            Phone.Run(() =>
            {
                phone.Activity.AppService.HideApp("com.example.mail");
                phone.Activity.LauncherSettings.UpdateEnableGesturesSetting(true);
                phone.Activity.LauncherSettings.UpdateSelectedGestures(GestureMotion.UpFromLeft, GestureAction.ShowHiddenApps);
            });
            // The up swipe on the start button triggers the UpFromLeft gesture mapped above to
            // ShowHiddenApps.
            Screen.Swipe("@id/windowsFontIconButton", "up");
            Assert.Equal(new[] { "Hidden apps" }, WindowTitles());

            Screen.LongPress("\"Mail\"");
            Screen.Tap("\"Unhide\"");
            Assert.DoesNotContain("Mail", Launcher.Texts("windowContent"));
            // The start button is tapped only when the menu is not already shown.
            if (!Launcher.Shows("@id/startButtonWin10")) Screen.Tap("@id/windowsFontIconButton");
            Assert.Contains("Mail", Launcher.Texts("startButtonWin10"));
        }

        [Fact]
        public void TheIconPackPickedOnItsPageThemesTheAppsItHasAndOkAfterPickAnImageKeepsTheImage()
        {
            using var phone = new Launcher();
            AddIconPacks("Icons");
            Png(Path.Combine(phone.Storage, "Pictures", "face.png"), 8);
            // Reads the width of Mail's icon bitmap from the AppControlBase two parents above its
            // label, or null when the icon is not a BitmapDrawable; 48 means the pack icon, 8 the
            // picked image.
            int? MailIconWidth()
            {
                if (!Launcher.Shows("@id/startButtonWin10")) Screen.Tap("@id/windowsFontIconButton");
                Phone.Idle();
                return Phone.Run(() => ((((Android.Views.View)Screen.Find("\"Mail\"").Parent).Parent as AppControlBase)?.Icon as BitmapDrawable)?.Bitmap.Width);
            }
            // The restart loads the added pack apps; no pack has been picked yet, so the service
            // is not operational.
            phone.Restart();
            Assert.False(Phone.Run(() => phone.Activity.IconPackService.IsOperational));

            OpenWindow(phone, WindowsManagerBase.PersonalizeWindow, WindowsManagerBase.PersonalizeWindow, 17);
            // Picking a pack on Personalize page 17 closes the windows, and the pack's 48 px Mail
            // icon shows after a restart.
            Screen.Tap("\"Icons\"");
            Assert.Empty(WindowTitles());
            phone.Restart();
            Assert.Equal(48, MailIconWidth());

            Screen.LongPress("\"Mail\"");
            Screen.Tap("\"Change icon\"");
            Screen.Tap("@id/manualIconChangeRadioButton");
            Screen.Tap("\"Pick an image\"");
            // The image request is answered as successful; the only picture, the 8 px face.png, is
            // expected to replace the pack icon after OK and a restart.
            Phone.Result(ActivityRequestCodes.PICK_IMAGE_FOR_ICON, true);
            Screen.Tap("\"OK\"");
            phone.Restart();
            Assert.Equal(8, MailIconWidth());
        }

        [Fact]
        public void TheIconDialogEnablesOkOnlyForANewPackAndPickingAnotherPackKeepsTheSavedIcon()
        {
            using var phone = new Launcher();
            AddIconPacks("Icons", "Glyphs");
            phone.Restart();
            Phone.Run(() => phone.Activity.LauncherSettings.UpdateShowAppIconPreviewSetting(true));
            // OK's enabled state is read from the parent view of its text.
            bool OkEnabled() => Phone.Run(() => ((Android.Views.View)Screen.Find("\"OK\"").Parent).Enabled);

            Screen.Tap("@id/windowsFontIconButton");
            Screen.LongPress("\"Mail\"");
            Screen.Tap("\"Change icon\"");
            Phone.Wait(1000);
            Screen.Tap("\"Icons\"");
            Phone.Wait(1000);
            Screen.Tap("\"OK\"");
            // Accepting the Icons pack in the dialog saves a bitmap in Mail's custom metadata.
            var saved = Phone.Run(() => phone.Activity.AppService.GetAppsCustomMetadata().GetAppCustomMetadata(new AppUniqueInfo("com.example.mail", "com.example.mail.Inbox")).IconBitmap);
            Assert.NotNull(saved);

            if (!Launcher.Shows("@id/startButtonWin10")) Screen.Tap("@id/windowsFontIconButton");
            Screen.LongPress("\"Mail\"");
            Screen.Tap("\"Change icon\"");
            Phone.Wait(1000);
            // Reopened with that pack already saved, the dialog keeps OK disabled; previewing
            // another pack must not recycle the saved bitmap.
            Assert.False(OkEnabled());
            Screen.Tap("\"Glyphs\"");
            Assert.False(saved.IsRecycled);
        }

        [Fact]
        public void TheTaskbarTransparencyBarsEndStoresAHundredPercent()
        {
            using var phone = new Launcher();
            Screen.Tap("@id/windowsFontIconButton");
            Screen.Tap("\"Personalize\"");
            // int.MaxValue pushes the bar to its end, which must read and store 100 percent,
            // checked again after a restart.
            Screen.Seek("@id/transparency_bar", int.MaxValue);
            Assert.True(Launcher.Shows("\"Transparency: 100%\""));

            phone.Restart();
            Assert.Equal(100, Phone.Run(() => phone.Activity.LauncherSettings.TaskbarTransparencyPercentage));
        }

        [Fact]
        public void TheOneDriveSwitchUnpaidOffersThePurchaseAndStaysOff()
        {
            using var phone = new Launcher();
            OpenWindow(phone, WindowsManagerBase.PersonalizeWindow, WindowsManagerBase.PersonalizeWindow, 4);
            var oneDriveSwitch = Launcher.Within("useOneDriveForBackupAndRestoreSwitch", "switchView");

            Screen.Check(oneDriveSwitch, true);
            // Without a purchase the switch refuses to turn on; confirming offers the premium
            // membership, and neither setting changes.
            Assert.False(Phone.Run(() => ((Android.Widget.CompoundButton)Screen.Find(oneDriveSwitch)).Checked));
            Screen.Tap("@id/ok_button");
            Assert.True(Launcher.Shows("\"" + BillingService.PREMIUM_MEMBERSHIP_SKU + "\""));
            Assert.False(phone.Activity.LauncherSettings.UseOneDriveForBackup);
            Assert.False(phone.Activity.LauncherSettings.HasUserPaid);
        }

        [Fact]
        public void AConfirmationRunsOnlyTheActionOfTheButtonPressed()
        {
            using var phone = new Launcher();
            int ok = 0, cancel = 0;
            foreach (var button in new[] { "@id/ok_button", "@id/cancel_button" })
            {
                // Each pass shows a new dialog and presses one button, so a count of one each
                // shows a press runs only its own action.
                Phone.Run(() => phone.Activity.ShowDialogForConfirmation(() => ok++, () => cancel++));
                Screen.Tap(button);
            }
            Assert.Equal((1, 1), (ok, cancel));
        }

        [Fact]
        public void TheColourPickerGivesTheSelectedOrTypedColourAndAControlNeverInitializedDisposes()
        {
            using var phone = new Launcher();
            string picked = null;
            foreach (var code in new[] { null, "#80FF8000" })
            {
                Phone.Run(() => new ColorPickerManager().ShowColorPickerDialog(new[] { "#FF8000" }, "#FF8000", c => picked = c));
                if (code != null)
                {
                    Screen.Tap("@id/editColorButton");
                    Screen.Type("@id/editColorValue", code);
                    Screen.Tap("@id/editColorButton");
                }
                Screen.Tap("@id/ok_button");
                // With no edit, OK returns the selected colour with full alpha, #FF8000 becoming
                // #FFFF8000; a typed code comes back as typed, with the edit button tapped before
                // and after typing.
                Assert.Equal(code ?? "#FFFF8000", picked);
            }
            // A control created and disposed without being initialized must not throw.
            Phone.Run(() => new ColorPickerControl(phone.Activity).Dispose());
        }

        [Fact]
        public void ADoubleTapOnTheDesktopShowsTheHiddenTaskbarOrLocksTheDevice()
        {
            using var phone = new Launcher();
            Phone.Run(() => phone.Activity.LauncherSettings.UpdateHideTaskBarSetting(true));
            Assert.False(Launcher.Shows("@id/wintaskbar_layout"));
            // Both taps run in one Phone.Run so they count as a double tap on the desktop pager.
            void DoubleTap() => Phone.Run(() => { Screen.Tap("@id/viewPager"); Screen.Tap("@id/viewPager"); });

            DoubleTap();
            Assert.True(Launcher.Shows("@id/wintaskbar_layout"));
            // With the taskbar hidden, a double tap shows it and clears the stored hide setting.
            Assert.False(phone.Activity.LauncherSettings.HideTaskBar);

            Phone.Run(() =>
            {
                phone.Activity.LauncherSettings.UpdateLockDeviceOnDoubleTapSetting(true);
                phone.Activity.DeviceAdminService.EnableActiveAdmin();
            });
            // Granting device admin through Phone.Result lets the next double tap lock the screen,
            // seen as a lock line in the output.
            Phone.Result(ActivityRequestCodes.ADD_DEVICE_ADMIN, true);
            phone.TakeOutput();
            DoubleTap();
            Assert.Contains("[lock] screen locked", phone.TakeOutput());
        }
    }
}
