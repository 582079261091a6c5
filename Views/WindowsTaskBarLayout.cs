/*
 * Custom LinearLayout that draws the launcher's taskbar. It holds the start buttons, a tray of
 * pinned and recently used app controls, and system tray buttons for the clock, battery, network,
 * volume, contacts and notifications. Initialize must be called once, after the layout is
 * inflated, with the owning activity. It looks up the child views, wires click handlers that open
 * dynamic panels by view ID, applies each current setting, and subscribes to settings, app,
 * notification, telephony and keyboard events. Two WeakHandler callbacks live as long as the view:
 * one refreshes the clock and status icons on a self-rescheduling delay, and the other hides the
 * taskbar again after it was shown temporarily in auto-hide mode. Dispose sets isDisposed first,
 * so late callbacks return early, and then detaches the handlers Initialize attached.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using Com.TalmeRex.Launcher.WinX.Data.App;
using Com.TalmeRex.Launcher.WinX.Data.Settings;
using Com.TalmeRex.Launcher.WinX.Utility;
using Com.TalmeRex.Launcher.WinX.Views.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Com.TalmeRex.Launcher.WinX.Views
{
    // https://developer.xamarin.com/guides/android/user_interface/creating-a-custom-viewgroup/
    public class WindowsTaskBarLayout : LinearLayout
    {
        /// <summary>
        /// Static because the static click and refresh helpers further down log with it as well as
        /// the instance methods.
        /// </summary>
        static readonly string TAG = $"TalmeRexWinX_{nameof(WindowsTaskBarLayout)}";

        /// <summary>
        /// Drives the periodic refresh. Its callback, built in Initialize, calls
        /// RefreshTaskBarLiveViews, and that method posts this handler again, so the loop keeps
        /// going until disposal nulls the field.
        /// </summary>
        private WeakHandler handler;
        private LinearLayout appsTray;
        /// <summary>
        /// Set by Initialize and set back to null at the end of Dispose. Most members dereference
        /// it without a check, so they must only run between those two points;
        /// RefreshTaskBarLiveViews and the dynamic-view handler are the ones that test it for null.
        /// </summary>
        private MainActivity MainActivity { get; set; }

        /// <summary>
        /// Time of the last single home-button click, compared in OnHomeButtonClick to detect a
        /// double-click; set to DateTime.MinValue after a double-click so the next click starts
        /// fresh.
        /// </summary>
        private DateTime homePageClickTime;
        /// <summary>
        /// Runs HideTaskBarCallback after the delay posted by StartHideTaskBarCallbackTimer;
        /// created only after AddLauncherSettingsListeners has applied the initial auto-hide state.
        /// </summary>
        private WeakHandler taskbarHideHandler;
        /// <summary>
        /// True while a hide callback is pending. StartHideTaskBarCallbackTimer will not post
        /// another while it is set, and HideTaskBarCallback clears it, so at most one hide is
        /// queued at a time.
        /// </summary>
        private bool startingTheHideTaskbarCallback;
        private LinearLayout batteryButton;
        private CustomFontTextView volumeButton;
        private CustomFontTextView wifiButton;
        private CustomFontTextView bluetoothButton;
        private CustomFontTextView cellSignalButton;
        private CustomFontTextView quickActionOptionsButton;
        private CustomFontTextView cortanaButton;
        private CustomFontTextView windowsFontIconButton;
        private CustomFontTextView contactsButton;
        private CustomFontTextView showHiddenTrayButtons;
        private ImageView windowsIconButton;
        private TextView timeButton;
        /// <summary>
        /// Set at the start of Dispose and checked by the handler callbacks and async event
        /// handlers, which can still fire after disposal and must then do nothing.
        /// </summary>
        private bool isDisposed;
        /// <summary>
        /// Read-only and initialized to true, so SelectWidget takes the custom dynamic-view picker
        /// branch.
        /// </summary>
        private readonly bool UseCustomWidgetPickerDialog = true;
        private LinearLayout leftsideContainer;

        /// <summary>
        /// Slides the taskbar in or out whenever its visibility actually changes, choosing the
        /// animation from the new state and the configured taskbar position. The setter reads
        /// MainActivity, so visibility must not be changed before Initialize sets it.
        /// </summary>
        public override ViewStates Visibility
        {
            get { return base.Visibility; }
            set
            {
                // Skipping unchanged values keeps repeated assignments, such as
                // ShowTaskbarTemporarily on an already visible bar, from replaying the slide
                // animation.
                if (base.Visibility != value)
                {
                    base.Visibility = value;
                    // This initial choice is always replaced by one of the four branches below; it
                    // only gives the variable a value before the branches.
                    Android.Views.Animations.Animation animationToUse = MainActivity.SlideDownBottomAnimation;
                    // Hiding at the bottom slides down and hiding at the top slides up; showing
                    // does the reverse, sliding up from the bottom or down from the top, so the
                    // bar always moves toward or away from its own screen edge.
                    if (value == ViewStates.Gone)
                    {
                        if (MainActivity.LauncherSettings.CurrentTaskbarPosition == TaskbarPosition.Bottom)
                        {
                            animationToUse = MainActivity.SlideDownBottomAnimation;
                        }
                        else
                        {
                            animationToUse = MainActivity.SlideUpTopAnimation;
                        }
                    }
                    else
                    {
                        if (MainActivity.LauncherSettings.CurrentTaskbarPosition == TaskbarPosition.Bottom)
                        {
                            animationToUse = MainActivity.SlideUpBottomAnimation;
                        }
                        else
                        {
                            animationToUse = MainActivity.SlideDownTopAnimation;
                        }
                    }
                    // The base visibility is already set, so the animation plays on the view in
                    // its new state.
                    this.StartAnimation(animationToUse);
                }
            }
        }


        public WindowsTaskBarLayout(Context context) : base(context)
        {
        }

        public WindowsTaskBarLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public WindowsTaskBarLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        protected WindowsTaskBarLayout(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// Sets up the taskbar once the activity exists. The order matters: views are looked up
        /// before any handler touches them, each setting handler is first called with null
        /// arguments to apply the current value, and only then subscribed for later changes.
        /// </summary>
        public void Initialize(MainActivity mainActivity)
        {
            Log.Info(TAG, "Inside Initialize");
            this.MainActivity = mainActivity;
            // Found before PublishTimeInTimeTray so the clock shows right away; that method skips
            // its work while timeButton is null.
            timeButton = FindViewById<TextView>(Resource.Id.dateTimeButton);
            PublishTimeInTimeTray();
            windowsFontIconButton = FindViewById<CustomFontTextView>(Resource.Id.windowsFontIconButton);
            windowsIconButton = FindViewById<ImageView>(Resource.Id.windowsIconButton);
            cortanaButton = FindViewById<CustomFontTextView>(Resource.Id.cortanaButton);
            // Called only after both start-button views are found, because it toggles between the
            // font glyph and the custom bitmap button.
            LauncherSettings_WindowsStartButtonIconChanged(null, null);
            batteryButton = FindViewById<LinearLayout>(Resource.Id.batteryButton);
            bluetoothButton = FindViewById<CustomFontTextView>(Resource.Id.bluetoothButton);
            cellSignalButton = FindViewById<CustomFontTextView>(Resource.Id.cellSignalButton);
            volumeButton = FindViewById<CustomFontTextView>(Resource.Id.volumeButton);
            contactsButton = FindViewById<CustomFontTextView>(Resource.Id.contactsButton);
            wifiButton = FindViewById<CustomFontTextView>(Resource.Id.wifiButton);
            showHiddenTrayButtons = FindViewById<CustomFontTextView>(Resource.Id.showHiddenTrayButtons);
            quickActionOptionsButton = FindViewById<CustomFontTextView>(Resource.Id.quickActionOptionsButton);

            leftsideContainer = FindViewById<LinearLayout>(Resource.Id.leftsideContainer);

            appsTray = FindViewById<LinearLayout>(Resource.Id.appsTray);

            BaseUtilities.ConfigureAsyncButtonHandlers(windowsFontIconButton, OnWindowsButtonClickAsync);
            BaseUtilities.ConfigureAsyncButtonHandlers(windowsIconButton, OnWindowsButtonClickAsync);

            // Each tray button's Tag holds the resource ID of the dynamic view it opens;
            // OnButtonClickAsync unboxes it as an int, so every button wired to that handler needs
            // one of these tags.
            cortanaButton.Tag = Resource.Id.cortanaView;
            BaseUtilities.ConfigureAsyncButtonHandlers(cortanaButton, OnButtonClickAsync);
            batteryButton.Tag = Resource.Id.batteryView;
            BaseUtilities.ConfigureAsyncButtonHandlers(batteryButton, OnButtonClickAsync);
            // The bluetooth button gets no tag; its handler opens the system bluetooth settings
            // instead of a dynamic view.
            BaseUtilities.ConfigureAsyncButtonHandlers(bluetoothButton, OnBluetoothButtonClick);
            cellSignalButton.Tag = Resource.Id.cellSignalView;
            BaseUtilities.ConfigureAsyncButtonHandlers(cellSignalButton, OnButtonClickAsync);
            volumeButton.Tag = Resource.Id.volumeView;
            BaseUtilities.ConfigureAsyncButtonHandlers(volumeButton, OnButtonClickAsync);
            contactsButton.Tag = Resource.Id.contactsView;
            BaseUtilities.ConfigureAsyncButtonHandlers(contactsButton, OnButtonClickAsync);
            wifiButton.Tag = Resource.Id.wifiView;
            BaseUtilities.ConfigureAsyncButtonHandlers(wifiButton, OnButtonClickAsync);
            timeButton.Tag = Resource.Id.dateTimeView;
            BaseUtilities.ConfigureAsyncButtonHandlers(timeButton, OnButtonClickAsync);
            showHiddenTrayButtons.Tag = Resource.Id.collapsedSystemTrayView;
            BaseUtilities.ConfigureAsyncButtonHandlers(showHiddenTrayButtons, OnButtonClickAsync);
            quickActionOptionsButton.Tag = Resource.Id.quickActionOptionsView;
            BaseUtilities.ConfigureAsyncButtonHandlers(quickActionOptionsButton, OnButtonClickAsync);

            this.MainActivity.AppService.GetAllInstalledApps();

            // Periodic refresh callback. The disposed check stops work queued before Dispose, and
            // the empty catch keeps a failed refresh from escaping; note that a throw before
            // RefreshTaskBarLiveViews reposts the handler ends the refresh loop.
            handler = new WeakHandler(() =>
            {
                try
                {
                    if (isDisposed)
                    {
                        return;
                    }
                    RefreshTaskBarLiveViews();
                }
                catch { }
            });

            // Builds the tray before the app-service events are subscribed, so it starts with the
            // current pinned and recent apps.
            InitializePinnedAppsView();
            this.MainActivity.AppService.AppsPinned += AppService_AppsPinned;
            this.MainActivity.AppService.AppUninstalledBackgroundThread += AppService_AppUninstalled;
            this.MainActivity.AppService.AppUnhiddenOnBackgroundThread += AppService_HiddenAppsStatusChanged;
            this.MainActivity.AppService.PinnedAppsChanged += AppService_PinnedAppsChanged;
            // The recent-apps change event is only followed while the setting is on;
            // LauncherSettings_ShowRecentAppsOnTaskbarSettingChanged adds or removes this
            // subscription later.
            if (MainActivity.LauncherSettings.ShowRecentAppsOnTaskbar)
            {
                this.MainActivity.AppService.RecentlyUsedAppsChanged += AppService_PinnedAppsChanged;
            }
            MainActivity.LauncherSettings.ShowRecentAppsOnTaskbarSettingChanged += LauncherSettings_ShowRecentAppsOnTaskbarSettingChanged;
            MainActivity.LauncherSettings.CurrentTaskbarPositionChanged += LauncherSettings_CurrentTaskbarPositionChanged;

            // First refresh 3000 ms after setup; after that RefreshTaskBarLiveViews picks each
            // next delay itself.
            handler.PostDelayed(3000);
            // Called without arguments through its default parameters to apply the current
            // background colour, start glyph and tray alignment.
            WinXSettingsChanged();
            this.MainActivity.KeyboardService.BackKeyPressedAsync += KeyboardService_BackKeyPressedAsync;
            this.MainActivity.KeyboardService.Swiped += KeyboardService_Swiped;
            // Among other things this applies the hide-taskbar setting, which may set Visibility
            // and so start a slide animation during setup.
            AddLauncherSettingsListeners();
            this.MainActivity.LauncherAudioService.RingerChanged += AudioService_RingerChanged;

            // Created after AddLauncherSettingsListeners; StartHideTaskBarCallbackTimer checks
            // this field for null, so no hide timer can be started while the initial settings are
            // applied.
            taskbarHideHandler = new WeakHandler(() =>
            {
                if (isDisposed)
                {
                    return;
                }
                HideTaskBarCallback();
            });

            BaseUtilities.DynamicViewVisibilityChanged += Utilities_DynamicViewVisibilityChanged;
            this.MainActivity.TelephoneService.OnPhoneCallStateChanged += TelephoneService_OnPhoneCallStateChanged;
            this.MainActivity.RecycleBinMappingData.RecycleBinFillStateChanged += RecycleBinMappingData_RecycleBinFillStateChanged;
            MainActivity.NotificationDataList.NotificationDataChangedAsync += NotificationDataList_NotificationDataChangedAsync;
            MainActivity.NotificationDataList.NotificationsRead += NotificationDataList_NotificationRead;
            // Applies the stored thickness now, which also resizes the buttons to match, then
            // follows later changes.
            LauncherSettings_TaskbarThicknessChanged(null, null);
            MainActivity.LauncherSettings.TaskbarThicknessChanged += LauncherSettings_TaskbarThicknessChanged;
            LauncherSettings_LeaveSpaceForRoundedCornersSettingChanged(null, null);
            MainActivity.LauncherSettings.LeaveSpaceForRoundedCornersSettingChanged += LauncherSettings_LeaveSpaceForRoundedCornersSettingChanged;
            MainActivity.LauncherSettings.LauncherStyleChanged += WinXSettingsChanged;
            MainActivity.LauncherSettings.TaskbarTransparencyChanged += WinXSettingsChanged;
            MainActivity.LauncherSettings.WindowsStartButtonIconChanged += LauncherSettings_WindowsStartButtonIconChanged;
            MainActivity.LauncherSettings.AlignWin11AppTrayToStartSettingChanged += LauncherSettings_AlignWin11AppTrayToStartSettingChanged;
            // Places the taskbar at the top or bottom according to the current setting; this
            // handler is subscribed earlier in the method.
            LauncherSettings_CurrentTaskbarPositionChanged(null, null);
            // Not awaited. With null event args the handler only sets the notification-center
            // glyph and skips the per-app badge pass.
            NotificationDataList_NotificationDataChangedAsync(null, null);//To populate contact badge
        }

        /// <summary>
        /// Repositions this view for the configured top or bottom edge through a shared helper that
        /// receives the activity and the view.
        /// </summary>
        private void LauncherSettings_CurrentTaskbarPositionChanged(object sender, EventArgs e)
        {
            BaseUtilities.SetLayoutPositionBasedOnTaskbarPosition(MainActivity, this);
        }

        /// <summary>
        /// A custom start icon bitmap wins: the glyph button is hidden and the image button shows
        /// the bitmap. With no bitmap the glyph button is shown instead, so exactly one of the two
        /// start buttons is visible.
        /// </summary>
        private void LauncherSettings_WindowsStartButtonIconChanged(object sender, EventArgs e)
        {
            if (MainActivity.LauncherSettings.WindowsStartButtonIcon != null)
            {
                windowsFontIconButton.Visibility = ViewStates.Gone;
                windowsIconButton.Visibility = ViewStates.Visible;
                windowsIconButton.SetImageBitmap(MainActivity.LauncherSettings.WindowsStartButtonIcon);
            }
            else
            {
                windowsFontIconButton.Visibility = ViewStates.Visible;
                windowsIconButton.Visibility = ViewStates.Gone;
            }
        }

        /// <summary>
        /// Adds a tray control for each newly pinned app. Passing true refreshes the recycle-bin
        /// icon after each one, in case the new item is the recycle bin; apps already in the tray
        /// are skipped by InflateNewPinnedApp.
        /// </summary>
        private void AppService_AppsPinned(object sender, AppListEventArgs e)
        {
            e.Apps.ForEach(t =>
            {
                InflateNewPinnedApp(t, true);
            });
        }

        /// <summary>
        /// Writes the new height and assigns the layout parameters back so the view picks up the
        /// change. It then rescales the buttons so their width and text follow the new thickness.
        /// It needs LayoutParameters to be non-null, as it is for an inflated, attached view.
        /// </summary>
        private void LauncherSettings_TaskbarThicknessChanged(object sender, EventArgs e)
        {
            var layoutParams = this.LayoutParameters;
            layoutParams.Height = MainActivity.LauncherSettings.TaskbarThickness;
            this.LayoutParameters = layoutParams;
            ResizeButtonsOnTaskbarResize();
        }

        /// <summary>
        /// Insets the outermost buttons when the rounded-corners setting is on: MediumMargin at the
        /// start of the start buttons and at the end of the quick-action button, or 0 when it is
        /// off.
        /// </summary>
        private void LauncherSettings_LeaveSpaceForRoundedCornersSettingChanged(object sender, EventArgs e)
        {
            var roundedCornersSpaceToAdd = MainActivity.LauncherSettings.LeaveSpaceForRoundedCorners ? MainActivity.DeviceConstants.MediumMargin : 0;

            //Start button layout_params
            var startButtonLayoutParams = (LinearLayout.LayoutParams)windowsFontIconButton.LayoutParameters; //using font glyph start button
            // Both start buttons get the margin, because only one is visible and the icon setting
            // can switch between them later without this handler running again.
            startButtonLayoutParams.MarginStart = roundedCornersSpaceToAdd;
            windowsFontIconButton.LayoutParameters = startButtonLayoutParams;

            startButtonLayoutParams = (LinearLayout.LayoutParams)windowsIconButton.LayoutParameters; //using custom start button
            startButtonLayoutParams.MarginStart = roundedCornersSpaceToAdd;
            windowsIconButton.LayoutParameters = startButtonLayoutParams;

            //Show hidden apps (up arrow) layout params
            var showHiddenAppsLayoutParams = (LinearLayout.LayoutParams)quickActionOptionsButton.LayoutParameters;
            showHiddenAppsLayoutParams.MarginEnd = roundedCornersSpaceToAdd;
            quickActionOptionsButton.LayoutParameters = showHiddenAppsLayoutParams;

        }

        /// <summary>
        /// The tray is centred only in Windows 11 mode with align-to-start off. Any other
        /// combination, including every non-Windows 11 style, aligns it to the start.
        /// </summary>
        private void LauncherSettings_AlignWin11AppTrayToStartSettingChanged(object sender, EventArgs e)
        {
            var alignAppsTrayToCenter = (MainActivity.LauncherSettings.IsWindows11Mode && !MainActivity.LauncherSettings.AlignWin11AppTrayToStart);
            leftsideContainer.SetGravity(alignAppsTrayToCenter ? GravityFlags.Center : GravityFlags.Start);
        }

        /// <summary>
        /// Updates the notification-center glyph and the badge counts of the tray controls for the
        /// packages named in the event. UI work is sent through the activity's RunOnUiThread
        /// because the event may arrive off the UI thread.
        /// </summary>
        async Task NotificationDataList_NotificationDataChangedAsync(object sender, AppPackageListEventArgs e)
        {
            if (isDisposed)
            {
                return;
            }

            // Task.Delay(0) returns a task that has already completed, so the await continues
            // synchronously on the calling thread.
            await Task.Delay(0);
            try
            {
                MainActivity.RunOnUiThread(() =>
                {
                    try
                    {
                        // The glyph shows unread notifications when UnreadNotifications is true
                        // and the plain notification-center glyph otherwise.
                        quickActionOptionsButton.Text = MainActivity.NotificationDataList.UnreadNotifications ? MainActivity.GetString(Resource.String.winx_notification_center_with_unread) : MainActivity.GetString(Resource.String.winx_notification_center);
                    }
                    catch (Exception ex)
                    {
                        Log.Error(TAG, $"NotificationDataList_NotificationDataChangedAsync. Exception: {ex}");
                    }
                });
                // A null argument, as from Initialize, means no package list; only the glyph
                // update above runs.
                if (e != null)
                {
                    e.PackageNames.ForEach(t =>
                    {
                        // One package can match several tray controls, for example different
                        // activities of the same app, so all of them are collected and updated.
                        var resultList = FindMatchingPinnedAppControl(t);

                        if (resultList != null && resultList.Count > 0)
                        {
                            // Here we need to use Activity method because view may not yet be initialized
                            MainActivity.RunOnUiThread(() =>
                            {
                                try
                                {
                                    resultList.ForEach(pinnedAppControl =>
                                    {
                                        // Each control asks the notification list for its own
                                        // package's count, so the badge reflects the list at the
                                        // moment the UI-thread action runs.
                                        pinnedAppControl.BadgeCount = MainActivity.NotificationDataList.GetBadgeCount(pinnedAppControl.PackageName);
                                    });
                                }
                                catch (Exception ex)
                                {
                                    Log.Error(TAG, $"NotificationDataList_NotificationDataChangedAsync2. Exception: {ex}");
                                }
                            });
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                Log.Error(TAG, $"NotificationDataList_NotificationDataChangedAsync3. Exception: {ex}");
            }
        }

        /// <summary>
        /// Only a drop is acted on, through the app service with true as the pinned-apps flag; its
        /// return value becomes the result of the drop.
        /// </summary>
        public override bool OnDragEvent(DragEvent e)
        {
            if (e.Action == DragAction.Drop)
            {
                return MainActivity.AppService.HandleViewDropForPinnedAppsContainer(e, true);
            }
            // Returning true for the other drag actions keeps this view receiving the drag
            // sequence, so that it can still get the drop.
            return true; //We handle all other drag events 
        }

        /// <summary>
        /// Once notifications are read, the glyph goes back to the plain notification-center form.
        /// </summary>
        private void NotificationDataList_NotificationRead(object sender, EventArgs e)
        {
            quickActionOptionsButton.Text = MainActivity.GetString(Resource.String.winx_notification_center);
        }

        /// <summary>
        /// Applies each taskbar setting once and then subscribes to it. The collapse handler runs
        /// last, so in collapsed mode it hides the tray buttons that the individual handlers before
        /// it may have made visible.
        /// </summary>
        private void AddLauncherSettingsListeners()
        {
            var settings = MainActivity.LauncherSettings;
            settings.TransparencyChanged += WinXSettingsChanged;
            settings.ThemeColorChanged += WinXSettingsChanged;

            // May set Visibility to Gone, which plays the hide animation during setup.
            OnHideTaskBarSettingChanged(null, null);
            settings.HideTaskBarSettingChanged += OnHideTaskBarSettingChanged;
            LauncherSettings_HideBatteryButtonSettingChanged(null, null);
            settings.HideBatteryButtonSettingChanged += LauncherSettings_HideBatteryButtonSettingChanged;
            LauncherSettings_HideCortanaButtonSettingChanged(null, null);
            settings.HideCortanaButtonSettingChanged += LauncherSettings_HideCortanaButtonSettingChanged;
            LauncherSettings_HideWifiButtonSettingChanged(null, null);
            settings.HideWifiButtonSettingChanged += LauncherSettings_HideWifiButtonSettingChanged;
            LauncherSettings_HideVolumeButtonSettingChanged(null, null);
            settings.HideVolumeButtonSettingChanged += LauncherSettings_HideVolumeButtonSettingChanged;
            LauncherSettings_HideContactsButtonSettingChanged(null, null);
            settings.HideContactsButtonSettingChanged += LauncherSettings_HideContactsButtonSettingChanged;
            LauncherSettings_HideDateTimeButtonSettingChanged(null, null);
            settings.HideDateTimeButtonSettingChanged += LauncherSettings_HideDateTimeButtonSettingChanged;

            LauncherSettings_ShowBluetoothButtonSettingChanged(null, null);
            settings.ShowBluetoothButtonSettingChanged += LauncherSettings_ShowBluetoothButtonSettingChanged;

            LauncherSettings_ShowCellSignalButtonSettingChanged(null, null);
            settings.ShowCellSignalButtonSettingChanged += LauncherSettings_ShowCellSignalButtonSettingChanged;


            LauncherSettings_CollapseSystemTraySettingChanged(null, null);
            settings.CollapseSystemTraySettingChanged += LauncherSettings_CollapseSystemTraySettingChanged;
        }

        /// <summary>
        /// Rebuilds the app tray from scratch: it clears it, adds recently used apps when enabled,
        /// then pinned apps, and finally refreshes the recycle-bin icon. Failures are logged, which
        /// can leave the tray partly filled.
        /// </summary>
        private void InitializePinnedAppsView()
        {

            try
            {
                ClearAppsTray();
                var pinnedAppsToShow = MainActivity.AppService.GetUnsecuredPinnedApps();
                // Recent apps go in first. Because InflateNewPinnedApp skips duplicates, an app
                // that is both recent and pinned appears once, marked as a recently used app.
                if (MainActivity.LauncherSettings.ShowRecentAppsOnTaskbar)
                {
                    var recentAppsToShow = MainActivity.AppService.GetUnsecuredRecentlyUsedApps();
                    foreach (var app in recentAppsToShow)
                    {
                        InflateNewPinnedApp(app, false, true);
                    }
                }

                // Pinned apps already added as recent entries are skipped here by the duplicate
                // check.
                foreach (var item in pinnedAppsToShow)
                {
                    InflateNewPinnedApp(item);
                }
                // Called once after all controls exist instead of once per inflated app.
                RecycleBinMappingData_RecycleBinFillStateChanged(null, null);
            }
            catch (Exception ex)
            {
                Log.Error(TAG, $"InitializePinnedAppsView. Exception: {ex}");
            }
        }


        /// <summary>
        /// Adds one tray control for the app unless a matching control is already present. A null
        /// app does nothing. The optional recycle-bin refresh is for callers that add single items
        /// outside a full rebuild.
        /// </summary>
        private void InflateNewPinnedApp(App app, bool checkRecycleBinIcon = false, bool isRecentlyUsedApp = false)
        {

            if (app == null)
            {
                return;
            }

            // Matching is by package name, and also by name when the app has one; see
            // FindUniquePinnedAppControl.
            PinnedAppControl newPinnedAppControl = FindUniquePinnedAppControl(app);

            if (newPinnedAppControl != null)
            {//Do not insert duplicate pinned items
                return;
            }
            newPinnedAppControl = new PinnedAppControl(MainActivity)
            {
                IsRecentlyUsedApp = isRecentlyUsedApp
            };
            // The control is added to the tray before Initialize is called on it.
            appsTray.AddView(newPinnedAppControl);
            newPinnedAppControl.Initialize(app, true);

            if (checkRecycleBinIcon)
            {
                RecycleBinMappingData_RecycleBinFillStateChanged(null, null);
            }
        }

        /// <summary>
        /// Removes the subscription first and re-adds it only when the setting is on. Removing a
        /// handler that is not subscribed is a no-op in C#, so the handler never ends up subscribed
        /// twice. The tray is then rebuilt to add or drop the recent entries.
        /// </summary>
        private void LauncherSettings_ShowRecentAppsOnTaskbarSettingChanged(object sender, EventArgs e)
        {
            this.MainActivity.AppService.RecentlyUsedAppsChanged -= AppService_PinnedAppsChanged;
            if (this.MainActivity.LauncherSettings.ShowRecentAppsOnTaskbar)
            {
                this.MainActivity.AppService.RecentlyUsedAppsChanged += AppService_PinnedAppsChanged;
            }
            InitializePinnedAppsView();
        }

        /// <summary>
        /// Used for both pinned and recently used changes; either one rebuilds the whole tray.
        /// </summary>
        private void AppService_PinnedAppsChanged(object sender, EventArgs e)
        {
            InitializePinnedAppsView();
        }
        /// <summary>
        /// This event comes on a background thread, so the rebuild is sent to the UI thread; the
        /// empty catch stops a failed post from reaching the event source.
        /// </summary>
        private void AppService_HiddenAppsStatusChanged(object sender, EventArgs e)
        {
            try
            {
                MainActivity.RunOnUiThread(() =>
                {
                    InitializePinnedAppsView();
                });
            }
            catch { }
        }

        # region App Uninstalled
        /// <summary>
        /// This event arrives on a background thread. The reconcile step reads the tray, so it runs
        /// on the UI thread, after any rebuild of the tray already queued there.
        /// </summary>
        private void AppService_AppUninstalled(object sender, AppPackageEventArgs e)
        {
            MainActivity.RunOnUiThread(() => ReconcilePinnedAppsOnPotentialUninstall(e.PackageName));
        }

        /// <summary>
        /// Removes tray entries for a package that is no longer installed. An empty tray returns at
        /// once, and a package still found in the installed list leaves the tray alone.
        /// </summary>
        private void ReconcilePinnedAppsOnPotentialUninstall(string packageName)
        {
            try
            {
                if (appsTray.ChildCount > 0)
                {
                    // The uninstall event can name a package that is still present, for example
                    // when one component is removed, so the installed list is checked first.
                    if (!MainActivity.AppService.GetAllInstalledApps().Any(t => t.PackageName == packageName))
                    {//At this point we know that this was an uninstalled app
                        var appUniqueInfoListToClean = FindMatchingPinnedAppControl(packageName);

                        // The list is never null here, since FindMatchingPinnedAppControl always
                        // returns a list; an empty list means nothing to clean.
                        if (appUniqueInfoListToClean != null && appUniqueInfoListToClean.Count() > 0)
                        {
                            // Removal and the rebuild run on the UI thread.
                            MainActivity.RunOnUiThread(() =>
                            {
                                try
                                {
                                    // Removes the matching entries through the app service and
                                    // then rebuilds the tray. Because this method already runs on
                                    // the UI thread, RunOnUiThread runs this action immediately,
                                    // inside the surrounding try.
                                    MainActivity.AppService.RemoveAppsFromDesktopView(appUniqueInfoListToClean);
                                    InitializePinnedAppsView();
                                }
                                catch (Exception ex)
                                {
                                    Log.Error(TAG, $"ReconcilePinnedAppsOnPotentialUninstall. Exception: {ex}");
                                }
                            });
                        }
                    }
                }
            }
            catch { }
        }
        #endregion

        # region PinnedAppControl Utilities

        /// <summary>
        /// Returns the first tray control for the given app, or null. It casts every child to
        /// PinnedAppControl, so the tray must hold only such controls, or an InvalidCastException
        /// follows.
        /// </summary>
        private PinnedAppControl FindUniquePinnedAppControl(IAppUniqueInfo appUniqueInfo)
        {
            var childCount = appsTray.ChildCount;
            for (var i = 0; i < childCount; i++)
            {
                var childView = (PinnedAppControl)appsTray.GetChildAt(i);

                // An app with a null or empty Name matches any control with the same package. For
                // example, package "x.y" with an empty Name matches the first "x.y" control
                // whatever its Name is.
                if (childView.PackageName == appUniqueInfo.PackageName && (string.IsNullOrEmpty(appUniqueInfo.Name) || childView.Name == appUniqueInfo.Name))
                {
                    return childView;
                }
            }
            return null;
        }

        /// <summary>
        /// Collects every tray control whose package equals the given name, in tray order. It
        /// returns an empty list when none match and is never null. Like
        /// FindUniquePinnedAppControl, it assumes every child is a PinnedAppControl.
        /// </summary>
        private List<PinnedAppControl> FindMatchingPinnedAppControl(string packageName)
        {
            List<PinnedAppControl> result = new List<PinnedAppControl>();
            var childCount = appsTray.ChildCount;
            for (var i = 0; i < childCount; i++)
            {
                var childView = (PinnedAppControl)appsTray.GetChildAt(i);

                if (childView.PackageName == packageName)
                {
                    result.Add(childView);
                }
            }
            return result;
        }

        #endregion

        #region Bluetooth
        /// <summary>
        /// Shown only when the setting is on and the device reports the bluetooth feature; turning
        /// the setting on has no effect on a device without it.
        /// </summary>
        private void LauncherSettings_ShowBluetoothButtonSettingChanged(object sender, EventArgs e)
        {
            bluetoothButton.Visibility = (MainActivity.LauncherSettings.ShowBluetoothButton && MainActivity.PermissionsManager.IsBluetoothFeatureAvailable()) ? ViewStates.Visible : ViewStates.Gone;
        }
        #endregion

        #region Cell Tower
        /// <summary>
        /// Same rule as bluetooth, but with the telephony feature.
        /// </summary>
        private void LauncherSettings_ShowCellSignalButtonSettingChanged(object sender, EventArgs e)
        {
            cellSignalButton.Visibility = (MainActivity.LauncherSettings.ShowCellSignalButton && MainActivity.PermissionsManager.IsTelephonyFeatureAvailable()) ? ViewStates.Visible : ViewStates.Gone;
        }
        #endregion

        /// <summary>
        /// In collapsed mode the separate tray buttons are hidden and the expander button is shown
        /// instead. Cortana and the clock are not touched, so their own settings still apply.
        /// </summary>
        private void LauncherSettings_CollapseSystemTraySettingChanged(object sender, EventArgs e)
        {
            if (MainActivity.LauncherSettings.CollapseSystemTray)
            {
                showHiddenTrayButtons.Visibility = ViewStates.Visible;
                cellSignalButton.Visibility = ViewStates.Gone;
                wifiButton.Visibility = ViewStates.Gone;
                volumeButton.Visibility = ViewStates.Gone;
                contactsButton.Visibility = ViewStates.Gone;
                batteryButton.Visibility = ViewStates.Gone;
                bluetoothButton.Visibility = ViewStates.Gone;
            }
            else
            {
                // On expanding, each button's own handler runs instead of simply making it
                // visible, so every button again follows its hide or show setting and feature
                // check.
                showHiddenTrayButtons.Visibility = ViewStates.Gone;
                LauncherSettings_ShowCellSignalButtonSettingChanged(null, null);
                LauncherSettings_HideWifiButtonSettingChanged(null, null);
                LauncherSettings_HideVolumeButtonSettingChanged(null, null);
                LauncherSettings_HideBatteryButtonSettingChanged(null, null);
                LauncherSettings_ShowBluetoothButtonSettingChanged(null, null);
                LauncherSettings_HideContactsButtonSettingChanged(null, null);
            }
        }

        /// <summary>
        /// The hide handlers below follow the same pattern: the setting true means Gone, false
        /// means Visible.
        /// </summary>
        private void LauncherSettings_HideDateTimeButtonSettingChanged(object sender, System.EventArgs e)
        {
            timeButton.Visibility = MainActivity.LauncherSettings.HideDateTimeButton ? ViewStates.Gone : ViewStates.Visible;
        }

        private void LauncherSettings_HideVolumeButtonSettingChanged(object sender, System.EventArgs e)
        {
            volumeButton.Visibility = MainActivity.LauncherSettings.HideVolumeButton ? ViewStates.Gone : ViewStates.Visible;
        }

        private void LauncherSettings_HideContactsButtonSettingChanged(object sender, System.EventArgs e)
        {
            contactsButton.Visibility = MainActivity.LauncherSettings.HideContactsButton ? ViewStates.Gone : ViewStates.Visible;
        }

        private void LauncherSettings_HideCortanaButtonSettingChanged(object sender, System.EventArgs e)
        {
            cortanaButton.Visibility = MainActivity.LauncherSettings.HideCortanaButton ? ViewStates.Gone : ViewStates.Visible;
        }

        private void LauncherSettings_HideWifiButtonSettingChanged(object sender, System.EventArgs e)
        {
            wifiButton.Visibility = (MainActivity.LauncherSettings.HideWifiButton) ? ViewStates.Gone : ViewStates.Visible;
        }
        private void LauncherSettings_HideBatteryButtonSettingChanged(object sender, System.EventArgs e)
        {
            batteryButton.Visibility = (MainActivity.LauncherSettings.HideBatteryButton) ? ViewStates.Gone : ViewStates.Visible;
        }

        /// <summary>
        /// Reapplies the background colour, the start glyph and the tray alignment. The default
        /// parameters let Initialize call it with no arguments while it also serves as a handler
        /// for several settings events.
        /// </summary>
        private void WinXSettingsChanged(object sender = null, EventArgs e = null)
        {
            this.SetBackgroundColor(ThemeUtilities.TaskbarColorWithTransparency);
            // Win11 in dark mode uses the "light" start glyph and in light mode the "dark" one;
            // every other style uses the Windows 10 glyph.
            var launcherStyleString = MainActivity.LauncherSettings.LauncherStyle switch
            {
                LauncherStyle.Win11 => MainActivity.LauncherSettings.IsDarkMode ? Resource.String.windows11_fonticon_startbutton_light : Resource.String.windows11_fonticon_startbutton_dark,
                _ => Resource.String.win10_fonticon_startbutton,
            };
            windowsFontIconButton.Text = MainActivity.GetString(launcherStyleString);
            // Alignment depends on the launcher style, so a style change must recompute it too.
            LauncherSettings_AlignWin11AppTrayToStartSettingChanged(null, null);
        }

        /// <summary>
        /// A change in call state can change what the cell button shows, so its glyph is refreshed.
        /// </summary>
        private void TelephoneService_OnPhoneCallStateChanged(object sender, EventArgs e)
        {
            RefreshCellButtonStatusIcon(cellSignalButton, MainActivity);
        }

        /// <summary>
        /// Finds the tray entry whose package name equals the recycle-bin folder path and sets its
        /// icon to the resource for the bin's current fill state.
        /// </summary>
        private void RecycleBinMappingData_RecycleBinFillStateChanged(object sender, EventArgs e)
        {
            var childCount = appsTray.ChildCount; //This will always be less than 3
            for (int i = 0; i < childCount; i++)
            {
                var childView = (PinnedAppControl)appsTray.GetChildAt(i);
                if (childView.PackageName == MainActivity.MemoryService.RecycleBinFolderPath)
                {
                    childView.SetIconResource(MainActivity.RecycleBinMappingData.RecycleBinIconResource);
                }
            }
        }

        /// <summary>
        /// Refreshes the clock and the status icons, then schedules itself again through handler.
        /// It returns early when disposed or when the activity or its settings are gone, and in
        /// that case it does not repost, which ends the loop.
        /// </summary>
        internal void RefreshTaskBarLiveViews()
        {
            if (isDisposed || MainActivity == null || MainActivity.LauncherSettings == null)
            {
                return;
            }
            PublishTimeInTimeTray();
            // Collapsed mode hides these buttons, so their glyphs are left alone until the tray is
            // expanded again.
            if (!MainActivity.LauncherSettings.CollapseSystemTray)
            {
                RefreshWifiButtonStatusIcon(wifiButton, MainActivity);
                RefreshCellButtonStatusIcon(cellSignalButton, MainActivity);
                // Receives this view rather than a button, because the battery helper finds its
                // two text views by ID inside the given parent.
                RefreshBatteryButtonIcon(this, MainActivity);
                RefreshVolumeButtonIcon(volumeButton, MainActivity);
            }
            RefreshQuickActionButtonIcon();
            var currentDateTime = DateTime.Now;
            // The delay runs up to the next full minute and is capped at 20 seconds. At second 45
            // it is (60-45)*1000 = 15000 ms; at second 10 it would be 50000 ms and becomes 20000
            // ms.
            var millisValue = (60 - currentDateTime.Second) * 1000;
            var interval = millisValue < 20000 ? millisValue : 20000;
            // Checked again because disposal could have happened during the refresh calls; after
            // Dispose, handler is null.
            if (!isDisposed)
            {
                handler.PostDelayed(interval);
            }
        }

        /// <summary>
        /// Only resets the glyph when the list is empty; the unread form is set by the
        /// notification-changed handler.
        /// </summary>
        private void RefreshQuickActionButtonIcon()
        {
            if (MainActivity.NotificationDataList.IsNotificationListEmpty)
            {
                quickActionOptionsButton.Text = MainActivity.GetString(Resource.String.winx_notification_center);
            }
        }


        /// <summary>
        /// Writes the current local date and time as two lines into the clock button. Exceptions
        /// are swallowed so that a formatting failure cannot break the refresh loop.
        /// </summary>
        private void PublishTimeInTimeTray()
        {
            try
            {
                if (timeButton != null)
                {
                    // The format puts placeholder 1 on the first line and placeholder 0 on the
                    // second; BaseUtilities.DateTimeToLocalString supplies both values.
                    var formatString = "{1}\r\n{0}";

                    timeButton.Text = BaseUtilities.DateTimeToLocalString(MainActivity, DateTime.Now, formatString);
                }
            }
            catch { }
        }

        /// <summary>
        /// These static refresh helpers take the button and activity as parameters, so they use no
        /// instance state. Each swallows exceptions so that one failed icon does not stop the
        /// others.
        /// </summary>
        public static void RefreshWifiButtonStatusIcon(CustomFontTextView wifiButton, MainActivityBase mainActivity)
        {
            try
            {
                wifiButton.Text = Utilities.GetIconTextForWifiSignal(mainActivity);
            }
            catch { }
        }

        public static void RefreshCellButtonStatusIcon(CustomFontTextView cellSignalButton, MainActivityBase mainActivity)
        {
            try
            {
                cellSignalButton.Text = mainActivity.TelephoneService.GetIconTextForCellSignal();
            }
            catch { }
        }

        /// <summary>
        /// Sets the percentage text, for example "57%" for a charge of 57, and the battery glyph.
        /// Both text views are looked up by ID under parentView, so the parent must contain them.
        /// </summary>
        public static void RefreshBatteryButtonIcon(ViewGroup parentView, MainActivityBase mainActivity)
        {
            try
            {
                var charge = BaseUtilities.BatteryCharge;
                parentView.FindViewById<TextView>(Resource.Id.batteryPercentageText).Text = string.Format("{0}%", charge);
                parentView.FindViewById<CustomFontTextView>(Resource.Id.batteryFontText).Text = mainActivity.GetString(Utilities.GetIconResourceForBatteryPercent());
            }
            catch { }
        }

        public static void RefreshVolumeButtonIcon(CustomFontTextView volumeButton, MainActivityBase mainActivity)
        {
            try
            {
                volumeButton.Text = Utilities.GetIconTextForVolumeButton(mainActivity);
            }
            catch { }
        }
        /// <summary>
        /// A ringer mode change updates the volume glyph right away instead of waiting for the next
        /// timed refresh.
        /// </summary>
        private void AudioService_RingerChanged(object sender, EventArgs e)
        {
            RefreshVolumeButtonIcon(volumeButton, MainActivity);
        }

        /// <summary>
        /// async void as an event handler. It plays the press effect before opening the system
        /// bluetooth settings. Unlike the other click handlers, nothing here catches exceptions.
        /// </summary>
        public static async void OnBluetoothButtonClick(object sender, EventArgs e)
        {
            await BaseUtilities.ShowPressEffectAsync((View)sender);
            QuickActionViewLayout.GoToBluetoothSettings(MainActivity.MainActivityInstance);
        }

        /// <summary>
        /// Shared by every tagged tray button. It plays the press effect, then opens the dynamic
        /// view whose ID is in the button's Tag. A button without an int Tag throws on the
        /// unboxing, and the exception is caught and logged.
        /// </summary>
        public static async void OnButtonClickAsync(object sender, EventArgs e)
        {
            try
            {
                var button = (View)sender;
                await BaseUtilities.ShowPressEffectAsync(button);
                await OnButtonClickAsync((int)button.Tag);
            }
            catch (Exception ex)
            {
                Log.Error(TAG, $"OnButtonClickAsync. Exception: {ex}");
            }
        }

        /// <summary>
        /// Shows the dynamic view for viewId through the shared visibility helper and, when the
        /// result is a DynamicViewLayoutBase, awaits its population. Both the gesture handler and
        /// the start button use it.
        /// </summary>
        public static async Task OnButtonClickAsync(int viewId)
        {

            try
            {
                var targetView = BaseUtilities.UpdateDynamicViewsVisibility(MainActivity.MainActivityInstance, viewId, out _);
                if (targetView != null && targetView is DynamicViewLayoutBase)
                {
                    await (targetView as DynamicViewLayoutBase).PopulateViewAsync();
                }
            }
            catch (Exception ex)
            {
                Log.Error(TAG, $"OnButtonClickAsync2. Exception: {ex}");
            }
        }

        /// <summary>
        /// Opens the Win11 or Win10 start panel according to the current mode, after the press
        /// effect.
        /// </summary>
        private async void OnWindowsButtonClickAsync(object sender, EventArgs e)
        {
            try
            {
                await BaseUtilities.ShowPressEffectAsync((View)sender);
                await OnButtonClickAsync(MainActivity.LauncherSettings.IsWindows11Mode ? Resource.Id.startButtonWin11 : Resource.Id.startButtonWin10);
            }
            catch (Exception ex)
            {
                Log.Error(TAG, $"OnWindowsButtonClickAsync. Exception: {ex}");
            }
        }

        /// <summary>
        /// Handles the home button: two presses within 400 ms, as judged by IsTimeWithinThreshold,
        /// show the desktop. Every press closes any open IconizedMenu and, in auto-hide mode,
        /// reveals the taskbar for a while.
        /// </summary>
        public void OnHomeButtonClick()
        {
            try
            {
                if (isDisposed)
                {
                    return;
                }

                if (BaseUtilities.IsTimeWithinThreshold(homePageClickTime, 400))
                {
                    //Double-click
                    homePageClickTime = DateTime.MinValue;
                    // A double press shows the desktop and then lets the activity run its own
                    // double-click action.
                    MainActivity.WindowsManagerBase.ShowDesktop(true);
                    MainActivity.OnDoubleClickOnHomeButton();
                }
                else
                {
                    //Single click
                    homePageClickTime = DateTime.Now;
                }
                // Runs for single and double presses alike.
                IconizedMenu.DismissCurrentMenu();
                if (this.MainActivity.LauncherSettings.HideTaskBar)
                {
                    ShowTaskbarTemporarily();
                }
            }
            catch { }
        }

        /// <summary>
        /// Closes the menu and passes a null view ID to the visibility helper.
        /// </summary>
        public void OnAndroidBackButtonClick()
        {
            IconizedMenu.DismissCurrentMenu();
            BaseUtilities.UpdateDynamicViewsVisibility(this.MainActivity, null, out _);
        }

        /// <summary>
        /// Also runs once during setup. Changing Visibility here goes through the animated
        /// override.
        /// </summary>
        private void OnHideTaskBarSettingChanged(object sender, EventArgs e)
        {
            LauncherSettings settings = MainActivity.LauncherSettings;
            Visibility = settings.HideTaskBar ? ViewStates.Gone : ViewStates.Visible;
        }

        /// <summary>
        /// Raised only when no panel was open: the active window acts on Back its own way.
        /// </summary>
        private async Task KeyboardService_BackKeyPressedAsync(object sender, EventArgs e)
        {
            try
            {
                // Menus and panels are closed before the active window gets the key.
                OnAndroidBackButtonClick();
                var activeWindow = MainActivity.WindowsManagerBase.ActiveView?.ChildWindow;
                if (activeWindow != null)
                {
                    await activeWindow.TryToActOnBackbuttonPressAsync();
                }
            }
            catch (Exception ex)
            {
                Log.Error(TAG, $"KeyboardService_BackKeyPressedAsync. Exception: {ex}");
            }
        }

        /// <summary>
        /// Looks up the action set for the swipe direction. SelectedGestures is indexed by the
        /// GestureMotion value, so it needs an entry for every motion.
        /// </summary>
        private void KeyboardService_Swiped(object sender, SwipeEventArgs e)
        {
            GestureMotion gestureMotion = e.GestureMotion;
            GestureAction selectedGestureAction = MainActivity.LauncherSettings.SelectedGestures[(int)gestureMotion];
            // With no action set, vertical swipes still reveal an auto-hidden taskbar; other
            // directions do nothing.
            if (selectedGestureAction == GestureAction.NoAction)
            {
                if (gestureMotion == GestureMotion.Down || gestureMotion == GestureMotion.Up)
                {
                    ShowTaskbarTemporarily();
                }
                return;
            }

            // Panel-opening actions reveal the taskbar first so the panel appears with it. The
            // OnButtonClickAsync calls are not awaited, so the switch finishes before the panel is
            // populated.
            switch (selectedGestureAction)
            {
                case GestureAction.ShowStartPanel:
                    ShowTaskbarTemporarily();
                    OnButtonClickAsync(MainActivity.LauncherSettings.IsWindows11Mode ? Resource.Id.startButtonWin11 : Resource.Id.startButtonWin10);
                    break;
                case GestureAction.ShowSearchView:
                    ShowTaskbarTemporarily();
                    OnButtonClickAsync(Resource.Id.cortanaView);
                    break;
                // These two actions do not reveal the taskbar.
                case GestureAction.ShowAndroidStatusBar:
                    QuickActionViewLayout.ExpandAndroidStatusBar(MainActivity);
                    break;
                case GestureAction.ShowQuickAction:
                    ShowTaskbarTemporarily();
                    OnButtonClickAsync(Resource.Id.quickActionOptionsView);
                    break;
                case GestureAction.ShowHiddenApps:
                    MainActivity.WindowsManagerBase.CreateNewWindowAsync(Services.WindowsManagerBase.PersonalizeWindow, Services.WindowsManagerBase.PersonalizeWindow, default(DesktopAffiliation), 8);
                    break;
            }
        }

        /// <summary>
        /// Does nothing if the bar is already visible. Otherwise it shows the bar and starts the
        /// hide timer, which hides it again later if auto-hide still applies.
        /// </summary>
        private void ShowTaskbarTemporarily()
        {
            if (Visibility != ViewStates.Visible)
            {
                Visibility = ViewStates.Visible;
                StartHideTaskBarCallbackTimer();
            }
        }

        /// <summary>
        /// In auto-hide mode a dynamic view that becomes visible keeps the taskbar shown. Any other
        /// change, including a null sender, starts the hide timer instead.
        /// </summary>
        private void Utilities_DynamicViewVisibilityChanged(object sender, EventArgs e)
        {
            try
            {
                if (!isDisposed && MainActivity != null && MainActivity.LauncherSettings.HideTaskBar)
                {
                    if (sender != null && ((View)sender).Visibility == ViewStates.Visible)
                    {
                        //Visibility visible means the dynamic view was shown
                        ShowTaskbarTemporarily();
                    }
                    else
                    {
                        StartHideTaskBarCallbackTimer();
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Scales the button text in proportion to the taskbar thickness. For example, a thickness
        /// of 120 with a ButtonSize of 96 gives a ratio of 1.25, so a SmallTextSize of 10 becomes
        /// 12.5.
        /// </summary>
        private void ResizeButtonsOnTaskbarResize()
        {
            var buttonWidth = MainActivity.LauncherSettings.TaskbarThickness;
            var buttonScaleRatio = (float)buttonWidth / MainActivity.DeviceConstants.ButtonSize;
            var smallTextSize = buttonScaleRatio * MainActivity.DeviceConstants.SmallTextSize;
            var largeTextSize = buttonScaleRatio * MainActivity.DeviceConstants.LargeTextSize;

            var recentTray = FindViewById<LinearLayout>(Resource.Id.recentTray);

            ResizeTextViewInsideLinearLayout(recentTray, buttonWidth, largeTextSize, smallTextSize, false);

            var taskBarBatteryContainer = FindViewById<LinearLayout>(Resource.Id.taskBarBatteryContainer);

            // Only the battery button passes true, so its percentage text and plain text views
            // take the button width; in the other containers those children keep their width.
            ResizeTextViewInsideLinearLayout(batteryButton, buttonWidth, largeTextSize, smallTextSize, true);
            ResizeTextViewInsideLinearLayout(taskBarBatteryContainer, buttonWidth, largeTextSize, smallTextSize, false);
            ResizeTextViewInsideLinearLayout(appsTray, buttonWidth, largeTextSize, smallTextSize, false);

            var taskBarSystemTrayContainer = FindViewById<LinearLayout>(Resource.Id.taskBarSystemTrayContainer);
            ResizeTextViewInsideLinearLayout(taskBarSystemTrayContainer, buttonWidth, largeTextSize, smallTextSize, false);
        }

        # region Resize TaskBar children
        /// <summary>
        /// Resizes each direct child by type, and the first matching branch wins, so the order of
        /// the checks decides which rule applies. Children of other types, such as nested layouts,
        /// are left unchanged.
        /// </summary>
        public static void ResizeTextViewInsideLinearLayout(LinearLayout container, int buttonWidth, float largeTextSize, float smallTextSize, bool updateTextViewWidth)
        {
            var containerChildCount = container.ChildCount;

            for (int i = 0; i < containerChildCount; i++)
            {
                var childView = container.GetChildAt(i);
                var childViewLayoutParams = (LinearLayout.LayoutParams)childView.LayoutParameters;

                // The battery percentage view is checked before the general CustomFontTextView
                // branch so that it gets the small text size.
                if (childView is CustomFontTextView_batteryPercentage)
                {//BatteryButton
                    if (updateTextViewWidth)
                    {
                        childViewLayoutParams.Width = buttonWidth;
                    }
                    ((CustomFontTextView_batteryPercentage)childView).TextSize = smallTextSize;
                }
                else if (childView is CustomFontTextView)
                {
                    //It is possible that childView is a linear layout as well (ie; taskbarBatteryContainer, systemTrayContainer...etc)
                    childViewLayoutParams.Width = buttonWidth;
                    ((CustomFontTextView)childView).TextSize = largeTextSize;
                }
                else if (childView is ImageView)
                {//WindowsStartButton
                    // The padding is 17% of the width on every side, for example 17 px for a 100
                    // px button. Width and height both equal the button width, so the icon stays
                    // square.
                    var imagePadding = (int)(buttonWidth * 0.17); // from 27 to 47 the px value changes by 4, that is, 0.08 of buttonwidth, so smaller padding to compensate
                    childViewLayoutParams.Width = buttonWidth;
                    childViewLayoutParams.Height = buttonWidth;
                    childView.SetPadding(imagePadding, imagePadding, imagePadding, imagePadding);
                    childView.LayoutParameters = childViewLayoutParams;
                }
                else if (childView is TextView)
                {//DateTime Button
                    if (updateTextViewWidth)
                    {
                        childViewLayoutParams.Width = buttonWidth;
                    }
                    ((TextView)childView).TextSize = smallTextSize;
                }
                else if (childView is PinnedAppControl)
                {
                    // Resizing PinnedApps
                    ((PinnedAppControl)childView).SetPinnedAppSize();
                }
                else if (childView is WindowPegControl)
                {
                    // Resizing WindowPegControl
                    ((WindowPegControl)childView).ResizeWindowPegControl();
                }
            }
        }
        #endregion

        /// <summary>
        /// Starts the hide timer only when the bar is visible, the timer exists and no hide is
        /// already pending, so repeated triggers within the 3000 ms do not stack.
        /// </summary>
        private void StartHideTaskBarCallbackTimer()
        {
            if (Visibility == ViewStates.Visible && taskbarHideHandler != null && !startingTheHideTaskbarCallback)
            {
                startingTheHideTaskbarCallback = true;
                taskbarHideHandler.PostDelayed(3000);
            }
        }

        /// <summary>
        /// Clears the pending flag first, so a new timer can be started even if this run does not
        /// hide the bar.
        /// </summary>
        private void HideTaskBarCallback()
        {
            try
            {
                startingTheHideTaskbarCallback = false;
                // Hides only if auto-hide is still on and no dynamic view is open. Otherwise the
                // bar stays visible until a dynamic view closes and starts the timer again.
                if (MainActivity.LauncherSettings.HideTaskBar && !BaseUtilities.IsAnyDynamicViewVisible())
                {
                    Visibility = ViewStates.Gone;
                }
            }
            catch (Exception ex)
            {
                Log.Error(TAG, $"HideTaskBarCallback. Exception: {ex}");
            }
        }

        /// <summary>
        /// Opens the widget picker unless the app layout is frozen. The custom picker is shown with
        /// forced population, and its PopulateViewAsync is started without awaiting.
        /// </summary>
        public void SelectWidget()
        {
            if (BaseUtilities.IsAppLayoutFrozen(MainActivity))
            {
                return;
            }

            if (UseCustomWidgetPickerDialog)
            {
                if (BaseUtilities.UpdateDynamicViewsVisibility(MainActivity, Resource.Id.widgetsButton, out _, forcePopulateView: true) is DynamicViewLayoutBase targetView)
                {
                    targetView.PopulateViewAsync();
                }
            }
            else
            {
                MainActivity.AppWidgetHost.SelectWidgetUsingAndroidDefaultDialog();
            }
        }

        /// <summary>
        /// Shows the contacts panel with forced population and starts populating it without
        /// awaiting.
        /// </summary>
        internal void ShowContacts()
        {
            if (BaseUtilities.UpdateDynamicViewsVisibility(MainActivity, Resource.Id.contactsView, out _, forcePopulateView: true) is DynamicViewLayoutBase targetView)
            {
                targetView.PopulateViewAsync();
            }
        }

        /// <summary>
        /// Runs once. The flag is set before anything is torn down, so callbacks already queued on
        /// the handlers, and async handlers still running, see it and return.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (isDisposed)
            {
                return;
            }
            isDisposed = true;
            if (disposing)
            {
                Log.Debug(TAG, "Disposing");
                //We dispose disposable classes first to allow other members to remain available for access while disposing
                if (handler != null)
                {
                    handler.Dispose();
                    handler = null;
                }
                if (taskbarHideHandler != null)
                {
                    taskbarHideHandler.Dispose();
                    taskbarHideHandler = null;
                }
                // The click handlers are removed with the same delegates they were added with in
                // Initialize.
                BaseUtilities.RemoveButtonHandlers(windowsFontIconButton, OnWindowsButtonClickAsync);
                BaseUtilities.RemoveButtonHandlers(windowsIconButton, OnWindowsButtonClickAsync);
                BaseUtilities.RemoveButtonHandlers(cortanaButton, OnButtonClickAsync);
                BaseUtilities.RemoveButtonHandlers(batteryButton, OnButtonClickAsync);
                BaseUtilities.RemoveButtonHandlers(bluetoothButton, OnBluetoothButtonClick);
                BaseUtilities.RemoveButtonHandlers(cellSignalButton, OnButtonClickAsync);
                BaseUtilities.RemoveButtonHandlers(volumeButton, OnButtonClickAsync);
                BaseUtilities.RemoveButtonHandlers(contactsButton, OnButtonClickAsync);
                BaseUtilities.RemoveButtonHandlers(wifiButton, OnButtonClickAsync);
                BaseUtilities.RemoveButtonHandlers(timeButton, OnButtonClickAsync);
                BaseUtilities.RemoveButtonHandlers(showHiddenTrayButtons, OnButtonClickAsync);
                BaseUtilities.RemoveButtonHandlers(quickActionOptionsButton, OnButtonClickAsync);

                windowsFontIconButton?.Dispose();
                cortanaButton?.Dispose();
                volumeButton?.Dispose();
                bluetoothButton?.Dispose();
                contactsButton?.Dispose();
                cellSignalButton?.Dispose();
                wifiButton?.Dispose();
                quickActionOptionsButton?.Dispose();
                showHiddenTrayButtons?.Dispose();
                FindViewById<CustomFontTextView>(Resource.Id.batteryFontText)?.Dispose();
                FindViewById<CustomFontTextView>(Resource.Id.batteryPercentageText)?.Dispose();

                //unsubscribe from MainActivity and all classes that subscribe to WindowsManager objects
                BaseUtilities.DynamicViewVisibilityChanged -= Utilities_DynamicViewVisibilityChanged;
                if (MainActivity != null)
                {
                    if (MainActivity.TelephoneService != null)
                    {
                        this.MainActivity.TelephoneService.OnPhoneCallStateChanged -= TelephoneService_OnPhoneCallStateChanged;
                    }
                    if (this.MainActivity.AppService != null)
                    {
                        this.MainActivity.AppService.AppsPinned -= AppService_AppsPinned;
                        this.MainActivity.AppService.AppUninstalledBackgroundThread -= AppService_AppUninstalled;
                        this.MainActivity.AppService.AppUnhiddenOnBackgroundThread -= AppService_HiddenAppsStatusChanged;
                        this.MainActivity.AppService.PinnedAppsChanged -= AppService_PinnedAppsChanged;
                        // Removed even if it was never added, because the recent-apps setting was
                        // off; removing a handler that is not present is a no-op.
                        this.MainActivity.AppService.RecentlyUsedAppsChanged -= AppService_PinnedAppsChanged;
                    }
                    var settings = MainActivity.LauncherSettings;
                    if (settings != null)
                    {
                        settings.ShowRecentAppsOnTaskbarSettingChanged -= LauncherSettings_ShowRecentAppsOnTaskbarSettingChanged;
                        settings.CurrentTaskbarPositionChanged -= LauncherSettings_CurrentTaskbarPositionChanged;
                        settings.TaskbarThicknessChanged -= LauncherSettings_TaskbarThicknessChanged;
                        settings.LeaveSpaceForRoundedCornersSettingChanged -= LauncherSettings_LeaveSpaceForRoundedCornersSettingChanged;
                        settings.LauncherStyleChanged -= WinXSettingsChanged;
                        settings.TransparencyChanged -= WinXSettingsChanged;
                        settings.ThemeColorChanged -= WinXSettingsChanged;
                        settings.HideTaskBarSettingChanged -= OnHideTaskBarSettingChanged;
                        settings.HideBatteryButtonSettingChanged -= LauncherSettings_HideBatteryButtonSettingChanged;
                        settings.WindowsStartButtonIconChanged -= LauncherSettings_WindowsStartButtonIconChanged;
                        settings.HideCortanaButtonSettingChanged -= LauncherSettings_HideCortanaButtonSettingChanged;
                        settings.HideWifiButtonSettingChanged -= LauncherSettings_HideWifiButtonSettingChanged;
                        settings.HideVolumeButtonSettingChanged -= LauncherSettings_HideVolumeButtonSettingChanged;
                        settings.HideContactsButtonSettingChanged -= LauncherSettings_HideContactsButtonSettingChanged;
                        settings.HideDateTimeButtonSettingChanged -= LauncherSettings_HideDateTimeButtonSettingChanged;
                        settings.ShowBluetoothButtonSettingChanged -= LauncherSettings_ShowBluetoothButtonSettingChanged;
                        settings.ShowCellSignalButtonSettingChanged -= LauncherSettings_ShowCellSignalButtonSettingChanged;
                        settings.CollapseSystemTraySettingChanged -= LauncherSettings_CollapseSystemTraySettingChanged;
                        settings.AlignWin11AppTrayToStartSettingChanged -= LauncherSettings_AlignWin11AppTrayToStartSettingChanged;
                        this.MainActivity.LauncherSettings.TaskbarTransparencyChanged -= WinXSettingsChanged;
                    }
                    if (this.MainActivity.KeyboardService != null)
                    {
                        this.MainActivity.KeyboardService.BackKeyPressedAsync -= KeyboardService_BackKeyPressedAsync;
                        this.MainActivity.KeyboardService.Swiped -= KeyboardService_Swiped;
                    }
                    if (MainActivity.LauncherAudioService != null)
                    {
                        MainActivity.LauncherAudioService.RingerChanged -= AudioService_RingerChanged;
                    }
                    if (MainActivity.RecycleBinMappingData != null)
                    {
                        MainActivity.RecycleBinMappingData.RecycleBinFillStateChanged -= RecycleBinMappingData_RecycleBinFillStateChanged;
                    }
                    if (MainActivity.NotificationDataList != null)
                    {
                        MainActivity.NotificationDataList.NotificationDataChangedAsync -= NotificationDataList_NotificationDataChangedAsync;
                        MainActivity.NotificationDataList.NotificationsRead -= NotificationDataList_NotificationRead;
                    }
                }
                // The tray controls are cleared before the tray itself is disposed; ClearAppsTray
                // needs appsTray to be non-null.
                ClearAppsTray();
                appsTray?.Dispose();
                // Cleared last because the unsubscribe steps above read it.
                MainActivity = null;
                Log.Debug(TAG, "Disposed");
            }
            // Runs whether or not disposing is true, but only on the first call, because of the
            // early return.
            base.Dispose(disposing);
        }

        # region Taskbar Children Removal
        /// <summary>
        /// After DisposeAndRemoveChildren, RemoveAllViews leaves the tray empty, which
        /// InitializePinnedAppsView relies on before refilling it.
        /// </summary>
        private void ClearAppsTray()
        {
            appsTray.DisposeAndRemoveChildren();
            appsTray.RemoveAllViews();
        }
        #endregion
    }
}
