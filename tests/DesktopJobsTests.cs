/*
 * Each test builds a Launcher, seeds it through AppService calls or Device.Json entries, then acts
 * with Screen gestures, Phone keys and Phone.Result answers to the activities the launcher
 * started. Outcomes are read from the desktop entries AppService stores, the printed lines
 * TakeOutput collects and the texts shown in view_desktop, and Restart checks what was saved
 * rather than only drawn.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Android.Runtime;
using Android.Views;
using Com.TalmeRex.Launcher.WinX.Data.App;
using Com.TalmeRex.Launcher.WinX.Utility;
using Xunit;

namespace Com.TalmeRex.Launcher.WinX.Tests
{
    /// <summary>One test a job of the desktop, its menus and widgets, through MainActivity on the stand-in phone.</summary>
    public class DesktopJobsTests
    {
        /// <summary>
        /// Finds the stored desktop entry with this label, or null; a second entry with the same
        /// label would make SingleOrDefault throw.
        /// </summary>
        private static DesktopApp Stored(Launcher phone, string label) =>
            Phone.Run(() => phone.Activity.AppService.GetDesktopApps().SingleOrDefault(a => a.Label == label));

        /// <summary>
        /// Every installed app with that label goes to the desktop in one call; if none matches,
        /// the list passed is empty.
        /// </summary>
        private static void AddToDesktop(Launcher phone, string label) => Phone.Run(() => phone.Activity.AppService.AddAppsToDesktopView(
            phone.Activity.AppService.GetAllInstalledApps().Where(a => a.Label == label).Cast<IAppUniqueInfo>().ToList()));

        /// <summary>
        /// Depth-first search: a FolderView returns itself, a ViewGroup returns the first match
        /// among its children in order, and any other view gives null.
        /// </summary>
        private static FileExplorer.FolderView FolderView(View view) => view as FileExplorer.FolderView ?? (view is ViewGroup group
            ? Enumerable.Range(0, group.ChildCount).Select(i => FolderView(group.GetChildAt(i))).FirstOrDefault(f => f != null) : null);

        [Fact]
        public void ADraggedIconKeepsItsFreeCellAfterARestartAndGoesIntoAFolderDroppedOn()
        {
            using var phone = new Launcher();
            AddToDesktop(phone, "Mail");
            Phone.Run(() => phone.Activity.AppService.CreateNewFolder());
            Phone.Idle();
            // Picks a free cell in Mail's own column, scanning rows from the bottom up, and turns
            // it into the screen point at that cell's centre; First throws if the column is full.
            var (cell, point) = Phone.Run(() =>
            {
                var desktop = (Views.DesktopView)Screen.Find("@id/view_desktop");
                var taken = phone.Activity.AppService.GetDesktopApps().Select(a => (a.GridX, a.GridY)).ToList();
                var mail = phone.Activity.AppService.GetDesktopApps().Single(a => a.Label == "Mail");
                // For example, with 6 rows, Mail at (0,0) and the folder at (0,1), rows 5, 4 and
                // so on are tried in that order, so (0,5) is chosen.
                var free = Enumerable.Range(0, phone.Activity.LauncherSettings.CellsCountY).Reverse()
                    .Select(y => (mail.GridX, y)).First(c => !taken.Contains(c));
                var at = new int[2];
                desktop.GetLocationOnScreen(at);
                // View origin plus padding plus whole cells plus half a cell: for example, view at
                // x 0, padding 10, cells 100 wide, column 2 gives 0 + 10 + 200 + 50 = 260.
                int x = at[0] + Views.DesktopView.LeftDesktopPadding + free.Item1 * desktop.GetCellWidth() + desktop.GetCellWidth() / 2;
                int y = at[1] + Views.DesktopView.TopDesktopPadding + free.y * desktop.GetCellHeight() + desktop.GetCellHeight() / 2;
                return (free, $"{x},{y}");
            });

            // A drag down from the top row is no swipe down.
            Phone.Run(() => phone.Activity.LauncherSettings.UpdateSelectedGestures(GestureMotion.DownFromLeft, GestureAction.ShowAndroidStatusBar));
            // Drops output gathered so far, so the notifications panel check after the drag sees
            // only lines caused by the drag and the swipe action set above.
            phone.TakeOutput();
            Screen.Drag("\"Mail\"", point);
            Assert.DoesNotContain("notifications panel", phone.TakeOutput());
            Assert.Equal(cell, (Stored(phone, "Mail").GridX, Stored(phone, "Mail").GridY));
            phone.Restart();
            Assert.Equal(cell, (Stored(phone, "Mail").GridX, Stored(phone, "Mail").GridY));

            Screen.Drag("\"Mail\"", "\"New folder\"");
            // Inside a folder, an entry's ParentId holds the folder's PackageName, and the icon
            // leaves view_desktop.
            Assert.Equal(Stored(phone, "New folder").PackageName, Stored(phone, "Mail").ParentId);
            Assert.DoesNotContain("Mail", Launcher.Texts("view_desktop"));
        }

        [Fact]
        public void MoveOutOfAnOpenFolderLeavesItsWindowList()
        {
            using var phone = new Launcher();
            AddToDesktop(phone, "Mail");
            Phone.Run(() => phone.Activity.AppService.CreateNewFolder());
            Phone.Idle();
            // Mail goes into the folder through AppService, so only the opening and the Move out
            // menu are done by gestures.
            Phone.Run(() => phone.Activity.AppService.MoveAppsToNewFolder(new[] { (IAppUniqueInfo)Stored(phone, "Mail") }.ToList(), Stored(phone, "New folder").PackageName));
            Screen.Tap("\"New folder\"");
            // The folder window opened by the tap is found under main_layout; the same object is
            // read again after the move, so its list must update while it stays open.
            var window = Phone.Run(() => FolderView(Screen.Find("@id/main_layout")));
            Assert.Equal(new[] { "Mail" }, Phone.Run(() => window.GetFolderApps().Select(a => a.Label).ToArray()));

            Screen.LongPress("\"Mail\"");
            Screen.Tap("\"Move out of the folder\"");
            Assert.Null(Stored(phone, "Mail").ParentId);
            Assert.Empty(Phone.Run(() => window.GetFolderApps()));
            Assert.Contains("Mail", Launcher.Texts("view_desktop"));
        }

        [Fact]
        public void RemoveFromDesktopOnAStartTileRemovesTheDesktopIcon()
        {
            using var phone = new Launcher();
            AddToDesktop(phone, "Mail");
            Phone.Run(() => phone.Activity.AppService.PinApps(phone.Activity.AppService.GetAllInstalledApps().Where(a => a.Label == "Mail").Cast<IAppUniqueInfo>().ToList(), false));
            Phone.Idle();
            Screen.Tap("@id/windowsFontIconButton");

            // Within targets the label inside the pinned container, so the press lands on the tile
            // rather than the desktop icon.
            Screen.LongPress(Launcher.Within("layout_pinnedAppsContainer", "labelTextView"));
            Screen.Tap("\"Remove from desktop\"");
            Assert.Null(Stored(phone, "Mail"));
            Assert.DoesNotContain("Mail", Launcher.Texts("view_desktop"));
        }

        [Fact]
        public void AddToDesktopOnAFolderTilePlacesTheFolder()
        {
            using var phone = new Launcher();
            Phone.Run(() => phone.Activity.AppService.CreateNewFolder());
            Phone.Idle();
            // The folder is pinned by its desktop entry; once removed from the desktop, the tile
            // alone must carry enough to put it back as a Folder.
            Phone.Run(() => phone.Activity.AppService.PinApps(new[] { (IAppUniqueInfo)Stored(phone, "New folder") }.ToList(), false));
            Phone.Idle();
            Screen.Tap("@id/windowsFontIconButton");
            Screen.LongPress(Launcher.Within("layout_pinnedAppsContainer", "labelTextView"));
            Screen.Tap("\"Remove from desktop\"");
            Assert.Null(Stored(phone, "New folder"));

            Screen.LongPress(Launcher.Within("layout_pinnedAppsContainer", "labelTextView"));
            Screen.Tap("\"Add to desktop\"");
            Assert.Equal(AppType.Folder, Stored(phone, "New folder").AppType);
            Assert.Contains("New folder", Launcher.Texts("view_desktop"));
        }

        [Fact]
        public void ACopyPastedIntoAFolderLeavesTheDesktopItemWhereItWas()
        {
            using var phone = new Launcher();
            Phone.Run(() => phone.Activity.AppService.CreateNewFolder());
            Phone.Idle();
            var cell = (Stored(phone, "This PC").GridX, Stored(phone, "This PC").GridY);
            phone.TakeOutput();

            Screen.LongPress("\"This PC\"");
            Screen.Tap("\"Copy\"");
            Screen.LongPress("\"New folder\"");
            Screen.Tap("\"Paste\"");
            // Pasting an item already on the desktop into a folder only shows this toast, and the
            // restart below confirms nothing was saved: no parent, same cell.
            Assert.Contains("[toast] The app is on the desktop already.", phone.TakeOutput());
            phone.Restart();
            Assert.Null(Stored(phone, "This PC").ParentId);
            Assert.Equal(cell, (Stored(phone, "This PC").GridX, Stored(phone, "This PC").GridY));
            Assert.Contains("This PC", Launcher.Texts("view_desktop"));
        }

        [Fact]
        public void AWidgetShowsItsPreviewAndWithAConfigureActivityIsPlacedOnceConfigured()
        {
            using var phone = new Launcher();
            // One widget with a configure activity and a 300 by 150 preview, whose second value
            // the height check below expects.
            Device.Json["widgets"] = JsonNode.Parse("""[ { "package": "com.example.notes", "class": "com.example.notes.NoteWidget", "label": "Note", "configure": "com.example.notes.NoteWidgetSetup", "preview": [ 300, 150 ] } ]""");
            phone.TakeOutput();

            Phone.Key(Keycode.W, true);
            Phone.Idle();
            Assert.Equal(150, Phone.Run(() => ((Views.Widgets.WidgetPreviewControl)Screen.Find("\"Note\"").Parent).Icon.IntrinsicHeight));
            Screen.Tap("\"Note\"");
            Assert.Contains("APPWIDGET_CONFIGURE com.example.notes/com.example.notes.NoteWidgetSetup", phone.TakeOutput());
            Assert.Null(Stored(phone, "Note"));
            Phone.Result(ActivityRequestCodes.CONFIGURE_APPWIDGET, true);
            Assert.Equal(AppType.Widget, Stored(phone, "Note").AppType);
        }

        [Fact]
        public void ABindAllowedByTheUserConfiguresTheBoundIdAndACancelFreesIt()
        {
            using var phone = new Launcher();
            Device.Json["widgets"] = JsonNode.Parse("""[ { "package": "com.example.notes", "class": "com.example.notes.NoteWidget", "label": "Note", "configure": "com.example.notes.NoteWidgetSetup" } ]""");
            // Without defaultHome the tap prints an APPWIDGET_BIND request, the case where the
            // user must allow the bind.
            Device.Json.Remove("defaultHome");
            phone.TakeOutput();

            Phone.Key(Keycode.W, true);
            Screen.Tap("\"Note\"");
            var bind = phone.TakeOutput();
            Assert.Contains("APPWIDGET_BIND", bind);
            // The id is read from the printed request: a line with appWidgetId=7 gives 7, and the
            // configure request must then carry {appWidgetId=7}, the doubled braces being literal
            // ones.
            int id = int.Parse(System.Text.RegularExpressions.Regex.Match(bind, @"appWidgetId=(\d+)").Groups[1].Value);
            Phone.Result(ActivityRequestCodes.REQUEST_BIND_APPWIDGET, true);
            Assert.Contains($"APPWIDGET_CONFIGURE com.example.notes/com.example.notes.NoteWidgetSetup {{appWidgetId={id}}}", phone.TakeOutput());

            // Cancelling configuration must leave no desktop entry and free the id, so the host
            // has no widget info for it.
            Phone.Result(ActivityRequestCodes.CONFIGURE_APPWIDGET, false);
            Assert.Null(Stored(phone, "Note"));
            Assert.Null(Phone.Run(() => phone.Activity.AppWidgetHost.GetAppWidgetInfo(id)));
        }

        [Fact]
        public void AddShortcutPlacesTheShortcutThatTheChosenAppCreates()
        {
            using var phone = new Launcher();
            // The second app of the device list is made to offer CREATE_SHORTCUT, and the
            // assertion below shows it is the mail app's Inbox activity.
            Device.Json["apps"][1]["actions"] = JsonNode.Parse("""[ "android.intent.action.CREATE_SHORTCUT" ]""");
            Device.Json["shortcuts"] = JsonNode.Parse("""[ { "package": "com.example.mail", "id": "compose", "label": "Compose" } ]""");
            phone.TakeOutput();

            Phone.Key(Keycode.T, true);
            Assert.Contains("PICK_ACTIVITY", phone.TakeOutput());
            Phone.Result(ActivityRequestCodes.PICK_SHORTCUT, true);
            Assert.Contains("CREATE_SHORTCUT com.example.mail/com.example.mail.Inbox", phone.TakeOutput());
            Phone.Result(ActivityRequestCodes.CREATE_SHORTCUT, true);

            Assert.Equal(AppType.Shortcut, Stored(phone, "Compose").AppType);
            Screen.Tap("\"Compose\"");
            Assert.Contains("[activity] android.intent.action.MAIN com.example.mail/com.example.mail.Inbox {shortcut=compose}", phone.TakeOutput());
        }

        [Fact]
        public void ARightClickOpensTheMenuOfTheIconUnderThePointer()
        {
            using var phone = new Launcher();
            Screen.Tap("@id/windowsFontIconButton");

            Screen.Hover("\"Camera\"");
            // A right click reaches the launcher as this Back key; the menu that opens must be
            // that of the hovered Camera icon, with App info and the stats view.
            Phone.Key(Keycode.Back, false, true);
            Assert.True(Launcher.Shows("\"App info\""));
            Assert.True(Launcher.Shows("@id/layout_appsStatCollectionView"));
        }

        [Fact]
        public void TheBingBackgroundSetsTheDevicesPictureOfTheDayAndFailsOffline()
        {
            using var phone = new Launcher();
            Phone.Run(() =>
            {
                phone.Activity.LauncherSettings.DesktopBackgroundType = DesktopBackgroundType.BingWallPaper;
                phone.Activity.LocalStorageService.SaveSettings(phone.Activity.LauncherSettings);
            });
            phone.Restart();
            Assert.Contains("[toast] The Bing wallpaper could not be set.", phone.TakeOutput());

            var web = Directory.CreateDirectory(Path.Combine(Device.Folder, "web", "www.bing.com")).FullName;
            File.WriteAllText(Path.Combine(web, "HPImageArchive.aspx"), """{ "images": [ { "url": "/th?id=OHR.Beach_1920x1080.png" } ] }""");
            File.WriteAllBytes(Path.Combine(web, "th"), Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAgAAAAICAYAAADED76LAAAADklEQVR4nGNgGAWgEAAAAQgAAaUERR4AAAAASUVORK5CYII="));
            phone.Restart();
            Assert.Contains("[wallpaper] bitmap 8x8", phone.TakeOutput());
            // The next change time must be recent or in the future, so a value never set, such as
            // the DateTime default, fails.
            Assert.True(Phone.Run(() => phone.Activity.LauncherSettings.BingWallpaperToChangeAtDateTimeUtc) > DateTime.UtcNow.AddMinutes(-1));
        }
    }
}
