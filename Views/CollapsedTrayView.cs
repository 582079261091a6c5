/*
 * Runs the taskbar's collapsed status tray. Initialize finds the battery, bluetooth, contacts,
 * cell signal, volume and wifi buttons and sends their clicks to WindowsTaskBarLayout handlers. It
 * also subscribes to taskbar transparency changes and hides bluetooth and cell signal when the
 * device lacks those features. OneTimePopulationWorkAsync sizes the tray and its text to the
 * configured taskbar thickness. RecurringPopulationWorkAsync refreshes the wifi, cell, battery and
 * volume icons on a 5000 ms interval. Dispose undoes each handler and subscription that Initialize
 * made, so the two lists must change together.
 */
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Com.TalmeRex.Launcher.WinX.Utility;
using Com.TalmeRex.Launcher.WinX.Views.Controls;
using System;
using System.Threading.Tasks;

namespace Com.TalmeRex.Launcher.WinX.Views
{
    public class CollapsedTrayView : DynamicViewLayoutBase
    {
        /// <summary>
        /// Log tag made of a shared prefix and the class name.
        /// </summary>
        private static readonly string TAG = "TalmeRexWinX_" + typeof(CollapsedTrayView).Name;

        /// <summary>
        /// Button references kept from Initialize so Dispose can remove the same handlers and
        /// release the views.
        /// </summary>
        private CustomFontTextView cellSignalButton;
        private CustomFontTextView volumeButton;
        private CustomFontTextView wifiButton;
        private CustomFontTextView contactsButton;
        private CustomFontTextView bluetoothButton;
        /// <summary>
        /// The battery button is a LinearLayout, not a text view, because the battery refresh and
        /// resize helpers work on the layout that holds its text.
        /// </summary>
        private LinearLayout batteryButton;

        #region Constructor
        public CollapsedTrayView(Context context) : base(context)
        {
        }

        public CollapsedTrayView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public CollapsedTrayView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        protected CollapsedTrayView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }
        #endregion

        protected override void Initialize()
        {
            Log.Info(TAG, "Inside Initialize");

            // The base setup runs before any view lookup or subscription below.
            base.Initialize();

            // The settings object holds a reference to this view through this handler until
            // Dispose removes it.
            MainActivityBase.LauncherSettings.TaskbarTransparencyChanged += this.WinXSettingsChanged;

            batteryButton = FindViewById<LinearLayout>(Resource.Id.batteryButton);
            // Buttons that share OnButtonClickAsync differ only by this Tag, which holds a view
            // id; bluetooth gets no Tag and has its own handler.
            batteryButton.Tag = Resource.Id.batteryView;
            BaseUtilities.ConfigureAsyncButtonHandlers(batteryButton, WindowsTaskBarLayout.OnButtonClickAsync);
            bluetoothButton = FindViewById<CustomFontTextView>(Resource.Id.bluetoothButton);
            BaseUtilities.ConfigureAsyncButtonHandlers(bluetoothButton, WindowsTaskBarLayout.OnBluetoothButtonClick);
            contactsButton = FindViewById<CustomFontTextView>(Resource.Id.contactsButton);
            contactsButton.Tag = Resource.Id.contactsView;
            BaseUtilities.ConfigureAsyncButtonHandlers(contactsButton, WindowsTaskBarLayout.OnButtonClickAsync);
            cellSignalButton = FindViewById<CustomFontTextView>(Resource.Id.cellSignalButton);
            cellSignalButton.Tag = Resource.Id.cellSignalView;
            BaseUtilities.ConfigureAsyncButtonHandlers(cellSignalButton, WindowsTaskBarLayout.OnButtonClickAsync);
            volumeButton = FindViewById<CustomFontTextView>(Resource.Id.volumeButton);
            volumeButton.Tag = Resource.Id.volumeView;
            BaseUtilities.ConfigureAsyncButtonHandlers(volumeButton, WindowsTaskBarLayout.OnButtonClickAsync);
            wifiButton = FindViewById<CustomFontTextView>(Resource.Id.wifiButton);
            wifiButton.Tag = Resource.Id.wifiView;
            BaseUtilities.ConfigureAsyncButtonHandlers(wifiButton, WindowsTaskBarLayout.OnButtonClickAsync);

            // Gone takes a button out of the layout entirely, so no empty gap is left when the
            // device lacks the feature.
            bluetoothButton.Visibility = MainActivityBase.PermissionsManager.IsBluetoothFeatureAvailable() ? ViewStates.Visible : ViewStates.Gone;
            cellSignalButton.Visibility = MainActivityBase.PermissionsManager.IsTelephonyFeatureAvailable() ? ViewStates.Visible : ViewStates.Gone;
        }

        /// <summary>
        /// Interval for the base class's recurring work.
        /// </summary>
        protected override int RecurringIntervalInMilliSeconds => 5000;

