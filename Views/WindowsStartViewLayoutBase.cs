/*
 * A start panel view: Initialize looks up its child views, wires the left column buttons, builds
 * the tiles, subscribes to the launcher settings, notification and app service events, and fills
 * the app list. Tiles sit in horizontal LinearLayout rows inside tilesRootContainer, each row
 * holding at most TiledAppsColumnsCount tiles, and packageNameToTilesDictionary maps each shown
 * package to its tile. The app list is an AppExpandableListAdapter fed with the all, recent and
 * new app lists, filtered again by any search text, with every group expanded. Each opening
 * collapses the left column and rereads the settings, hiding the panel resets scroll, query and
 * index, and Dispose removes the handlers that Initialize added.
 */
using Android.Content;
using Android.Provider;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Com.TalmeRex.Launcher.WinX;
using Com.TalmeRex.Launcher.WinX.Data.App;
using Com.TalmeRex.Launcher.WinX.Data.Settings;
using Com.TalmeRex.Launcher.WinX.Services;
using Com.TalmeRex.Launcher.WinX.Utility;
using Com.TalmeRex.Launcher.WinX.Views.Adapters;
using Com.TalmeRex.Launcher.WinX.Views.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using static Com.TalmeRex.Launcher.WinX.MainActivity;

namespace Com.TalmeRex.Launcher.WinX.Views
{

    /// <summary>
    /// Start panel with a left column and pinned tiles. The left column holds a hamburger, the user
    /// profile, about, help, personalize and settings buttons, plus an expandable all/recent/new
    /// app list with its search box and letter index. Packages that appService reports as secured
    /// are left out of every list and tile set. The panel and its tiles take the sizes of the
    /// launcher settings.
    /// </summary>
    public class WindowsStartViewLayoutBase : DynamicViewLayoutBase, SearchView.IOnQueryTextListener
    {
        private const float AppIndexTextSize = 24;
        private const float SmallAppIndexTextSize = 14;

        /// <summary>
        /// Log tag, "TalmeRexWinX_" followed by the class name, used when the resize dialog fails.
        /// </summary>
        private static readonly string TAG = "TalmeRexWinX_" + typeof(WindowsStartViewLayoutBase).Name;
        AppServiceBase appService;
        /// <summary>
        /// Read from the static MainActivityInstance on every access, not stored in a field.
        /// </summary>
        MainActivity mainActivity => MainActivity.MainActivityInstance;
        RelativeLayout leftLayout;
        LinearLayout appListLayout;
        LinearLayout applistVerticalDivider;

        ExpandableListView expandableListView;
        AppExpandableListAdapter expandableListViewAdapter;
        SearchView appSearchView;
        LinearLayout appIndexLayout;
        LinearLayout userProfileLayout;

        LinearLayout tilesLayout;
        LinearLayout tilesRootContainer;

        /// <summary>
        /// Tiles on screen keyed by package name. InitializePinnedAppsView clears and refills it,
        /// and it is used to skip a second tile for a package, set badges and recolor tiles.
        /// </summary>
        Dictionary<string, TiledAppControl> packageNameToTilesDictionary;
        Dictionary<string, StartViewAppControl> packageNameToFreshAppsDictionary;

        private DesktopView desktopView;

        public WindowsStartViewLayoutBase(Context context) : base(context)
        {
        }

