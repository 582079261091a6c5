/*
 * Builds the gesture settings page: DrawViews inflates the layout into this vertical view, and
 * InitializeView then looks up each control, loads its value from the launcher settings and
 * subscribes handlers that write changes back. Each of the four swipe spinners stores a
 * GestureMotion value in its Tag, so one shared ItemSelected handler can tell which motion a
 * chosen action belongs to. Turning the enable switch on or off also shows or hides the details
 * section. InitializeView relies on the layout that DrawViews inflates, and Dispose detaches every
 * handler before disposing the controls.
 */
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using AndroidX.ViewPager2.Widget;
using AndroidX.ViewPager.Widget;
using Com.TalmeRex.Launcher.WinX.Api;
using Com.TalmeRex.Launcher.WinX.Utility;
using Com.TalmeRex.Launcher.WinX.Views.Controls;
using System;

namespace Com.TalmeRex.Launcher.WinX.Views
{
    public class PersonalizeGesturesSettings : PersonalizeSettingsBase
    {
        #region TAG

        static readonly string TAG = "TalmeRexWinX_" + nameof(PersonalizeGesturesSettings);

        #endregion TAG

        #region Globals
        IconizedSwitch? enableGesturesSwitch;
        IconizedSwitch? lockDeviceOnDoubleTapSwitch;
        LinearLayout? gesturesDetails;
        /// <summary>
        /// The four spinners share GestureSpinner_ItemSelected and are told apart only by their Tag
        /// values.
        /// </summary>
        private Spinner? rightSwipeUpGestureSpinner;
        private Spinner? leftSwipeUpGestureSpinner;
        private Spinner? leftSwipeDownGestureSpinner;
        private Spinner? rightSwipeDownGestureSpinner;
        Controls.DemoAppControl? dragAndDropSupportVideo;

        #endregion

        #region Constructors

        public PersonalizeGesturesSettings(Context context) : base(context) { }

