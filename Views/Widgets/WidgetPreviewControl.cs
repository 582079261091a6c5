/*
 * A row in a widget picker that shows one widget provider's preview image and label; tapping it
 * adds that widget to the home screen. The constructors inflate the WidgetPreview layout into the
 * control and keep the context as the main activity. InitializeLight, which Initialize also calls,
 * copies label, name and package from a LauncherAppWidgetInfo, starts loading the icon without
 * awaiting it, and registers the control as its own click listener.
 */
using Android.Appwidget;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views;
using Android.Widget;
using Com.TalmeRex.Launcher.WinX.Api;
using Com.TalmeRex.Launcher.WinX.Widgets;

namespace Com.TalmeRex.Launcher.WinX.Views.Widgets
{
    public class WidgetPreviewControl : LinearLayout, Android.Views.View.IOnClickListener
    {
        private static readonly string TAG = "TalmeRexWinX_" + nameof(WidgetPreviewControl);

        private LauncherAppWidgetInfo widgetProviderInfo;
        private MainActivityBase mainActivity;

        public string PackageName { get; protected set; }
        public string Name { get; private set; }
        private TextView labelTextView;

        /// <summary>
        /// Returns an empty string if the label view was not found; the setter assumes that the
        /// view exists.
        /// </summary>
        public string Label
        {
            get
            {
                if (this.labelTextView != null)
                {
                    return this.labelTextView.Text;
                }
                else
                {
                    return string.Empty;
                }
            }
            protected set
            {
                this.labelTextView.Text = value;
            }
        }

        public LauncherAppWidgetInfo WidgetProviderInfo => widgetProviderInfo;

        protected ImageView IconView
        {
            get
            {
                return FindViewById<ImageView>(Resource.Id.icon);
            }
        }

        public override string ToString()
        {
            return PackageName + "," + Label;
        }

        public Drawable Icon
        {
            get
            {
                return this.IconView.Drawable;
            }
            private set
            {
                this.IconView.SetImageDrawable(value);
                // The getter reads back the drawable that was just set. Images under 10 px tall
                // are stretched with FitXy to fill the view, for example a 1 px strip, while
                // taller ones are centered inside.
                var scaleType = Icon != null && Icon.IntrinsicHeight < 10 ? ImageView.ScaleType.FitXy : ImageView.ScaleType.CenterInside;
                this.IconView.SetScaleType(scaleType);
            }
        }

        public WidgetPreviewControl(Context context) : base(context)
        {
            DrawViews(context);
        }

        public WidgetPreviewControl(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            DrawViews(context);
        }

        public WidgetPreviewControl(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            DrawViews(context);
        }

        private void DrawViews(Context context)
        {
            // The context must be a MainActivityBase, or the cast throws.
            this.mainActivity = (MainActivityBase)context;

            var layoutInflater = (LayoutInflater)context.GetSystemService(Context.LayoutInflaterService);
            layoutInflater.Inflate(Resource.Layout.WidgetPreview, this);

            this.LayoutParameters = new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);

            var margin = mainActivity.DeviceConstants.ControlMargin;
            // Only bottom padding is set, which spaces the rows when they are stacked.
            this.SetPadding(0, 0, 0, margin);
            labelTextView = FindViewById<TextView>(Resource.Id.label);
            this.Orientation = Android.Widget.Orientation.Horizontal;
        }

        public virtual void InitializeLight(LauncherAppWidgetInfo widgetProviderInfo)
        {
            Log.Info(TAG, "InitializeLight");

            this.widgetProviderInfo = widgetProviderInfo;
            this.Label = widgetProviderInfo.Label;
            this.Name = widgetProviderInfo.Name;
            this.PackageName = widgetProviderInfo.PackageName;

            // Not awaited, so the method returns before the icon loads and the icon appears when
            // loading completes.
            SetIconAsync(widgetProviderInfo);

            this.SetOnClickListener(this);
        }

        private async System.Threading.Tasks.Task SetIconAsync(LauncherAppWidgetInfo widgetProviderInfo)
        {
            Icon = await widgetProviderInfo.GetPreviewIcon();
        }

        public virtual void Initialize(LauncherAppWidgetInfo widgetProviderInfo)
        {
            InitializeLight(widgetProviderInfo);
        }


        public void OnClick(View v)
        {
            // WidgetCategory is a bit set. A provider without the home-screen bit, for example a
            // keyguard-only one, makes the click do nothing.
            if ((widgetProviderInfo.AppWidgetProviderInfo.WidgetCategory & AppWidgetCategory.HomeScreen) != AppWidgetCategory.HomeScreen)
            {
                return;
            }

            // Dynamic views are hidden before the widget is added.
            Utility.BaseUtilities.UpdateDynamicViewsVisibility(mainActivity, false);
            mainActivity.AppWidgetHost.AddWidget(widgetProviderInfo);
        }

        /// <summary>
        /// Clears the activity and provider references and the click listener.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Log.Debug(TAG, "Disposing");

                this.mainActivity = null;
                this.SetOnClickListener(null);
                this.widgetProviderInfo = null;

                Log.Debug(TAG, "Disposed");
            }
            base.Dispose(disposing);
        }
    }
}
