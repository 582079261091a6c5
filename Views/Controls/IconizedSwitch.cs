/*
 * Inflates the switch layout into itself in each constructor except the wrapping one, keeps the
 * icon text and label read from XML attributes, and applies them in OnFinishInflate once the
 * inflated children can be found by id. The inner switch's CheckedChange is subscribed on attach
 * and removed in Dispose, and the public event relays it in between. The properties look up child
 * views by id on each access, so they depend on DrawViews having inflated the layout.
 */
using System;
using AndroidX.AppCompat.Widget;
using Android.Content;
using Android.Content.Res;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Com.TalmeRex.Launcher.WinX.Api;
using Com.TalmeRex.Launcher.WinX.Utility;

namespace Com.TalmeRex.Launcher.WinX.Views.Controls
{
    /// <summary>
    /// A SwitchCompat with a leading icon; Checked, Enabled and CheckedChange are passed through to
    /// the inner switch.
    /// </summary>
    public class IconizedSwitch : LinearLayout
    {
        /// <summary>
        /// Held only from construction until OnFinishInflate; null when the control is built from
        /// code or the attribute is absent.
        /// </summary>
        private string switchIconTextValueFromAttr;
        private string switchTextValueFromAttr;
        /// <summary>
        /// Raised only after the first attach has subscribed to the inner switch, and no longer
        /// once Dispose has unsubscribed and cleared it.
        /// </summary>
        public event EventHandler<CompoundButton.CheckedChangeEventArgs> CheckedChange;

        public string SwitchText
        {
            set => SwitchView.Text = value;
        }
        /// <summary>
        /// Looked up by id on each access, so before inflation these return null and the setters
        /// that use them throw.
        /// </summary>
        private CustomFontTextView IconView => FindViewById<CustomFontTextView>(Resource.Id.iconView);
        private SwitchCompat SwitchView => FindViewById<SwitchCompat>(Resource.Id.switchView);
        /// <summary>
        /// Setting Checked goes through the inner switch, so a change of state also raises
        /// CheckedChange once the handler is attached.
        /// </summary>
        public bool Checked
        {
            get => SwitchView.Checked;
            set => SwitchView.Checked = value;
        }
        public override bool Enabled
        {
            // Enabled reflects only the inner switch, not this layout.
            get => SwitchView.Enabled;
            set => SwitchView.Enabled = value;
        }
        public string SwitchIconText
        {
            set => IconView.Text = value;
        }
        public IconizedSwitch(Context context) : base(context)
        {
            DrawViews(context);
        }

        public IconizedSwitch(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            DrawViews(context);
            // Attributes are read after inflation but only stored here; the children they target
            // are filled in OnFinishInflate.
            ReadAttributeValues(attrs);
        }

        public IconizedSwitch(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            DrawViews(context);
            ReadAttributeValues(attrs);
        }

        protected IconizedSwitch(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        void DrawViews(Context context)
        {
            LayoutInflater inflater = (LayoutInflater)context.GetSystemService(Context.LayoutInflaterService);
            inflater.Inflate(Resource.Layout.IconizedSwitch, this);
        }

        void ReadAttributeValues(IAttributeSet attrs)
        {
            // No default style attribute or resource is passed, so only the element's own values
            // and the theme supply these strings.
            TypedArray obtainStyledAttributes = Context.ObtainStyledAttributes(attrs, Resource.Styleable.iconized_switch, 0, 0);
            try
            {
                switchIconTextValueFromAttr = obtainStyledAttributes.GetString(Resource.Styleable.iconized_switch_icon_text);
                switchTextValueFromAttr = obtainStyledAttributes.GetString(Resource.Styleable.iconized_switch_text);
            }
            finally
            {
                // Recycled in finally so the TypedArray is returned even when a read throws.
                obtainStyledAttributes.Recycle();
            }
        }
        /// <summary>
        /// Null or empty attribute strings keep the layout's default text; the text colour is
        /// always reset to the theme.
        /// </summary>
        protected override void OnFinishInflate()
        {
            if (!string.IsNullOrEmpty(switchIconTextValueFromAttr))
            {
                SwitchIconText = switchIconTextValueFromAttr;
            }
            if (!string.IsNullOrEmpty(switchTextValueFromAttr))
            {
                SwitchText = switchTextValueFromAttr;
            }
            SwitchView.SetTextColor(ThemeUtilities.MyTextColor);
        }

        protected override void OnAttachedToWindow()
        {
            try
            {
                // If the base call throws, the exception is logged and the subscription lines
                // below are skipped.
                base.OnAttachedToWindow();
                // Removed first, so repeated attaches keep one subscription.
                SwitchView.CheckedChange -= SwitchView_CheckedChange;
                SwitchView.CheckedChange += SwitchView_CheckedChange;
            }
            catch (Exception e)
            {
                Log.Error(TAG, $"OnAttachedToWindow. Exception: {e}");
            }
        }

        private void SwitchView_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            // Forwards the inner switch as sender, not this control.
            CheckedChange?.Invoke(sender, e);
        }

        /// <summary>
        /// Child wrappers are released only on the disposing path; base.Dispose runs on both paths.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The one subscription is removed here, and CheckedChange is cleared so callers
                // are not held.
                SwitchView.CheckedChange -= SwitchView_CheckedChange;
                CheckedChange = null;
                IconView?.Dispose();
                SwitchView?.Dispose();
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// Log tag used by the attach handler's error entry.
        /// </summary>
        static readonly string TAG = $"TalmeRexWinX_{typeof(IconizedSwitch).Name}";
    }
}
