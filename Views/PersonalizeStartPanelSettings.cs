/*
 * Builds the start-panel page of the personalization settings and keeps it in step with the stored
 * settings. It inflates a layout, then fills switches, two seek bars, stepper buttons, a
 * user-profile icon picker and a user-name box from LauncherSettings, LauncherAgnosticSettings and
 * MainActivity.DeviceConstants, and writes changes back through the settings' update methods. Each
 * switch, seek bar and the name box gets its stored value before its listener is attached, so
 * filling the page does not write settings back. One instance is the seek-bar listener for both
 * bars, told apart by Tag strings. OnViewClosed drops the style-change subscription and disposes
 * the page, detaching handlers and releasing control wrappers.
 */
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using Com.TalmeRex.Launcher.WinX.Data;
using Com.TalmeRex.Launcher.WinX.Utility;
using Com.TalmeRex.Launcher.WinX.Views.Controls;
using System;
using Resource = Com.TalmeRex.Launcher.WinX.Api.Resource;

namespace Com.TalmeRex.Launcher.WinX.Views
{
    public class PersonalizeStartPanelSettings : PersonalizeSettingsBase, SeekBar.IOnSeekBarChangeListener, TextView.IOnEditorActionListener
    {
        /// <summary>
        /// Log tag shared by the Info and Debug messages written during initialization and
        /// disposal.
        /// </summary>
        private static readonly string TAG = "TalmeRexWinX_" + nameof(PersonalizeStartPanelSettings);
        /// <summary>
        /// Tag strings are placed on the two seek bars so the single OnProgressChanged callback can
        /// tell which bar moved; changing one here changes both the assignment and the comparison.
        /// </summary>
        const string TiledAppColumnsSeekbarTag = "Tiled";
        const string RecentviewAppsCountBarTag = "Recent";
        private TextView tiledAppsColumnsCountView;
        private AppCompatSeekBar tiledAppsColumnsCountBar;
        private TextView recentViewAppsCountView;
        private AppCompatSeekBar recentviewAppsCountBar;
        /// <summary>
        /// Column bounds are copied from DeviceConstants in InitializeView and used both to size
        /// the seek bar and to turn its zero-based progress back into a column count.
        /// </summary>
        private int pinnedAppsColumnsCountMax;
        private int pinnedAppsColumnsCountMin;
        private IconizedSwitch showPinningAppsLabel;
        private IconizedSwitch showAppSearchViewSwitch;
        private IconizedButton resizeStartPannelButton;
        private IconizedSwitch showAppIndexSwitch;
        private IconizedSwitch makeAppIndexFontSmallSwitch;
        private IconizedSwitch lockTiledAppsSwitch;
        private IconizedSwitch showWin11RecentApps;
        private IconizedSwitch closeStartPanelOnAppOpenSwitch;
        private IconizedSwitch showUserProfileSwitch;

        private TextView iconSizeTextView;
        private IconizedButton startAppSizeDecrease;
        private IconizedButton startAppSizeIncrease;
        private IconizedButton startAppSizeReset;

        private IconizedButton startAppLabelSizeReset;
        private IconizedButton startAppLabelSizeDecrease;
        private IconizedButton startAppLabelSizeIncrease;
        private TextView startAppLabelSizeTextView;
        private TextView userNameTitle;
        private EditText userNameEditText;

        private LinearLayout userProfileIconSettingLayout;
        /// <summary>
        /// Fixed bounds for the recent-apps bar; with a minimum of 0 and a maximum of 10 the bar's
        /// Max is 10 and its progress equals the app count.
        /// </summary>
        private readonly int recentViewAppsCountMin = 0;
        private readonly int recentViewAppsCountMax = 10;

        public PersonalizeStartPanelSettings(Context context) : base(context)
        {
        }

