/*
 * Provides a widget host view that lets a desktop touch handler see each touch before the widget
 * does, plus a wrapper that collects a widget provider's label, package, short class name and best
 * available preview image.
 */
using Android.Appwidget;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Views;

namespace Com.TalmeRex.Launcher.WinX.Widgets
{
    public class LauncherAppWidgetHostView : AppWidgetHostView
    {
        public IOnTouchListener DesktopAppControl { get; set; }

        public LauncherAppWidgetHostView(Context context) : base(context)
        {
        }

        protected LauncherAppWidgetHostView(nint javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// DesktopAppControl must be set, since it is called without a null check. When it returns
        /// true, the gesture is intercepted for this host view. Exceptions from the base call are
        /// swallowed and reported as no interception.
        /// </summary>
        public override bool OnInterceptTouchEvent(MotionEvent ev)
        {
            if (DesktopAppControl.OnTouch(this, ev))
            {
                return true;
            }

            try
            {
                return base.OnInterceptTouchEvent(ev);
            }
            catch
            {

            }

            return false;
        }

        protected override View ErrorView => base.ErrorView;
    }

    public class LauncherAppWidgetInfo
    {
        public AppWidgetProviderInfo AppWidgetProviderInfo { get; set; }
        public string Label { get; private set; }
        public string PackageName { get; private set; }
        public string Name { get; private set; }

        private MainActivityBase mainActivity;

        public LauncherAppWidgetInfo(MainActivityBase mainActivity, AppWidgetProviderInfo widgetProviderInfo)
        {
            this.mainActivity = mainActivity;
            this.AppWidgetProviderInfo = widgetProviderInfo;
            this.Label = widgetProviderInfo.LoadLabel(mainActivity.PackageManager);
            this.PackageName = widgetProviderInfo.Provider.PackageName;
            this.Name = widgetProviderInfo.Provider.ShortClassName;
        }

        /// <summary>
        /// Tries the provider's preview image, then its icon, then the icon of the installed app
        /// with the same package. A drawable is accepted at each step only if it is taller than 10
        /// px. Example: with an 8 px preview, no icon and a failed app lookup, the 8 px preview is
        /// returned. Only the third step awaits.
        /// </summary>
        internal async System.Threading.Tasks.Task<Drawable> GetPreviewIcon()
        {
            Drawable previewIcon = null;
            try
            {
                previewIcon = AppWidgetProviderInfo.LoadPreviewImage(mainActivity, 0);
                if (previewIcon != null && previewIcon.IntrinsicHeight > 10)
                {
                    return previewIcon;
                }
            }
            catch
            {
            }

            Drawable icon = null;
            try
            {
                icon = AppWidgetProviderInfo.LoadIcon(mainActivity, 0);
                if (icon != null && icon.IntrinsicHeight > 10)
                {
                    return icon;
                }
            }
            catch
            {
            }

            try
            {
                var app = Services.AppServiceBase.FindUniqueItem(mainActivity.AppService.GetUnsecuredInstalledApps(), new Data.App.AppUniqueInfo(PackageName, null));
                if (app != null)
                {
                    return await mainActivity.AppService.LoadIcon(app);
                }
            }
            catch
            {
            }
            // Falls back to a small icon first, then a small preview, and returns null if neither
            // loaded.
            return icon ?? previewIcon;
        }
    }
}
