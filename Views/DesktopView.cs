/*
 * Hosts the launcher's paged desktop: a ViewPager of DesktopPageLayout pages holding
 * DesktopAppControl icons, folders and widgets on a cell grid, plus page-dot indicators, grid
 * marks and the desktop background. Initialize must run after construction: it wires service and
 * settings events, places the stored desktop apps through InflateAllApps and starts a recurring
 * wallpaper check. Placement goes through InflateNewDesktopApp, TryUpdateAppDesktopId and
 * ValidateSurrpoundingLocationsForEmptySpaceAndSetIt. All three test cells with
 * IsRectangularSpaceAvailable over appViewList. ActiveDesktopId, TotalDesktopCount and the
 * split-view settings together decide which desktops are visible, where new apps land and when
 * empty trailing desktops are dropped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Appwidget;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Com.TalmeRex.Launcher.WinX.Api;
using Com.TalmeRex.Launcher.WinX.Api.Views.Interfaces;
using Com.TalmeRex.Launcher.WinX.FileExplorer;
using AndroidX.ViewPager.Widget;
using Com.TalmeRex.Launcher.WinX.Data.App;
using Com.TalmeRex.Launcher.WinX.Data.Settings;
using Com.TalmeRex.Launcher.WinX.Services;
using Com.TalmeRex.Launcher.WinX.Utility;
using Com.TalmeRex.Launcher.WinX.Views.Controls;

namespace Com.TalmeRex.Launcher.WinX.Views
{
    public class DesktopView : RelativeLayout, IDesktopView, ViewPager.IOnPageChangeListener
    {
        private static readonly string TAG = $"TalmeRexWinX_{nameof(DesktopView)}";

        /// <summary>
        /// Plus-sign marks over the grid cells. ChangeGridMarksVisibility builds them lazily, and
        /// ClearMarksViewList sets this to null whenever paddings change, so the next call redraws
        /// them at the new positions.
        /// </summary>
        private List<CustomFontTextView> gridMarksViewList;
        private int totalDesktopCount;
        /// <summary>
        /// How many desktops the pager shows side by side. The default of 1 keeps GetDesktopWidth
        /// and GetPageWidth dividing by a non-zero value until Initialize reads the setting.
        /// </summary>
        private int desktopCountsOnTheScreen = 1;
        private bool splitDesktopView;

        /// <summary>
        /// Controls placed on desktop pages. The grid checks, the settings handlers and the
        /// trimming of empty desktops all scan this list, so a control put on a page must also be
        /// added here, and removed from here when it leaves.
        /// </summary>
        private List<DesktopAppControl> appViewList;
        /// <summary>
        /// Size seen by the last non-forced rotation check; CheckAppsRotationCallback compares
        /// against these to skip relayouts when nothing changed.
        /// </summary>
        private int lastHeight, lastWidth;
        private DateTime pageScrollTime;
        private MainActivity MainActivity { get; set; }

        LauncherViewPager viewPager;
        LinearLayout pagerDotIndicatorLayout;
        DesktopPagerAdapter pagerAdapter;
        /// <summary>
        /// Page layouts indexed by desktop id: viewPages[n] is desktop n. GetOrCreatePage only
        /// appends pages, and they stay in the list even after TotalDesktopCount shrinks, so a
        /// later GetOrCreatePage reuses them.
        /// </summary>
        List<DesktopPageLayout> viewPages;

        /// <summary>
        /// handler re-runs RecurringCallback; checkAppsRotationHandler gets a new callback on each
        /// CheckAppsRotation call. Dispose nulls both, and the code that uses them tests for null
        /// first.
        /// </summary>
        WeakHandler handler, checkAppsRotationHandler;

        private DefaultLauncherManager defaultLauncherManager;

        /// <summary>
        /// Static, so other classes can read the current page without a reference to this view.
        /// Initialize resets it to 0, and after that only OnPageSelected moves it.
        /// </summary>
        public static int ActiveDesktopId { get; private set; }
        public bool WasLeftDesktopTouchedLast { get; private set; }
        public DesktopAppControl MovingAppControl { get; internal set; }

        public bool RecurringCallbackRunning { get; private set; }

        /// <summary>
        /// Setting the count resizes the dot row and notifies the adapter, whose Count reads this
        /// property, so the pager gains or loses pages right away.
        /// </summary>
        private int TotalDesktopCount
        {
            get
            {
                return totalDesktopCount;
            }
            set
            {
                totalDesktopCount = value;
                PopulatePagerDocIndicators();
                pagerAdapter?.NotifyDataSetChanged();
            }
        }

        /// <summary>
        /// Offsets of the grid inside this view, recomputed by ChangeOrientationOfAllApps. They are
        /// static so controls can position themselves without a reference to the view.
        /// </summary>
        public static int TopDesktopPadding { get; private set; }
        public static int LeftDesktopPadding { get; private set; }

        /// <summary>
        /// Each managed constructor inflates the layout at once; the JNI handle constructor further
        /// down does nothing beyond the base call.
        /// </summary>
        public DesktopView(Context context) : base(context)
        {
            DrawViews(context);
        }

        public DesktopView(Context context, IAttributeSet attrs) :
            base(context, attrs)
        {
            DrawViews(context);
        }

        public DesktopView(Context context, IAttributeSet attrs, int defStyleAttr) :
            base(context, attrs, defStyleAttr)
        {
            DrawViews(context);
        }

        protected DesktopView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// Call this only once the view is in the MainActivity layout: Context is cast to
        /// MainActivity, and DesktopPagerAdapter finds this view by id. Settings are read before
        /// InflateAllApps because split view and desktops per screen decide page widths and where
        /// apps land. handler is created before RecurringCallback runs, since that method returns
        /// early while handler is null.
        /// </summary>
        public void Initialize()
        {
            try
            {
                MainActivity = (MainActivity)Context;

                Log.Info(TAG, "Inside Initialize");
                ActiveDesktopId = 0;
                splitDesktopView = MainActivity.LauncherSettings.SplitDesktopView;
                desktopCountsOnTheScreen = MainActivity.LauncherSettings.DesktopCountsOnTheScreen;
                RegisterOrUnregisterEvents(true);
                DoThingsOnStartupOfApp();

                Action callback = () =>
                {
                    RecurringCallback();
                };
                handler = new WeakHandler(callback);

                // Created without a callback; CheckAppsRotation supplies one through
                // UpdateRunnable before each post.
                checkAppsRotationHandler = new WeakHandler(null);
            
                if (!RecurringCallbackRunning)
                {
                    RecurringCallback();
                }
                // Added because if legacy user have gone back and forth for change launcher wizard then this setting will not be properly
                // configured. If we want to do it for all users then we should remove the check of DesktopBackgroundType.Color but need only for
                // legacy users.
                if (!MainActivity.LocalStorageService.AskedQuestionAboutLauncherChange || MainActivity.LauncherSettings.DesktopBackgroundType == DesktopBackgroundType.Color)
                {
                    _ = SetDesktopBackgroundAsync();
                }
                // Runs last, so events, handlers and the background are set up before any page or
                // control exists.
                InflateAllApps();
            }
            catch (Exception ex)
            {
                Log.Error(TAG, $"{nameof(Initialize)}. {nameof(Exception)}: {ex}");
            }
        }

        /// <summary>
        /// The calls run in order inside one try block, so an exception in an earlier call skips
        /// the later ones and is only logged.
        /// </summary>
        private void DoThingsOnStartupOfApp()
        {
            try
            {
                defaultLauncherManager = new DefaultLauncherManager(MainActivity);
                defaultLauncherManager.MakeThisLauncherDefault();
                MainActivity.GooglePlayCoreService.CheckIfLauncherRequiresUpdateAsync();
                MainActivity.GooglePlayCoreService.LaunchReview();
                MainActivity.LauncherSettings.UpdateColorSchemeChangedBeforeRestartSetting(false);
            }
            catch (Exception ex)
            {
                Log.Error(TAG, $"{nameof(DoThingsOnStartupOfApp)}. {nameof(Exception)}: {ex}");
            }
        }

        /// <summary>
        /// Builds the pager, then places the stored top-level apps.
        /// GetOrCreatePage(desktopCountsOnTheScreen - 1) makes sure every on-screen slot has a page
        /// even with no apps; with 2 desktops per screen, pages 0 and 1 exist. Apps with a ParentId
        /// sit in folders and are skipped here. Each placement scrolls to its own desktop, so the
        /// final forced GoToDesktop returns to the default desktop.
        /// </summary>
        private void InflateAllApps()
        {
            viewPager = FindViewById<LauncherViewPager>(Resource.Id.viewPager);
            pagerDotIndicatorLayout = FindViewById<LinearLayout>(Resource.Id.pagerDotIndicatorLayout);
            // Needs pagerDotIndicatorLayout, which is found just above.
            SetpagerDotIndicatorLayoutYPosition();

            viewPager.AddOnPageChangeListener(this);
            // The adapter's constructor looks this view up by id through MainActivity, so it has
            // to be created after the view is attached.
            pagerAdapter = new DesktopPagerAdapter();
            viewPager.Adapter = pagerAdapter;

            appViewList = new List<DesktopAppControl>();

            var desktopApps = MainActivity.AppService.GetDesktopApps().OrderByDescending(t => t.DesktopId); // To create in inverse order so that child nodes are created after parent ones
            GetOrCreatePage(desktopCountsOnTheScreen - 1);
            foreach (DesktopApp desktopApp in desktopApps)
            {
                if (string.IsNullOrEmpty(desktopApp.ParentId))
                {
                    InflateNewDesktopApp(desktopApp, false);
                }
            }
            GoToDesktop(MainActivity.LauncherSettings.DefaultDesktop, true);
        }

        /// <summary>
        /// Every += has a matching -= in the other branch, so a new subscription must be added to
        /// both for Dispose to detach it. Nothing happens while MainActivity is null, and any
        /// exception is swallowed.
        /// </summary>
        private void RegisterOrUnregisterEvents(bool register)
        {
            try
            {
                if (MainActivity != null)
                {
                    if (register)
                    {
                        MainActivity.ActivityStarted += MainActivity_ActivityStarted;
                        MainActivity.ActivityStopped += MainActivity_ActivityStopped;

                        MainActivity.AppService.DesktopAppsAddedAsync += OnDesktopAppsAddedAsync;
                        MainActivity.AppService.DesktopAppChangedAsync += AppService_DesktopAppChangedAsync;
                        MainActivity.NotificationDataList.NotificationDataChangedAsync += NotificationDataList_NotificationDataChangedAsync;
                        MainActivity.AppService.RequestToHighlightDesktopApp += AppService_RequestToHighlightDesktopApp;
                        MainActivity.AppService.AppUninstalledBackgroundThread += AppService_AppUninstalled;
                        MainActivity.AppService.FolderSecurityChanged += AppService_FolderSecurityChanged;
                        MainActivity.AppService.DesktopAppsRemovedAsync += OnDesktopAppsRemovedAsync;

                        MainActivity.LauncherSettings.DesktopBackgroundChanged += OnDesktopBackgroundChanged;
                        MainActivity.LauncherSettings.HideTaskBarSettingChanged += OnHideTaskBarSettingChanged;
                        MainActivity.LauncherSettings.CellsCountChanged += LauncherSettings_CellsCountChanged;
                        MainActivity.LauncherSettings.DesktopAppSizeChanged += LauncherSettings_DesktopAppSizeChanged;
                        MainActivity.LauncherSettings.HidePageMarkerSettingChanged += LauncherSettings_HidePageMarkerSettingChanged;
                        MainActivity.LauncherSettings.DesktopAppLabelSizeChanged += LauncherSettings_DesktopAppLabelSizeChanged;
                        MainActivity.LauncherSettings.KeepLabelAlwaysBelowIconSettingChanged += LauncherSettings_KeepLabelAlwaysBelowIconSettingChanged;
                        MainActivity.LauncherSettings.HideDesktopAppsLabelSettingChanged += LauncherSettings_HideDesktopAppsLabelSettingChanged;
                        MainActivity.LauncherSettings.HideDesktopFoldersLabelSettingChanged += LauncherSettings_HideDesktopFoldersLabelSettingChanged;
                        MainActivity.LauncherSettings.DarkAppLabelsSettingChanged += LauncherSettings_DarkAppLabelsSettingChanged;
                        MainActivity.LauncherSettings.ScreenInitialMarginChanged += LauncherSettings_ScreenInitialMarginChanged;
                        MainActivity.LauncherSettings.CurrentTaskbarPositionChanged += LauncherSettings_CurrentTaskbarPositionChanged;

                        MainActivity.DoubleClickOnHomeButton += MainActivity_DoubleClickOnHomeButton;

                        MainActivity.KeyboardService.DesktopLeftShiftRequested += KeyboardService_DesktopLeftShiftRequested;
                        MainActivity.KeyboardService.DesktopRightShiftRequested += KeyboardService_DesktopRightShiftRequested;

                        MainActivity.RecycleBinMappingData.RecycleBinFillStateChanged += RecycleBinMappingData_RecycleBinFillStateChanged;
                    }
                    else
                    {
                        MainActivity.ActivityStarted -= MainActivity_ActivityStarted;
                        MainActivity.ActivityStopped -= MainActivity_ActivityStopped;

                        MainActivity.AppService.DesktopAppsAddedAsync -= OnDesktopAppsAddedAsync;
                        MainActivity.AppService.DesktopAppChangedAsync -= AppService_DesktopAppChangedAsync;
                        MainActivity.NotificationDataList.NotificationDataChangedAsync -= NotificationDataList_NotificationDataChangedAsync;
                        MainActivity.AppService.RequestToHighlightDesktopApp -= AppService_RequestToHighlightDesktopApp;
                        MainActivity.AppService.AppUninstalledBackgroundThread -= AppService_AppUninstalled;
                        MainActivity.AppService.FolderSecurityChanged -= AppService_FolderSecurityChanged;
                        MainActivity.AppService.DesktopAppsRemovedAsync -= OnDesktopAppsRemovedAsync;

                        MainActivity.LauncherSettings.DesktopBackgroundChanged -= OnDesktopBackgroundChanged;
                        MainActivity.LauncherSettings.HideTaskBarSettingChanged -= OnHideTaskBarSettingChanged;
                        MainActivity.LauncherSettings.CellsCountChanged -= LauncherSettings_CellsCountChanged;
                        MainActivity.LauncherSettings.DesktopAppSizeChanged -= LauncherSettings_DesktopAppSizeChanged;
                        MainActivity.LauncherSettings.HidePageMarkerSettingChanged -= LauncherSettings_HidePageMarkerSettingChanged;
                        MainActivity.LauncherSettings.DesktopAppLabelSizeChanged -= LauncherSettings_DesktopAppLabelSizeChanged;
                        MainActivity.LauncherSettings.ScreenInitialMarginChanged -= LauncherSettings_ScreenInitialMarginChanged;
                        MainActivity.LauncherSettings.CurrentTaskbarPositionChanged -= LauncherSettings_CurrentTaskbarPositionChanged;

                        MainActivity.LauncherSettings.KeepLabelAlwaysBelowIconSettingChanged -= LauncherSettings_KeepLabelAlwaysBelowIconSettingChanged;
                        MainActivity.LauncherSettings.HideDesktopAppsLabelSettingChanged -= LauncherSettings_HideDesktopAppsLabelSettingChanged;
                        MainActivity.LauncherSettings.HideDesktopFoldersLabelSettingChanged -= LauncherSettings_HideDesktopFoldersLabelSettingChanged;
                        MainActivity.LauncherSettings.DarkAppLabelsSettingChanged -= LauncherSettings_DarkAppLabelsSettingChanged;

                        MainActivity.DoubleClickOnHomeButton -= MainActivity_DoubleClickOnHomeButton;

                        MainActivity.KeyboardService.DesktopLeftShiftRequested -= KeyboardService_DesktopLeftShiftRequested;
                        MainActivity.KeyboardService.DesktopRightShiftRequested -= KeyboardService_DesktopRightShiftRequested;

                        MainActivity.RecycleBinMappingData.RecycleBinFillStateChanged -= RecycleBinMappingData_RecycleBinFillStateChanged;
                    }
                }
            }
            catch
            {

            }
        }

        private void LauncherSettings_HidePageMarkerSettingChanged(object sender, EventArgs e)
        {
            this.SetpagerDotIndicatorLayoutYPosition();
        }

        private void LauncherSettings_CurrentTaskbarPositionChanged(object sender, EventArgs e)
        {
            CheckAppsRotation();
        }

        private void LauncherSettings_ScreenInitialMarginChanged(object sender, EventArgs e)
        {
            ChangeOrientationOfAllApps();
        }

        private void LauncherSettings_KeepLabelAlwaysBelowIconSettingChanged(object sender, EventArgs e)
        {
            ChangeOrientationOfAllApps();
        }

        /// <summary>
        /// Restarts the wallpaper check that ActivityStopped halted; the flag keeps a second chain
        /// of posts from starting.
        /// </summary>
        private void MainActivity_ActivityStarted(object sender, EventArgs e)
        {
            if (!RecurringCallbackRunning)
            {
                RecurringCallback();
            }

        }

        /// <summary>
        /// One dot per desktop in the indicator row; index i is the dot for desktop i.
        /// </summary>
        List<ImageView> dotsIndicatorsList;

        /// <summary>
        /// Grows or shrinks the dot row to match TotalDesktopCount. Going from 3 to 5 adds dots 3
        /// and 4. Going from 5 to 2 removes 4, 3 and 2, working from the end so list positions and
        /// child positions stay equal. Each new dot is WideMargin square.
        /// </summary>
        private void PopulatePagerDocIndicators()
        {
            if (dotsIndicatorsList == null)
            {
                dotsIndicatorsList = new List<ImageView>();
            }
            int oldIndicatorsCount = dotsIndicatorsList.Count;
            if (this.TotalDesktopCount == oldIndicatorsCount)
            {
                return;
            }
            if (this.TotalDesktopCount > oldIndicatorsCount)
            {
                for (int i = oldIndicatorsCount; i < this.TotalDesktopCount; i++)
                {
                    ImageView imageView = new ImageView(MainActivity);
                    var layoutParams = new LinearLayout.LayoutParams(MainActivity.DeviceConstants.WideMargin,
                        MainActivity.DeviceConstants.WideMargin);
                    pagerDotIndicatorLayout.AddView(imageView, layoutParams);
                    dotsIndicatorsList.Add(imageView);
                }
            }
            else
            {
                for (int i = oldIndicatorsCount - 1; i >= this.TotalDesktopCount; i--)
                {
                    pagerDotIndicatorLayout.RemoveViewAt(i);
                    dotsIndicatorsList[i]?.Dispose();
                    dotsIndicatorsList.RemoveAt(i);
                }
            }
            UpdateDotIndicatorsColors();
        }

        /// <summary>
        /// Repaints every dot. Visible desktops get the active drawable, dark or light to match
        /// DarkAppLabels, and the rest get the inactive one. It indexes dotsIndicatorsList up to
        /// TotalDesktopCount, so PopulatePagerDocIndicators must already have sized the list.
        /// </summary>
        private void UpdateDotIndicatorsColors()
        {
            HashSet<int> visibleDesktops = GetVisibleDesktops();
            for (int i = 0; i < this.TotalDesktopCount; i++)
            {
                int drawableResource = 0;
                if (visibleDesktops.Contains(i))
                {
                    if (MainActivity.LauncherSettings.DarkAppLabels)
                    {
                        drawableResource = Resource.Drawable.indicator_dark_active;
                    }
                    else
                    {
                        drawableResource = Resource.Drawable.indicator_active;
                    }
                }
                else
                {
                    drawableResource = Resource.Drawable.indicator_inactive;
                }
                // Cannot use dotsIndicatorsList[i].SetImageResource(drawableResource);
                // as it does not redraw due to caching of the drawable.
                dotsIndicatorsList[i].SetImageDrawable(
                    AndroidX.Core.Content.ContextCompat.GetDrawable(
                        MainActivity.ApplicationContext, drawableResource));
            }
        }

        /// <summary>
        /// Hides the dot row when HidePageMarker is set; otherwise it places the row
        /// ExtraWideMargin above the bottom of the desktop area. Desktop height 1800 and margin 48
        /// give Y 1752, or 1872 with a visible top taskbar 120 high. A height of 0, as before
        /// layout, falls back to 0 or to minus the taskbar thickness.
        /// </summary>
        private void SetpagerDotIndicatorLayoutYPosition()
        {
            pagerDotIndicatorLayout.Visibility = MainActivity.LauncherSettings.HidePageMarker ? ViewStates.Gone : ViewStates.Visible;
            if (!MainActivity.LauncherSettings.HidePageMarker)
            {
                int desktopHeight = GetDesktopHeight();
                int taskBarHeight = GetTaskbarHeight();
                bool visibleTaskBarAtTop = !MainActivity.LauncherSettings.HideTaskBar && 
                    MainActivity.LauncherSettings.CurrentTaskbarPosition == TaskbarPosition.Top;
                int pageDotIndicatorY = 0;
                if (desktopHeight > 0)
                {
                    pageDotIndicatorY = desktopHeight - MainActivity.DeviceConstants.ExtraWideMargin;
                    if (visibleTaskBarAtTop)
                    {
                        pageDotIndicatorY += taskBarHeight;
                    }
                }
                else
                {
                    pageDotIndicatorY = MainActivity.LauncherSettings.HideTaskBar || MainActivity.LauncherSettings.CurrentTaskbarPosition == TaskbarPosition.Top
                        ? 0 : -MainActivity.LauncherSettings.TaskbarThickness;
                }
                pagerDotIndicatorLayout.SetY(pageDotIndicatorY);
            }
        }

        /// <summary>
        /// Returns the desktop ids shown on screen. In split view with 4 desktops, active 3 is the
        /// right half and gives {2,3}, while active 1 gives {1,2}. A single desktop gives {0}.
        /// Outside split view the set holds only the active id.
        /// </summary>
        private HashSet<int> GetVisibleDesktops()
        {
            if (splitDesktopView)
            {
                if (IsActiveDesktopOnRightSide())
                {
                    HashSet<int> ret = new HashSet<int>();
                    ret.Add(ActiveDesktopId - 1);
                    ret.Add(ActiveDesktopId); // Active desktop is on right part of screen
                    return ret;
                }
                else
                {
                    if (TotalDesktopCount != 1)
                    {
                        HashSet<int> ret = new HashSet<int>();
                        ret.Add(ActiveDesktopId);
                        ret.Add(ActiveDesktopId + 1); // Active desktop is on left part of screen
                        return ret;
                    }
                    else
                    {
                        // Active desktop is the very first one
                        HashSet<int> ret = new HashSet<int>();
                        ret.Add(ActiveDesktopId);
                        return ret;
                    }
                }

            }
            else
            {
                HashSet<int> ret = new HashSet<int>();
                ret.Add(ActiveDesktopId);
                return ret;
            }
        }

        /// <summary>
        /// Stops the recurring wallpaper check while the activity is stopped; clearing the flag
        /// lets ActivityStarted restart it.
        /// </summary>
        private void MainActivity_ActivityStopped(object sender, EventArgs e)
        {
            if (handler == null)
            {
                return;
            }
            handler.RemoveCallbacks(false);
            RecurringCallbackRunning = false;
        }

        /// <summary>
        /// Applies the label color everywhere at once: every control's label, the grid marks (black
        /// for dark labels, white otherwise) and the dots.
        /// </summary>
        private void LauncherSettings_DarkAppLabelsSettingChanged(object sender, EventArgs e)
        {
            bool darkAppLabels = MainActivity.LauncherSettings.DarkAppLabels;
            foreach (DesktopAppControl desktopAppControl in appViewList)
            {
                desktopAppControl.ChangeLabelColor(darkAppLabels);
            }
            ChangeMarksViewColor(darkAppLabels ? Color.Black : Color.White);
            UpdateDotIndicatorsColors();
        }

        /// <summary>
        /// Finds the recycle bin control by its folder path and swaps in the icon for the current
        /// fill state; nothing happens when the recycle bin is not on the desktop.
        /// </summary>
        private void RecycleBinMappingData_RecycleBinFillStateChanged(object sender, EventArgs e)
        {
            DesktopAppControl desktopAppControl = AppServiceBase.FindUniqueItem(appViewList, new AppUniqueInfo(MainActivity.MemoryService.RecycleBinFolderPath));
            if (desktopAppControl != null)
            {
                desktopAppControl.SetIconResource(MainActivity.RecycleBinMappingData.RecycleBinIconResource);
            }
        }

        /// <summary>
        /// Only updates a control that is already placed; an unknown package is ignored.
        /// </summary>
        private void AppService_FolderSecurityChanged(object sender, FolderSecurityEventArgs e)
        {
            DesktopAppControl desktopAppControl = FindUniqueDesktopAppControl(new AppUniqueInfo(e.PackageName));
            if (desktopAppControl != null)
            {
                desktopAppControl.IsSecure = e.IsSecure;
            }
        }

        /// <summary>
        /// This event arrives on a background thread. The reconcile step reads the desktop's
        /// icons, so it runs on the UI thread, after any change to them already queued there.
        /// </summary>
        private void AppService_AppUninstalled(object sender, AppPackageEventArgs e)
        {
            MainActivity.RunOnUiThread(() => ReconcileAppsOnPotentialUninstall(e.PackageName));
        }

        /// <summary>
        /// Acts only when some control exists and the package no longer appears among installed
        /// apps, so an event for a package that is still installed removes nothing.
        /// </summary>
        private void ReconcileAppsOnPotentialUninstall(string packageName)
        {
            try
            {
                if (appViewList.Count > 0 && MainActivity.AppService.GetAllInstalledApps().Any(t => t.PackageName == packageName) == false)
                {
                    // The package's own controls and its app shortcuts ("package||||id") are
                    // included; other packages whose names contain this one are not.
                    var appUniqueInfoListToClean = appViewList.Where(t => t.PackageName == packageName || t.PackageName.StartsWith(packageName + "||||", StringComparison.Ordinal));
                    if (appUniqueInfoListToClean.Count() > 0)
                    {
                        // Removal runs on the UI thread, since it involves UI manipulation
                        MainActivity.RunOnUiThread(() =>
                        {
                            try
                            {
                                // Storage is updated first. The views and appViewList entries are
                                // then dropped through OnDesktopAppsRemovedAsync, which also trims
                                // empty trailing desktops.
                                MainActivity.AppService.RemoveAppsFromDesktopView(appUniqueInfoListToClean);
                                OnDesktopAppsRemovedAsync(null, new AppUniqueInfoListEventArgs(appUniqueInfoListToClean));
                            }
                            catch (Exception ex)
                            {               //If any Exception occurs here, then it crashes the app              
                                Log.Error(TAG, $"{nameof(ReconcileAppsOnPotentialUninstall)}. {nameof(Exception)}: {ex}");
                            }
                        });
                    }
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Moves one desktop right. In split view GoToDesktop may skip the scroll when the target
        /// is already visible.
        /// </summary>
        private void KeyboardService_DesktopRightShiftRequested(object sender, EventArgs e)
        {
            GoToDesktop(ActiveDesktopId + 1);
        }

        private void KeyboardService_DesktopLeftShiftRequested(object sender, EventArgs e)
        {
            if (ActiveDesktopId > 0)
            {
                GoToDesktop(ActiveDesktopId - 1);
            }
        }

        /// <summary>
        /// Scrolls to the control's desktop before shaking it so the animation can be seen;
        /// requests for apps with no control are ignored.
        /// </summary>
        private void AppService_RequestToHighlightDesktopApp(object sender, AppUniqueInfoEventArgs e)
        {
            DesktopAppControl desktopAppControl = FindUniqueDesktopAppControl(e.AppUniqueInfo);
            if (desktopAppControl != null)
            {
                GoToDesktop(desktopAppControl.DesktopId);
                desktopAppControl.StartAnimation(MainActivity.ShakeAnimation);
            }
        }

        /// <summary>
        /// Folder labels follow HideDesktopFoldersLabel, and the next handler applies
        /// HideDesktopAppsLabel to every non-folder control, so between them every control is
        /// covered once.
        /// </summary>
        private void LauncherSettings_HideDesktopFoldersLabelSettingChanged(object sender, EventArgs e)
        {
            bool newLabelVisibility = !MainActivity.LauncherSettings.HideDesktopFoldersLabel;
            foreach (DesktopAppControl desktopAppControl in appViewList)
            {
                if (FileExplorerService.IsFolder(desktopAppControl.AppType))
                {
                    desktopAppControl.UpdateLabelVisibility(newLabelVisibility);
                }
            }
        }

        private void LauncherSettings_HideDesktopAppsLabelSettingChanged(object sender, EventArgs e)
        {
            bool newLabelVisibility = !MainActivity.LauncherSettings.HideDesktopAppsLabel;
            foreach (DesktopAppControl desktopAppControl in appViewList)
            {
                if (!FileExplorerService.IsFolder(desktopAppControl.AppType))
                {
                    desktopAppControl.UpdateLabelVisibility(newLabelVisibility);
                }
            }
        }

        /// <summary>
        /// Reads the size once and pushes it to every control; new controls get the same value in
        /// InflateNewDesktopApp.
        /// </summary>
        private void LauncherSettings_DesktopAppLabelSizeChanged(object sender, EventArgs e)
        {
            int newAppLabelSize = MainActivity.LauncherSettings.DesktopAppLabelSize;
            foreach (DesktopAppControl desktopAppControl in appViewList)
            {
                desktopAppControl.SetAppLabelSize(newAppLabelSize);
            }
        }

        private void LauncherSettings_DesktopAppSizeChanged(object sender, EventArgs e)
        {
            int newAppSize = MainActivity.LauncherSettings.DesktopAppSize;
            foreach (DesktopAppControl desktopAppControl in appViewList)
            {
                desktopAppControl.SetAppSize(newAppSize);
            }
        }

        /// <summary>
        /// Clamps the saved default to the last existing desktop, so default 4 with 3 desktops goes
        /// to 2. The scroll is then forced even if that desktop is already active.
        /// </summary>
        private void MainActivity_DoubleClickOnHomeButton(object sender, EventArgs e)
        {
            int defaultDesktop = Math.Min(MainActivity.LauncherSettings.DefaultDesktop, this.TotalDesktopCount - 1);
            GoToDesktop(defaultDesktop, true);
        }

        /// <summary>
        /// Refreshes badges only for controls found by package name. Each BadgeCount write is
        /// posted to the UI thread. Returns at once after dispose.
        /// </summary>
        private async Task NotificationDataList_NotificationDataChangedAsync(object sender, AppPackageListEventArgs e)
        {
            if(isDisposed)
            {
                return;
            }
            // Make this function async so that called function gets executed in background as this function get
            // called on MainThread and since below function can take lots of time, hence this is needed
            await Task.Delay(0); 
            try
            {
                e.PackageNames.ForEach(t => 
                {
                    DesktopAppControl controlView = FindUniqueDesktopAppControl(new AppUniqueInfo(t));
                    if (controlView != null)
                    {
                        MainActivity.RunOnUiThread(() =>
                        {
                            try
                            {
                                controlView.BadgeCount = MainActivity.NotificationDataList.GetBadgeCount(t, false);
                            }
                            catch (Exception ex)
                            {               //If any Exception occurs here, then it crashes the app              
                                Log.Error(TAG, $"{nameof(NotificationDataList_NotificationDataChangedAsync)}. {nameof(Exception)}: {ex}");
                            }
                        });
                    }
                });
            }
            catch (Exception ex)
            {               //If any Exception occurs here, then it crashes the app              
                Log.Error(TAG, $"{nameof(NotificationDataList_NotificationDataChangedAsync)}. {nameof(Exception)}2: {ex}");
            }
        }

        /// <summary>
        /// Thin wrapper so every lookup in this view goes through AppServiceBase.FindUniqueItem
        /// with the same matching rules.
        /// </summary>
        private DesktopAppControl FindUniqueDesktopAppControl(IAppUniqueInfo appUniqueInfo)
        {
            return AppServiceBase.FindUniqueItem(appViewList, appUniqueInfo);
        }

        private async Task OnDesktopAppsRemovedAsync(object sender, AppUniqueInfoListEventArgs e)
        {
            await RemoveDesktopApps(e.AppUniqueInfoList);
        }

        /// <summary>
        /// For each item, the found control is taken off its page (a widget's id is deleted too)
        /// and disposed. appViewList then drops every control of that package, or only the one with
        /// that Name when a Name is given. After a 2000 ms wait, empty desktops at the end are
        /// trimmed.
        /// </summary>
        private async Task RemoveDesktopApps(IEnumerable<IAppUniqueInfo> appUniqueInfoList)
        {
            foreach (var appUniqueInfo in appUniqueInfoList)
            {
                DesktopAppControl desktopAppView = FindUniqueDesktopAppControl(appUniqueInfo);
                RemoveAppControlVisuallyFromDesktop(desktopAppView, true);

                appViewList.RemoveAll(t => t.PackageName == appUniqueInfo.PackageName &&
                    (string.IsNullOrEmpty(appUniqueInfo.Name) ||
                        t.Name == appUniqueInfo.Name));
            }
            await Task.Delay(2000);
            DeleteAllEmptyDesktopsFromTheEnd();
        }

        /// <summary>
        /// deleteWidgetId is set true when removing an app. Since here widget is inside the WIN X launcher only.
        /// So delete it as well.
        /// </summary>
        /// <param name="desktopAppView"></param>
        /// <param name="deleteWidgetId"></param>
        private void RemoveAppControlVisuallyFromDesktop(DesktopAppControl desktopAppView, bool deleteWidgetId)
        {
            if (desktopAppView != null)
            {
                // For a widget, the host id is released when asked, and the host view is detached
                // from the control before the control leaves its page.
                if (desktopAppView.AppType == AppType.Widget)
                {
                    if (deleteWidgetId)
                    {
                        //Get the id of widget to be removed, but want to check Package name ie Launcher name instead of ClassName
                        int savedWidgetIdToBeRemoved = MainActivity.AppWidgetHost.GetWidgetIdFromPackageName(desktopAppView.PackageName);
                        MainActivity.AppWidgetHost.DeleteAppWidgetId(savedWidgetIdToBeRemoved);
                    }
                    desktopAppView.RemoveView(desktopAppView.WidgetHostView);
                }
                // The page is picked by the control's DesktopId, so that id must match the page
                // the control sits on.
                viewPages[desktopAppView.DesktopId].RemoveView(desktopAppView);
                desktopAppView.Dispose();
            }
        }

        /// <summary>
        /// Refreshes a control already on the desktop from its stored record; changes for apps with
        /// no control or no stored record are ignored.
        /// </summary>
        private async Task AppService_DesktopAppChangedAsync(object sender, AppUniqueInfoEventArgs e)
        {
            await Task.Delay(0); // secure background thread
            DesktopAppControl desktopAppView = FindUniqueDesktopAppControl(e.AppUniqueInfo);
            if (desktopAppView != null)
            {
                var desktopApp = AppServiceBase.FindUniqueItem(
                    MainActivity.AppService.GetDesktopApps(), e.AppUniqueInfo);
                if (desktopApp != null)
                {
                    desktopAppView.InitializeLight(desktopApp, true);
                }
            }
        }

        /// <summary>
        /// Each app becomes a record on the desktop chosen by FindDesktopToAddNewAppTo. It gets
        /// span 0, which the grid code treats as one cell, and grid (0,0) is the first place tried.
        /// Placement passes false for persistence, so only the records actually placed are saved,
        /// in one batch at the end. A duplicate that InflateNewDesktopApp rejects is left out.
        /// </summary>
        private async Task OnDesktopAppsAddedAsync(object sender, AppListEventArgs e)
        {
            await Task.Delay(0); // secure background thread
            List<DesktopApp> desktopAppsList = new List<DesktopApp>();
            foreach (App app in e.Apps)
            {
                DesktopApp desktopApp = new DesktopApp()
                {
                    DesktopId = FindDesktopToAddNewAppTo(),
                    PackageName = app.PackageName,
                    Label = app.Label,
                    ParentId = e.ParentId,
                    Name = app.Name,
                    AppType = app.AppType,
                    SpanX = 0,
                    SpanY = 0,
                    ShortcutBitmap = app.ShortcutBitmap,
                    IconResource = app.IconResource,
                    LauncherActivityInfo = app.LauncherActivityInfo,
                    HasDynamicIcon = app.HasDynamicIcon,
                };
                if (InflateNewDesktopApp(desktopApp, false))
                {
                    desktopAppsList.Add(desktopApp);
                }
            }

            MainActivity.AppService.AddDesktopAppsToLocalStorage(desktopAppsList);
        }

        /// <summary>
        /// A cell count change forces a relayout through the same delayed path used for rotation.
        /// </summary>
        private void LauncherSettings_CellsCountChanged(object sender, EventArgs e)
        {
            CheckAppsRotation();
        }

        /// <summary>
        /// The toast points to the double tap handled in OnDoubleTap, which turns the taskbar back
        /// on.
        /// </summary>
        private void OnHideTaskBarSettingChanged(object sender, EventArgs e)
        {
            CheckAppsRotation();
            if (MainActivity.LauncherSettings.HideTaskBar)
            {
                BaseUtilities.ShowToast(MainActivity, Resource.String.toast_double_tap_enable_taskbar);
            }
        }

        /// <summary>
        /// A double tap on an empty spot locks the device when the Gestures page asks for it and
        /// the launcher is a device admin; else it shows a hidden taskbar again.
        /// </summary>
        public void OnDoubleTap()
        {
            try
            {
                if (MainActivity.LauncherSettings.LockDeviceOnDoubleTap && MainActivity.DeviceAdminService.IsAdminActive())
                {
                    MainActivity.DeviceAdminService.LockScreen();
                }
                else if (MainActivity.LauncherSettings.HideTaskBar)
                {
                    MainActivity.LauncherSettings.UpdateHideTaskBarSetting(false);
                }
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"OnDoubleTap. Exception: {exception}");
            }
        }

        private void OnDesktopBackgroundChanged(object sender, EventArgs e)
        {
            _ = SetDesktopBackgroundAsync();
        }

        /// <summary>
        /// Runs the wallpaper check, then posts again on handler after 240000 ms. It keeps going
        /// until ActivityStopped removes the callbacks or Dispose nulls handler. Setting
        /// RecurringCallbackRunning stops Initialize and ActivityStarted from starting a second
        /// chain.
        /// </summary>
        private void RecurringCallback()
        {
            try
            {
                if (handler == null)
                {
                    return;
                }
                RecurringCallbackRunning = true;
                RefreshWallPaperIfItIsTime();
                handler.PostDelayed(240000); //Check every 4 minutes
            }
            catch
            {

            }
        }

        /// <summary>
        /// Acts only for a WinX slideshow or a daily Bing wallpaper. When the period has not passed
        /// and the wallpaper theme is in use, it re-applies the theme setting so colors can follow
        /// changing night-light times.
        /// </summary>
        private void RefreshWallPaperIfItIsTime()
        {
            if (MainActivity == null)
            {
                return;
            }
            LauncherSettings launcherSettings = MainActivity.LauncherSettings;
            if (launcherSettings == null)
            {
                return;
            }
            if (launcherSettings.DesktopBackgroundType == DesktopBackgroundType.WinXWallpaper && launcherSettings.StartSlideshow)
            {
                // Check if it is time to change the wallpaper
                int slideShowTimeoutMillis = 60 * 60 * 1000 * launcherSettings.SlideshowTimerHours;
                // IsTimeWithinThreshold against the last refresh time decides; the wallpaper
                // change is due once that test fails.
                bool itisTime = !Com.TalmeRex.Launcher.WinX.Utility.BaseUtilities.IsTimeWithinThreshold(
                    launcherSettings.WinXWallpaperLastRefreshDateTimeInUtc, slideShowTimeoutMillis);
                if (launcherSettings.DebugWallpaperIssue)
                {
                    string lastChangeTime = BaseUtilities.TimeToLocalString(MainActivity, 
                        launcherSettings.WinXWallpaperLastRefreshDateTimeInUtc.ToLocalTime(), "T");
                    BaseUtilities.SendEmailForInfo(MainActivity, "Wallpaper refresh time check", 
                        "Checking if it is time to update WinX wallpaper. Wallpaper was last changed at " + lastChangeTime, false, true);
                }
                if (itisTime)
                {
                    if (launcherSettings.DebugWallpaperIssue)
                    {
                        BaseUtilities.SendEmailForInfo(MainActivity, "Wallpaper refresh time check",
                            "It is time to change the WinX wallpaper.", false, true);
                    }
                    _ = SetDesktopBackgroundAsync();
                }
                else
                {
                    if(launcherSettings.TakeWallpaperTheme && launcherSettings.ThemeColorToChange)
                    {
                        // As the night light timings do change, so need to change colors as well
                        launcherSettings.UpdateTakeWallpaperThemeSetting(true);
                    }
                }

            }
            else if (launcherSettings.DesktopBackgroundType == DesktopBackgroundType.BingWallPaper && launcherSettings.ChangeBingWallpaperDaily)
            {
                // Check if it is time to change the wallpaper
                if (launcherSettings.DebugWallpaperIssue)
                {
                    BaseUtilities.SendEmailForInfo(MainActivity, "Wallpaper refresh time check",
                        "Checking if it is time to update wallpaper.", false, true);
                }
                // This check uses the scheduled change time with a fixed 300000 ms (five-minute)
                // threshold instead of the slideshow period.
                if (!Com.TalmeRex.Launcher.WinX.Utility.BaseUtilities.IsTimeWithinThreshold(
                    launcherSettings.BingWallpaperToChangeAtDateTimeUtc, 300000))
                {
                    if (launcherSettings.DebugWallpaperIssue)
                    {
                        BaseUtilities.SendEmailForInfo(MainActivity, "Wallpaper refresh time check",
                            "It is time to change the Bing wallpaper", false, true);
                    }
                    _ = SetDesktopBackgroundAsync();
                }
                else
                {
                    if (launcherSettings.TakeWallpaperTheme && launcherSettings.ThemeColorToChange)
                    {
                        // As the night light timings do change, so need to change colors as well
                        launcherSettings.UpdateTakeWallpaperThemeSetting(true);
                    }
                    
                }
            }
        }

        /// <summary>
        /// Applies the background chosen in settings. The WinX and Bing cases first set the view
        /// background through SetBackgroundAsColor, then ask WinXWallpaperService for the image and
        /// show a toast when it reports failure. The Color case passes false for
        /// resetColorToTransparent.
        /// </summary>
        private async Task SetDesktopBackgroundAsync()
        {
            Com.TalmeRex.Launcher.WinX.Data.Settings.LauncherSettings launcherSettings = MainActivity.LauncherSettings;
            switch (launcherSettings.DesktopBackgroundType)
            {
                case DesktopBackgroundType.WinXWallpaper:
                    SetBackgroundAsColor();
                    int newWallPaperIndex;
                    if (launcherSettings.StartSlideshow)
                    {
                        // A slideshow advances one step and wraps around: index 4 of 5 wallpapers
                        // gives (4+1) % 5 = 0.
                        newWallPaperIndex = (launcherSettings.WinXWallpaperIndex + 1) % PersonalizeSettingsData.WallPaperDrawables.Count;
                    }
                    else
                    {
                        newWallPaperIndex = launcherSettings.WinXWallpaperIndex;
                    }
                    bool result = await MainActivity.WinXWallpaperService.SetWinXWallpaperAsync(newWallPaperIndex);
                    if (!result)
                    {
                        BaseUtilities.ShowToast(MainActivity, Resource.String.unable_to_change_wallpaper_message_WinX);
                    }
                    break;
                case DesktopBackgroundType.Theme:
                    SetBackgroundAsColor();
                    await MainActivity.WinXWallpaperService.SetThemeColorAsPrimaryColorOfWallpaperAsync();
                    break;
                case DesktopBackgroundType.BingWallPaper:
                    if (launcherSettings.DebugWallpaperIssue)
                    {
                        BaseUtilities.SendEmailForInfo(MainActivity, "Wallpaper update",
                            "About the change Bing wallpaper.", false, false);
                    }
                    SetBackgroundAsColor();
                    if (launcherSettings.DebugWallpaperIssue)
                    {
                        BaseUtilities.SendEmailForInfo(MainActivity, "Wallpaper update",
                            "About the change Bing wallpaper 2.", false, false);
                    }
                    // result is the variable declared in the WinXWallpaper section; the sections
                    // of a switch share one scope, so it is assigned again here.
                    result = await MainActivity.WinXWallpaperService.SetWallpaperFromBingAsync();
                    if (launcherSettings.DebugWallpaperIssue)
                    {
                        BaseUtilities.SendEmailForInfo(MainActivity, "Wallpaper update",
                            $"Update wallpaper result: {result}", false, false);
                    }
                    if (!result)
                    {
                        BaseUtilities.ShowToast(MainActivity, Resource.String.unable_to_change_wallpaper_message_Bing);
                    }
                    break;
                case DesktopBackgroundType.Color:
                    SetBackgroundAsColor(false);
                    break;
            }
        }

        private void SetBackgroundAsColor(bool resetColorToTransparent = true)
        {
            MainActivity.WinXWallpaperService.SetBackgroundAsColor(this, resetColorToTransparent);
        }

        /// <summary>
        /// Inflates desktop_view into this view and creates viewPages, which GetOrCreatePage needs
        /// before any app is placed.
        /// </summary>
        private void DrawViews(Context context)
        {
            LayoutInflater li = (LayoutInflater)context.GetSystemService(Context.LayoutInflaterService);
            li.Inflate(Resource.Layout.desktop_view, this);
            viewPages = new List<DesktopPageLayout>();
        }

        /// <summary>
        /// Disposed views stop drawing here. After each draw a non-forced rotation check is posted,
        /// and it only acts when the size really changed.
        /// </summary>
        protected override void DispatchDraw(Canvas canvas)
        {
            if(isDisposed)
            {
                return;
            }
            try
            {
                base.DispatchDraw(canvas);
            }
            catch (Exception ex)
            {               //If any Exception occurs here, then it crashes the app              
                Log.Error(TAG, $"{nameof(DesktopView)}." + $"{nameof(DispatchDraw)}. {nameof(Exception)}: {ex}");
            }

            CheckAppsRotation(false);
        }

        /// <summary>
        /// Places the item: a control on its page, or in its folder. False when it is not placed.
        /// </summary>
        private bool InflateNewDesktopApp(DesktopApp desktopApp, bool persistToLocalStorage)
        {
            if (desktopApp == null)
            {
                return false;
            }
            try
            {
                // A control with the same identity already exists. If the record now has a
                // ParentId, the app has gone into a folder, so its desktop control is removed and
                // true is returned. Otherwise it is a duplicate, and false is returned after a
                // toast.
                DesktopAppControl desktopAppControl = FindUniqueDesktopAppControl(desktopApp);
                if (desktopAppControl != null)
                {
                    if (!string.IsNullOrEmpty(desktopApp.ParentId))
                    {
                        // It is a folder
                        List<IAppUniqueInfo> appUniqueInfoList = new List<IAppUniqueInfo>();
                        appUniqueInfoList.Add(desktopApp);
                        RemoveDesktopApps(appUniqueInfoList);
                    }
                    else
                    {
                        BaseUtilities.ShowToast(MainActivity, Resource.String.app_exists_on_desktop_already_toast_message);
                        return false;
                    }
                    return true;
                }
                if (!string.IsNullOrEmpty(desktopApp.ParentId))
                {
                    // app is in a folder hence no further processing required for it
                    return true;
                }

                // Update desktop app spanX and spanY to 1 by 1 if current number of cells in a row is less than what the app spans in X or Y axis respectively
                if (MainActivity.LauncherSettings.CellsCountX < desktopApp.SpanX)
                {
                    desktopApp.SpanX = MainActivity.LauncherSettings.CellsCountX;
                    persistToLocalStorage = true;
                }
                if (MainActivity.LauncherSettings.CellsCountY < desktopApp.SpanY)
                {
                    desktopApp.SpanY = MainActivity.LauncherSettings.CellsCountY;
                    persistToLocalStorage= true;  
                }

                // The control's layout direction follows the screen: horizontal in landscape,
                // vertical in portrait.
                desktopAppControl = new DesktopAppControl(MainActivity) { DesktopViewReference = this };
                Android.Content.Res.Orientation currentOrientation = BaseUtilities.GetCurrentScreenOrientation(MainActivity);
                desktopAppControl.Orientation = (currentOrientation == Android.Content.Res.Orientation.Landscape)
                    ? Android.Widget.Orientation.Horizontal : Android.Widget.Orientation.Vertical;

                desktopAppControl.Initialize(desktopApp, true);
                desktopAppControl.ChangeLabelColor(MainActivity.LauncherSettings.DarkAppLabels);
                if (FileExplorerService.IsFolder(desktopAppControl.AppType))
                {
                    desktopAppControl.UpdateLabelVisibility(!MainActivity.LauncherSettings.HideDesktopFoldersLabel);
                }
                else
                {
                    desktopAppControl.UpdateLabelVisibility(!MainActivity.LauncherSettings.HideDesktopAppsLabel);
                }
                desktopAppControl.SetAppSize(MainActivity.LauncherSettings.DesktopAppSize);
                desktopAppControl.SetAppLabelSize(MainActivity.LauncherSettings.DesktopAppLabelSize);
                // ValidateFreeGridSpaceForGivenApp may move desktopApp to the first free cell or
                // to a later desktop, rewriting its GridX, GridY and DesktopId. The control copies
                // those values, and any record saved below carries the new place.
                if (ValidateFreeGridSpaceForGivenApp(desktopApp))
                {
                    desktopAppControl.GridX = desktopApp.GridX;
                    desktopAppControl.GridY = desktopApp.GridY;
                    desktopAppControl.DesktopId = desktopApp.DesktopId;
                }
                else
                {
                    // Save the SpanX, SpanY time update being done above even if app is not added by below statement
                    persistToLocalStorage = true;
                }

                if (persistToLocalStorage)
                {
                    MainActivity.AppService.AddDesktopAppsToLocalStorage(new List<DesktopApp>() { desktopApp });
                }

                if (desktopApp.PackageName == MainActivity.MemoryService.RecycleBinFolderPath)
                {
                    // If it is Recycle bin, set the icon. assign this after UpdateFolderInfoFromLocalStorageIfFolder() in desktopAppControl.Initialize()
                    // as that gives persisted icon resource. Note that all recycle bin files will be processed here only and folder ReprocessChildren method
                    // will not be called as subfolders are already handled here
                    desktopAppControl.SetIconResource(MainActivity.RecycleBinMappingData.RecycleBinIconResource);
                }
                // When the free cell was found on a new desktop, GetOrCreatePage adds pages up to
                // that DesktopId; the pager then scrolls there.
                GetOrCreatePage(desktopApp.DesktopId).AddView(desktopAppControl);
                GoToDesktop(desktopApp.DesktopId);
                appViewList.Add(desktopAppControl);
                return true;
            }
            catch (Exception ex)
            {
                //If any Exception occurs here, then it crashes the app
                Log.Error(TAG, $"{nameof(DesktopView)}." +
                    $"{nameof(InflateNewDesktopApp)}. PackageName for inflating={desktopApp.PackageName}. {nameof(Exception)}: {ex}");
                BaseUtilities.ShowToast(MainActivity, base.Context.GetString(Resource.String.toast_message_unable_to_add_shortcut));
                return false;
            }
        }

        /// <summary>
        /// Inflates pages until index desktopId exists and raises TotalDesktopCount to desktopId +
        /// 1 when needed. With 2 pages, desktopId 3 inflates pages 2 and 3 and sets the count to 4,
        /// which adds dots and pager pages through the setter. Pages left over from an earlier
        /// shrink are reused without inflating.
        /// </summary>
        private ViewGroup GetOrCreatePage(int desktopId)
        {
            LayoutInflater li = (LayoutInflater)Context.GetSystemService(Context.LayoutInflaterService);
            while (viewPages.Count <= desktopId)
            {
                DesktopPageLayout desktopPageLayout = (DesktopPageLayout)li.Inflate(Resource.Layout.desktop_page_layout, null, false);
                viewPages.Add(desktopPageLayout);
                desktopPageLayout.PageIndex = viewPages.Count - 1;
            }
            if (desktopId >= TotalDesktopCount)
            {
                TotalDesktopCount = desktopId + 1;
            }
            return viewPages[desktopId];
        }

        /// <summary>
        /// Moves a control to another desktop. Returns false for a negative target, for the same
        /// desktop, or when no free cell is found. The trial record keeps the control's grid
        /// position, so ValidateFreeGridSpaceForGivenApp keeps that cell if it is free on the new
        /// desktop and otherwise takes the first free one. With incrementDesktopIdIfNeeded it may
        /// go on to later desktops, and newDesktopId is replaced by the desktop it settles on.
        /// </summary>
        public bool TryUpdateAppDesktopId(DesktopAppControl baseDesktopAppView, int oldDesktopId, int newDesktopId,
            bool persistToStorage, bool incrementDesktopIdIfNeeded)
        {
            bool addOperationSuccess = false;
            if (newDesktopId < 0)
            {
                return false;
            }
            if (newDesktopId != oldDesktopId)
            {
                DesktopApp desktopApp = new DesktopApp
                {
                    PackageName = baseDesktopAppView.PackageName,
                    Name = baseDesktopAppView.Name,
                    GridX = baseDesktopAppView.GridX,
                    GridY = baseDesktopAppView.GridY,
                    SpanX = baseDesktopAppView.SpanX,
                    SpanY = baseDesktopAppView.SpanY,
                    DesktopId = newDesktopId,
                    HasDynamicIcon = baseDesktopAppView.HasDynamicIcon,
                };

                addOperationSuccess = ValidateFreeGridSpaceForGivenApp(desktopApp, incrementDesktopIdIfNeeded);
                if (addOperationSuccess)
                {
                    // Although below Remove operation fails sometimes (Not sure under what conditions), but will still
                    // go on to delete the item from desktop as on pressAndHold, the pageLayout is cleared of the child views.
                    // Check its code to confirm
                    if (viewPages.Count > oldDesktopId)
                    {
                        try
                        {
                            viewPages[oldDesktopId].RemoveView(baseDesktopAppView);
                        }
                        catch
                        {
                            return false;
                        }
                    }
                    newDesktopId = desktopApp.DesktopId;
                    try
                    {
                        GetOrCreatePage(newDesktopId).AddView(baseDesktopAppView);
                    }
                    catch (Exception ex)
                    {
                        Log.Error(TAG, $"{nameof(DesktopView)}." + $"{nameof(TryUpdateAppDesktopId)}. {nameof(Exception)}: {ex}");
                        return false;
                    }

                    // The control's id and cells are copied only after it sits on the new page.
                    baseDesktopAppView.DesktopId = desktopApp.DesktopId;
                    baseDesktopAppView.GridX = desktopApp.GridX;
                    baseDesktopAppView.GridY = desktopApp.GridY;
                    if (persistToStorage)
                    {
                        MainActivity.AppService.UpdateDesktopAppLocationToLocalStorage(baseDesktopAppView.Label, baseDesktopAppView,
                            baseDesktopAppView.GridX, baseDesktopAppView.GridY, baseDesktopAppView.SpanX, baseDesktopAppView.SpanY,
                            baseDesktopAppView.DesktopId, baseDesktopAppView.ParentId, baseDesktopAppView.IsSecure);
                    }
                    MainActivity.AppService.HighlightDesktopApp(baseDesktopAppView);
                }
                DeleteAllEmptyDesktopsFromTheEnd();
            }

            return addOperationSuccess;
        }

        /// <summary>
        /// Drops empty desktops from the end only, never going below desktopCountsOnTheScreen
        /// desktops or desktop 0. With 5 desktops, 2 per screen and apps only on 0 and 2, desktops
        /// 4 and 3 go and 2 stays. When the active desktop is removed, the pager first moves one
        /// left.
        /// </summary>
        private void DeleteAllEmptyDesktopsFromTheEnd()
        {
            bool stillDesktopsToCheck = true;
            while (stillDesktopsToCheck)
            {
                stillDesktopsToCheck = false;
                int lastDesktopId = TotalDesktopCount - 1;
                bool hasChildren = appViewList.Any(t => t.DesktopId == lastDesktopId);
                if (lastDesktopId > 0 && !hasChildren && lastDesktopId >= this.desktopCountsOnTheScreen)
                {
                    if (ActiveDesktopId == lastDesktopId)
                    {
                        this.GoToDesktop(lastDesktopId - 1);
                    }
                    TotalDesktopCount--;
                    stillDesktopsToCheck = true;
                }
            }
        }

        /// <summary>
        /// Picks the desktop on the half of the screen last touched. In split view with the active
        /// desktop on the left, a right-side touch gives ActiveDesktopId + 1, which may not exist
        /// yet; GetOrCreatePage then adds it. With the active desktop on the right, a left touch
        /// gives ActiveDesktopId - 1.
        /// </summary>
        private int FindDesktopToAddNewAppTo()
        {
            bool isActiveDesktopOnRightSide = IsActiveDesktopOnRightSide();
            if (!splitDesktopView)
            {
                return ActiveDesktopId;
            }
            else
            {
                if (WasLeftDesktopTouchedLast)
                {
                    if (!isActiveDesktopOnRightSide)
                    {
                        return ActiveDesktopId;
                    }
                    else
                    {
                        return ActiveDesktopId - 1;
                    }
                }
                else
                {
                    // This if condition is the reason why first create scrolling the desktop to new app add and then only it is being added
                    if (!isActiveDesktopOnRightSide)
                    {
                        return ActiveDesktopId + 1;
                    }
                    else
                    {
                        return ActiveDesktopId;
                    }
                }
            }
        }

        /// <summary>
        /// True only in split view when the active desktop is the last one and there are at least
        /// two. With 4 desktops, active 3 is on the right; active 2 is not, since the pager then
        /// shows 2 and 3 with 2 on the left.
        /// </summary>
        public bool IsActiveDesktopOnRightSide()
        {
            return splitDesktopView && ActiveDesktopId+ 1 == TotalDesktopCount && TotalDesktopCount > 1;
        }

        /// <summary>
        /// With two desktops per screen, Width 1000 and no left padding, GetDesktopWidth is 500, so
        /// a touch at x 300 counts as the left desktop.
        /// </summary>
        public void UpdateWhereUserTouchedLast(int rawXTouched)
        {
            WasLeftDesktopTouchedLast = rawXTouched < GetDesktopWidth();
        }

        /// <summary>
        /// == binds before ^, so this reads IsActiveDesktopOnRightSide() XOR (pageIndex ==
        /// ActiveDesktopId). With the active desktop on the left, a drop on the active page gives
        /// true; with it on the right, the same drop gives false.
        /// </summary>
        internal void UpdateActiveDesktopForDragAndDrop(int pageIndex)
        {
            WasLeftDesktopTouchedLast = IsActiveDesktopOnRightSide() ^ pageIndex == ActiveDesktopId;
        }

        //Called in dispatchDraw on every repaint, so only do lightweight ops
        private void CheckAppsRotation(bool forceRotate = true)
        {
            // Each call gives the handler a new callback carrying this forceRotate value and posts
            // it after 100 ms; the actual work happens in CheckAppsRotationCallback.
            try
            {
                if (checkAppsRotationHandler != null)
                {
                    Action callback = () =>
                    {
                        CheckAppsRotationCallback(forceRotate);
                    };
                    checkAppsRotationHandler.UpdateRunnable(callback);
                    checkAppsRotationHandler.PostDelayed(100);
                }
            }
            catch (Exception ex)
            {               //If any Exception occurs here, then it crashes the app              
                Log.Error(TAG, $"{nameof(DesktopView)}." + $"{nameof(CheckAppsRotation)}. {nameof(Exception)}: {ex}");
            }
        }

        /// <summary>
        /// A non-forced call goes on only when both the height and the desktop width are non-zero
        /// and differ from the last values seen, as after a rotation; if only one of them changed,
        /// it returns. Forced calls always re-lay out the windows, the app orientation and the dot
        /// row.
        /// </summary>
        private void CheckAppsRotationCallback(bool forceRotate)
        {
            try
            {
                if(isDisposed)
                {
                    return;
                }
                if (!forceRotate)
                {
                    int currentHeight = Height;
                    int currentWidth = GetDesktopWidth();
                    if (currentHeight != 0 && currentHeight != lastHeight && currentWidth != 0 && currentWidth != lastWidth)
                    {
                        lastHeight = currentHeight;
                        lastWidth = currentWidth;
                    }
                    else
                    {
                        return;
                    }
                }
                if (MainActivity != null)
                {
                    MainActivity.WindowsManagerBase.ReorientWindows();

                    ChangeOrientationOfAllApps();
                    SetpagerDotIndicatorLayoutYPosition();
                }
            }
            catch (Exception ex)
            {               //If any Exception occurs here, then it crashes the app              
                Log.Error(TAG, $"{nameof(DesktopView)}." + $"{nameof(CheckAppsRotationCallback)}. {nameof(Exception)}: {ex}");
            }
        }

        /// <summary>
        /// In landscape with labels beside the icons, ScreenInitialMargin goes on the left.
        /// Otherwise it goes on top, added to any top taskbar height; margin 40 and a top taskbar
        /// 120 high in portrait give top 160 and left 0. The grid marks are dropped because their
        /// positions depend on these paddings.
        /// </summary>
        private void ChangeOrientationOfAllApps()
        {
            Android.Content.Res.Orientation orientation = BaseUtilities.GetCurrentScreenOrientation(MainActivity);
            if (orientation == Android.Content.Res.Orientation.Landscape && !MainActivity.LauncherSettings.KeepLabelAlwaysBelowIcon)
            {
                TopDesktopPadding = GetTopOffsetIncludingTaskbar();
                LeftDesktopPadding = MainActivity.LauncherSettings.ScreenInitialMargin;
            }
            else
            {
                TopDesktopPadding = MainActivity.LauncherSettings.ScreenInitialMargin + GetTopOffsetIncludingTaskbar();
                LeftDesktopPadding = 0;
            }

            ClearMarksViewList();
            if (appViewList != null)
            {
                foreach (DesktopAppControl desktopAppView in appViewList)
                {
                    desktopAppView.ChangeOrientation(orientation);
                }
            }
        }

        /// <summary>
        /// Only detaches the marks; the next ChangeGridMarksVisibility call rebuilds them from
        /// scratch.
        /// </summary>
        private void ClearMarksViewList()
        {
            if (gridMarksViewList != null)
            {
                foreach (var textView in gridMarksViewList)
                {
                    this.RemoveView(textView);
                }
                gridMarksViewList = null;
            }
        }

        private void ChangeMarksViewColor(Color color)
        {
            if (gridMarksViewList != null)
            {
                foreach (var textView in gridMarksViewList)
                {
                    textView.SetTextColor(color);
                }
            }
        }

        /// <summary>
        /// Width 1000, left padding 40 and two desktops per screen give (1000 - 40) / 2 = 480. Pass
        /// false to get the whole view width less the padding.
        /// </summary>
        public int GetDesktopWidth(bool useDesktopAffinity = true)
        {
            //Desktop width = Desktop view width - left Padding
            return (Width - LeftDesktopPadding) / (useDesktopAffinity ? this.desktopCountsOnTheScreen : 1);
        }

        /// <summary>
        /// Subtracts the hinge before splitting: Width 1000, HingeWidth 20 and two per screen give
        /// 490. With one per screen, or useDesktopAffinity false, it returns the full Width with no
        /// padding removed.
        /// </summary>
        public int GetRealDesktopWidth(bool useDesktopAffinity = true)
        {
            if (useDesktopAffinity && this.desktopCountsOnTheScreen > 1)
            {
                return (Width - MainActivity.LauncherSettings.HingeWidth) / this.desktopCountsOnTheScreen;
            }
            return Width;
        }

        //When the content is rotated, taskbar everywhere is visible which may cause strange behavior on taskbar
        public int GetDesktopHeight()
        {
            //Desktop height = Desktop view height - top padding - taskbar height
            int taskBarHeight = MainActivity.LauncherSettings.CurrentTaskbarPosition == TaskbarPosition.Top 
                ? 0 : GetTaskbarHeight();
            // A top taskbar is left out of taskBarHeight because ChangeOrientationOfAllApps
            // already counts it in TopDesktopPadding. Height 2000, padding 150 and a bottom
            // taskbar 120 high give 1730.
            return Height - TopDesktopPadding - taskBarHeight;
        }

        // This does not contain system taskbar if nav bar is explicitly displayed by user.
        // Call this only for Taskbar which is inside of WIN X launcher
        // If we add it up in media panel and call taskbar from media panel then too it would work with above comment
        private int GetTopOffsetIncludingTaskbar()
        {
            if (MainActivity.LauncherSettings.CurrentTaskbarPosition != TaskbarPosition.Top)
            {
                // Currently we are only supporting Taskbar on top for artefacts due to complexity in navigation
                return 0;
            }
            return GetTaskbarHeight();
        }

        /// <summary>
        /// Looks the taskbar layout up on each call and reports 0 while the taskbar is hidden.
        /// </summary>
        public int GetTaskbarHeight()
        {
            WindowsTaskBarLayout windowsTaskBarLayout = MainActivity.FindViewById<WindowsTaskBarLayout>(Resource.Id.wintaskbar_layout);
            return MainActivity.LauncherSettings.HideTaskBar ? 0 : windowsTaskBarLayout.Height;
        }

        /// <summary>
        /// Desktop width 480 and CellsCountX 4 give 120 pixels per cell; integer division drops any
        /// remainder.
        /// </summary>
        public int GetCellWidth()
        {
            return GetDesktopWidth() / MainActivity.LauncherSettings.CellsCountX;
        }

        public int GetCellHeight()
        {
            return GetDesktopHeight() / MainActivity.LauncherSettings.CellsCountY;
        }

        /// <summary>
        /// The marks are built on first use after each ClearMarksViewList, so they match the
        /// current cell size and paddings.
        /// </summary>
        public void ChangeGridMarksVisibility(bool visible)
        {
            if (gridMarksViewList == null)
            {
                gridMarksViewList = DrawGridMarks();
            }

            if (gridMarksViewList != null)
            {
                foreach (var textView in gridMarksViewList)
                {
                    textView.Visibility = (visible) ? ViewStates.Visible : ViewStates.Gone;
                }
            }
        }

        /// <summary>
        /// Skips the scroll when the target is already on screen, unless forced. In split view with
        /// the active desktop on the right (active 3), target 2 is visible and skipped, while
        /// target 1 scrolls. With the active desktop on the left (active 1), target 2 is skipped
        /// and 3 scrolls. OnPageSelected then updates ActiveDesktopId.
        /// </summary>
        public void GoToDesktop(int desktopId, bool forceNavigate = false)
        {
            bool shouldGo = true;
            if (!forceNavigate)
            {
                if (ActiveDesktopId == desktopId)
                {
                    shouldGo = false;
                }
                else if (splitDesktopView)
                {
                    if (IsActiveDesktopOnRightSide())
                    {
                        shouldGo = desktopId > ActiveDesktopId || desktopId + 1 < ActiveDesktopId;
                    }
                    else
                    {
                        shouldGo = desktopId - 1 > ActiveDesktopId || desktopId < ActiveDesktopId;
                    }
                }
            }

            if (shouldGo)
            {
                viewPager.SetCurrentItem(desktopId, true);
            }
        }

        /// <summary>
        /// Free means no other top-level app on that desktop overlaps the rectangle and the
        /// rectangle fits the grid. appView returns the first overlapping control, or null, for
        /// callers that react to what is in the way.
        /// </summary>
        public bool IsRectangularSpaceAvailable(int x, int y, int spanX, int spanY, int desktopId, IAppUniqueInfo appUniqueInfoToIgnore,
            out DesktopAppControl appView)
        {
            DesktopAppControl desktopAppControlExisting = appViewList.FirstOrDefault(t => 
                IsCellTakenByApp(t, x, y, spanX, spanY, desktopId, appUniqueInfoToIgnore));
            appView = desktopAppControlExisting;
            return desktopAppControlExisting == null && IsAppToMoveInsideDesktop(x, y, spanX, spanY);
        }

        /// <summary>
        /// Keeps the app's own cell when it is free; otherwise scans desktop by desktop, starting
        /// at its DesktopId, and writes the first free cell and desktop back into app. Non-widgets
        /// count as 1x1. Without incrementDesktopIfNeeded only the app's own desktop is scanned,
        /// and false means it is full. With it, the scan moves on to later desktops; a desktop with
        /// no apps always has (0,0) free when the span fits the grid.
        /// </summary>
        private bool ValidateFreeGridSpaceForGivenApp(DesktopApp app, bool incrementDesktopIfNeeded = true)
        {
            int spanX = app.AppType == AppType.Widget ? app.SpanX : 1;
            int spanY = app.AppType == AppType.Widget ? app.SpanY : 1;
            if (IsRectangularSpaceAvailable(app.GridX, app.GridY, spanX, spanY, app.DesktopId, app, out DesktopAppControl _))
            {
                return true;
            }
            else
            {
                // The loops below scan row by row, so the first free cell in reading order wins.
                // For example, on a 4x5 grid the candidates run (0,0),(1,0),(2,0),(3,0),(0,1) and
                // so on, as (GridX, GridY).
                int cellCountX = MainActivity.LauncherSettings.CellsCountX;
                int cellCountY = MainActivity.LauncherSettings.CellsCountY;
                int passDesktopId = app.DesktopId;
                while (true)
                {
                    for (int gridY = 0; gridY < cellCountY; gridY++)
                    {
                        for (int gridX = 0; gridX < cellCountX; gridX++)
                        {
                            if (IsRectangularSpaceAvailable(gridX, gridY, spanX, spanY, passDesktopId, app, out DesktopAppControl _))
                            {
                                app.GridX = gridX;
                                app.GridY = gridY;
                                app.DesktopId = passDesktopId;
                                return true;
                            }
                        }
                    }
                    if (incrementDesktopIfNeeded)
                    {
                        passDesktopId++;
                    }
                    else
                    {
                        break;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Apps on other desktops, apps inside folders and the app being placed (same package, and
        /// the same Name when one is given) never block. Any target cell outside the grid counts as
        /// taken. A widget at (1,1) spanning 2x2 covers (1,1) to (2,2), so a 1x1 check at (2,2) is
        /// taken and one at (3,1) is free.
        /// </summary>
        private bool IsCellTakenByApp(DesktopAppControl existingApp, int cellX, int cellY, int spanX, int spanY, int desktopId,
            IAppUniqueInfo appUniqueInfoToIgnore)
        {
            if (desktopId != existingApp.DesktopId || !string.IsNullOrEmpty(existingApp.ParentId) ||
                (existingApp.PackageName == appUniqueInfoToIgnore.PackageName &&
                    (string.IsNullOrEmpty(appUniqueInfoToIgnore.Name) ||
                    existingApp.Name == appUniqueInfoToIgnore.Name)))
            {
                // Got a match or we are on some other desktop
                return false;
            }
            int cellCountX = MainActivity.LauncherSettings.CellsCountX;
            int cellCountY = MainActivity.LauncherSettings.CellsCountY;
            int calculatedSpanX = Math.Max(1, spanX);
            int calculatedSpanY = Math.Max(1, spanY);

            // Widgets are the only once which consume more than a cell, so the rest will be having their spans as 0
            int calculatedExistingAppSpanX = existingApp.AppType == AppType.Widget ? existingApp.SpanX : 1;
            int calculatedExistingAppSpanY = existingApp.AppType == AppType.Widget ? existingApp.SpanY : 1;

            for (int i = cellX; i < cellX + calculatedSpanX; i++)
            {
                if (i >= cellCountX)
                {
                    return true;
                }
                for (int j = cellY; j < cellY + calculatedSpanY; j++)
                {
                    if (j >= cellCountY)
                    {
                        return true;
                    }
                    
                    if (existingApp.GridX <= i && existingApp.GridX + calculatedExistingAppSpanX > i &&
                        existingApp.GridY <= j && existingApp.GridY + calculatedExistingAppSpanY > j &&
                        existingApp.DesktopId == desktopId)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// A span of 0 counts as 1. On a 4-column grid, x 3 with span 2 ends at 5 &gt; 4, so it
        /// does not fit.
        /// </summary>
        private bool IsAppToMoveInsideDesktop(int x, int y, int spanX, int spanY)
        {
            // Widgets are the only once which consume more than a cell, so the rest will be having their spans as 0
            int calculatedSpanX = Math.Max(1, spanX);
            int calculatedSpanY = Math.Max(1, spanY);

            int cellCountX = MainActivity.LauncherSettings.CellsCountX;
            int cellCountY = MainActivity.LauncherSettings.CellsCountY;
            //If the above x and y are in negative, then the below validations will not fail
            if (x + calculatedSpanX <= cellCountX && y + calculatedSpanY <= cellCountY)
            {
                return true;
            }
            return false;
        }

        // This method is not used for resizing. This should be called on for other scenarios only.
        // This method is used when a desktop app is being dragged around it and it needs to be dropped at a place which in already 
        // occupied by another app
        public bool ValidateSurrpoundingLocationsForEmptySpaceAndSetIt(DesktopAppControl desktopAppControl, int newGridX, int newGridY,
            out bool disposeAppControlAfterMove)
        {
            disposeAppControlAfterMove = false;
            // Nothing moves while the layout is frozen. Candidates come from GetSurrondingPoints
            // with the drop cell first, and the first free one becomes the control's cell. Only
            // the drop cell may join a folder instead: if a folder holds it and the app type may
            // go in folders, the control leaves its page and appViewList, takes the folder's
            // package as ParentId, and the caller is told to dispose it.
            if (!BaseUtilities.IsAppLayoutFrozen(MainActivity))
            {
                // Widgets are the only once which consume more than a cell, so the rest will be having their spans as 0
                int spanX = desktopAppControl.AppType == AppType.Widget ? desktopAppControl.SpanX : 1;
                int spanY = desktopAppControl.AppType == AppType.Widget ? desktopAppControl.SpanY : 1;

                List<Point> neighBorsList = GetSurrondingPoints(newGridX, newGridY);
                bool shouldCheckForIgnoringAddToFolder = true;
                foreach (var neighBorLocation in neighBorsList)
                {
                    if (IsRectangularSpaceAvailable(neighBorLocation.X, neighBorLocation.Y, spanX, spanY, desktopAppControl.DesktopId,
                        desktopAppControl, out DesktopAppControl existingDesktopAppControl))
                    {
                        desktopAppControl.GridX = neighBorLocation.X;
                        desktopAppControl.GridY = neighBorLocation.Y;
                        return true;
                    }
                    else if (shouldCheckForIgnoringAddToFolder && existingDesktopAppControl != null &&
                        existingDesktopAppControl.AppType == AppType.Folder && BaseConstants.AppTypesWhichCanGoInAFolder.Contains(desktopAppControl.AppType))
                    {
                        // If existing control is a folder and we are able to surround it then add the control to it without highlighting the actual control
                        desktopAppControl.GridX = neighBorLocation.X;
                        desktopAppControl.GridY = neighBorLocation.Y;

                        viewPages[desktopAppControl.DesktopId].RemoveView(desktopAppControl);
                        desktopAppControl.ParentId = existingDesktopAppControl.PackageName;
                        appViewList.RemoveAll(t => t.PackageName == desktopAppControl.PackageName &&
                            (string.IsNullOrEmpty(desktopAppControl.Name) || t.Name == desktopAppControl.Name));
                        disposeAppControlAfterMove = true;
                        return true;
                    }
                    shouldCheckForIgnoringAddToFolder = false;
                }
            }
            desktopAppControl.GridX = desktopAppControl.GridX;
            desktopAppControl.GridY = desktopAppControl.GridY;
            return false;
        }

        /// <summary>
        /// Lists the drop cell first, then the column to the left from top to bottom, the cell
        /// above, the column to the right, and the cell below. Off-grid points are left out, so a
        /// corner cell yields four candidates.
        /// </summary>
        private List<Point> GetSurrondingPoints(int x, int y)
        {
            List<Point> adjacenyList = new List<Point>();

            ValidatePointAndAddToList(adjacenyList, x, y);

            ValidatePointAndAddToList(adjacenyList, x - 1, y - 1);
            ValidatePointAndAddToList(adjacenyList, x - 1, y);
            ValidatePointAndAddToList(adjacenyList, x - 1, y + 1);

            ValidatePointAndAddToList(adjacenyList, x, y - 1);

            ValidatePointAndAddToList(adjacenyList, x + 1, y - 1);
            ValidatePointAndAddToList(adjacenyList, x + 1, y);
            ValidatePointAndAddToList(adjacenyList, x + 1, y + 1);

            ValidatePointAndAddToList(adjacenyList, x, y + 1);

            return adjacenyList;
        }

        private void ValidatePointAndAddToList(List<Point> adjacenyList, int neighBorX, int neighBorY)
        {
            int cellCountsX = MainActivity.LauncherSettings.CellsCountX;
            int cellCountsY = MainActivity.LauncherSettings.CellsCountY;

            if (neighBorX >= 0 && neighBorX < cellCountsX && neighBorY >= 0 && neighBorY < cellCountsY)
            {
                adjacenyList.Add(new Point(neighBorX, neighBorY));
            }
        }

        /// <summary>
        /// Draws one plus sign per cell across every desktop on screen, placed from the paddings
        /// and the cell size and added to this view rather than to a page. With 4 columns, 2
        /// desktops per screen and 5 rows, that is 8 x 5 = 40 marks. On an exception, the marks
        /// made so far are returned.
        /// </summary>
        private List<CustomFontTextView> DrawGridMarks()
        {
            List<CustomFontTextView> customFontTextViewList = new List<CustomFontTextView>();
            try
            {
                Color color = MainActivity.LauncherSettings.DarkAppLabels ? Color.Black : Color.White;
                int columnCount = MainActivity.LauncherSettings.CellsCountX * this.desktopCountsOnTheScreen;
                int rowCount = MainActivity.LauncherSettings.CellsCountY;
                int cellWidth = GetCellWidth();
                int cellHeight = GetCellHeight();
                string plusSign = MainActivity.GetString(Resource.String.icon_plus);
                for (int i = 0; i < columnCount; i++)
                {
                    for (int j = 0; j < rowCount; j++)
                    {
                        CustomFontTextView customFontTextView = new CustomFontTextView2(MainActivity)
                            { Text = plusSign };
                        customFontTextView.SetTextColor(color);
                        customFontTextView.SetX(i * cellWidth + LeftDesktopPadding);
                        customFontTextView.SetY(j * cellHeight + TopDesktopPadding);
                        this.AddView(customFontTextView);
                        RelativeLayout.LayoutParams layoutParams = (RelativeLayout.LayoutParams)customFontTextView.LayoutParameters;
                        layoutParams.AddRule(LayoutRules.AlignParentLeft);
                        layoutParams.AddRule(LayoutRules.AlignParentTop);
                        customFontTextViewList.Add(customFontTextView);
                    }
                }
            }
            catch (Exception ex)
            {
                //If any Exception occurs here, then it crashes the app
                Log.Error(TAG, $"{nameof(DrawGridMarks)}. {nameof(Exception)}: {ex}");
            }
            return customFontTextViewList;
        }

        public int CountOfApps(int desktopId)
        {
            return appViewList.Count(t => t.DesktopId == desktopId);
        }

        /// <summary>
        /// Any scroll state change stamps the time that IsInScrollMode compares against.
        /// </summary>
        public void OnPageScrollStateChanged(int state)
        {
            pageScrollTime = DateTime.Now;
        }

        public void OnPageScrolled(int position, float positionOffset, int positionOffsetPixels)
        {

        }

        /// <summary>
        /// True for 800 ms after the last scroll state change.
        /// </summary>
        public bool IsInScrollMode()
        {
            return BaseUtilities.IsTimeWithinThreshold(pageScrollTime, 800, false);
        }

        /// <summary>
        /// The only update of ActiveDesktopId after startup; the dots are repainted for the new
        /// visible set.
        /// </summary>
        public void OnPageSelected(int position)
        {
            ActiveDesktopId = position;
            UpdateDotIndicatorsColors();
        }

        /// <summary>
        /// Places an invisible view at the press point as the menu's anchor and removes it in
        /// finally once Show returns. Menu items are hidden by state: one of the two taskbar items
        /// depending on HideTaskBar, paste when the clipboard holds nothing for the desktop, and
        /// shortcut or widget when the device has no picker for them. Personalize opens on the half
        /// last touched.
        /// </summary>
        public void OnLongClick(Point currentLocation)
        {
            View view = new View(MainActivity)
            {
                Visibility = ViewStates.Invisible
            };
            try
            {
                this.AddView(view);
                RelativeLayout.LayoutParams layoutParams = (RelativeLayout.LayoutParams)view.LayoutParameters;
                layoutParams.AddRule(LayoutRules.AlignParentLeft);
                layoutParams.AddRule(LayoutRules.AlignParentTop);
                view.SetX(currentLocation.X);
                view.SetY(currentLocation.Y);

                IconizedMenu iconizedMenu = new IconizedMenu(this.MainActivity, view);
                iconizedMenu.SetMenuItemClickedEventHandler(delegate (object sender, EventArgs e)
                {
                    PopupMenuItemControl popupMenuView = (PopupMenuItemControl)sender;
                    MainActivity mainActivity = (MainActivity)this.Context;
                    // Do not bother about WindowsManagerBase.WindowsRequestBeingProcessed and process anyway
                    switch (popupMenuView.ItemId )
                    {
                        case Resource.Id.action_personalization_windows_xp:
                            mainActivity.WindowsManagerBase.CreateNewWindowAsync(WindowsManagerBase.PersonalizeWindow, WindowsManagerBase.PersonalizeWindow,
                                    WasLeftDesktopTouchedLast ? DesktopAffiliation.Left : DesktopAffiliation.Right, null);
                            break;
                        case Resource.Id.action_add_widget_windows_xp:
                            this.MainActivity.WindowsTaskBarLayout.SelectWidget();
                            break;
                        case Resource.Id.action_add_shortcut_windows_xp:
                            this.MainActivity.AppService.AddShortcut();
                            break;
                        case Resource.Id.action_new_folder_windows_xp:
                            this.MainActivity.AppService.CreateNewFolder();
                            break;
                        case Resource.Id.action_paste_windows_xp:
                            this.MainActivity.LauncherClipboardService.ExecuteDesktopAppPasteAsync(string.Empty,
                                StorageMediaType.VirtualDevice, false, false, null);
                            break;
                        case Resource.Id.action_enable_taskbar_windows_xp:
                            MainActivity.LauncherSettings.UpdateHideTaskBarSetting(true);
                            break;
                        case Resource.Id.action_disable_taskbar_windows_xp:
                            MainActivity.LauncherSettings.UpdateHideTaskBarSetting(false);
                            break;
                        default:
                            break;
                    }
                });
                iconizedMenu.Inflate(Resource.Menu.desktop_menu_layout);
                if (MainActivity.LauncherSettings.HideTaskBar)
                {
                    iconizedMenu.HideMenuItem(Resource.Id.action_enable_taskbar_windows_xp);
                }
                else
                {
                    iconizedMenu.HideMenuItem(Resource.Id.action_disable_taskbar_windows_xp);
                }
                if (!MainActivity.LauncherClipboardService.IsDataWorthyOfPastingInsideDesktopFolder())
                {
                    iconizedMenu.HideMenuItem(Resource.Id.action_paste_windows_xp);
                }
                if (!MainActivity.PermissionsManager.DoesPickShortcutIntentExistOnDevice())
                {
                    iconizedMenu.HideMenuItem(Resource.Id.action_add_shortcut_windows_xp);
                }
                if (!MainActivity.PermissionsManager.DoesPickWidgetIntentExistOnDevice())
                {
                    iconizedMenu.HideMenuItem(Resource.Id.action_add_widget_windows_xp);
                }
                iconizedMenu.Show();
            }
            catch (Exception ex)
            {
                //If any Exception occurs here, then it crashes the app
                Log.Error(TAG, $"{nameof(DesktopView)}." + $"{nameof(OnLongClick)}. {nameof(Exception)}: {ex}");
            }
            finally
            {
                try
                {
                    this.RemoveView(view);
                }
                catch { }
            }
        }

        /// <summary>
        /// Set once Dispose runs; drawing, notification and rotation callbacks check it and stop
        /// working on released views.
        /// </summary>
        bool isDisposed;

        /// <summary>
        /// Order matters here. Handlers are released and nulled first, so pending callbacks find
        /// null and stop. Events are detached while MainActivity is still set. Then the pager,
        /// adapter, marks, controls and dots are released, and MainActivity is cleared last. A
        /// second call returns at once.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if(isDisposed)
            {
                return;
            }
            if (disposing)
            {
                Log.Debug(TAG, $"Disposing");

                handler?.Dispose();
                handler = null;

                checkAppsRotationHandler?.Dispose();
                checkAppsRotationHandler = null;

                RegisterOrUnregisterEvents(false);
                viewPager?.DisposeAndRemoveChildren(false);
                if (viewPager != null)
                {
                    viewPager.Adapter = null;
                }
                viewPager?.Dispose();
                pagerAdapter?.Dispose();

                DisposeGridMarksViewList();
                DisposeDesktopAppControls();
                DisposeDotsIndicatorList();
                defaultLauncherManager?.Dispose();
                defaultLauncherManager = null;

                MainActivity = null;
                Log.Debug(TAG, $"Disposed");
            }
            isDisposed = true;
            base.Dispose(disposing);
        }

        private void DisposeDesktopAppControls()
        {
            if (appViewList != null)
            {
                foreach (DesktopAppControl desktopAppControl in appViewList)
                {
                    desktopAppControl.Dispose();
                }
                appViewList?.Clear();
                appViewList = null;
            }
        }

        private void DisposeGridMarksViewList()
        {
            if (gridMarksViewList != null)
            {
                foreach (CustomFontTextView customFontTextView in gridMarksViewList)
                {
                    customFontTextView.Dispose();
                }
                gridMarksViewList.Clear();
            }
        }

        private void DisposeDotsIndicatorList()
        {
            if (dotsIndicatorsList != null)
            {
                foreach (ImageView imageView in dotsIndicatorsList)
                {
                    imageView.Dispose();
                }
                dotsIndicatorsList.Clear();
                pagerDotIndicatorLayout.RemoveAllViews();
            }
        }

        /// <summary>
        /// In split view with active 3 on the right, desktop 3 gives true XOR true, which is false,
        /// so Right; desktop 2 gives false XOR true, so Left.
        /// </summary>
        internal DesktopAffiliation GetDesktopAffiliation(int desktopId)
        {
            // The active desktop is on the left unless it is the right one of a split view;
            // any other visible desktop is on the opposite side.
            return desktopId == ActiveDesktopId ^ IsActiveDesktopOnRightSide() ? DesktopAffiliation.Left : DesktopAffiliation.Right;
        }

        /// <summary>
        /// Serves the page layouts in viewPages to the pager. Each page is added to the container
        /// once and tracked in positionSet, and DestroyItem does nothing, so pages stay attached
        /// while scrolling. Count follows TotalDesktopCount, and each page takes
        /// 1/desktopCountsOnTheScreen of the pager width, which is how two desktops share the
        /// screen.
        /// </summary>
        public class DesktopPagerAdapter : PagerAdapter
        {
            private DesktopView desktopView;
            private MainActivity mainActivity;
            HashSet<int> positionSet;

            public DesktopPagerAdapter() 
            {
                Initialize();
            }

            protected DesktopPagerAdapter(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
            {

            }

            /// <summary>
            /// Finds the DesktopView through the activity's static instance by view id, so the
            /// adapter must be created only once that view is in the activity layout.
            /// </summary>
            private void Initialize()
            {
                positionSet = new HashSet<int>();
                mainActivity = MainActivity.MainActivityInstance;
                desktopView = mainActivity.FindViewById<DesktopView>(Resource.Id.view_desktop);
            }

            public override Java.Lang.Object InstantiateItem(ViewGroup container, int position)
            {
                DesktopPageLayout desktopPageLayout = desktopView.viewPages[position];
                try
                {
                    if (!positionSet.Contains(position))
                    {
                        // A page that already has a parent is not added again.
                        if (container != null && desktopPageLayout != null && desktopPageLayout.Parent == null)
                        {
                            container.AddView(desktopPageLayout);
                            positionSet.Add(position);
                        }
                    }
                    desktopView.CheckAppsRotation();
                }
                catch
                {
                    return desktopPageLayout;
                }
                return desktopPageLayout;
            }

            public override void DestroyItem(ViewGroup container, int position, Java.Lang.Object @object)
            {
            }

            public override Java.Lang.ICharSequence GetPageTitleFormatted(int position)
            {
                // Position 0 is shown as 1 in the indicator_x_of_n text.
                return new Java.Lang.String(string.Format(mainActivity.GetString(Resource.String.indicator_x_of_n), position + 1));
            }

            public override int Count => desktopView != null ? desktopView.TotalDesktopCount : 0;

            public override bool IsViewFromObject(View view, Java.Lang.Object @object)
            {
                return view == @object;
            }

            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    Android.Util.Log.Debug($"TalmeRexWinX_{nameof(DesktopView)}", $"Disposing DesktopPagerAdapter");
                    desktopView = null;
                    mainActivity = null;
                    Android.Util.Log.Debug($"TalmeRexWinX_{nameof(DesktopView)}", $"Disposed DesktopPagerAdapter");
                }
                base.Dispose(disposing);
            }

            /// <summary>
            /// With 2 desktops per screen, each page is 0.5 of the pager width.
            /// </summary>
            public override float GetPageWidth(int position)
            {
                return 1f / desktopView.desktopCountsOnTheScreen;
            }

        }
    }
}
