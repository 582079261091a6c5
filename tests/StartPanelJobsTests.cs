/*
 * Works the start panel, the search panel and their resize dialogs through the screen and
 * MainActivity's settings. Most tests change a setting on the UI thread and then open the panel,
 * because the panel reads its settings when it opens. Sizes are read on the UI thread after a
 * fixed wait, and DeviceConstants.ResizeStep gives how far each resize tap should move them.
 * Restart checks what the search panel stores.
 */
using System.IO;
using System.Linq;
using Android.Graphics;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Com.TalmeRex.Launcher.WinX.Views.Controls;
using Xunit;

namespace Com.TalmeRex.Launcher.WinX.Tests
{
    /// <summary>The start panel and the search panel, through MainActivity on the stand-in phone.</summary>
    public class StartPanelJobsTests
    {
        private static int Height(string target)
        {
            var view = Screen.Find(target);
            // View sizes are read on the UI thread.
            return Phone.Run(() => view.Height);
        }

        private static int TileWidth()
        {
            // The tile is the parent of the first appControlLayout inside the pinned tiles, so a
            // tile must be pinned first.
            var tileContent = Screen.Find(Launcher.Within("layout_pinnedAppsContainer", "appControlLayout"));
            return Phone.Run(() => ((View)tileContent.Parent).Width);
        }

        [Fact]
        public void TheSearchPanelFindsAnAppLaunchesItAndKeepsTheQuery()
        {
            using var phone = new Launcher();
            Screen.Tap("@id/cortanaButton");
            Screen.Type("@id/searchView", "AME");
            Screen.Enter("@id/searchView");
            // "AME" matches Camera, whose label holds it in lower case, so the match ignores case.
            Assert.Equal(new[] { "Camera" }, Launcher.Texts("searchResultsLayout"));
            phone.TakeOutput();

            // The first result's label is tapped to launch that app.
            Screen.Tap(Launcher.Within("searchResultsLayout", "labelTextView"));
            Assert.Contains("com.example.camera/com.example.camera.Camera", phone.TakeOutput());
            Screen.Type("@id/searchView", "");
            // An empty query shows the search history, which now holds "AME".
            Assert.Equal(new[] { "AME" }, Launcher.Texts("searchResultsLayout"));
            Screen.Type("@id/searchView", "xyz");
            Assert.Empty(Launcher.Texts("searchResultsLayout"));

            phone.Restart();
            // The history is saved, so it survives Restart.
            Assert.Equal(new[] { "AME" }, Phone.Run(() => phone.Activity.LauncherAgnosticSettings.SearchHistory.ToArray()));
        }

        [Fact]
        public void TheSearchPanelKeepsItsQueryOnlyWithKeepQueryText()
        {
            using var phone = new Launcher();
            Screen.Tap("@id/cortanaButton");
            Screen.Type("@id/searchView", "no");
            // Closing and reopening the panel without the setting drops the query, so no results
            // are shown.
            Screen.Tap("@id/cortanaButton");
            Screen.Tap("@id/cortanaButton");
            Assert.Empty(Launcher.Texts("searchResultsLayout"));

            Phone.Run(() => phone.Activity.LauncherSettings.UpdateKeepQueryTextSetting(true));
            Screen.Type("@id/searchView", "no");
            Screen.Tap("@id/cortanaButton");
            Screen.Tap("@id/cortanaButton");
            // With the setting on, the query "no" stays and matches only Notes.
            Assert.Equal(new[] { "Notes" }, Launcher.Texts("searchResultsLayout"));
        }

        [Fact]
        public void WithHideSuggestionsTheSearchPanelListsMatchesOnEnterAndSearchesTheWebWithThePickedEngine()
        {
            using var phone = new Launcher();
            Phone.Run(() => phone.Activity.LauncherSettings.UpdateHideSuggestionsSetting(true));
            Screen.Tap("@id/cortanaButton");
            Screen.Type("@id/searchView", "cam");
            Screen.Enter("@id/searchView");
            Screen.Type("@id/searchView", "no");
            // With suggestions hidden, typing alone lists nothing; Enter lists the matches.
            Assert.Empty(Launcher.Texts("searchResultsLayout"));
            Screen.Enter("@id/searchView");
            Assert.Equal(new[] { "Notes" }, Launcher.Texts("searchResultsLayout"));

            // Spinner item 2 picks the engine whose URL carries the query as q=no.
            Screen.Select("@id/searchEngineSpinner", 2);
            phone.TakeOutput();
            Screen.Tap("@id/searchWebButton");
            Assert.Contains("https://duckduckgo.com/?q=no", phone.TakeOutput());
        }

