/*
 * Runs a start view resize dialog in which every arrow button repeats while held. Initialize finds
 * the inflated buttons and attaches touch handlers, and OnTouch records the held button id and
 * calls OnButtonClicked once. It then posts a WeakHandler tick, and RecurringCallback repeats the
 * step every 100 ms until the button is released. The base class changes only the taskbar
 * thickness in launcher settings; subclasses override OnButtonClicked and
 * ResetToDefaultButton_Click for the other ids. Closing raises DialogClosed, then disposes, which
 * unhooks every handler and disposes the buttons.
 */
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Com.TalmeRex.Launcher.WinX.Data.Settings;
using Com.TalmeRex.Launcher.WinX.Utility;
using System;

namespace Com.TalmeRex.Launcher.WinX.Views.Controls
{
	/// <summary>
	/// Shared start view resize dialog. The base class handles the taskbar thickness; subclasses
	/// override OnButtonClicked for the other button ids and call the base for taskbar ids.
	/// </summary>
	public abstract class StartViewResizeControlBase : LinearLayout, IDialogInnerControl
    {
        protected MainActivity MainActivity { get { return MainActivity.MainActivityInstance; } }
        private static readonly string TAG = "TalmeRexWinX_" + typeof(StartViewResizeControlBase).Name;

        public StartViewResizeControlBase(Context context) : base(context)
        {
            DrawViews(context);
        }

        public StartViewResizeControlBase(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            DrawViews(context);
        }

        public StartViewResizeControlBase(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            DrawViews(context);
        }

