/*
 * Builds the taskbar peg of one open window: a horizontal row with an icon glyph and a single-line
 * name. The constructors create the two child views. Initialize must then fill in text and
 * colours, size the peg and hook the click handler, after which taps go to the windows manager it
 * was given. Active is set from outside and changes both the background and what a tap does.
 */
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Com.TalmeRex.Launcher.WinX.Services;
using Com.TalmeRex.Launcher.WinX.Utility;
using System;

namespace Com.TalmeRex.Launcher.WinX.Views.Controls
{
    /// <summary>
    /// The taskbar button of an open window: its icon glyph and name. Tapping it brings the window
    /// to front, or minimises it when it is the active window; the active window's peg is
    /// highlighted.
    /// </summary>
    public class WindowPegControl : LinearLayout
    {
        static readonly string TAG = "TalmeRexWinX_" + typeof(WindowPegControl).Name;

        WindowsManagerBase windowsManager;
        CustomFontTextView iconView;
        TextView nameView;
        bool active;

        public WindowPegControl(MainActivityBase mainActivity) : base(mainActivity)
        {
            DrawViews(mainActivity);
        }

        public WindowPegControl(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            DrawViews(context);
        }

        public WindowPegControl(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            DrawViews(context);
        }

        /// <summary>
        /// The JNI constructor skips DrawViews, so a peg built this way has no iconView or
        /// nameView.
        /// </summary>
        protected WindowPegControl(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        void DrawViews(Context context)
        {
            Orientation = Orientation.Horizontal;
            SetGravity(GravityFlags.CenterVertical);
            Clickable = true;
            iconView = new CustomFontTextView(context) { Id = Resource.Id.windowPegIcon, Gravity = GravityFlags.Center };
            nameView = new TextView(context) { Id = Resource.Id.windowPegName };
            nameView.SetSingleLine(true);
            AddView(iconView);
            AddView(nameView);
        }

        public void Initialize(WindowsManagerBase windowsManager, string icon, string name)
        {
            this.windowsManager = windowsManager;
            iconView.Text = icon;
            nameView.Text = name;
            ContentDescription = name;
            var textColor = ThemeUtilities.MyTextColor;
            iconView.SetTextColor(textColor);
            nameView.SetTextColor(textColor);
            // Sizing follows the current taskbar thickness. ResizeWindowPegControl is public and
            // can be called again later to refit the peg.
            ResizeWindowPegControl();
            // Dispose removes this same handler with RemoveButtonHandlers, so both calls must name
            // OnPegClickAsync.
            this.ConfigureAsyncButtonHandlers(OnPegClickAsync);
        }

        /// <summary>
        /// Set on the active window's peg only.
        /// </summary>
        public bool Active
        {
            get => active;
            set
            {
                active = value;
                SetBackgroundColor(value ? ThemeUtilities.PressedButtonColor : Color.Transparent);
            }
        }

        /// <summary>
        /// Fits the peg to the taskbar's thickness.
        /// </summary>
        public void ResizeWindowPegControl()
        {
            try
            {
                var mainActivity = MainActivityBase.MainActivityInstance;
                var thickness = mainActivity.LauncherSettings.TaskbarThickness;
                // A peg without layout parameters gets a new LinearLayout.LayoutParams. Either way
                // the height becomes the taskbar thickness and the width wraps the content, so the
                // length of the name sets the width.
                var lp = LayoutParameters ?? new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, thickness);
                lp.Height = thickness;
                lp.Width = ViewGroup.LayoutParams.WrapContent;
                LayoutParameters = lp;
                iconView.SetTextSize(ComplexUnitType.Px, mainActivity.DeviceConstants.LargeTextSize);
                nameView.SetTextSize(ComplexUnitType.Px, mainActivity.DeviceConstants.SmallTextSize);
                var margin = mainActivity.DeviceConstants.MediumMargin;
                // Padding is horizontal only, so the children keep the full thickness and are
                // centred by the CenterVertical gravity set in DrawViews.
                SetPadding(margin, 0, margin, 0);
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"ResizeWindowPegControl. Exception: {exception}");
            }
        }

        async void OnPegClickAsync(object sender, EventArgs e)
        {
            try
            {
                // The press effect is awaited before acting. A peg with no windows manager,
                // because it was never initialized or has been disposed, shows the effect and does
                // nothing else.
                await this.ShowPressEffectAsync();
                if (windowsManager == null)
                {
                    return;
                }
                // The active peg minimises its window, and any other peg brings its window to
                // front.
                if (Active)
                {
                    windowsManager.MinimizeView(this);
                }
                else
                {
                    windowsManager.MakeCorrespondingWindowViewVisible(this);
                }
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"OnPegClickAsync. Exception: {exception}");
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.RemoveButtonHandlers(OnPegClickAsync);
                // A tap whose effect ends after disposal stops at the null check in
                // OnPegClickAsync.
                windowsManager = null;
            }
            base.Dispose(disposing);
        }
    }
}
