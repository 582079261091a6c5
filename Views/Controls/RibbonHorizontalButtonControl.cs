/*
 * An abstract horizontal button whose subclasses supply the glyph and text views through two
 * abstract properties and build them in DrawViews, which every constructor except the JNI one
 * calls. The XML attributes are read into fields before DrawViews and applied only in
 * OnFinishInflate, so a button made in code with just a Context keeps the subclass defaults.
 * Latched repaints the rounded background from the overridable colour, radius and outline hooks.
 * Dispose passes to the base at most once.
 */
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Com.TalmeRex.Launcher.WinX.Utility;
using System;

namespace Com.TalmeRex.Launcher.WinX.Views.Controls
{
    /// <summary>
    /// A horizontal button of a glyph and a text (base of IconizedButton). Subclasses inflate
    /// their layout in DrawViews and name the glyph and text views; the XML attributes
    /// button_icon, button_text and button_text_size set them. Latched picks the pressed colour.
    /// </summary>
    public abstract class RibbonHorizontalButtonControl : LinearLayout
    {
        static readonly string TAG = "TalmeRexWinX_" + typeof(RibbonHorizontalButtonControl).Name;

        /// <summary>
        /// Set by Dispose; protected so subclasses can check it.
        /// </summary>
        protected bool isDisposed;
        /// <summary>
        /// -1 means no size was given; only a positive value is applied.
        /// </summary>
        protected float buttonTextSizeValueFromAttr = -1;
        string buttonTextValueFromAttr;
        string buttonIconValueFromAttr;
        bool latched;

        protected abstract CustomFontTextView CustomFontTextView { get; }

        protected abstract TextView TextView { get; }

        public RibbonHorizontalButtonControl(Context context) : base(context)
        {
            DrawViews(context);
        }

        public RibbonHorizontalButtonControl(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            // Read before DrawViews, so the values are already in the fields when the subclass
            // builds its views.
            ReadAttributeValues(context, attrs);
            DrawViews(context);
        }

        public RibbonHorizontalButtonControl(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            ReadAttributeValues(context, attrs);
            DrawViews(context);
        }

        protected RibbonHorizontalButtonControl(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        void ReadAttributeValues(Context context, IAttributeSet attrs)
        {
            // Values come from the compound_button styleable, with no default style attribute and
            // no default style resource (both 0).
            var typedArray = context.ObtainStyledAttributes(attrs, Resource.Styleable.compound_button, 0, 0);
            try
            {
                buttonIconValueFromAttr = typedArray.GetString(Resource.Styleable.compound_button_button_icon);
                buttonTextValueFromAttr = typedArray.GetString(Resource.Styleable.compound_button_button_text);
                // GetDimension returns pixels, or -1 when the attribute is absent, which keeps the
                // no-size marker.
                buttonTextSizeValueFromAttr = typedArray.GetDimension(Resource.Styleable.compound_button_button_text_size, -1);
            }
            finally
            {
                // In finally so the TypedArray is recycled even when a read throws.
                typedArray.Recycle();
            }
        }

        protected virtual void DrawViews(Context context)
        {
        }

        protected virtual int GetBoundaryRadius()
        {
            return 0;
        }

        protected virtual Color? GetOutlineColor()
        {
            return null;
        }

        protected virtual Color BackGroundColorToSet(bool latched)
        {
            // Pressed colour when latched, unpressed colour otherwise; subclasses may override it.
            return latched ? ThemeUtilities.PressedButtonColor : ThemeUtilities.UnpressedButtonColor;
        }

        protected override void OnFinishInflate()
        {
            base.OnFinishInflate();
            try
            {
                if (buttonIconValueFromAttr != null)
                {
                    // Set through the property, so an empty attribute value also hides the glyph
                    // view.
                    ButtonIcon = buttonIconValueFromAttr;
                }
                if (buttonTextValueFromAttr != null)
                {
                    ButtonText = buttonTextValueFromAttr;
                }
                if (buttonTextSizeValueFromAttr > 0)
                {
                    // Px because the size is already in pixels; the text and the glyph get the
                    // same size.
                    TextView?.SetTextSize(ComplexUnitType.Px, buttonTextSizeValueFromAttr);
                    CustomFontTextView?.SetTextSize(ComplexUnitType.Px, buttonTextSizeValueFromAttr);
                }
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"OnFinishInflate. Exception: {exception}");
            }
        }

        /// <summary>
        /// A latched button shows the pressed colour.
        /// </summary>
        public bool Latched
        {
            get => latched;
            set
            {
                latched = value;
                // The background is repainted on every set, even when the value is unchanged; by
                // default the radius is 0 and there is no outline.
                this.SetRoundedViewColorAndRadius(BackGroundColorToSet(value), GetBoundaryRadius(), GetOutlineColor());
            }
        }

        /// <summary>
        /// The text; an empty text hides the text view.
        /// </summary>
        public string ButtonText
        {
            get => TextView?.Text;
            set
            {
                // Before the subclass has its text view the value is dropped, not kept for later.
                if (TextView == null)
                {
                    return;
                }
                TextView.Text = value;
                // Null or empty hides the view with Gone, so it takes no space in the row.
                TextView.Visibility = string.IsNullOrEmpty(value) ? ViewStates.Gone : ViewStates.Visible;
            }
        }

        /// <summary>
        /// The glyph; an empty glyph hides the glyph view.
        /// </summary>
        public string ButtonIcon
        {
            get => CustomFontTextView?.Text;
            set
            {
                if (CustomFontTextView == null)
                {
                    return;
                }
                CustomFontTextView.Text = value;
                CustomFontTextView.Visibility = string.IsNullOrEmpty(value) ? ViewStates.Gone : ViewStates.Visible;
            }
        }

        protected override void Dispose(bool disposing)
        {
            // A second Dispose returns here without calling the base again.
            if (isDisposed)
            {
                return;
            }
            isDisposed = true;
            base.Dispose(disposing);
        }
    }
}
