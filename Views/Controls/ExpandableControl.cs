/*
 * A collapsible section: a vertical LinearLayout that inflates its own layout into itself, keeps
 * its first child as an always-visible header and shows or hides every later child. A tap anywhere
 * on the control flips Expand, which swaps the chevron icon, toggles those children and raises
 * Expanded whenever it is set to true. Constructors given XML attributes only store them;
 * OnFinishInflate applies them once the layout's children exist, and Dispose clears subscribers,
 * the click listener and the child wrappers.
 */
using System;
using Android.Content;
using Android.Content.Res;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using Com.TalmeRex.Launcher.WinX.Api;
using Com.TalmeRex.Launcher.WinX.Utility;

namespace Com.TalmeRex.Launcher.WinX.Views.Controls
{
    public class ExpandableControl : LinearLayout, View.IOnClickListener
    {
        /// <summary>
        /// Read from XML by ReadAttributeValues and applied in OnFinishInflate; the two sizes hold
        /// -1 when their attribute is absent.
        /// </summary>
        private string buttonTextValueFromAttr;
        private float buttonTextSizeValueFromAttr;
        private float iconSizeValueFromAttr;
        private bool expandedValueFromAttr;
        private bool dividerLineValueFromAttr;

        private bool expanded;

        public event EventHandler Expanded;
        /// <summary>
        /// Built from code, so no attributes are read and the stored values keep their defaults:
        /// null text, zero sizes and false flags.
        /// </summary>
        public ExpandableControl(Context context) : base(context)
        {
            DrawViews(context);
        }

        public ExpandableControl(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            DrawViews(context);
            ReadAttributeValues(attrs);
        }

        public ExpandableControl(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            DrawViews(context);
            ReadAttributeValues(attrs);
        }

        protected ExpandableControl(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }
        /// <summary>
        /// Each access repeats FindViewById rather than caching the child.
        /// </summary>
        private CustomFontTextView IconView => FindViewById<CustomFontTextView>(Resource.Id.iconTextViewId2);
        private TextView TextView => FindViewById<TextView>(Resource.Id.textViewId2);
        public string ButtonText
        {
            set => TextView.Text = value;
        }
        public float TextSize
        {
            set => TextView.TextSize = value;
        }

        public bool Expand
        {
            get => expanded;
            set
            {
                expanded = value;
                // The cast requires the control's Context to be a MainActivityBase; any other
                // context throws InvalidCastException.
                MainActivityBase mainActivity = (MainActivityBase)Context;
                IconView.Text = Context.GetString(expanded ? Resource.String.icon_cheveronDown : (mainActivity.DeviceConstants.IsRtl ? Resource.String.icon_chevronLeft : Resource.String.icon_chevronRight));
                // Starts at 1 so the header child stays visible; with three children, only
                // children 1 and 2 are shown or hidden.
                for (int childCount = ChildCount, j = 1; j < childCount; j++)
                {
                    GetChildAt(j).Visibility = expanded ? ViewStates.Visible : ViewStates.Gone;
                }
                // Raised every time the value is set to true, including when it was already true,
                // and never on collapse.
                if (expanded)
                {
                    Expanded?.Invoke(this, new EventArgs());
                }
            }
        }
        void DrawViews(Context context)
        {
            LayoutInflater inflater = (LayoutInflater)context.GetSystemService(Context.LayoutInflaterService);
            inflater.Inflate(Resource.Layout.ExpandableControl, this);
            Orientation = Android.Widget.Orientation.Vertical;
            SetOnClickListener(this);
        }
        void ReadAttributeValues(IAttributeSet attrs)
        {
            TypedArray obtainStyledAttributes = Context.ObtainStyledAttributes(attrs, Resource.Styleable.expandable_control, 0, 0);
            try
            {
                buttonTextValueFromAttr = obtainStyledAttributes.GetString(Resource.Styleable.expandable_control_text);
                // GetDimension returns pixels, which is why OnFinishInflate applies these sizes
                // with ComplexUnitType.Px; -1 marks a missing attribute.
                buttonTextSizeValueFromAttr = obtainStyledAttributes.GetDimension(Resource.Styleable.expandable_control_text_size, -1);
                iconSizeValueFromAttr = obtainStyledAttributes.GetDimension(Resource.Styleable.expandable_control_icon_size, -1);
                expandedValueFromAttr = obtainStyledAttributes.GetBoolean(Resource.Styleable.expandable_control_expanded, false);
                dividerLineValueFromAttr = obtainStyledAttributes.GetBoolean(Resource.Styleable.expandable_control_divider_line, false);
            }
            finally
            {
                obtainStyledAttributes.Recycle();
            }
        }
        protected override void OnFinishInflate()
        {
            if (!string.IsNullOrEmpty(buttonTextValueFromAttr))
            {
                ButtonText = buttonTextValueFromAttr;
            }
            // Only positive sizes are applied, so the -1 default leaves the layout's own sizes in
            // place.
            if (buttonTextSizeValueFromAttr > 0)
            {
                TextView.SetTextSize(ComplexUnitType.Px, buttonTextSizeValueFromAttr);
            }
            if (iconSizeValueFromAttr > 0)
            {
                IconView.SetTextSize(ComplexUnitType.Px, iconSizeValueFromAttr);
            }
            // Always assigned, so the chevron and child visibility are set even when the attribute
            // is absent and the section starts collapsed.
            Expand = expandedValueFromAttr;
            View dividerLine = FindViewById<LinearLayout>(Resource.Id.horizontalDivider3);
            dividerLine.SetBackgroundColor(ThemeUtilities.MyTextColor);
            dividerLine.Visibility = (dividerLineValueFromAttr ? ViewStates.Visible : ViewStates.Gone);
        }
        public void OnClick(View v)
        {
            Expand = !Expand;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Expanded = null;
                SetOnClickListener(null);
                TextView?.Dispose();
                IconView?.Dispose();
            }
            base.Dispose(disposing);
        }
        static readonly string TAG = $"TalmeRexWinX_{typeof(ExpandableControl).Name}";
    }
}