        [Fact]
        public void ResizeSearchAfterTheSearchPanelWasShownOpensItsDialogWhoseStepChangesThePanelOncePerTap()
        {
            using var phone = new Launcher();
            // The search panel is shown once first, so its resize dialog has a panel to change.
            Screen.Tap("@id/cortanaButton");
            Screen.Tap("@id/windowsFontIconButton");
            Screen.Tap("\"Personalize\"");
            Screen.Tap("\"Search\"");
            Screen.Tap("@id/resizeSearchButton");
            int before = Height("@id/cortanaView");

            Screen.Tap("@id/buttonRoundedIconDown");
            // The wait covers any repeat of the press; exactly one step of change means one step
            // per tap.
            Phone.Wait(1000);
            int step = Phone.Run(() => phone.Activity.DeviceConstants.ResizeStep);
            Assert.Equal(before - step, Height("@id/cortanaView"));

            // A press the parent takes over ends with Cancel: the repeat stops there too.
            var down = Screen.Find("@id/buttonRoundedIconDown");
            Phone.Run(() => { down.DispatchTouchEvent(new MotionEvent(MotionEventActions.Down, 0, 0)); down.DispatchTouchEvent(new MotionEvent(MotionEventActions.Cancel, 0, 0)); });
            Phone.Wait(1000);
            // The press that ends in Cancel adds one more step: before minus 2 × step.
            Assert.Equal(before - 2 * step, Height("@id/cortanaView"));
        }

        [Fact]
        public void TheStartSearchBoxFiltersTheList()
        {
            using var phone = new Launcher();
            Screen.Tap("@id/windowsFontIconButton");
            Screen.Type("@id/appSearchView", "no");
            // The filter keeps only Notes and its letter header N.
            Assert.Equal(new[] { "N", "Notes" }, Launcher.Texts("layout_appsStatCollectionView"));

            Screen.Tap("@id/windowsFontIconButton");
            // Closing and opening the panel clears the filter, so Mail is listed again.
            Screen.Tap("@id/windowsFontIconButton");
            Assert.Contains("Mail", Launcher.Texts("layout_appsStatCollectionView"));
        }

        [Fact]
        public void AListRowBoundToAnotherAppWhileItsIconLoadsShowsTheIconOfTheLastApp()
        {
            using var phone = new Launcher();
            var picture = Path.Combine(phone.Storage, "face.png");
            // A real 8 by 8 PNG is written so the file app's icon load has a picture to read.
            using (var stream = File.Create(picture)) Bitmap.CreateBitmap(8, 8, Bitmap.Config.Argb8888).Compress(Bitmap.CompressFormat.Png, 100, stream);
            var row = Phone.Run(() =>
            {
                var control = new StartViewAppControl(phone.Activity);
                // The row is bound first to the PNG file, which starts an icon load.
                control.InitializeLight(new Data.App.App { PackageName = picture, Name = picture, Label = "face.png", AppType = Utility.AppType.File });
                // Before that load ends, the same row is bound to Mail.
                control.InitializeLight(new Data.App.App { PackageName = "com.example.mail", Name = "com.example.mail.Inbox", Label = "Mail" });
                return control;
            });
            Phone.Idle();
            // After idle the row holds no shortcut bitmap, so the late PNG load did not reach the
            // row now bound to Mail.
            Assert.Null(Phone.Run(() => row.ShortcutBitmap));
        }

        [Fact]
        public void ALetterOfTheIndexJumpsTheListToItsGroup()
        {
            using var phone = new Launcher();
            Screen.Tap("@id/windowsFontIconButton");
            // Tapping a group header opens the index, which lists one letter per group in the
            // list.
            Screen.Tap("\"M\"");
            Assert.Equal(new[] { "B", "C", "M", "N" }, Launcher.Texts("appIndexLayout"));

            Screen.Tap("\"N\"");
            // Picking a letter closes the index.
            Assert.False(Launcher.Shows("@id/appIndexLayout"));
            var list = (ExpandableListView)Screen.Find("@id/layout_appsStatCollectionView");
            // The selected list item is the header of group N.
            Assert.Equal("N", Phone.Run(() => ((AppListHeader)list.GetChildAt(list.SelectedItemPosition)).FindViewById<TextView>(Resource.Id.textViewId).Text));
        }