        public PersonalizeGesturesSettings(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public PersonalizeGesturesSettings(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

        protected PersonalizeGesturesSettings(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        #endregion

        protected override void DrawViews(Context context)
        {
            base.DrawViews(context);
            // Passing this as the root attaches the layout's children directly to this view, which
            // is why the later FindViewById calls on this view can find them.
            LayoutInflater.From(context).Inflate(Resource.Layout.personalize_gestures, this);
            LayoutParameters = new LayoutParams(LayoutParams.MatchParent, LayoutParams.MatchParent);
            Orientation = Orientation.Vertical;
        }

        protected override void InitializeView()
        {
            Log.Info(TAG, "Inside InitializeView");
            dragAndDropSupportVideo = FindViewById<Controls.DemoAppControl>(Resource.Id.dragAndDropSupportVideo);
            // A fixed index is used, so the welcome-video list must hold at least five entries or
            // this throws.
            dragAndDropSupportVideo.Initialize(MainActivity.AppService.WelcomeVideoApps[4], true);
            gesturesDetails = FindViewById<LinearLayout>(Resource.Id.gesturesDetails);
            // The details section starts in the state matching the stored setting, so it agrees
            // with the switch value set just below.
            gesturesDetails.Visibility = MainActivity.LauncherSettings.EnableGestures ? ViewStates.Visible : ViewStates.Gone;

            enableGesturesSwitch = FindViewById<IconizedSwitch>(Resource.Id.enableGesturesSwitch);
            // Checked is set before the handler is subscribed, so loading the stored value does
            // not fire CheckedChange and write the setting straight back.
            enableGesturesSwitch.Checked = LauncherSettings.EnableGestures;
            enableGesturesSwitch.CheckedChange += EnableGesturesSwitch_CheckedChange;

            lockDeviceOnDoubleTapSwitch = FindViewById<IconizedSwitch>(Resource.Id.lockDeviceOnDoubleTapSwitch);
            lockDeviceOnDoubleTapSwitch.Checked = LauncherSettings.LockDeviceOnDoubleTap;
            lockDeviceOnDoubleTapSwitch.CheckedChange += LockDeviceOnDoubleTapSwitch_CheckedChange;

            leftSwipeUpGestureSpinner = FindViewById<Spinner>(Resource.Id.leftSwipeUpGestureSpinner)!;
            // The Tag must be set before InitializeSpinner, which reads it to pick the stored
            // selection.
            leftSwipeUpGestureSpinner.Tag = (int)Utility.GestureMotion.SwipeUpFromLeft;
            InitializeSpinner(leftSwipeUpGestureSpinner);

            rightSwipeUpGestureSpinner = FindViewById<Spinner>(Resource.Id.rightSwipeUpGestureSpinner)!;
            rightSwipeUpGestureSpinner.Tag = (int)Utility.GestureMotion.SwipeUpFromRight;
            InitializeSpinner(rightSwipeUpGestureSpinner);

            leftSwipeDownGestureSpinner = FindViewById<Spinner>(Resource.Id.leftSwipeDownGestureSpinner)!;
            leftSwipeDownGestureSpinner.Tag = (int)Utility.GestureMotion.SwipeDownFromLeft;
            InitializeSpinner(leftSwipeDownGestureSpinner);

            rightSwipeDownGestureSpinner = FindViewById<Spinner>(Resource.Id.rightSwipeDownGestureSpinner)!;
            rightSwipeDownGestureSpinner.Tag = (int)Utility.GestureMotion.SwipeDownFromRight;
            InitializeSpinner(rightSwipeDownGestureSpinner);
        }

        /// <summary>
        /// Attaches the shared handler, fills the spinner from gesturePicker_array and selects the
        /// action stored for the motion in its Tag. The handler is attached before SetSelection, so
        /// it can be reported the initial selection; it then writes back the same stored value.
        /// </summary>
        private void InitializeSpinner(Spinner spinner)
        {
            spinner.SetBackgroundColor(Utility.ThemeUtilities.PressedButtonColor);
            spinner.ItemSelected += GestureSpinner_ItemSelected;
            var adapter = ArrayAdapter.CreateFromResource(MainActivity, Resource.Array.gesturePicker_array, Android.Resource.Layout.SimpleSpinnerItem);
            adapter!.SetDropDownViewResource(Resource.Layout.spinnerText);
            spinner.Adapter = adapter;

            var selector = (int)spinner.Tag!;
            // The spinner position equals the numeric GestureAction value. For example, if
            // SelectedGestures at index SwipeUpFromLeft holds the action with value 2, the third
            // entry is selected, so the array order must follow the enum order.
            spinner.SetSelection((int)MainActivity.LauncherSettings.SelectedGestures[selector]);
        }

        private void GestureSpinner_ItemSelected(object? sender, AdapterView.ItemSelectedEventArgs e)
        {
            // The Tag converts back to a GestureMotion, and the position becomes a GestureAction
            // by the same numeric rule: choosing position 3 stores the action with value 3 for
            // that motion.
            var gestureSelector = (Utility.GestureMotion)(int)((Spinner)sender!).Tag!;
            MainActivity.LauncherSettings.UpdateSelectedGestures(gestureSelector,(Utility.GestureAction)e.Position);
        }

        private void LockDeviceOnDoubleTapSwitch_CheckedChange(object? sender, CompoundButton.CheckedChangeEventArgs e)
        {
            // Reads the switch's Checked property, which holds the same value as e.IsChecked at
            // this point.
            LauncherSettings.UpdateLockDeviceOnDoubleTapSetting(lockDeviceOnDoubleTapSwitch!.Checked);
        }

        private void EnableGesturesSwitch_CheckedChange(object? sender, CompoundButton.CheckedChangeEventArgs e)
        {
            LauncherSettings.UpdateEnableGesturesSetting(enableGesturesSwitch!.Checked);
            // Visibility follows the value read back from the settings after the update, not the
            // switch state itself.
            gesturesDetails!.Visibility = MainActivity.LauncherSettings.EnableGestures ? ViewStates.Visible : ViewStates.Gone;
        }

        #region Life Cycle Methods

        /// <summary>
        /// Calling Dispose() runs the Dispose(bool) override below with disposing set to true.
        /// </summary>
        public override void OnViewClosed()
        {
            base.Dispose();
        }

        protected override void Dispose(bool disposing)
        {
            // Event handlers are detached before any control is disposed, so no callback can reach
            // a disposed control.
            if (disposing)
            {
                Log.Debug(TAG, "Disposing");
                enableGesturesSwitch!.CheckedChange -= EnableGesturesSwitch_CheckedChange;
                lockDeviceOnDoubleTapSwitch!.CheckedChange -= LockDeviceOnDoubleTapSwitch_CheckedChange;

                leftSwipeUpGestureSpinner!.ItemSelected -= GestureSpinner_ItemSelected;
                rightSwipeUpGestureSpinner!.ItemSelected -= GestureSpinner_ItemSelected;
                leftSwipeDownGestureSpinner!.ItemSelected -= GestureSpinner_ItemSelected;
                rightSwipeDownGestureSpinner!.ItemSelected -= GestureSpinner_ItemSelected;

                enableGesturesSwitch?.Dispose();
                lockDeviceOnDoubleTapSwitch?.Dispose();
                dragAndDropSupportVideo?.Dispose();

                leftSwipeUpGestureSpinner?.DisposeAndRemoveChildren();
                rightSwipeUpGestureSpinner?.DisposeAndRemoveChildren();
                leftSwipeDownGestureSpinner?.DisposeAndRemoveChildren();
                rightSwipeDownGestureSpinner?.DisposeAndRemoveChildren();

                // These lookups use the null-forgiving operator, so each control must exist in the
                // inflated layout, or a NullReferenceException is thrown here.
                FindViewById<Controls.KeyboardSettingControl>(Resource.Id.homePageTransparentApperanceColorKeyboard)!.Dispose();
                FindViewById<Controls.KeyboardSettingControl>(2131362286)!.Dispose();
                FindViewById<Controls.KeyboardSettingControl>(2131362287)!.Dispose();
                FindViewById<Controls.KeyboardSettingControl>(2131362288)!.Dispose();
                Log.Debug(TAG, "Disposed");
            }
            // The base class is disposed whether or not managed cleanup ran.
            base.Dispose(disposing);
        }

        #endregion
    }
}