        public WindowsStartViewLayoutBase(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public WindowsStartViewLayoutBase(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        protected WindowsStartViewLayoutBase(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        protected override void Initialize()
        {
            // Once initialized is set, a further call returns at once, so the event handlers below
            // are not added a second time.
            if (initialized)
            {
                return;
            }

            base.Initialize();

            packageNameToTilesDictionary = new Dictionary<string, TiledAppControl>();
            packageNameToFreshAppsDictionary = new Dictionary<string, StartViewAppControl>();
            appService = mainActivity.AppService;
            leftLayout = FindViewById<RelativeLayout>(Resource.Id.layout_leftPanel);
            appListLayout = FindViewById<LinearLayout>(Resource.Id.layout_appsStatCountContainer);
            applistVerticalDivider = FindViewById<LinearLayout>(Resource.Id.layout_appsListDivider);

            tilesLayout = FindViewById<LinearLayout>(Resource.Id.layout_pinnedAppsAndTilesContainer);
            tilesRootContainer = FindViewById<LinearLayout>(Resource.Id.layout_pinnedAppsContainer);

            BaseUtilities.ConfigureAsyncButtonHandlers(FindViewById<LinearLayout>(Resource.Id.cb_launcherAbout), OnAboutButtonClick);
            BaseUtilities.ConfigureAsyncButtonHandlers(FindViewById<LinearLayout>(Resource.Id.cb_launcherHelp), AboutPageView.OnHelpButtonClickAsync);
            BaseUtilities.ConfigureAsyncButtonHandlers(FindViewById<LinearLayout>(Resource.Id.cb_launcherPersonalize), OnPersonalizeButtonClickAsync);
            BaseUtilities.ConfigureAsyncButtonHandlers(FindViewById<LinearLayout>(Resource.Id.cb_launcherSettings), OnSettingsButtonClick);
            BaseUtilities.ConfigureAsyncButtonHandlers(FindViewById<LinearLayout>(Resource.Id.cb_launcherHamburger), OnHamburgerButtonClick);
            userProfileLayout = FindViewById<LinearLayout>(Resource.Id.cb_launcherUserProfile);
            appSearchView = FindViewById<SearchView>(Resource.Id.appSearchView);
            // This class is the query listener, so each change of the search text reaches
            // OnQueryTextChange.
            appSearchView.SetOnQueryTextListener(this);
            appIndexLayout = FindViewById<LinearLayout>(Resource.Id.appIndexLayout);

            desktopView = mainActivity.FindViewById<DesktopView>(Resource.Id.view_desktop);

            InitializePinnedAppsView();
            // Each handler added here is removed in Dispose. AppService_AppsRemovedOrAdded serves
            // both the install changes and the recent use changes.
            mainActivity.LauncherSettings.TilesColorChanged += LauncherSettings_TilesColorChanged;
            mainActivity.NotificationDataList.NotificationDataChangedAsync += NotificationDataList_NotificationDataChangedAsync;
            appService.AppsRemovedOrAdded += AppService_AppsRemovedOrAdded;
            appService.RecentlyUsedAppsChanged += AppService_AppsRemovedOrAdded;
            appService.TiledAppsChanged += AppService_TiledAppsChanged;
            mainActivity.LauncherSettings.PinnedAppsColumnsCountChanged += LauncherSettings_PinnedAppsSettingsChanged;
            mainActivity.LauncherSettings.PinnedAppsLabelHideSettingChanged += LauncherSettings_PinnedAppsSettingsChanged;
            mainActivity.LauncherSettings.StartViewSizeChanged += LauncherSettings_StartViewSizeChanged;

            // The adapter must be created before UpdateExpandableListViewData, which hands it the
            // lists.
            InitializeExpandableListView();
            UpdateExpandableListViewData();
        }

        private async Task LauncherSettings_PinnedAppsSettingsChanged(object sender, EventArgs e)
        {
            // Task.Delay(0) returns a task that is already complete, so the await continues at
            // once and the rebuild runs before the handler's task completes.
            await Task.Delay(0);
            // A full rebuild lets every row be refilled with the new column count.
            InitializePinnedAppsView();
        }

        /// <summary>
        /// A new panel size is applied at once; the tiles are drawn again for a new tile width.
        /// </summary>
        private void LauncherSettings_StartViewSizeChanged(object sender, EventArgs e)
        {
            // The panel takes its new size before the tiles are rebuilt.
            ApplyStartViewSize();
            InitializePinnedAppsView();
        }

        protected override void WinXSettingsChanged(object sender = null, EventArgs e = null)
        {
            // The base handler runs first, then the panel takes the size of the current style.
            base.WinXSettingsChanged(sender, e);
            ApplyStartViewSize();
        }

        /// <summary>
        /// The panel takes the stored size of the current launcher style; reassigning the layout
        /// parameters lays it out again.
        /// </summary>
        private void ApplyStartViewSize()
        {
            var settings = mainActivity.LauncherSettings;
            var layoutParams = LayoutParameters;
            // In Windows 11 mode the Win11 width and height pair is used, otherwise the
            // StartViewWidth and StartViewHeight pair.
            layoutParams.Width = settings.IsWindows11Mode ? settings.StartViewWin11Width : settings.StartViewWidth;
            layoutParams.Height = settings.IsWindows11Mode ? settings.StartViewWin11Height : settings.StartViewHeight;
            // LayoutParameters is read and changed in place, so the view must already have layout
            // parameters from its parent.
            LayoutParameters = layoutParams;
        }

        /// <summary>
        /// The user profile shows the stored name and picture unless HideUserProfile.
        /// </summary>
        private void UpdateUserProfile()
        {
            var agnosticSettings = mainActivity.LauncherAgnosticSettings;
            userProfileLayout.Visibility = mainActivity.LauncherSettings.HideUserProfile.ToViewStates(false);
            FindViewById<TextView>(Resource.Id.txt_userProfileName).Text = agnosticSettings.UserProfileName;
            var iconView = FindViewById<ImageView>(Resource.Id.img_userProfileIcon);
            // With no stored picture the bundled default icon is shown.
            if (agnosticSettings.UserProfileIcon != null)
            {
                iconView.SetImageBitmap(agnosticSettings.UserProfileIcon);
            }
            else
            {
                iconView.SetImageResource(Resource.Drawable.userProfileDefaultIcon);
            }
        }

        /// <summary>
        /// Rebuilds the tiles from nothing: it empties the rows and the dictionary, drops secured
        /// packages from the tiled apps, and adds each remaining app through InflateNewPinnedApp.
        /// </summary>
        void InitializePinnedAppsView()
        {
            tilesRootContainer.RemoveAllViews();
            packageNameToTilesDictionary.Clear();

            var securedAppPackages = appService.GetSecuredAppPackages();
            var pinnedAppsToDisplay = appService.GetTiledApps().FindAll(t => !securedAppPackages.Contains(t.PackageName));

            // Only the empty case is handled here; InflateNewPinnedApp makes the tile area visible
            // again when it adds a tile.
            if (pinnedAppsToDisplay.Count == 0)
            {
                tilesLayout.Visibility = ViewStates.Gone;
            }

            // Create the pinned apps tiles.
            foreach (App app in pinnedAppsToDisplay)
            {
                InflateNewPinnedApp(app);
            }
        }

        private void AppService_TiledAppsChanged(object sender, EventArgs e)
        {
            // Any change to the tiled apps rebuilds every tile rather than adding or removing
            // single tiles.
            InitializePinnedAppsView();
        }

        private async Task NotificationDataList_NotificationDataChangedAsync(object sender, AppPackageListEventArgs e)
        {
            await Task.Delay(0);
            // The badge and list updates are posted to the UI thread through RunOnUiThread.
            mainActivity.RunOnUiThread(() =>
            {
                // Only tiles now on screen are updated; a package with no tile is skipped.
                foreach (var control in packageNameToTilesDictionary.Values)
                {
                    control.BadgeCount = mainActivity.NotificationDataList.GetBadgeCount(control.PackageName, false);
                }
                // The list's rows take their badges when the list is filled again.
                UpdateExpandableListViewData();
            });
        }

        private void AppService_AppsRemovedOrAdded(object sender, EventArgs e)
        {
            // Also handles RecentlyUsedAppsChanged, so a change in recent use refills the whole
            // list.
            UpdateExpandableListViewData();
        }

        private async Task LauncherSettings_TilesColorChanged(object sender, EventArgs e)
        {
            await Task.Delay(0);
            // Existing tiles are recolored in place, without a rebuild.
            foreach (TiledAppControl control in packageNameToTilesDictionary.Values)
            {
                control.SetTileBackgroundColor();
            }
        }

        public static async void OnAboutButtonClick(object sender, EventArgs e)
        {
            await BaseUtilities.ShowPressEffectAsync(sender as View);
            // The pattern match runs PopulateViewAsync only when the returned view is a
            // DynamicViewLayoutBase; null or another type does nothing.
            if (BaseUtilities.UpdateDynamicViewsVisibility(MainActivity.MainActivityInstance, Resource.Id.window_AboutView, out _) is DynamicViewLayoutBase aboutView)
            {
                await aboutView.PopulateViewAsync();
            }
        }

        public static async void OnPersonalizeButtonClickAsync(object sender, EventArgs e)
        {
            var mainActivity = MainActivity.MainActivityInstance;
            await BaseUtilities.ShowPressEffectAsync(sender as View);
            BaseUtilities.UpdateDynamicViewsVisibility(mainActivity, null, out _);
            await mainActivity.WindowsManagerBase.CreateNewWindowAsync(WindowsManagerBase.PersonalizeWindow, WindowsManagerBase.PersonalizeWindow, default(DesktopAffiliation), null);
        }

        public async void OnHamburgerButtonClick(object sender, EventArgs e)
        {
            await BaseUtilities.ShowPressEffectAsync(sender as View);
            // The current list visibility is passed as the flag. A visible list gives true, which
            // hides the list and divider and widens the column; a hidden list gives false, which
            // shows them and narrows the column to buttonSize.
            var isAppListVisible = appListLayout.Visibility == ViewStates.Visible;
            ExpandOrContractLeftPanel(isAppListVisible);
        }

        public void ExpandOrContractLeftPanel(bool expand)
        {
            // The same flag drives the list, the divider and the width, so the three always change
            // together.
            appListLayout.Visibility = expand ? ViewStates.Gone : ViewStates.Visible;
            applistVerticalDivider.Visibility = expand ? ViewStates.Gone : ViewStates.Visible;
            var layoutPram = leftLayout.LayoutParameters;
            int buttonSize = mainActivity.DeviceConstants.ButtonSize;
            int appListWidth = mainActivity.DeviceConstants.StartViewAppListWidth;
            // Example: a ButtonSize of 48 and a StartViewAppListWidth of 300 give 348 for true and
            // 48 for false.
            layoutPram.Width = expand ? (buttonSize + appListWidth) : buttonSize;

            leftLayout.LayoutParameters = layoutPram;
        }

        public static async void OnSettingsButtonClick(object sender, EventArgs e)
        {
            var mainActivity = MainActivity.MainActivityInstance;
            await BaseUtilities.ShowPressEffectAsync(sender as View);
            BaseUtilities.UpdateDynamicViewsVisibility(mainActivity, null, out _);
            // Opens the system Settings screen through ActionSettings with request code 0.
            mainActivity.StartActivityForResult(new Intent(Android.Provider.Settings.ActionSettings), 0);
        }

        /// <summary>
        /// Opens the start panel's resize dialog (start size, tile width, taskbar thickness).
        /// </summary>
        public async Task OnResizeButtonClickAsync(View anchor, EventArgs e)
        {
            try
            {
                await BaseUtilities.ShowPressEffectAsync(anchor);
                // The Windows 11 or Windows 10 resize control is chosen by the current mode.
                StartViewResizeControlBase resizeControl = mainActivity.LauncherSettings.IsWindows11Mode
                    ? new StartViewWin11ResizeControl(mainActivity)
                    : new StartViewWin10ResizeControl(mainActivity);
                resizeControl.Initialize();
                var dialogFragment = new TransparentDialogFragment(resizeControl);
                // The control closing itself dismisses the fragment that hosts it.
                resizeControl.DialogClosed += (s, args) => dialogFragment.Dismiss();
                dialogFragment.Show(mainActivity.SupportFragmentManager, "startViewResize_fragment");
            }
            catch (Exception exception)
            {
                // Any failure is logged and not rethrown, so the caller's task still completes
                // normally.
                Log.Error(TAG, $"OnResizeButtonClickAsync. Exception: {exception}");
            }
        }

        private void InflateNewPinnedApp(App app)
        {
            // A package that already has a tile is skipped without notice, so each package shows
            // at most one tile.
            if (packageNameToTilesDictionary.ContainsKey(app.PackageName))
            {
                return;
            }

            // Secured packages get a toast and no tile. The secured set is fetched again on each
            // call, even during a rebuild that has already filtered it.
            if (appService.GetSecuredAppPackages().Contains(app.PackageName))
            {
                BaseUtilities.ShowToast(mainActivity, Resource.String.AppInfo_SecuredAppPinError);
                return;
            }

            TiledAppControl control = new TiledAppControl(mainActivity);
            control.Initialize(app);
            control.SetTileBackgroundColor();

            // The tile goes into the first row with room before it is recorded, so the row and the
            // dictionary always hold the same tiles.
            this.GetOrCreateLayoutToDrawNewTile().AddView(control);
            packageNameToTilesDictionary.Add(app.PackageName, control);

            // Any added tile makes the tile area visible, undoing the Gone set for an empty set.
            tilesLayout.Visibility = ViewStates.Visible;
        }

        private LinearLayout GetOrCreateLayoutToDrawNewTile()
        {
            // Returns the first row with fewer tiles than TiledAppsColumnsCount. With 4 columns
            // and rows of 4 and 2, the second row is returned; with rows of 4 and 4, a new row is
            // appended. A count of zero puts each tile in a row of its own.
            int childCount = tilesRootContainer.ChildCount;
            for (int i = 0; i < childCount; i++)
            {
                // The cast holds because the rows added below are the only children this class
                // puts in tilesRootContainer.
                LinearLayout childLayout = (LinearLayout)tilesRootContainer.GetChildAt(i);
                if (childLayout.ChildCount < mainActivity.LauncherSettings.TiledAppsColumnsCount)
                {
                    return childLayout;
                }
            }

            // If all the existing child layout where filled, create a new one.
            LinearLayout layout = new LinearLayout(mainActivity)
            {
                Orientation = Orientation.Horizontal
            };
            tilesRootContainer.AddView(layout);
            return layout;
        }

        #region Expandable ListView.

        void InitializeExpandableListView()
        {
            expandableListView = FindViewById<ExpandableListView>(Resource.Id.layout_appsStatCollectionView);
            // The adapter also acts as the group click listener, so group taps go to it.
            expandableListViewAdapter = new AppExpandableListAdapter(expandableListView);
            expandableListView.SetAdapter(expandableListViewAdapter);
            expandableListView.SetOnGroupClickListener(expandableListViewAdapter);

            // Both handlers are removed in Dispose.
            expandableListViewAdapter.OnFreshAppsClearButtonPressed += Adapter_OnFreshAppsClearButtonPressed;
            expandableListViewAdapter.OnLabelButtonPressed += Adapter_OnLabelButtonPressed;
        }

        /// <summary>
        /// A tapped group header shows the index of the list's groups in place of the list, unless
        /// HideAppIndex; a letter of the index jumps the list to its group.
        /// </summary>
        private void Adapter_OnLabelButtonPressed(object sender, EventArgs e)
        {
            if (mainActivity.LauncherSettings.HideAppIndex)
            {
                return;
            }

            // Letters from an earlier tap are disposed and removed, so the index is built fresh
            // each time.
            BaseUtilities.DisposeAndRemoveChildren(appIndexLayout);
            float textSize = mainActivity.LauncherSettings.MakeAppIndexFontSmall ? SmallAppIndexTextSize : AppIndexTextSize;
            // The filtered names are used, so the index matches the groups the list shows while a
            // search is active.
            var groupNames = expandableListViewAdapter.FilteredGroupNames;
            for (int i = 0; i < groupNames.Count; i++)
            {
                // The loop counter is shared by all the closures, so each letter keeps its own
                // copy; without it every letter would jump to groupNames.Count.
                int groupPosition = i;
                var letterView = new TextView(mainActivity) { Text = groupNames[i] };
                letterView.SetTextSize(ComplexUnitType.Sp, textSize);
                letterView.Click += (s, args) =>
                {
                    ShowAppIndex(false);
                    expandableListView.SetSelectedGroup(groupPosition);
                };
                appIndexLayout.AddView(letterView);
            }
            ShowAppIndex(true);
        }

        private void ShowAppIndex(bool show)
        {
            // The index and the list swap visibility, so only one of them shows at a time.
            appIndexLayout.Visibility = show.ToViewStates();
            expandableListView.Visibility = show.ToViewStates(false);
        }

        public bool OnQueryTextChange(string newText)
        {
            // The null check ignores text changes that arrive before the adapter exists. Returning
            // false leaves the SearchView's default handling in place.
            expandableListViewAdapter?.Filter.InvokeFilter(newText);
            return false;
        }

        public bool OnQueryTextSubmit(string query)
        {
            // Submitting does nothing extra; filtering already happens as the text changes.
            return false;
        }

        void UpdateExpandableListViewData()
        {
            // Secured packages are removed from all three lists before they reach the adapter.
            var securedAppPackages = appService.GetSecuredAppPackages();
            var allInstalledApps = appService.GetAllInstalledApps().FindAll(t => !securedAppPackages.Contains(t.PackageName));
            // The limit is applied after filtering. With 10 recent apps, 2 of them secured, and a
            // RecentViewAppsCount of 5, the first 5 of the remaining 8 are kept.
            var recentlyUsedApps = appService.GetRecentlyUsedApps().FindAll(t => !securedAppPackages.Contains(t.PackageName)).Take(mainActivity.LauncherSettings.RecentViewAppsCount).ToList();
            var freshlyInstalledApps = appService.GetFreshlyInstalledApps().FindAll(t => !securedAppPackages.Contains(t.PackageName));
            // The Windows 11 panel leaves its recent apps out with HideWin11RecentApps.
            if (mainActivity.LauncherSettings.IsWindows11Mode && mainActivity.LauncherSettings.HideWin11RecentApps)
            {
                recentlyUsedApps = null;
            }

            expandableListViewAdapter.UpdateAllLists(allInstalledApps, recentlyUsedApps, freshlyInstalledApps);
            expandableListViewAdapter.NotifyDataSetChanged();
            // The new lists drop the filter, so a query still in the search box filters them again.
            if (!string.IsNullOrEmpty(appSearchView.Query))
            {
                expandableListViewAdapter.Filter.InvokeFilter(appSearchView.Query);
            }

            // Every group is expanded after each fill, so all of the groups show their apps.
            int groupCount = expandableListViewAdapter.GroupCount;
            for (int i = 0; i < groupCount; i++)
            {
                expandableListView.ExpandGroup(i);
            }
        }

        public override ViewStates Visibility
        {
            get
            {
                return base.Visibility;
            }
            set
            {
                // Hiding the panel resets it; the null checks cover calls made before Initialize
                // has set these fields.
                if (value == ViewStates.Gone)
                {
                    //Scroll to top of the list so that windows is in a good state everytime it is opened.
                    expandableListView?.SmoothScrollToPosition(0);
                    // Clears the search text without submitting it.
                    appSearchView?.SetQuery(string.Empty, false);
                    if (appIndexLayout != null)
                    {
                        ShowAppIndex(false);
                    }
                }
                base.Visibility = value;
            }
        }

        private void Adapter_OnFreshAppsClearButtonPressed(object sender, EventArgs e)
        {
            // The new apps are cleared in the service first, so the refill shows an empty new
            // group.
            appService.ClearFreshlyInstalledApps();
            UpdateExpandableListViewData();
        }
        #endregion

        protected override void Dispose(bool disposing)
        {
            // The handlers are removed only when disposing and after Initialize has run, each
            // source checked for null, before the base disposes.
            if (disposing && initialized)
            {
                var activity = mainActivity;
                if (activity?.LauncherSettings != null)
                {
                    activity.LauncherSettings.TilesColorChanged -= LauncherSettings_TilesColorChanged;
                    activity.LauncherSettings.PinnedAppsColumnsCountChanged -= LauncherSettings_PinnedAppsSettingsChanged;
                    activity.LauncherSettings.PinnedAppsLabelHideSettingChanged -= LauncherSettings_PinnedAppsSettingsChanged;
                    activity.LauncherSettings.StartViewSizeChanged -= LauncherSettings_StartViewSizeChanged;
                }
                if (activity?.NotificationDataList != null)
                {
                    activity.NotificationDataList.NotificationDataChangedAsync -= NotificationDataList_NotificationDataChangedAsync;
                }
                if (appService != null)
                {
                    appService.AppsRemovedOrAdded -= AppService_AppsRemovedOrAdded;
                    appService.RecentlyUsedAppsChanged -= AppService_AppsRemovedOrAdded;
                    appService.TiledAppsChanged -= AppService_TiledAppsChanged;
                }
                if (expandableListViewAdapter != null)
                {
                    expandableListViewAdapter.OnFreshAppsClearButtonPressed -= Adapter_OnFreshAppsClearButtonPressed;
                    expandableListViewAdapter.OnLabelButtonPressed -= Adapter_OnLabelButtonPressed;
                }
                appSearchView?.SetOnQueryTextListener(null);
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The panel has no periodic work: the interval is 0, and the recurring step below does
        /// nothing and returns false.
        /// </summary>
        protected override int RecurringIntervalInMilliSeconds => 0;

        /// <summary>
        /// Each opening reads the start settings that have no change event: the search box, the
        /// user profile and the Windows 11 recent apps.
        /// </summary>
        protected override async Task OneTimePopulationWorkAsync()
        {
            await Task.Delay(0);
            // Each opening starts with the app list visible and the left column at buttonSize
            // width.
            ExpandOrContractLeftPanel(false);
            appSearchView.Visibility = mainActivity.LauncherSettings.HideAppSearchView.ToViewStates(false);
            UpdateUserProfile();
            // The list is refilled here so that a change to HideWin11RecentApps takes effect on
            // the next opening.
            UpdateExpandableListViewData();
        }

        protected override async Task<bool> RecurringPopulationWorkAsync()
        {
            // Completes at once and asks for nothing more.
            await Task.Delay(0);
            return false;
        }
    }
}