        [Fact]
        public void TheStartPanelFollowsTheProfileSearchAndIndexSettingsWhenItOpens()
        {
            using var phone = new Launcher();
            Phone.Run(() => phone.Activity.LauncherAgnosticSettings.UpdateUserProfileNameSetting("Ann"));
            Screen.Tap("@id/windowsFontIconButton");
            // The profile name set through the settings shows in the left panel.
            Assert.Contains("Ann", Launcher.Texts("layout_leftPanel"));
            Screen.Tap("@id/windowsFontIconButton");

            Phone.Run(() =>
            {
                phone.Activity.LauncherSettings.UpdateHideUserProfileSetting(true);
                phone.Activity.LauncherSettings.UpdateHideAppSearchViewSetting(true);
                phone.Activity.LauncherSettings.UpdateHideAppIndexSetting(true);
            });
            // The panel reads the three hide settings on this opening: no name, no search box, and
            // a header tap opens no index.
            Screen.Tap("@id/windowsFontIconButton");
            Assert.DoesNotContain("Ann", Launcher.Texts("layout_leftPanel"));
            Assert.False(Launcher.Shows("@id/appSearchView"));
            Screen.Tap("\"M\"");
            Assert.False(Launcher.Shows("@id/appIndexLayout"));
        }

        [Fact]
        public void TheWindows11PanelTakesItsOwnSizeAndLeavesOutRecentAppsWhenAsked()
        {
            using var phone = new Launcher();
            Phone.Run(() =>
            {
                // Launching Notes makes it a recent app.
                phone.Activity.AppService.LaunchApp("com.example.notes.Notes", "com.example.notes");
                phone.Activity.LauncherSettings.UpdateLauncherStyleSetting(Utility.LauncherStyle.Win11);
                phone.Activity.LauncherSettings.SetStartViewWin11Height(700);
            });
            Screen.Tap("@id/windowsFontIconButton");
            Assert.Equal(700, Height("@id/startButtonWin11"));
            // Notes shows twice, once of them as a recent app.
            Assert.Equal(2, Launcher.Texts("startButtonWin11").Count(t => t == "Notes"));
            Screen.Tap("@id/windowsFontIconButton");

            Phone.Run(() => phone.Activity.LauncherSettings.UpdateHideWin11RecentAppsSetting(true));
            Screen.Tap("@id/windowsFontIconButton");
            // With recent apps hidden, Notes shows once.
            Assert.Equal(1, Launcher.Texts("startButtonWin11").Count(t => t == "Notes"));
        }

        [Fact]
        public void AResizeStepChangesTheStartPanelOncePerTap()
        {
            using var phone = new Launcher();
            Screen.Tap("@id/windowsFontIconButton");
            Screen.LongPress("\"Mail\"");
            // Mail is pinned to Start so TileWidth has a tile to measure.
            Screen.Tap("\"Pin to Start\"");
            Screen.Tap("\"Personalize\"");
            Screen.Tap("\"Start\"");
            Screen.Tap("@id/button_resizeStartpannel_TileLayoutSettings");
            int before = Height("@id/startButtonWin10");
            int tileWidth = TileWidth();

            Screen.Tap("@id/buttonRoundedIconDown");
            Screen.Tap("@id/buttonRoundedIconTileRight");
            Phone.Wait(1000);
            int step = Phone.Run(() => phone.Activity.DeviceConstants.ResizeStep);
            Assert.Equal(before - step, Height("@id/startButtonWin10"));
            // One down tap makes the panel one step shorter, and one tile-right tap makes the tile
            // one step wider.
            Assert.Equal(tileWidth + step, TileWidth());
        }

        [Fact]
        public void ResizeTheTaskbarOpensTheResizeDialog()
        {
            using var phone = new Launcher();
            Screen.Tap("@id/windowsFontIconButton");
            Screen.Tap("\"Personalize\"");
            Screen.Tap("@id/resize_taskbar_button");
            // The taskbar's resize dialog is known by its up button.
            Assert.True(Launcher.Shows("@id/buttonRoundedIconTaskBarUp"));
        }
    }
}
