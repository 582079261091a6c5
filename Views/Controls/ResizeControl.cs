/*
 * Dialog content with arrow, close and reset buttons that drives an IResizableControl. Initialize
 * stores the target, tells it the dialog opened, mirrors the left and right chevrons for
 * right-to-left layouts and chooses one of two input modes: plain clicks giving one step each, or
 * smooth resizing where holding a button repeats the step every 100 ms through a WeakHandler. All
 * arrow input ends in OnButtonClicked, which maps a button id to the matching arrow call on the
 * target. Closing goes through OnDialogDismiss, which notifies the target, drops it and disposes
 * this control.
 */
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Com.TalmeRex.Launcher.WinX.Utility;
using System;

namespace Com.TalmeRex.Launcher.WinX.Views.Controls
{
	public class ResizeControl : LinearLayout, IDialogInnerControl
    {
        private MainActivity MainActivity { get { return MainActivity.MainActivityInstance; } }
        private static readonly string TAG = "TalmeRexWinX_" + typeof(ResizeControl).Name;

        /// <summary>
        /// The control being resized; set in Initialize and nulled on dismiss.
        /// </summary>
        IResizableControl resizableControl;
        public ResizeControl(Context context) : base(context)
        {
            DrawViews(context);
        }

        public ResizeControl(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            DrawViews(context);
        }

        public ResizeControl(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            DrawViews(context);
        }

