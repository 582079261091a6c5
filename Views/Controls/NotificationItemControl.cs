using System;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Com.TalmeRex.Launcher.WinX.Data;
using Com.TalmeRex.Launcher.WinX.Services;
using Com.TalmeRex.Launcher.WinX.Utility;

namespace Com.TalmeRex.Launcher.WinX.Views.Controls
{
    /// <summary>
    /// One notification in the notification centre: its title and text; a tap opens it (its
    /// content intent) and the clear button dismisses it through the notification listener.
    /// Its static helper renders a notification's icon into a bitmap, optionally tinted, for
    /// NotificationData.
    /// </summary>
    public class NotificationItemControl : LinearLayout
    {
        private static readonly string TAG = "TalmeRexWinX_" + typeof(NotificationItemControl).Name;

        /// <summary>
        /// Size in dp used when the icon's drawable has no intrinsic size.
        /// </summary>
        private const int DefaultIconSizeInDp = 24;

        private View clearButton;

        public NotificationData NotificationData { get; private set; }

        public NotificationItemControl(Context context) : base(context)
        {
        }

        public NotificationItemControl(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public NotificationItemControl(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        protected NotificationItemControl(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public void Initialize(NotificationData notificationData)
        {
            NotificationData = notificationData;
            FindViewById<TextView>(Resource.Id.notificationTitle).Text = notificationData.Title;
            FindViewById<TextView>(Resource.Id.notificationText).Text = notificationData.Text;
            clearButton = FindViewById<View>(Resource.Id.notificationClearButton);
            BaseUtilities.ConfigureAsyncButtonHandlers(clearButton, ClearButton_Click);
            BaseUtilities.ConfigureAsyncButtonHandlers(this, NotificationItemControl_Click);
        }

        /// <summary>
        /// The panels close and the notification's own intent is sent.
        /// </summary>
        private async void NotificationItemControl_Click(object sender, EventArgs e)
        {
            try
            {
                await BaseUtilities.ShowPressEffectAsync(this);
                BaseUtilities.UpdateDynamicViewsVisibility(MainActivityBase.MainActivityInstance, null, out _);
                NotificationData.ContentIntent?.Send();
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"NotificationItemControl_Click. Exception: {exception}");
            }
        }

        /// <summary>
        /// The system removes the notification and tells the listener, whose batch then drops it
        /// from the list and the badges.
        /// </summary>
        private void ClearButton_Click(object sender, EventArgs e)
        {
            try
            {
                LauncherNotificationListenerService.Instance?.CancelNotification(NotificationData.Key);
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"ClearButton_Click. Exception: {exception}");
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                BaseUtilities.RemoveButtonHandlers(clearButton, ClearButton_Click);
                BaseUtilities.RemoveButtonHandlers(this, NotificationItemControl_Click);
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Loads the icon (from the posting package when it is a resource of that package), tints
        /// it when a colour is given and draws it into a new bitmap. If the icon cannot be loaded,
        /// the posting app's own icon is used; null when neither loads.
        /// </summary>
        public static Bitmap CreateColoredBitmap(MainActivityBase mainActivity, Icon icon, Color? tintColor, string packageName)
        {
            try
            {
                Drawable drawable = null;
                try
                {
                    drawable = icon?.LoadDrawable(mainActivity);
                }
                catch (Exception exception)
                {
                    Log.Error(TAG, $"CreateColoredBitmap. LoadDrawable exception: {exception}");
                }

                if (drawable == null && !string.IsNullOrEmpty(packageName))
                {
                    // A secondary user's package carries the suffix ":userId".
                    string package = packageName.Split(':')[0];
                    drawable = mainActivity.PackageManager.GetApplicationIcon(package);
                }

                if (drawable == null)
                {
                    return null;
                }

                if (tintColor.HasValue)
                {
                    drawable = drawable.Mutate();
                    drawable.SetTint(tintColor.Value.ToArgb());
                }

                return DrawableToBitmap(mainActivity, drawable);
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"CreateColoredBitmap. Exception: {exception}");
                return null;
            }
        }

        /// <summary>
        /// Draws the drawable into a new bitmap of its intrinsic size (the default icon size where
        /// it has none).
        /// </summary>
        public static Bitmap DrawableToBitmap(MainActivityBase mainActivity, Drawable drawable)
        {
            int defaultSize = (int)(DefaultIconSizeInDp * mainActivity.Resources.DisplayMetrics.Density);
            int width = drawable.IntrinsicWidth > 0 ? drawable.IntrinsicWidth : defaultSize;
            int height = drawable.IntrinsicHeight > 0 ? drawable.IntrinsicHeight : defaultSize;

            Bitmap bitmap = Bitmap.CreateBitmap(Math.Max(width, 1), Math.Max(height, 1), Bitmap.Config.Argb8888);
            var canvas = new Canvas(bitmap);
            drawable.SetBounds(0, 0, canvas.Width, canvas.Height);
            drawable.Draw(canvas);
            return bitmap;
        }
    }
}