        public PersonalizeStartPanelSettings(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        /// <summary>
        /// Each constructor only forwards to the base, so every control set-up here happens later
        /// in the overridden DrawViews and InitializeView.
        /// </summary>
        public PersonalizeStartPanelSettings(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        /// <summary>
        /// Constructor used by the .NET Android runtime when it wraps an existing Java object from
        /// a JNI handle.
        /// </summary>
        protected PersonalizeStartPanelSettings(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        protected override void DrawViews(Context context)
        {
            // Base drawing runs first, then the page layout is inflated with this view as root, so
            // FindViewById in InitializeView can find the inflated children.
            base.DrawViews(context);
            var inflater = (LayoutInflater)context.GetSystemService(Context.LayoutInflaterService);
            inflater.Inflate(Resource.Layout.personalize_startpannel_settings, this);

            // Fills the parent in both directions and stacks the inflated sections vertically.
            LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            this.Orientation = Orientation.Vertical;
        }

        /// <summary>
        /// Finds every control, loads its stored value, then attaches its handler; the steps depend
        /// on order because later calls read fields set by earlier ones.
        /// </summary>
        protected override void InitializeView()
        {
            Log.Info(TAG, "Inside InitializeView");
            userNameTitle = FindViewById<TextView>(Resource.Id.txtUserNameTitle);
            userNameEditText = FindViewById<EditText>(Resource.Id.txtUserName_TileSettings);
            // The user name comes from LauncherAgnosticSettings, not LauncherSettings, and is only
            // saved again when the user confirms with Done or Enter.
            userNameEditText.Text = MainActivity.LauncherAgnosticSettings.UserProfileName;
            // Colors are inverted on purpose relative to normal text: the box background takes the
            // theme text color and its text takes the contrast color.
            userNameEditText.SetBackgroundColor(ThemeUtilities.MyTextColor);
            userNameEditText.SetTextColor(ThemeUtilities.MyTextContrastColor);
            userNameEditText.SetOnEditorActionListener(this);

            // Must run before UpdateGreetingsControlsVisibility, which reads
            // userProfileIconSettingLayout as well as the name box and title.
            InitializeUserProfileIconSettingContorl();
            closeStartPanelOnAppOpenSwitch = FindViewById<IconizedSwitch>(Resource.Id.switch_closeStartPanelOnAppOpen_StartPanelSettings);
            closeStartPanelOnAppOpenSwitch.Checked = LauncherSettings.CloseStartPanelOnAppOpen;
            closeStartPanelOnAppOpenSwitch.CheckedChange += CloseStartPanelOnAppOpenSwitch_CheckedChange;

            showUserProfileSwitch = FindViewById<IconizedSwitch>(Resource.Id.switch_showUserProfile_TileSettings);
            // The switch shows the inverse of the stored "hide" flag; its handler negates again
            // when saving, so checked means shown.
            showUserProfileSwitch.Checked = !LauncherSettings.HideUserProfile;
            showUserProfileSwitch.CheckedChange += ShowUserProfileSwitch_CheckedChange;
            UpdateGreetingsControlsVisibility();

            showAppSearchViewSwitch = FindViewById<IconizedSwitch>(Resource.Id.switch_showAppSearchView_TileSettings);
            showAppSearchViewSwitch.Checked = !LauncherSettings.HideAppSearchView;
            showAppSearchViewSwitch.CheckedChange += ShowAppSearchViewSwitch_CheckedChange;

            makeAppIndexFontSmallSwitch = FindViewById<IconizedSwitch>(Resource.Id.switch_makeAppIndexFontSmall_TileSettings);
            makeAppIndexFontSmallSwitch.Checked = LauncherSettings.MakeAppIndexFontSmall;
            makeAppIndexFontSmallSwitch.CheckedChange += MakeAppIndexFontSmallSwitch_CheckedChange;

            showAppIndexSwitch = FindViewById<IconizedSwitch>(Resource.Id.switch_showAppIndex_TileSettings);
            // Called before showAppIndexSwitch gets its value or handler; it reads HideAppIndex
            // from the settings, not from the switch, so the order is harmless.
            UpdateVisibilityOfMakeAppIndexFontSmallSwitch(makeAppIndexFontSmallSwitch);
            showAppIndexSwitch.Checked = !LauncherSettings.HideAppIndex;
            showAppIndexSwitch.CheckedChange += ShowAppIndexSwitch_CheckedChange;

            showWin11RecentApps = FindViewById<IconizedSwitch>(Resource.Id.switch_showWin11RecentApps_StartPanelSettings);
            // Visibility of this switch follows the mode only here; the style-change handler does
            // not update it.
            showWin11RecentApps.Visibility = LauncherSettings.IsWindows11Mode.ToViewStates();
            showWin11RecentApps.Checked = !LauncherSettings.HideWin11RecentApps;
            showWin11RecentApps.CheckedChange += ShowWin11RecentApps_CheckedChange;

            lockTiledAppsSwitch = FindViewById<IconizedSwitch>(Resource.Id.switch_lockTiledApps_TileSettings);
            lockTiledAppsSwitch.Checked = LauncherSettings.LockTiledApps;
            lockTiledAppsSwitch.CheckedChange += LockTiledAppsSwitch_CheckedChange;

            // Bounds must be read before the column bar is sized below, or Max and Progress would
            // be computed from zero.
            pinnedAppsColumnsCountMax = MainActivity.DeviceConstants.PinnedAppsColumnsCountMax;
            pinnedAppsColumnsCountMin = MainActivity.DeviceConstants.PinnedAppsColumnsCountMin;

            showPinningAppsLabel = FindViewById<IconizedSwitch>(Resource.Id.switch_showPinApps_TileSettings);
            showPinningAppsLabel.Checked = !LauncherSettings.HidePinnedAppsLabel;
            showPinningAppsLabel.CheckedChange += ShowPinningAppsLabel_CheckedChange;

            tiledAppsColumnsCountView = FindViewById<TextView>(Resource.Id.textView_pinnedAppsCount_PinApps);
            tiledAppsColumnsCountBar = FindViewById<AppCompatSeekBar>(Resource.Id.seekBar_TilesAppsColumnsCount_TileSettings);
            tiledAppsColumnsCountBar.Tag = TiledAppColumnsSeekbarTag;
            // Label text is filled from the stored count directly, because no progress callback
            // fires before the listener is attached.
            SetPinnedAppsColumnsCount(LauncherSettings.TiledAppsColumnsCount);
            tiledAppsColumnsCountBar.Max = pinnedAppsColumnsCountMax - pinnedAppsColumnsCountMin; // new values for zero to max
            tiledAppsColumnsCountBar.Progress = (LauncherSettings.TiledAppsColumnsCount - pinnedAppsColumnsCountMin); // old value minus new zero point
            // Listener is attached last so setting Max and Progress above does not save the value
            // back; for example, with bounds 2 to 8 and a stored count of 5, Max is 6 and Progress
            // is 3, and a later progress of 3 is saved as 3 + 2 = 5.
            tiledAppsColumnsCountBar.SetOnSeekBarChangeListener(this);

            recentViewAppsCountView = FindViewById<TextView>(Resource.Id.textView_recentViewAppsCount_RecentApps);
            recentviewAppsCountBar = FindViewById<AppCompatSeekBar>(Resource.Id.seekBar_RecentViewAppsCount_TileSettings);
            recentviewAppsCountBar.Tag = RecentviewAppsCountBarTag;
            SetRecentViewAppsCount(LauncherSettings.RecentViewAppsCount);
            recentviewAppsCountBar.Max = (recentViewAppsCountMax - recentViewAppsCountMin); // new values for zero to max
            recentviewAppsCountBar.Progress = (LauncherSettings.RecentViewAppsCount - recentViewAppsCountMin); // old value minus new zero point
            recentviewAppsCountBar.SetOnSeekBarChangeListener(this);

            resizeStartPannelButton = FindViewById<IconizedButton>(Resource.Id.button_resizeStartpannel_TileLayoutSettings);
            resizeStartPannelButton.Click += ResizeStartPannelButton_Click;

            // The style handler is run once by hand to apply Windows 11 hiding at startup; it hides
            // the column controls in Windows 11 and shows them again in Windows 10.
            LauncherSettings_LauncherStyleChanged(null, null);
            // Subscribes to LauncherStyleChanged after the manual run, so later mode switches show
            // or hide the column controls again.
            RegisterOrUnRegisterEvents(true);
            // Both size sections fetch their own buttons and set their enabled state before
            // attaching click handlers.
            InitializeAppSizeSettings();
            InitializeAppLabelSizeSettings();
        }

        /// <summary>
        /// Creates one IconChangeSettingControl for the profile picture and adds it to the layout
        /// in the page; the layout is emptied again during Dispose.
        /// </summary>
        private void InitializeUserProfileIconSettingContorl()
        {
            userProfileIconSettingLayout = FindViewById<LinearLayout>(Resource.Id.linearLayout_SelectUserProfileIcon);
            // Id is returned to the callback as controlId, which IconSelectionChangeCallBack
            // ignores; CurrentImage seeds the control with the saved icon.
            IconChangeSettingData iconChangeSettingData = new()
            {
                Id = 4,
                HeaderTextResource = Resource.String.iconChange_userProfile,
                DefaultIconResource = Resource.Drawable.userProfileDefaultIcon,
                CurrentImage = this.MainActivity.LauncherAgnosticSettings.UserProfileIcon,
                CallbackFunction = IconSelectionChangeCallBack,
                StartLauncher = false
            };

            IconChangeSettingControl controlPersonalizationIconChange = new(this.MainActivity);
            controlPersonalizationIconChange.Initialize(iconChangeSettingData);
            this.userProfileIconSettingLayout.AddView(controlPersonalizationIconChange);
        }

        /// <summary>
        /// Saves the bitmap chosen in the icon control as the user profile icon, whatever the
        /// controlId.
        /// </summary>
        private void IconSelectionChangeCallBack(int controlId, Android.Graphics.Bitmap selectedBitmap)
        {
            MainActivity.LauncherAgnosticSettings.SetUserProfileIcon(selectedBitmap);
        }

        private void InitializeAppSizeSettings()
        {
            startAppSizeDecrease = FindViewById<IconizedButton>(Resource.Id.button_startAppSizeDecrease_TileLayoutSettings);
            startAppSizeIncrease = FindViewById<IconizedButton>(Resource.Id.button_startAppSizeIncrease_TileLayoutSettings);
            startAppSizeReset = FindViewById<IconizedButton>(Resource.Id.button_startAppSizeReset_TileLayoutSettings);
            iconSizeTextView = FindViewById<TextView>(Resource.Id.textView_appSize_StartLayoutSettings);
            UpdateAppSizeButtonsVisibility();

            startAppSizeIncrease.Click += IncreaseAppSizeButton_Click;
            startAppSizeDecrease.Click += DecreaseAppSizeButton_Click;
            startAppSizeReset.Click += StartAppSizeReset_Click;
        }

        /// <summary>
        /// Name box, icon picker and title share one visibility value taken from the stored
        /// HideUserProfile flag, so they always appear or disappear together.
        /// </summary>
        private void UpdateGreetingsControlsVisibility()
        {
            var hideUserProfile = MainActivity.LauncherSettings.HideUserProfile;
            userNameEditText.Visibility = hideUserProfile.ToViewStates(false);
            userProfileIconSettingLayout.Visibility = userNameEditText.Visibility;
            userNameTitle.Visibility = userNameEditText.Visibility;
        }

        /// <summary>
        /// Refreshes the size label and enables each button only where it can act: Decrease above
        /// AppMinSize, Increase below AppMaxSize, Reset when the size differs from AppDefaultSize.
        /// </summary>
        private void UpdateAppSizeButtonsVisibility()
        {
            var iconSize = MainActivity.LauncherSettings.StartPanelAppSize;
            iconSizeTextView.Text = string.Format(Context.GetString(Resource.String.text_iconSize_WithField), iconSize);
            startAppSizeDecrease.Enabled = (iconSize > MainActivity.DeviceConstants.AppMinSize);
            startAppSizeIncrease.Enabled = (iconSize < MainActivity.DeviceConstants.AppMaxSize);
            startAppSizeReset.Enabled = (iconSize != MainActivity.DeviceConstants.AppDefaultSize);
        }

        /// <summary>
        /// Steps down by AppSizeIncrement; for example, a size of 48 with an increment of 4 is
        /// saved as 44, then the buttons are re-evaluated against the bounds.
        /// </summary>
        private void DecreaseAppSizeButton_Click(object sender, EventArgs e)
        {
            int newAppSize = MainActivity.LauncherSettings.StartPanelAppSize - MainActivity.DeviceConstants.AppSizeIncrement;
            // The new size is passed to SetStartPanelAppSize without a local bound check; the
            // disabled button state is what stops clicks at the minimum.
            MainActivity.LauncherSettings.SetStartPanelAppSize(newAppSize);

            UpdateAppSizeButtonsVisibility();
        }

        private void IncreaseAppSizeButton_Click(object sender, EventArgs e)
        {
            int newAppSize = MainActivity.LauncherSettings.StartPanelAppSize + MainActivity.DeviceConstants.AppSizeIncrement;
            MainActivity.LauncherSettings.SetStartPanelAppSize(newAppSize);

            UpdateAppSizeButtonsVisibility();
        }

        /// <summary>
        /// Reset writes the device default, after which its own button becomes disabled because the
        /// size equals the default.
        /// </summary>
        private void StartAppSizeReset_Click(object sender, EventArgs e)
        {
            int newAppSize = MainActivity.DeviceConstants.AppDefaultSize;
            MainActivity.LauncherSettings.SetStartPanelAppSize(newAppSize);

            UpdateAppSizeButtonsVisibility();
        }

        /// <summary>
        /// Mirrors the app-size section for label size, with its own text view and buttons.
        /// </summary>
        private void InitializeAppLabelSizeSettings()
        {
            startAppLabelSizeDecrease = FindViewById<IconizedButton>(Resource.Id.button_startAppLabelSizeDecrease_TileLayoutSettings);
            startAppLabelSizeIncrease = FindViewById<IconizedButton>(Resource.Id.button_startAppLabelSizeIncrease_TileLayoutSettings);
            startAppLabelSizeReset = FindViewById<IconizedButton>(Resource.Id.button_startAppLabelSizeReset_TileLayoutSettings);
            startAppLabelSizeTextView = FindViewById<TextView>(Resource.Id.textView_appLabelSize_StartLayoutSettings);
            UpdateAppLabelSizeButtonsVisibility();

            startAppLabelSizeIncrease.Click += IncreaseAppLabelSizeButton_Click;
            startAppLabelSizeDecrease.Click += DecreaseAppLabelSizeButton_Click;
            startAppLabelSizeReset.Click += StartAppLabelSizeReset_Click;
        }

        private void DecreaseAppLabelSizeButton_Click(object sender, EventArgs e)
        {
            // Label size steps by the same AppSizeIncrement as the app size, not a label-specific
            // step.
            int newLabelSize = MainActivity.LauncherSettings.StartPanelAppLabelSize - MainActivity.DeviceConstants.AppSizeIncrement;
            MainActivity.LauncherSettings.SetStartPanelAppLabelSize(newLabelSize);

            UpdateAppLabelSizeButtonsVisibility();
        }

        private void IncreaseAppLabelSizeButton_Click(object sender, EventArgs e)
        {
            int newLabelSize = MainActivity.LauncherSettings.StartPanelAppLabelSize + MainActivity.DeviceConstants.AppSizeIncrement;
            MainActivity.LauncherSettings.SetStartPanelAppLabelSize(newLabelSize);

            UpdateAppLabelSizeButtonsVisibility();
        }

        private void StartAppLabelSizeReset_Click(object sender, EventArgs e)
        {
            int newLabelSize = MainActivity.DeviceConstants.AppLabelDefaultSize;
            MainActivity.LauncherSettings.SetStartPanelAppLabelSize(newLabelSize);

            UpdateAppLabelSizeButtonsVisibility();
        }

        /// <summary>
        /// Enabled states use the label bounds AppLabelMinSize, AppLabelMaxSize and
        /// AppLabelDefaultSize, mirroring UpdateAppSizeButtonsVisibility.
        /// </summary>
        private void UpdateAppLabelSizeButtonsVisibility()
        {
            var labelSize = MainActivity.LauncherSettings.StartPanelAppLabelSize;
            startAppLabelSizeTextView.Text = string.Format(Context.GetString(Resource.String.text_appLabelSize_WithField), labelSize);
            startAppLabelSizeDecrease.Enabled = (labelSize > MainActivity.DeviceConstants.AppLabelMinSize);
            startAppLabelSizeIncrease.Enabled = (labelSize < MainActivity.DeviceConstants.AppLabelMaxSize);
            startAppLabelSizeReset.Enabled = (labelSize != MainActivity.DeviceConstants.AppLabelDefaultSize);
        }

        private void ResizeStartPannelButton_Click(object sender, EventArgs e)
        {
            // Chooses the Windows 11 or Windows 10 start-panel layout id from the current mode, so
            // the resize acts on the panel style now in use.
            var startLayoutId = MainActivity.LauncherSettings.IsWindows11Mode ? Resource.Id.linearLayout_startPanel_win11 : Resource.Id.linearLayout_startPanel_win10;
            bool isStartPanelVisible;
            // The returned view is cast to WindowsStartViewLayoutBase, so the layout for either id
            // must derive from it; the visibility out value is not used here.
            var startPannel = (WindowsStartViewLayoutBase)BaseUtilities.UpdateDynamicViewsVisibility(MainActivity, startLayoutId, out isStartPanelVisible, true);

            // The resize button is passed as the sender; the returned task is not awaited, so the
            // click handler returns at once.
            startPannel.OnResizeButtonClickAsync(resizeStartPannelButton, null);
        }

        private void ShowPinningAppsLabel_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            // Saves the negated switch state, since the switch means "show" and the setting means
            // "hide".
            LauncherSettings.UpdateHidePinningAppsLabelSetting(!showPinningAppsLabel.Checked);
        }

        private void LockTiledAppsSwitch_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            LauncherSettings.UpdateLockTiledAppsSetting(lockTiledAppsSwitch.Checked);
        }

        private void ShowAppIndexSwitch_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            // After saving, the font-size switch is shown or hidden because small index font only
            // matters while the index is visible.
            LauncherSettings.UpdateHideAppIndexSetting(!showAppIndexSwitch.Checked);
            UpdateVisibilityOfMakeAppIndexFontSmallSwitch(makeAppIndexFontSmallSwitch);
        }