        /// <summary>
        /// This constructor does not call DrawViews, so no layout is inflated through it.
        /// </summary>
        protected StartViewResizeControlBase(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        RoundedIcon closeDialogButton;
        /// <summary>
        /// Created only in Initialize; Dispose nulls it, and RecurringCallback treats null as the
        /// stop signal.
        /// </summary>
        Com.TalmeRex.Launcher.WinX.Utility.WeakHandler handler;
        RoundedIcon upButton;
        RoundedIcon downButton;
        RoundedIcon taskBarUpButton;
        RoundedIcon taskbarDownButton;
        RoundedIcon leftButton;
        RoundedIcon rightButton;
        TextView resetToDefaultButton;

        RoundedIcon tileLeftButton;
        RoundedIcon tileRightButton;

        void DrawViews(Context context)
        {
            // Inflating into this makes the layout's views children of this control, which is what
            // lets FindViewById in Initialize find the buttons.
            LayoutInflater inflater = (LayoutInflater)context.GetSystemService(Context.LayoutInflaterService);
            inflater.Inflate(Resource.Layout.control_resize_startview, this);
        }


        const int NoButton = -1;
        const int CloseButtonId = 0;
        /// <summary>
        /// Ids marked protected are the ones subclasses handle. The taskbar ids stay private
        /// because this class handles them itself.
        /// </summary>
        protected const int UpButtonId = 1;
        protected const int DownButtonId = 2;
        const int TaskBarUpButtonId = 3;
        const int TaskBarDownButtonId = 4;
        protected const int LeftButtonId = 5;
        protected const int RightButtonId = 6;
        protected const int TileLeftButtonId = 7;
        protected const int TileRightButtonId = 8;
        /// <summary>
        /// Delay between repeat steps: holding a button for half a second gives about five steps
        /// after the first one on Down.
        /// </summary>
        const int RecurringCallBackTimerInMS = 100;
        /// <summary>
        /// Holds 0 until the first touch, not NoButton; no tick is posted before a Down sets it, so
        /// that starting value is never acted on.
        /// </summary>
        int CurrentButtonPressed { get; set; }

        /// <summary>
        /// Every button here always repeats while held; there is no click-only mode, unlike
        /// ResizeControl.
        /// </summary>
        public void Initialize()
        {
            Log.Info(TAG, "Inside Initialize");

            closeDialogButton = FindViewById<RoundedIcon>(Resource.Id.buttonRoundedIconClose);
            closeDialogButton.ConfigureAsyncButtonHandlers(OnCloseButtonClicked);
            // In right-to-left layouts the chevrons swap, and the same pair of icons is reused for
            // the tile buttons.
            int iconLeft = MainActivity.DeviceConstants.IsRtl ? Resource.String.icon_font_chevron_right : Resource.String.icon_font_chevron_left;
            int iconRight = MainActivity.DeviceConstants.IsRtl ? Resource.String.icon_font_chevron_left : Resource.String.icon_font_chevron_right;
            leftButton = FindViewById<RoundedIcon>(Resource.Id.buttonRoundedIconLeft);
            leftButton.ButtonIcon = this.MainActivity.GetString(iconLeft);

            rightButton = FindViewById<RoundedIcon>(Resource.Id.buttonRoundedIconRight);
            rightButton.ButtonIcon = this.MainActivity.GetString(iconRight);

            upButton = FindViewById<RoundedIcon>(Resource.Id.buttonRoundedIconUp);
            downButton = FindViewById<RoundedIcon>(Resource.Id.buttonRoundedIconDown);
            taskBarUpButton = FindViewById<RoundedIcon>(Resource.Id.buttonRoundedIconTaskBarUp);
            taskbarDownButton = FindViewById<RoundedIcon>(Resource.Id.buttonRoundedIconTaskBarDown);

            tileLeftButton = FindViewById<RoundedIcon>(Resource.Id.buttonRoundedIconTileLeft);
            tileLeftButton.ButtonIcon = this.MainActivity.GetString(iconLeft);

            tileRightButton = FindViewById<RoundedIcon>(Resource.Id.buttonRoundedIconTileRight);
            tileRightButton.ButtonIcon = this.MainActivity.GetString(iconRight);


            // Every arrow, taskbar and tile button is driven by raw touch events rather than
            // clicks, so each can be held.
            tileRightButton.Touch += TileRightButton_Touch;
            tileLeftButton.Touch += TileLeftButton_Touch;

            taskbarDownButton.Touch += TaskbarDownButton_Touch;
            taskBarUpButton.Touch += TaskBarUpButton_Touch;
            leftButton.Touch += LeftButton_Touch;
            rightButton.Touch += RightButton_Touch;
            upButton.Touch += UpButton_Touch;
            downButton.Touch += DownButton_Touch;

            // The reset button is the only one wired as a plain click, so it fires once per tap
            // and never repeats.
            resetToDefaultButton = FindViewById<TextView>(Resource.Id.controlResizeResetToDefault);
            resetToDefaultButton.Click += ResetToDefaultButton_Click;

            // Each PostDelayed schedules a single call of this callback, and RecurringCallback
            // posts the next one itself.
            Action callback = () =>
            {
                RecurringCallback();
            };
            handler = new WeakHandler(callback);
        }

        private void TileRightButton_Touch(object sender, View.TouchEventArgs e)
        {
            OnTouch(TileRightButtonId, e);
        }

        private void TileLeftButton_Touch(object sender, View.TouchEventArgs e)
        {
            OnTouch(TileLeftButtonId, e);
        }

        private void TaskbarDownButton_Touch(object sender, View.TouchEventArgs e)
        {
            OnTouch(TaskBarDownButtonId, e);
        }

        private void TaskBarUpButton_Touch(object sender, View.TouchEventArgs e)
        {
            OnTouch(TaskBarUpButtonId, e);
        }

        private void DownButton_Touch(object sender, View.TouchEventArgs e)
        {
            OnTouch(DownButtonId, e);
        }

        private void UpButton_Touch(object sender, View.TouchEventArgs e)
        {
            OnTouch(UpButtonId, e);
        }

        private void RightButton_Touch(object sender, View.TouchEventArgs e)
        {
            OnTouch(RightButtonId, e);
        }

        private void LeftButton_Touch(object sender, View.TouchEventArgs e)
        {
            OnTouch(LeftButtonId, e);
        }
        /// <summary>
        /// The press effect is awaited first, so the dialog closes only after the effect finishes.
        /// </summary>
        private async void OnCloseButtonClicked(object sender, EventArgs e)
        {
            await BaseUtilities.ShowPressEffectAsync((View)sender);
            OnDialogDismiss();
        }
        /// <summary>
        /// Protected so subclasses can route extra buttons through the same press-and-hold logic.
        /// Down takes one step and starts the repeat after it; Up or Cancel stops it.
        /// </summary>
        protected void OnTouch(int buttonId, View.TouchEventArgs e)
        {
            if (e.Event.Action == MotionEventActions.Down)
            {
                CurrentButtonPressed = buttonId;
                OnButtonClicked(this.MainActivity, buttonId);
                handler.PostDelayed(RecurringCallBackTimerInMS);
            }
            else if (e.Event.Action == MotionEventActions.Up || e.Event.Action == MotionEventActions.Cancel)
            {
                // Any other action, such as Move, leaves the held id unchanged, so sliding a
                // finger keeps the repeat going.
                CurrentButtonPressed = NoButton;
            }
        }

        /// <summary>
        /// Schedules the next tick only while a button is held. The isDisposed and null checks stop
        /// ticks that arrive after teardown.
        /// </summary>
        void RecurringCallback()
        {
            if (isDisposed || handler == null)
            {
                return;
            }
            // After Up or Cancel, the tick already queued still arrives and passes NoButton (-1),
            // so overrides must also treat unknown ids as no-ops.
            OnButtonClicked(this.MainActivity, CurrentButtonPressed);
            if (CurrentButtonPressed != NoButton)
            {
                handler.PostDelayed(RecurringCallBackTimerInMS);
            }
        }

        /// <summary>
        /// The base class resets only the taskbar thickness; overrides add the start view and tile
        /// defaults.
        /// </summary>
        protected virtual void ResetToDefaultButton_Click(object sender, EventArgs e)
        {
            // Thickness goes back to the device button size.
            this.MainActivity.LauncherSettings.SetTaskBarThickness(this.MainActivity.DeviceConstants.ButtonSize);
        }

        protected virtual void OnButtonClicked(MainActivity mainActivity, int buttonId)
        {
            // Settings come from the MainActivity property, not from the mainActivity argument.
            var settings = this.MainActivity.LauncherSettings;
            switch (buttonId)
            {
                // Any id not matched here, including NoButton and the ids that subclasses handle,
                // falls through with no effect.
                case TaskBarUpButtonId:
                    // Thickness grows by ResizeStep and is clamped to TaskBarMaxSize. For example,
                    // with a step of 4, a thickness of 46 and a maximum of 48, the result is 48.
                    settings.SetTaskBarThickness(Math.Min(settings.TaskbarThickness + this.MainActivity.DeviceConstants.ResizeStep, this.MainActivity.DeviceConstants.TaskBarMaxSize));
                    break;
                case TaskBarDownButtonId:
                    // Thickness shrinks by ResizeStep and is clamped at TaskBarMinSize from below.
                    settings.SetTaskBarThickness(Math.Max(settings.TaskbarThickness - this.MainActivity.DeviceConstants.ResizeStep, this.MainActivity.DeviceConstants.TaskBarMinSize));
                    break;
            }
        }

        /// <summary>
        /// Raised by OnDialogDismiss, including when the close button is pressed.
        /// </summary>
        public event EventHandler DialogClosed;
        /// <summary>
        /// DialogClosed is raised before Dispose so listeners can still read this control.
        /// Exceptions are swallowed.
        /// </summary>
        public void OnDialogDismiss()
        {
            try
            {
                DialogClosed?.Invoke(this, EventArgs.Empty);
                // Dispose() reaches the Dispose(bool) override below with disposing set to true.
                Dispose();
            }
            catch { }
        }

        /// <summary>
        /// Set once at the end of Dispose(bool), then checked by both Dispose and
        /// RecurringCallback.
        /// </summary>
        bool isDisposed;
        protected override void Dispose(bool disposing)
        {
            if (isDisposed)
            {
                return;
            }
            if (disposing)
            {
                Log.Debug(TAG, "Disposing");

                // The handler is disposed and nulled before anything else, so a tick already
                // queued returns early instead of touching disposed buttons.
                handler?.Dispose();
                handler = null;
                // Handlers are detached before the views are disposed, and each one mirrors a
                // subscription made in Initialize.
                leftButton.Touch -= LeftButton_Touch;
                rightButton.Touch -= RightButton_Touch;
                upButton.Touch -= UpButton_Touch;
                downButton.Touch -= DownButton_Touch;
                resetToDefaultButton.Click -= ResetToDefaultButton_Click;

                tileRightButton.Touch -= TileRightButton_Touch;
                tileLeftButton.Touch -= TileLeftButton_Touch;

                taskbarDownButton.Touch -= TaskbarDownButton_Touch;

                taskBarUpButton.Touch -= TaskBarUpButton_Touch;
                // Pairs with ConfigureAsyncButtonHandlers in Initialize.
                closeDialogButton.RemoveButtonHandlers(OnCloseButtonClicked);

                leftButton?.Dispose();
                rightButton?.Dispose();
                upButton?.Dispose();
                downButton?.Dispose();
                closeDialogButton?.Dispose();
                // Unlike ResizeControl, the reset button and the taskbar and tile buttons are also
                // disposed here.
                resetToDefaultButton?.Dispose();
                tileLeftButton?.Dispose();
                tileRightButton?.Dispose();
                taskbarDownButton?.Dispose();
                taskBarUpButton?.Dispose();

                Log.Debug(TAG, "Disposed");
            }
            // Set whether or not disposing is true, so any later call returns at once.
            isDisposed = true;
            base.Dispose(disposing);
        }
    }
}
