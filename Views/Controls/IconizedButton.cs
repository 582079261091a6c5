/*
 * A button with an icon, a text and an optional mirrored icon at its end, inflated into a
 * horizontal row with a rounded background. It overrides the base control's members to supply its
 * own view lookups, a corner radius, the outline colour and the background colours for the latched
 * and unlatched states. Enabled recolours all three texts, and MirroredIcon shows or hides the
 * trailing icon while adjusting the text's end padding. Several steps swallow exceptions, falling
 * back to a zero radius or leaving the views as they were.
 */
using Android.Content.Res;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Com.TalmeRex.Launcher.WinX.Api;
using Com.TalmeRex.Launcher.WinX.Utility;

namespace Com.TalmeRex.Launcher.WinX.Views.Controls
{
    public class IconizedButton : RibbonHorizontalButtonControl
    {
        /// <summary>
        /// Each lookup runs FindViewById on every access; the ids belong to the IconizedButton
        /// layout.
        /// </summary>
        protected override CustomFontTextView CustomFontTextView => FindViewById<CustomFontTextView>(Resource.Id.iconTextViewId5);
        private CustomFontTextView MirroredIconTextView => FindViewById<CustomFontTextView>(Resource.Id.mirroredIconTextView);
        protected override TextView TextView => FindViewById<TextView>(Resource.Id.textViewId5);

        public IconizedButton(Android.Content.Context context) : base(context)
        {
        }

        public IconizedButton(Android.Content.Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public IconizedButton(Android.Content.Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        protected IconizedButton(global::System.IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// Returns 0 (square corners) when there is no main activity, no settings, legacy Windows
        /// 10 mode or any exception; otherwise the device's narrow radius.
        /// </summary>
        protected override int GetBoundaryRadius()
        {
            try
            {
                MainActivityBase mainActivity = MainActivityBase.MainActivityInstance;
                if (mainActivity == null || mainActivity.LauncherSettings == null || mainActivity.LauncherSettings.IsLegacyWindows10Mode)
                {
                    return 0;
                }
                return mainActivity.DeviceConstants.NarrowRadius;
            }
            catch
            {
                return 0;
            }
        }

        protected override Color? GetOutlineColor()
        {
            return ThemeUtilities.OutlineColor1;
        }

        /// <summary>
        /// Latched picks the pressed colour, unlatched the unpressed one.
        /// </summary>
        protected override Color BackGroundColorToSet(bool latched)
        {            
            if (!latched)
            {
                return ThemeUtilities.UnpressedButtonColor;
            }
            return ThemeUtilities.PressedButtonColor;
        }

        protected override void DrawViews(Android.Content.Context context)
        {
            LayoutInflater inflater = (LayoutInflater)context.GetSystemService(Android.Content.Context.LayoutInflaterService);
            inflater.Inflate(Resource.Layout.IconizedButton, this);
            Focusable = true;
            Clickable = true;
            Orientation = Android.Widget.Orientation.Horizontal;
            SetBackgroundResource(Resource.Drawable.rounded_rectangle);
            // Starts unlatched, after the background resource is set.
            Latched = false;            
        }

        public override bool Enabled
        {
            get => base.Enabled;
            // Colours are set before base.Enabled, the same for all three texts: the normal text
            // colour when enabled, the dull contrast colour when disabled.
            set
            {
                Color colorToSet = value ? ThemeUtilities.MyTextColor : ThemeUtilities.MyDullTextContrastColor;
                TextView.SetTextColor(colorToSet);
                CustomFontTextView.SetTextColor(colorToSet);
                MirroredIconTextView.SetTextColor(colorToSet);
                base.Enabled = value;
            }
        }

        public string MirroredIcon
        {
            set
            {
                try
                {
                    MirroredIconTextView.Text = value;
                    // Example: an empty value hides the mirrored icon and gives the text
                    // ControlMargin of end padding; any icon text removes that padding and shows
                    // the icon. Exceptions, such as a missing main activity, are swallowed and can
                    // leave the view partly updated.
                    int paddingEnd = string.IsNullOrEmpty(value) ? MainActivityBase.MainActivityInstance.DeviceConstants.ControlMargin : 0;
                    TextView.SetPaddingRelative(0, 0, paddingEnd, 0);
                    MirroredIconTextView.Visibility = string.IsNullOrEmpty(value) ? ViewStates.Gone : ViewStates.Visible;
                }
                catch
                {

                }
            }
        }
        protected override void OnFinishInflate()
        {
            try
            {
                base.OnFinishInflate();
                // A positive attribute text size held by the base is copied to the mirrored icon
                // so it matches the text.
                if (buttonTextSizeValueFromAttr > 0)
                {
                    MirroredIconTextView?.SetTextSize(Android.Util.ComplexUnitType.Px, buttonTextSizeValueFromAttr);
                }                
                // The default end padding matches the no-mirrored-icon case of MirroredIcon;
                // failures here are swallowed.
                int paddingEnd = MainActivityBase.MainActivityInstance.DeviceConstants.ControlMargin;
                TextView.SetPaddingRelative(0, 0, paddingEnd, 0);
            }
            catch
            {

            }
        }
       
        protected override void Dispose(bool disposing)
        {
            // isDisposed comes from the base; a repeat call returns before touching any view.
            if (isDisposed)
                return;
            if (disposing)
            {
                MirroredIconTextView?.Dispose();             
            }
            
            base.Dispose(disposing);
        }
    }
}