        private void ShowWin11RecentApps_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            LauncherSettings.UpdateHideWin11RecentAppsSetting(!showWin11RecentApps.Checked);
        }

        private void MakeAppIndexFontSmallSwitch_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            LauncherSettings.UpdateMakeAppIndexFontSmallSetting(makeAppIndexFontSmallSwitch.Checked);
        }

        private void CloseStartPanelOnAppOpenSwitch_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            LauncherSettings.UpdateCloseStartPanelOnAppOpenSetting(closeStartPanelOnAppOpenSwitch.Checked);
        }

        private void ShowUserProfileSwitch_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            // Saves the hide flag first, because UpdateGreetingsControlsVisibility reads it back
            // from the settings instead of from the switch.
            LauncherSettings.UpdateHideUserProfileSetting(!showUserProfileSwitch.Checked);
            UpdateGreetingsControlsVisibility();
        }

        private void ShowAppSearchViewSwitch_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            LauncherSettings.UpdateHideAppSearchViewSetting(!showAppSearchViewSwitch.Checked);
        }

        /// <summary>
        /// The parameter shadows the field of the same name; visibility is Gone when the index is
        /// hidden and Visible otherwise.
        /// </summary>
        private void UpdateVisibilityOfMakeAppIndexFontSmallSwitch(IconizedSwitch makeAppIndexFontSmallSwitch)
        {
            makeAppIndexFontSmallSwitch.Visibility = MainActivity.LauncherSettings.HideAppIndex ? ViewStates.Gone : ViewStates.Visible;
        }

        /// <summary>
        /// Only updates the label; saving the count is done by the caller in OnProgressChanged.
        /// </summary>
        private void SetPinnedAppsColumnsCount(int columnsCount)
        {
            tiledAppsColumnsCountView.Text = string.Format(Context.GetString(Resource.String.pinnedAppsColumnsCount), columnsCount);
        }

        private void SetRecentViewAppsCount(int appsCount)
        {
            recentViewAppsCountView.Text = string.Format(Context.GetString(Resource.String.recentViewAppsCount), appsCount);
        }

        /// <summary>
        /// Arguments are ignored, which lets InitializeView call this with nulls to apply the
        /// current mode once.
        /// </summary>
        private void LauncherSettings_LauncherStyleChanged(object sender, EventArgs e)
        {
            // Column count controls are hidden in Windows 11 mode and shown again otherwise; the
            // bar keeps its progress while hidden.
            if (LauncherSettings.IsWindows11Mode)
            {
                tiledAppsColumnsCountView.Visibility = ViewStates.Gone;
                tiledAppsColumnsCountBar.Visibility = ViewStates.Gone;
            }
            else
            {
                tiledAppsColumnsCountView.Visibility = ViewStates.Visible;
                tiledAppsColumnsCountBar.Visibility = ViewStates.Visible;
            }
        }

        /// <summary>
        /// One method adds or removes the LauncherStyleChanged handler so the page stops reacting
        /// once it is closed.
        /// </summary>
        private void RegisterOrUnRegisterEvents(bool register)
        {
            if (register)
            {
                LauncherSettings.LauncherStyleChanged += LauncherSettings_LauncherStyleChanged;
            }
            else
            {
                LauncherSettings.LauncherStyleChanged -= LauncherSettings_LauncherStyleChanged;
            }
        }

        /// <summary>
        /// Unsubscribes from the settings event before disposing so no style change reaches a
        /// disposed page.
        /// </summary>
        public override void OnViewClosed()
        {
            RegisterOrUnRegisterEvents(false);
            Dispose();
        }

        protected override void Dispose(bool disposing)
        {
            // Handlers are detached before the control wrappers are disposed, then base.Dispose
            // runs last for both managed and finalizer paths.
            if (disposing)
            {
                Log.Debug(TAG, "Disposing");

                //Unassign/Unexecute Events to unload in GC
                closeStartPanelOnAppOpenSwitch.CheckedChange -= CloseStartPanelOnAppOpenSwitch_CheckedChange;
                showUserProfileSwitch.CheckedChange -= ShowUserProfileSwitch_CheckedChange;
                showAppSearchViewSwitch.CheckedChange -= ShowAppSearchViewSwitch_CheckedChange;
                makeAppIndexFontSmallSwitch.CheckedChange -= MakeAppIndexFontSmallSwitch_CheckedChange;
                showAppIndexSwitch.CheckedChange -= ShowAppIndexSwitch_CheckedChange;
                lockTiledAppsSwitch.CheckedChange -= LockTiledAppsSwitch_CheckedChange;
                showPinningAppsLabel.CheckedChange -= ShowPinningAppsLabel_CheckedChange;
                // Seek bars take a null listener instead of an event removal, because this page
                // registered itself as their listener.
                tiledAppsColumnsCountBar.SetOnSeekBarChangeListener(null);
                recentviewAppsCountBar.SetOnSeekBarChangeListener(null);
                resizeStartPannelButton.Click -= ResizeStartPannelButton_Click;
                LauncherSettings.LauncherStyleChanged -= LauncherSettings_LauncherStyleChanged;
                showWin11RecentApps.CheckedChange -= ShowWin11RecentApps_CheckedChange;
                startAppSizeIncrease.Click -= IncreaseAppSizeButton_Click;
                startAppSizeDecrease.Click -= DecreaseAppSizeButton_Click;
                startAppSizeReset.Click -= StartAppSizeReset_Click;

                startAppLabelSizeIncrease.Click -= IncreaseAppLabelSizeButton_Click;
                startAppLabelSizeDecrease.Click -= DecreaseAppLabelSizeButton_Click;
                startAppLabelSizeReset.Click -= StartAppLabelSizeReset_Click;

                // Empties the layout that holds the IconChangeSettingControl created in
                // InitializeUserProfileIconSettingContorl.
                userProfileIconSettingLayout.DisposeAndRemoveChildren(false);

                showUserProfileSwitch.CheckedChange -= ShowUserProfileSwitch_CheckedChange;

                //UnAssgin to variables
                showUserProfileSwitch?.Dispose();
                startAppSizeIncrease?.Dispose();
                startAppSizeDecrease?.Dispose();

                startAppLabelSizeIncrease?.Dispose();
                startAppLabelSizeDecrease?.Dispose();

                startAppSizeReset?.Dispose();
                startAppLabelSizeReset?.Dispose();

                tiledAppsColumnsCountBar?.Dispose();
                recentviewAppsCountBar?.Dispose();
                showWin11RecentApps?.Dispose();
                showPinningAppsLabel?.Dispose();
                closeStartPanelOnAppOpenSwitch?.Dispose();
                showAppSearchViewSwitch?.Dispose();
                resizeStartPannelButton?.Dispose();
                showAppIndexSwitch?.Dispose();
                makeAppIndexFontSmallSwitch?.Dispose();
                lockTiledAppsSwitch?.Dispose();
                Log.Debug(TAG, "Disposed");
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Handles Done from the keyboard or an Enter key event; any other action is left to
        /// default handling by returning false.
        /// </summary>
        bool TextView.IOnEditorActionListener.OnEditorAction(TextView v, [GeneratedEnum] ImeAction actionId, KeyEvent e)
        {
            if (actionId == ImeAction.Done || (e != null && e.KeyCode == Keycode.Enter))
            {
                var result = TryUpdateUserName();
                // Returning true marks the action as consumed; so a rejected empty name consumes
                // it, while a saved name returns false and lets default Done handling run.
                return !result;
            }
            return false;
        }

        /// <summary>
        /// Saves the text when it is not null or empty; a name of only spaces passes this test and
        /// is saved, while an empty box shows a toast and saves nothing.
        /// </summary>
        private bool TryUpdateUserName()
        {
            if (!String.IsNullOrEmpty(userNameEditText.Text))
            {
                MainActivity.LauncherAgnosticSettings.UpdateUserProfileNameSetting(userNameEditText.Text);
                return true;
            }
            else
            {
                BaseUtilities.ShowToast(MainActivity, Resource.String.errorMessage_userNameEmpty);
                return false;
            }
        }

        /// <summary>
        /// Runs for both bars and for any progress change, since fromUser is not checked; each
        /// change is saved at once and the label refreshed.
        /// </summary>
        void SeekBar.IOnSeekBarChangeListener.OnProgressChanged(SeekBar seekBar, int progress, bool fromUser)
        {
            var tag = (string)seekBar.Tag;
            if (tag == TiledAppColumnsSeekbarTag)
            {
                // Progress is zero-based, so the column minimum is added back to get the real
                // count.
                int columnsCount = progress + pinnedAppsColumnsCountMin;
                LauncherSettings.SetPinnedAppsColumnsCount(columnsCount);
                SetPinnedAppsColumnsCount(columnsCount);
            }
            else if (tag == RecentviewAppsCountBarTag)
            {
                // With a minimum of 0 the app count equals progress; the addition keeps the
                // mapping correct if the minimum changes.
                int appsCount = progress + recentViewAppsCountMin;
                LauncherSettings.SetRecentViewAppsCount(appsCount);
                SetRecentViewAppsCount(appsCount);
            }
        }

        /// <summary>
        /// Required by the listener interface; nothing happens here because values are already
        /// saved on every progress change.
        /// </summary>
        void SeekBar.IOnSeekBarChangeListener.OnStartTrackingTouch(SeekBar seekBar)
        {
        }

        void SeekBar.IOnSeekBarChangeListener.OnStopTrackingTouch(SeekBar seekBar)
        {
        }
    }
}
