/*
 * Builds the taskbar personalization panel by inflating its layout, seeding each control from the
 * current LauncherSettings values, and writing every user change straight back through the
 * matching LauncherSettings update call. DrawViews must run before InitializeView, because every
 * field is looked up with FindViewById in the inflated layout. Most "show" switches are the
 * inverse of a stored "hide" setting. The collapse-system-tray switch hides or restores six of the
 * per-icon switches, and telephony or Bluetooth availability further gates two of them. Dispose
 * unhooks every handler, including the subscription on LauncherSettings, and then disposes the
 * controls.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using AndroidX.Core.View;
using Com.TalmeRex.Launcher.WinX.Utility;
using Com.TalmeRex.Launcher.WinX.Api;
using R = Com.TalmeRex.Launcher.WinX.Api.Resource;
using Com.TalmeRex.Launcher.WinX.Views.Controls;

namespace Com.TalmeRex.Launcher.WinX.Views
{
  /// <summary>
  /// Acts as its own seek bar listener, so transparency changes arrive at the explicit interface
  /// methods at the end of the class rather than through a C# event.
  /// </summary>
  public class PersonalizeTaskbarSettings : PersonalizeSettingsBase, SeekBar.IOnSeekBarChangeListener
  {
    private static readonly string TAG = "TalmeRexWinX_" + typeof(PersonalizeTaskbarSettings).Name;
    /// <summary>
    /// Each seek bar step is 5 percent: progress 7 maps to 35 percent, and a stored 37 maps back to
    /// progress 7 by integer division.
    /// </summary>
    private static readonly int TASKBAR_TRANSPARENCY_PERCENTAGE_STEP = 5;
    private IconizedSwitch hideTaskbarSwitch;
    private IconizedSwitch showCellSignalButtonSwitch;
    private IconizedSwitch showBluetoothButtonSwitch;
    private IconizedSwitch showWifiButtonSwitch;
    private IconizedSwitch showVolumeButtonSwitch;
    private IconizedSwitch showBatteryButtonSwitch;
    private IconizedSwitch showContactsButtonSwitch;
    private IconizedSwitch leaveSpaceForRoundedCornersSwitch;
    private IconizedSwitch collapseSystemTraySwitch;
    private IconizedSwitch showDateTimeButtonSwitch;
    private IconizedSwitch showCortanaButtonSwitch;
    private IconizedSwitch showRecentAppsSwitch;
    private IconizedButton resizeTaskBarButton;
    private TextView transarencyScoreView;
    private AppCompatSeekBar transparencyBar;
    private IconizedSwitch alignAppTrayToCenterSwitch;
    private Spinner taskbarPositionSpinner;

    public PersonalizeTaskbarSettings(Context context) : base(context)
    {
    }

    public PersonalizeTaskbarSettings(Context context, IAttributeSet attrs) : base(context, attrs)
    {
    }

    public PersonalizeTaskbarSettings(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
    {
    }

    /// <summary>
    /// Used by the Xamarin.Android runtime when it wraps an existing Java object. It leaves the
    /// view uninitialized.
    /// </summary>
    protected PersonalizeTaskbarSettings(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
    {
    }

    /// <summary>
    /// Inflating with this as the root attaches the layout's children to this panel. The panel then
    /// fills its parent and stacks those children vertically.
    /// </summary>
    protected override void DrawViews(Context context)
    {
      base.DrawViews(context);
      LayoutInflater inflater = (LayoutInflater)context.GetSystemService(Context.LayoutInflaterService);

      inflater.Inflate(R.Layout.personalize_taskbar, this);
      LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
      Orientation = Orientation.Vertical;
    }

    /// <summary>
    /// For each control the initial value is set before its handler is attached, so loading the
    /// stored state does not fire a handler that would write the same value back.
    /// </summary>
    protected override void InitializeView()
    {
      Android.Util.Log.Info(TAG, "Inside InitializeView");

      transarencyScoreView = FindViewById<TextView>(R.Id.transparency_text);
      transparencyBar = FindViewById<AppCompatSeekBar>(R.Id.transparency_bar);
      // The label shows the exact stored percentage, so a stored 37 reads 37 while the bar sits at
      // 35 until the user moves it.
      SetTransparency(LauncherSettings.TaskbarTransparencyPercentage);
      transparencyBar.Progress = LauncherSettings.TaskbarTransparencyPercentage / TASKBAR_TRANSPARENCY_PERCENTAGE_STEP;
      // The listener is attached only after Progress is set, so the initial position does not
      // trigger OnProgressChanged and overwrite a stored value that is not a multiple of 5.
      transparencyBar.SetOnSeekBarChangeListener(this);
      hideTaskbarSwitch = FindViewById<IconizedSwitch>(R.Id.hide_taskbar_switch);
      hideTaskbarSwitch.Checked = LauncherSettings.HideTaskBar;
      hideTaskbarSwitch.CheckedChange += HideTaskbarSwitch_CheckedChange;
      // Keeps the switch in step when the hide-taskbar setting is changed elsewhere. Dispose
      // removes this subscription.
      LauncherSettings.HideTaskBarSettingChanged += LauncherSettings_HideTaskBarSettingChanged;
      showCellSignalButtonSwitch = FindViewById<IconizedSwitch>(R.Id.show_cell_signal_button_switch);
      SetShowCellSignalButtonVisibility(showCellSignalButtonSwitch);
      showCellSignalButtonSwitch.Checked = LauncherSettings.ShowCellSignalButton;
      showCellSignalButtonSwitch.CheckedChange += ShowCellSignalButtonSwitch_CheckedChange;
      showBluetoothButtonSwitch = FindViewById<IconizedSwitch>(R.Id.show_bluetooth_button_switch);
      SetShowBluetoothButtonVisibility(showBluetoothButtonSwitch);
      showBluetoothButtonSwitch.Checked = LauncherSettings.ShowBluetoothButton;
      showBluetoothButtonSwitch.CheckedChange += ShowBluetoothButtonSwitch_CheckedChange;
      alignAppTrayToCenterSwitch = FindViewById<IconizedSwitch>(R.Id.align_apptray_to_center_switch);
      SetAlignAppTrayToCenterSwitchVisibility();
      // The switch means "center", while the stored setting means "align to start", so the value
      // is inverted here and again in the handler.
      alignAppTrayToCenterSwitch.Checked = !LauncherSettings.AlignWin11AppTrayToStart;
      alignAppTrayToCenterSwitch.CheckedChange += AlignAppTrayToCenterSwitch_CheckedChange;
      showContactsButtonSwitch = FindViewById<IconizedSwitch>(R.Id.show_contacts_button_switch);
      showContactsButtonSwitch.Checked = !LauncherSettings.HideContactsButton;
      showContactsButtonSwitch.CheckedChange += ShowContactsButtonSwitch_CheckedChange;
      leaveSpaceForRoundedCornersSwitch = FindViewById<IconizedSwitch>(R.Id.leave_space_for_rounded_corners_switch);
      leaveSpaceForRoundedCornersSwitch.Checked = LauncherSettings.LeaveSpaceForRoundedCorners;
      leaveSpaceForRoundedCornersSwitch.CheckedChange += LeaveSpaceForRoundedCornersSwitch_CheckedChange;
      showCortanaButtonSwitch = FindViewById<IconizedSwitch>(R.Id.show_cortana_button_switch);
      showCortanaButtonSwitch.Checked = !LauncherSettings.HideCortanaButton;
      showCortanaButtonSwitch.CheckedChange += ShowCortanaButtonSwitch_CheckedChange;
      showWifiButtonSwitch = FindViewById<IconizedSwitch>(R.Id.show_wifi_button_switch);
      showWifiButtonSwitch.Checked = !LauncherSettings.HideWifiButton;
      showWifiButtonSwitch.CheckedChange += ShowWifiButtonSwitch_CheckedChange;
      showRecentAppsSwitch = FindViewById<IconizedSwitch>(R.Id.show_recent_apps_button_switch);
      showRecentAppsSwitch.Checked = LauncherSettings.ShowRecentAppsOnTaskbar;
      showRecentAppsSwitch.CheckedChange += ShowRecentAppsSwitch_CheckedChange;
      showVolumeButtonSwitch = FindViewById<IconizedSwitch>(R.Id.show_volume_button_switch);
      showVolumeButtonSwitch.Checked = !LauncherSettings.HideVolumeButton;
      showVolumeButtonSwitch.CheckedChange += ShowVolumeButtonSwitch_CheckedChange;
      showBatteryButtonSwitch = FindViewById<IconizedSwitch>(R.Id.show_battery_button_switch);
      showBatteryButtonSwitch.Checked = !LauncherSettings.HideBatteryButton;
      showBatteryButtonSwitch.CheckedChange += ShowBatteryButtonSwitch_CheckedChange;
      showDateTimeButtonSwitch = FindViewById<IconizedSwitch>(R.Id.show_date_time_button_switch);
      showDateTimeButtonSwitch.Checked = !LauncherSettings.HideDateTimeButton;
      showDateTimeButtonSwitch.CheckedChange += ShowDateTimeButtonSwitch_CheckedChange;
      collapseSystemTraySwitch = FindViewById<IconizedSwitch>(R.Id.collpase_system_tray_switch);
      collapseSystemTraySwitch.Checked = LauncherSettings.CollapseSystemTray;
      // This must follow the lookups above, because it sets visibility on six switches that would
      // still be null before them.
      UpdateSwitchesVisibilityBasedOnCollapseSystemTraySetting();
      collapseSystemTraySwitch.CheckedChange += CollapseSystemTraySwitch_CheckedChange;
      taskbarPositionSpinner = FindViewById<Spinner>(R.Id.taskbar_position_spinner);
      InitializeSpinner(taskbarPositionSpinner);
      resizeTaskBarButton = FindViewById<IconizedButton>(R.Id.resize_taskbar_button);
      resizeTaskBarButton.Click += ResizeTaskBarButton_Click;
    }

    private void InitializeSpinner(Spinner spinner)
    {
      spinner.SetBackgroundColor(ThemeUtilities.PressedButtonColor);
      // The handler is attached before SetSelection, so the spinner's initial selection can be
      // reported and written back through UpdateCurrentTaskbarPosition.
      spinner.ItemSelected += Spinner_ItemSelected;
      ArrayAdapter adapter = ArrayAdapter.CreateFromResource(MainActivity, R.Array.taskbarPositionPicker_array, Android.Resource.Layout.SimpleSpinnerItem);
      adapter.SetDropDownViewResource(R.Layout.spinnerText);
      spinner.Adapter = adapter;
      // The spinner position is the integer value of TaskbarPosition, so the entries in the string
      // array must follow the enum's order.
      spinner.SetSelection((int)MainActivity.LauncherSettings.CurrentTaskbarPosition);
    }

    private void Spinner_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
    {
      // Converts the selected row index back to the enum by the same index-equals-value rule used
      // when the spinner is initialized.
      MainActivity.LauncherSettings.UpdateCurrentTaskbarPosition((TaskbarPosition)e.Position);
    }

    /// <summary>
    /// The returned view is cast to WindowsStartViewLayoutBase. The async resize call is started
    /// but not awaited, so this handler returns before the resize finishes.
    /// </summary>
    private void ResizeTaskBarButton_Click(object sender, EventArgs e)
    {
      // The resize dialog belongs to the start panel of the active mode: the Windows 11 panel or
      // the Windows 10 panel.
      int resId = MainActivity.LauncherSettings.IsWindows11Mode ? R.Id.startButtonWin11 : R.Id.startButtonWin10;
      ((WindowsStartViewLayoutBase)BaseUtilities.UpdateDynamicViewsVisibility(MainActivity, resId, out _, true)).OnResizeButtonClickAsync(resizeTaskBarButton, null);
    }

    private void CollapseSystemTraySwitch_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
    {
      // The setting is saved first, because the visibility update reads
      // LauncherSettings.CollapseSystemTray rather than the switch.
      LauncherSettings.UpdateCollpaseSystemTraySetting(collapseSystemTraySwitch.Checked);
      UpdateSwitchesVisibilityBasedOnCollapseSystemTraySetting();
    }

    private void ShowDateTimeButtonSwitch_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
    {
      // Shown means not hidden: turning the switch on stores HideDateTimeButton as false. The
      // battery, volume, Wi-Fi, Cortana and contacts handlers follow the same inversion.
      LauncherSettings.UpdateHideDateTimeButtonSetting(!showDateTimeButtonSwitch.Checked);
    }

    private void ShowBatteryButtonSwitch_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
    {
      LauncherSettings.UpdateHideBatteryButtonSetting(!showBatteryButtonSwitch.Checked);
    }

    private void ShowVolumeButtonSwitch_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
    {
      LauncherSettings.UpdateHideVolumeButtonSetting(!showVolumeButtonSwitch.Checked);
    }

    private void ShowRecentAppsSwitch_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
    {
      // Unlike the hide-based handlers, recent apps, rounded corners, Bluetooth and cell signal
      // store the switch state directly.
      LauncherSettings.UpdateShowRecentAppsOnTaskbarSetting(showRecentAppsSwitch.Checked);
    }

    private void ShowWifiButtonSwitch_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
    {
      LauncherSettings.UpdateHideWifiButtonSetting(!showWifiButtonSwitch.Checked);
    }

    private void ShowCortanaButtonSwitch_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
    {
      LauncherSettings.UpdateHideCortanaButtonSetting(!showCortanaButtonSwitch.Checked);
    }

    private void LeaveSpaceForRoundedCornersSwitch_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
    {
      LauncherSettings.UpdateLeaveSpaceForRoundedCornersSetting(leaveSpaceForRoundedCornersSwitch.Checked);
    }

    private void ShowContactsButtonSwitch_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
    {
      LauncherSettings.UpdateHideContactsButtonSetting(!showContactsButtonSwitch.Checked);
    }

    private void ShowBluetoothButtonSwitch_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
    {
      LauncherSettings.UpdateShowBluetoothButtonSetting(showBluetoothButtonSwitch.Checked);
    }

    private void AlignAppTrayToCenterSwitch_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
    {
      // Centered maps to "align to start" false, matching the inversion applied when the switch is
      // initialized.
      LauncherSettings.UpdateAlignWin11AppTrayToStartSetting(!alignAppTrayToCenterSwitch.Checked);
    }

    private void SetAlignAppTrayToCenterSwitchVisibility()
    {
      // This is evaluated only once, during InitializeView, so switching between Windows 10 and 11
      // modes while the panel is open does not update it.
      alignAppTrayToCenterSwitch.Visibility = MainActivity.LauncherSettings.IsWindows11Mode ? ViewStates.Visible : ViewStates.Gone;
    }

    private void ShowCellSignalButtonSwitch_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
    {
      LauncherSettings.UpdateShowCellSignalButtonSetting(showCellSignalButtonSwitch.Checked);
    }

    private void LauncherSettings_HideTaskBarSettingChanged(object sender, EventArgs e)
    {
      // Setting Checked can raise HideTaskbarSwitch_CheckedChange, which then passes the same
      // value back to UpdateHideTaskBarSetting.
      hideTaskbarSwitch.Checked = LauncherSettings.HideTaskBar;
    }

    private void SetTransparency(int transparencyPercentage)
    {
      // The resource string supplies the wording, and the percentage fills its format placeholder.
      transarencyScoreView.Text = string.Format(Context.GetString(R.String.param_transparency), transparencyPercentage);
    }

    /// <summary>
    /// Collapsing the tray hides the six per-icon switches. Expanding it restores contacts,
    /// battery, volume and Wi-Fi unconditionally, but restores cell signal and Bluetooth only when
    /// the device supports them. The date/time, Cortana and recent-apps switches are never touched
    /// here.
    /// </summary>
    private void UpdateSwitchesVisibilityBasedOnCollapseSystemTraySetting()
    {
      if (LauncherSettings.CollapseSystemTray)
      {
        showBatteryButtonSwitch.Visibility = ViewStates.Gone;
        showVolumeButtonSwitch.Visibility = ViewStates.Gone;
        showWifiButtonSwitch.Visibility = ViewStates.Gone;
        showCellSignalButtonSwitch.Visibility = ViewStates.Gone;
        showBluetoothButtonSwitch.Visibility = ViewStates.Gone;
        showContactsButtonSwitch.Visibility = ViewStates.Gone;
      }
      else
      {
        showContactsButtonSwitch.Visibility = ViewStates.Visible;
        showBatteryButtonSwitch.Visibility = ViewStates.Visible;
        showVolumeButtonSwitch.Visibility = ViewStates.Visible;
        showWifiButtonSwitch.Visibility = ViewStates.Visible;
        SetShowCellSignalButtonVisibility(showCellSignalButtonSwitch);
        SetShowBluetoothButtonVisibility(showBluetoothButtonSwitch);
      }
    }

    /// <summary>
    /// The parameter shadows the field of the same name, and the callers pass that same field.
    /// </summary>
    private void SetShowCellSignalButtonVisibility(IconizedSwitch showCellSignalButtonSwitch)
    {
      // On a device without telephony the switch stays hidden even when the tray is expanded.
      showCellSignalButtonSwitch.Visibility = MainActivity.PermissionsManager.IsTelephonyFeatureAvailable() ? ViewStates.Visible : ViewStates.Gone;
    }

    private void SetShowBluetoothButtonVisibility(IconizedSwitch showBluetoothButtonSwitch)
    {
      showBluetoothButtonSwitch.Visibility = MainActivity.PermissionsManager.IsBluetoothFeatureAvailable() ? ViewStates.Visible : ViewStates.Gone;
    }

    private void HideTaskbarSwitch_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
    {
      LauncherSettings.UpdateHideTaskBarSetting(hideTaskbarSwitch.Checked);
    }

    /// <summary>
    /// Closing the panel disposes it, so a closed panel cannot be reopened and a new instance is
    /// needed.
    /// </summary>
    public override void OnViewClosed()
    {
      Dispose();
    }

    /// <summary>
    /// The unsubscribe lines dereference fields without null checks, so InitializeView must have
    /// run before a disposing call. Removing the LauncherSettings subscription matters most,
    /// because that event's delegate holds a reference to this panel.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        Android.Util.Log.Debug(TAG, "Disposing");
        // Clearing the listener stops the seek bar from calling back into this panel after
        // disposal.
        transparencyBar.SetOnSeekBarChangeListener(null);
        hideTaskbarSwitch.CheckedChange -= HideTaskbarSwitch_CheckedChange;
        LauncherSettings.HideTaskBarSettingChanged -= LauncherSettings_HideTaskBarSettingChanged;
        showCellSignalButtonSwitch.CheckedChange -= ShowCellSignalButtonSwitch_CheckedChange;
        showBluetoothButtonSwitch.CheckedChange -= ShowBluetoothButtonSwitch_CheckedChange;
        showContactsButtonSwitch.CheckedChange -= ShowContactsButtonSwitch_CheckedChange;
        leaveSpaceForRoundedCornersSwitch.CheckedChange -= LeaveSpaceForRoundedCornersSwitch_CheckedChange;
        showCortanaButtonSwitch.CheckedChange -= ShowCortanaButtonSwitch_CheckedChange;
        showWifiButtonSwitch.CheckedChange -= ShowWifiButtonSwitch_CheckedChange;
        showRecentAppsSwitch.CheckedChange -= ShowRecentAppsSwitch_CheckedChange;
        showVolumeButtonSwitch.CheckedChange -= ShowVolumeButtonSwitch_CheckedChange;
        showBatteryButtonSwitch.CheckedChange -= ShowBatteryButtonSwitch_CheckedChange;
        showDateTimeButtonSwitch.CheckedChange -= ShowDateTimeButtonSwitch_CheckedChange;
        collapseSystemTraySwitch.CheckedChange -= CollapseSystemTraySwitch_CheckedChange;
        alignAppTrayToCenterSwitch.CheckedChange -= AlignAppTrayToCenterSwitch_CheckedChange;
        resizeTaskBarButton.Click -= ResizeTaskBarButton_Click;
        taskbarPositionSpinner.ItemSelected -= Spinner_ItemSelected;
        taskbarPositionSpinner?.DisposeAndRemoveChildren(true);
        hideTaskbarSwitch?.Dispose();
        showCellSignalButtonSwitch?.Dispose();
        showBluetoothButtonSwitch?.Dispose();
        showWifiButtonSwitch?.Dispose();
        showVolumeButtonSwitch?.Dispose();
        showBatteryButtonSwitch?.Dispose();
        showContactsButtonSwitch?.Dispose();
        leaveSpaceForRoundedCornersSwitch?.Dispose();
        collapseSystemTraySwitch?.Dispose();
        showDateTimeButtonSwitch?.Dispose();
        showCortanaButtonSwitch?.Dispose();
        showRecentAppsSwitch?.Dispose();
        resizeTaskBarButton?.Dispose();
        alignAppTrayToCenterSwitch?.Dispose();
        transparencyBar?.Dispose();
        Android.Util.Log.Debug(TAG, "Disposed");
      }
      // Runs whether or not disposing is true, so the base class always releases its own
      // resources.
      base.Dispose(disposing);
    }

    void SeekBar.IOnSeekBarChangeListener.OnProgressChanged(SeekBar seekBar, int progress, bool fromUser)
    {
      // Turns the step index into a percentage: progress 4 gives 20 percent.
      int transparencyPercentage = progress * TASKBAR_TRANSPARENCY_PERCENTAGE_STEP;

      // This runs for programmatic progress changes too, because fromUser is not checked.
      LauncherSettings.SetTaskbarTransparency(transparencyPercentage);
      // The label reads the value back from LauncherSettings instead of the local variable, so it
      // shows whatever value the settings object actually holds.
      SetTransparency(LauncherSettings.TaskbarTransparencyPercentage);
    }

    /// <summary>
    /// This is required by the listener interface. Only progress changes are acted on, so touch
    /// start and stop need no handling.
    /// </summary>
    void SeekBar.IOnSeekBarChangeListener.OnStartTrackingTouch(SeekBar seekBar)
    {
    }

    void SeekBar.IOnSeekBarChangeListener.OnStopTrackingTouch(SeekBar seekBar)
    {
    }
  }
}