        protected override async Task OneTimePopulationWorkAsync()
        {
            Log.Info(TAG, "Inside OneTimePopulationWorkAsync");

            // Task.Delay(0) returns an already completed task, so ResizeButtons runs at once on
            // the same thread.
            await Task.Delay(0);
            ResizeButtons();
        }
        
        /// <summary>
        /// Returns false without touching any button once the view is disposed, and true after a
        /// full refresh.
        /// </summary>
        protected override async Task<bool> RecurringPopulationWorkAsync()
        {
            if (IsDisposed)
            {
                return false;
            }

            await Task.Delay(0);
            WindowsTaskBarLayout.RefreshWifiButtonStatusIcon(wifiButton, MainActivityBase);
            WindowsTaskBarLayout.RefreshCellButtonStatusIcon(cellSignalButton, MainActivityBase);
            // The battery refresh takes the whole tray rather than one button.
            WindowsTaskBarLayout.RefreshBatteryButtonIcon(this, MainActivityBase);
            WindowsTaskBarLayout.RefreshVolumeButtonIcon(volumeButton, MainActivityBase);
            return true;
        }

        /// <summary>
        /// Scales text by the ratio of taskbar thickness to the device's base button size. For
        /// example, a thickness of 96 with ButtonSize 48 gives a factor of 2, so a SmallTextSize of
        /// 12 becomes 24.
        /// </summary>
        private void ResizeButtons()
        {
            ViewGroup.LayoutParams layoutParmeters = LayoutParameters;
            var taskbarThickness = MainActivityBase.LauncherSettings.TaskbarThickness;
            layoutParmeters.Height = taskbarThickness;
            // Assigning LayoutParameters back makes the view lay out again with the new height;
            // changing the object alone does not.
            LayoutParameters = layoutParmeters;

            LinearLayout supplimentaryFeaturesLayout = FindViewById<LinearLayout>(Resource.Id.supplementaryFeaturesLayout);
            float scaleFactor = (float)taskbarThickness / MainActivityBase.DeviceConstants.ButtonSize;
            float smallTextSize = scaleFactor * MainActivityBase.DeviceConstants.SmallTextSize;
            float largeTextSize = scaleFactor * MainActivityBase.DeviceConstants.LargeTextSize;

            // The supplementary layout keeps its text view widths, while the battery layout also
            // has its widths updated.
            WindowsTaskBarLayout.ResizeTextViewInsideLinearLayout(supplimentaryFeaturesLayout, taskbarThickness, largeTextSize, smallTextSize, updateTextViewWidth: false);
            WindowsTaskBarLayout.ResizeTextViewInsideLinearLayout(FindViewById<LinearLayout>(Resource.Id.batteryButton), taskbarThickness, largeTextSize, smallTextSize, updateTextViewWidth: true);
        }

        protected override Android.Graphics.Color GetThemeColorWithTransparency()
        {
            return ThemeUtilities.TaskbarColorWithTransparency;
        }

        /// <summary>
        /// The IsDisposed guard turns a second call into a no-op. Handlers are removed before the
        /// buttons are disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (IsDisposed)
            {
                return;
            }

            if (disposing)
            {
                Log.Debug(TAG, "Disposing");

                // The null checks let Dispose finish even if the activity or its settings are
                // already gone.
                if (MainActivityBase != null && MainActivityBase.LauncherSettings != null)
                {
                    MainActivityBase.LauncherSettings.TaskbarTransparencyChanged -= this.WinXSettingsChanged;
                }

                BaseUtilities.RemoveButtonHandlers(batteryButton, WindowsTaskBarLayout.OnButtonClickAsync);
                BaseUtilities.RemoveButtonHandlers(bluetoothButton, WindowsTaskBarLayout.OnBluetoothButtonClick);
                BaseUtilities.RemoveButtonHandlers(contactsButton, WindowsTaskBarLayout.OnButtonClickAsync);
                BaseUtilities.RemoveButtonHandlers(cellSignalButton, WindowsTaskBarLayout.OnButtonClickAsync);
                BaseUtilities.RemoveButtonHandlers(volumeButton, WindowsTaskBarLayout.OnButtonClickAsync);
                BaseUtilities.RemoveButtonHandlers(wifiButton, WindowsTaskBarLayout.OnButtonClickAsync);

                volumeButton?.Dispose();
                bluetoothButton?.Dispose();
                contactsButton?.Dispose();
                cellSignalButton?.Dispose();
                wifiButton?.Dispose();
                // The battery text views have no fields, so they are found by id here to be
                // released.
                FindViewById<CustomFontTextView>(Resource.Id.batteryFontText)?.Dispose();
                FindViewById<CustomFontTextView>(Resource.Id.batteryPercentageText)?.Dispose();

                Log.Debug(TAG, "Disposed");
            }

            // The base dispose runs for both the disposing and finalizer paths, but only on the
            // first call.
            base.Dispose(disposing);
        }
    }
}
