/*
 * Builds a button from an inflated layout holding an icon, a label and a second icon that shows in
 * edit mode. Attributes from XML are read during construction but applied in OnFinishInflate.
 * Latched and EditMode switch its background and text colors from the theme. SetBackgroundColor is
 * overridden, so every background change paints the rounded root view. While attached, the button
 * follows LauncherStyleChanged to adjust its corner radius.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Com.TalmeRex.Launcher.WinX.Api;
using Com.TalmeRex.Launcher.WinX.Utility;

namespace Com.TalmeRex.Launcher.WinX.Views.Controls
{
    public class CompoundButtonControl : LinearLayout
    {
        #region Constructors

        /// <summary>
        /// Built from code there are no attributes, so the label, icon and text size stay as the
        /// layout defines them until they are set.
        /// </summary>
        public CompoundButtonControl(Context context) : base(context) { DrawViews(context); }

        public CompoundButtonControl(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            DrawViews(context);
            ReadAttributeValues(attrs);
        }

        public CompoundButtonControl(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            DrawViews(context);
            ReadAttributeValues(attrs);
        }

        protected CompoundButtonControl(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        #endregion Constructors

        #region DataMembers

        private string buttonTextValueFromAttr;
        private float buttonTextSizeValueFromAttr;
        private string buttonIconValueFromAttr;

        #endregion DataMembers

        #region Private Properties

        /// <summary>
        /// Looked up on every access rather than cached, like every view property in this class.
        /// </summary>
        private CustomFontTextView ButtonIconView
        {
            get
            {
                return this.FindViewById<CustomFontTextView>(Resource.Id.iconTextViewId1);
            }
        }

        private CustomFontTextView UnselectButtonIconView
        {
            get
            {
                return this.FindViewById<CustomFontTextView>(Resource.Id.unselectButton);
            }
        }

        /// <summary>
        /// Reads the static activity instance, not the context passed to the constructors.
        /// </summary>
        private MainActivityBase MainActivity
        {
            get { return MainActivityBase.MainActivityInstance; }
        }

        #endregion Private Properties

        #region Public Properties

        public string ButtonIcon
        {
            set
            {
                ButtonIconView.Text = value;
            }
        }

        /// <summary>
        /// The color last passed to SetBackgroundColor. After construction this is the unpressed
        /// button color, because Latched overwrites the transparent value set in DrawViews.
        /// </summary>
        public Color BackgroundColor
        {
            get
            {
                return backgroundColor;
            }
        }

        public LinearLayout Root
        {
            get
            {
                return this.FindViewById<LinearLayout>(Resource.Id.rootLayout);
            }
        }

        private TextView ButtonTextView
        {
            get
            {
                return this.FindViewById<TextView>(Resource.Id.textViewId1);
            }
        }

        public string ButtonText
        {
            set
            {
                ButtonTextView.Text = value;
            }
        }

        /// <summary>
        /// Shows the unselect icon and dims the label and icon while on. editMode is stored first,
        /// so it changes even if the view updates throw, and any such exception is swallowed.
        /// </summary>
        public bool EditMode
        {
            get
            {
                return editMode;
            }
            set
            {
                try
                {
                    this.editMode = value;
                    this.UnselectButtonIconView.Visibility = editMode ? ViewStates.Visible : ViewStates.Gone;

                    Color textColor = editMode ? ThemeUtilities.MyDullTextColor : ThemeUtilities.MyTextColor;

                    ButtonTextView.SetTextColor(textColor);
                    this.ButtonIconView.SetTextColor(textColor);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Paints the theme's pressed or unpressed color. The color goes through
        /// SetBackgroundColor, so BackgroundColor follows it.
        /// </summary>
        public bool Latched
        {
            get
            {
                return this.latched;
            }

            set
            {
                this.latched = value;
                Color backgroundColor = latched ? ThemeUtilities.PressedButtonColor : ThemeUtilities.UnpressedButtonColor;
                this.SetBackgroundColor(backgroundColor);
            }
        }

        #endregion Public Properties

        /// <summary>
        /// Replaces the base behaviour: the color is recorded and painted on the root layout with
        /// rounded corners, not on this view.
        /// </summary>
        public override void SetBackgroundColor(Color color)
        {
            this.backgroundColor = color;
            Root.SetRoundedViewColorAndRadius(color);
        }

        #region PrivateMethods

        /// <summary>
        /// Picks the Windows 11 layout when that mode is on. The context must be a
        /// MainActivityBase, or the cast throws.
        /// </summary>
        private void DrawViews(Context context)
        {
            LayoutInflater inflater = (LayoutInflater)context.GetSystemService(Context.LayoutInflaterService);
            int layoutId = ((MainActivityBase)context).LauncherSettings.IsWindows11Mode ? Resource.Layout.CompoundButtonControl11 : Resource.Layout.CompoundButtonControl;
            inflater.Inflate(layoutId, this);
            this.backgroundColor = BaseUtilities.GetColorFromRGBA(255, 255, 255, 0);
            // Latched records the unpressed color that the root shows.
            this.Latched = false;

            this.Focusable = true;
        }

        /// <summary>
        /// The default is ViewGroup.LayoutParams.MatchParent. It throws if no layout
        /// parameters have been given yet.
        /// </summary>
        public void SetWidth(int width = ViewGroup.LayoutParams.MatchParent)
        {
            // The parameters are assigned back so that the new width takes effect.
            ViewGroup.LayoutParams layoutParams = this.LayoutParameters;
            layoutParams.Width = width;
            this.LayoutParameters = layoutParams;
        }

        /// <summary>
        /// Runs after DrawViews, and the values wait in fields until OnFinishInflate. A missing
        /// text size reads as -1, and Recycle in finally returns the array even if a read throws.
        /// </summary>
        private void ReadAttributeValues(IAttributeSet attrs)
        {
            Android.Content.Res.TypedArray typedArray = Context.ObtainStyledAttributes(attrs, Resource.Styleable.compound_button, 0, 0);
            try
            {
                buttonIconValueFromAttr = typedArray.GetString(Resource.Styleable.compound_button_button_icon);
                buttonTextValueFromAttr = typedArray.GetString(Resource.Styleable.compound_button_button_text);
                buttonTextSizeValueFromAttr = typedArray.GetDimension(Resource.Styleable.compound_button_button_text_size, -1);
            }
            finally
            {
                typedArray.Recycle();
            }
        }

        /// <summary>
        /// Also serves as the LauncherStyleChanged handler, hence the optional sender and args.
        /// Corners are square in legacy Windows 10 mode and use NarrowRadius otherwise.
        /// </summary>
        private void WinXSettingsChanged(object sender = null, EventArgs e = null)
        {
            int radius = MainActivity.LauncherSettings.IsLegacyWindows10Mode ? 0 : MainActivity.DeviceConstants.NarrowRadius;
            Root.SetRoundedViewColorAndRadius(null, radius);
        }

        #endregion PrivateMethods

        #region ClassOverrides

        /// <summary>
        /// Applies only the attributes that were given: a non-empty text, a non-empty icon, and a
        /// size above 0 applied in pixels. Latched is reset last so that the root shows the
        /// unpressed color.
        /// </summary>
        protected override void OnFinishInflate()
        {
            if (!string.IsNullOrEmpty(this.buttonTextValueFromAttr))
            {
                this.ButtonText = this.buttonTextValueFromAttr;
            }

            if (!string.IsNullOrEmpty(this.buttonIconValueFromAttr))
            {
                ButtonIcon = this.buttonIconValueFromAttr;
            }

            if (this.buttonTextSizeValueFromAttr > 0)
            {
                this.ButtonTextView.SetTextSize(ComplexUnitType.Px, this.buttonTextSizeValueFromAttr);
            }

            Latched = false;
        }

        /// <summary>
        /// Applies the current corner radius at once, then listens for style changes. Exceptions
        /// are logged, not thrown.
        /// </summary>
        protected override void OnAttachedToWindow()
        {
            try
            {
                base.OnAttachedToWindow();
                this.WinXSettingsChanged();

                // Removed first, so repeated attaches keep one subscription.
                this.MainActivity.LauncherSettings.LauncherStyleChanged -= this.WinXSettingsChanged;
                this.MainActivity.LauncherSettings.LauncherStyleChanged += this.WinXSettingsChanged;
            }
            catch (Exception ex)
            {
                Log.Error(TAG, $"OnAttachedToWindow. Exception: {ex}");
            }
        }

        /// <summary>
        /// The settings event holds a delegate that references this control, so it is detached here
        /// before the icon views are disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // unsubscribe from settings change
                if (this.MainActivity != null && this.MainActivity.LauncherSettings != null)
                {
                    this.MainActivity.LauncherSettings.LauncherStyleChanged -= this.WinXSettingsChanged;
                }

                this.UnselectButtonIconView?.Dispose();
                this.ButtonIconView?.Dispose();
            }

            base.Dispose(disposing);
        }

        #endregion ClassOverrides

        private readonly static string TAG = $"TalmeRexWinX_{nameof(CompoundButtonControl)}";

        private bool latched;
        private bool editMode;
        private Color backgroundColor;
    }
}