        protected ResizeControl(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        private void DrawViews(Context context)
        {
            LayoutInflater inflater = (LayoutInflater)MainActivity.MainActivityInstance.GetSystemService(Context.LayoutInflaterService);
            inflater.Inflate(Resource.Layout.control_resize, this);
        }


        /// <summary>
        /// Ids used only inside this control; NoButton means nothing is held and matches no case in
        /// OnButtonClicked.
        /// </summary>
        private const int NoButton = -1;
        private const int UpButtonId = 1;
        private const int DownButtonId = 2;
        private const int LeftButtonId = 3;
        private const int RightButtonId = 4;
        /// <summary>
        /// Delay between repeated steps while a button is held: holding for one second gives the
        /// immediate step plus roughly ten more.
        /// </summary>
        private const int RecurringCallBackTimerInMS = 100;
        /// <summary>
        /// Written by touch events and read by each repeat tick; it is the only link between the
        /// two.
        /// </summary>
        private int CurrentButtonPressed { get; set; }

        /// <summary>
        /// Created only in smooth mode; each PostDelayed schedules one call of the callback, so
        /// repetition comes from the callback posting again.
        /// </summary>
        WeakHandler handler;
        RoundedIcon leftButton;
        RoundedIcon rightButton;
        RoundedIcon upButton;
        RoundedIcon downButton;

        RoundedIcon closeDialogButton;
        View resetToDefaultButton;

        public void Initialize(IResizableControl resizableControl)
        {
            Log.Info(TAG, "Inside Initialize");
            this.resizableControl = resizableControl;
            // Called before any views are looked up, so the target is told the dialog is open
            // before any arrow input.
            resizableControl.OnDialogLaunch();

            closeDialogButton = FindViewById<RoundedIcon>(Resource.Id.buttonRoundedIconClose);
            closeDialogButton.ConfigureAsyncButtonHandlers(OnCloseButtonClicked);

            leftButton = FindViewById<RoundedIcon>(Resource.Id.buttonRoundedIconLeft);
            // In right-to-left layouts the left button shows a right chevron and the right button
            // a left one, while they still call OnPressLeftArrow and OnPressRightArrow; only the
            // glyphs swap.
            int leftIconResource = MainActivity.DeviceConstants.IsRtl ? Resource.String.icon_font_chevron_right : Resource.String.icon_font_chevron_left;
            leftButton.ButtonIcon = this.MainActivity.GetString(leftIconResource);

            rightButton = FindViewById<RoundedIcon>(Resource.Id.buttonRoundedIconRight);
            int rightIconResource = MainActivity.DeviceConstants.IsRtl ? Resource.String.icon_font_chevron_left : Resource.String.icon_font_chevron_right;
            rightButton.ButtonIcon = this.MainActivity.GetString(rightIconResource);

            upButton = FindViewById<RoundedIcon>(Resource.Id.buttonRoundedIconUp);
            downButton = FindViewById<RoundedIcon>(Resource.Id.buttonRoundedIconDown);

            // Up and down stay visible in every case; only horizontal resizing can be turned off.
            if (!resizableControl.IsWidthChangeable)
            {
                leftButton.Visibility = ViewStates.Gone;
                rightButton.Visibility = ViewStates.Gone;
            }

            // Smooth mode uses Touch because it needs Down and Up separately; plain mode uses
            // Click. handler is created only here, and OnTouch is attached only here, so OnTouch
            // always finds it set.
            if (resizableControl.SupportSmoothResize)
            {
                leftButton.Touch += LeftButton_Touch;
                rightButton.Touch += RightButton_Touch;
                upButton.Touch += UpButton_Touch;
                downButton.Touch += DownButton_Touch;
                Action callback = () =>
                {
                    RecurringCallback();
                };
                handler = new WeakHandler(callback);
            }
            else
            {
                leftButton.Click += LeftButton_Click;
                rightButton.Click += RightButton_Click;
                upButton.Click += UpButton_Click;
                downButton.Click += DownButton_Click;
            }
            resetToDefaultButton = FindViewById<View>(Resource.Id.controlResizeResetToDefault);
            // Reset is offered only when the target supports it; otherwise the button is hidden
            // and left unwired.
            if (resizableControl.SupportsResettingSize)
            {
                resetToDefaultButton.Visibility = ViewStates.Visible;
                resetToDefaultButton.Click += ResetToDefaultButton_Click;
            }
            else
            {
                resetToDefaultButton.Visibility = ViewStates.Gone;
            }
        }

        private void DownButton_Click(object sender, EventArgs e)
        {
            OnButtonClicked(DownButtonId);
        }

        private void UpButton_Click(object sender, EventArgs e)
        {
            OnButtonClicked(UpButtonId);
        }

        private void RightButton_Click(object sender, EventArgs e)
        {
            OnButtonClicked(RightButtonId);
        }

        private void LeftButton_Click(object sender, EventArgs e)
        {
            OnButtonClicked(LeftButtonId);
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
        /// Down records the held button, fires one step at once and starts the repeat after it; Up
        /// or Cancel clears it, which stops the repeat chain at its next tick. Other actions such as
        /// Move are ignored.
        /// </summary>
        private void OnTouch(int buttonId, View.TouchEventArgs e)
        {
            if (e.Event.Action == MotionEventActions.Down)
            {
                CurrentButtonPressed = buttonId;
                OnButtonClicked(buttonId);
                // A tap released within 100 ms gives just one step: the first tick then sees
                // NoButton, does nothing and posts no more.
                handler.PostDelayed(RecurringCallBackTimerInMS);
            }
            else if (e.Event.Action == MotionEventActions.Up || e.Event.Action == MotionEventActions.Cancel)
            {
                CurrentButtonPressed = NoButton;
            }
        }

        /// <summary>
        /// Runs on each tick of the handler. Each call performs one step for the held button and
        /// schedules the next tick only while a button is still held, so the chain ends on its own
        /// after Up or Cancel.
        /// </summary>
        void RecurringCallback()
        {
            // Dispose nulls handler, so a tick already posted before disposal stops here.
            if (isDisposed || handler == null)
            {
                return;
            }
            // Runs before the held check, so the tick after release still calls OnButtonClicked
            // with NoButton, which does nothing.
            OnButtonClicked(CurrentButtonPressed);
            if (CurrentButtonPressed != NoButton)
            {
                handler.PostDelayed(RecurringCallBackTimerInMS);
            }
        }

        private async void OnCloseButtonClicked(object sender, EventArgs e)
        {
            await BaseUtilities.ShowPressEffectAsync((View)sender);
            OnDialogDismiss();
        }

        /// <summary>
        /// Writes the device defaults for start view height, width and tile width to the launcher
        /// settings whatever the target is, then calls OnResetSize on the target.
        /// </summary>
        private void ResetToDefaultButton_Click(object sender, EventArgs e)
        {
            var settings = MainActivity.LauncherSettings;
            settings.SetStartViewHeight(MainActivity.DeviceConstants.StartViewDefaultHeight);
            settings.SetStartViewWidth(MainActivity.DeviceConstants.StartViewDefaultWidth);
            settings.SetTileWidth(MainActivity.DeviceConstants.TileControlTileWidth);
            resizableControl.OnResetSize();
        }

        /// <summary>
        /// Unknown ids, including NoButton, fall through without any call.
        /// </summary>
        void OnButtonClicked(int buttonId)
        {
            switch (buttonId)
            {
                case UpButtonId:
                    resizableControl.OnPressUpArrow();
                    break;
                case DownButtonId:
                    resizableControl.OnPressDownArrow();
                    break;
                case LeftButtonId:
                    resizableControl.OnPressLeftArrow();
                    break;
                case RightButtonId:
                    resizableControl.OnPressRightArrow();
                    break;
            }
        }

        /// <summary>
        /// Reached from the close button or from outside through IDialogInnerControl. The target is
        /// nulled after being notified, so a second call skips it and Dispose returns early; any
        /// exception from the target or from disposing is swallowed.
        /// </summary>
        public void OnDialogDismiss()
        {
            try
            {
                resizableControl?.OnDialogDismiss();
                resizableControl = null;
                Dispose();
            }
            catch { }
        }
        bool isDisposed;
        /// <summary>
        /// Both Touch and Click handlers are removed whatever mode Initialize chose, since removing
        /// a handler that was never added has no effect.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (isDisposed)
            {
                return;
            }
            if (disposing)
            {
                Log.Debug(TAG, "Disposing");

                handler?.Dispose();
                handler = null;
                leftButton.Touch -= LeftButton_Touch;
                rightButton.Touch -= RightButton_Touch;
                upButton.Touch -= UpButton_Touch;
                downButton.Touch -= DownButton_Touch;
                leftButton.Click -= LeftButton_Click;
                rightButton.Click -= RightButton_Click;
                upButton.Click -= UpButton_Click;
                downButton.Click -= DownButton_Click;
                resetToDefaultButton.Click -= ResetToDefaultButton_Click;

                closeDialogButton.RemoveButtonHandlers(OnCloseButtonClicked);

                // Child buttons are disposed only after their handlers are removed.
                leftButton?.Dispose();
                rightButton?.Dispose();
                upButton?.Dispose();
                downButton?.Dispose();
                closeDialogButton?.Dispose();

                Log.Debug(TAG, "Disposed");
            }
            isDisposed = true;
            base.Dispose(disposing);
        }
    }
}
