/*
 * Shows an animated preview of the live wallpaper inside a settings panel, with a switch bound to
 * the KeepAspect setting. InitializeAsync finds the child views, loads the movie, allocates a
 * screen-sized bitmap and canvas, and starts a draw loop. Each DrawGifFramesToImageView call draws
 * a frame onto the canvas, shows the bitmap and posts itself again 50 ms later through a
 * WeakHandler. The loop stops when the activity closes or when Dispose nulls the handler. Disposal
 * releases the views and canvas at once and recycles the bitmap later on a background task.
 */
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Com.TalmeRex.Launcher.WinX.Api;
using Com.TalmeRex.Launcher.WinX.Services.LiveWallpaper;
using Com.TalmeRex.Launcher.WinX.Utility;
using Com.TalmeRex.Launcher.WinX.Views.Controls;
using System;
using System.Threading.Tasks;

namespace Com.TalmeRex.Launcher.WinX.Views.Widgets
{
    public class LiveWallPaperPreferences : LinearLayout
    {
        private static readonly string TAG = "TalmeRexWinX_" + nameof(LiveWallPaperPreferences);

        private ImageView liveWallPaperImageView;
        private IconizedSwitch liveWallpaperMaintainAspectRatio;

        private Bitmap bitmap;
        private Canvas canvas;
        private WeakHandler handler;
        private Movie movie;

        private bool activityClosed;
        public bool IsSoftKeyboardShowing { get; private set; }

        private MainActivityBase MainActivity
        {
            get
            {
                return MainActivityBase.MainActivityInstance;
            }
        }

        public LiveWallPaperPreferences(Context context) : base(context)
        {
        }

        public LiveWallPaperPreferences(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public LiveWallPaperPreferences(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        /// <summary>
        /// Recycling waits one second on a thread-pool task, so the bitmap stays valid for a short
        /// time after disposal; any failure is ignored.
        /// </summary>
        private void DisposeBitmapAsync()
        {
            System.Threading.Tasks.Task.Factory.StartNew(async () =>
            {
                try
                {
                    if (bitmap != null)
                    {
                        await Task.Delay(1000);
                        bitmap.Recycle();
                        bitmap.Dispose();
                    }
                }
                catch
                {

                }
            });
        }

        protected LiveWallPaperPreferences(nint javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {

        }

        /// <summary>
        /// Exceptions during measuring are reported through SendEmailForBenignException instead of
        /// propagating. The cast requires the Context to be a MainActivityBase.
        /// </summary>
        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            try
            {
                base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
            }
            catch (Exception exc)
            {
                BaseUtilities.SendEmailForBenignException((MainActivityBase)this.Context, exc, $"{nameof(LiveWallPaperPreferences)}.OnMeasure");
            }
        }

        /// <summary>
        /// The progress bar is shown first and hidden in the finally block, so it is cleared even
        /// when loading throws, unless the view was disposed in the meantime.
        /// </summary>
        internal async Task InitializeAsync()
        {
            Log.Info(TAG, "Inside InitializeAsync");
            liveWallpaperImageLoadingProgress = FindViewById<ProgressBar>(Resource.Id.liveWallpaperImageLoadingProgress);
            try
            {
                liveWallpaperImageLoadingProgress.Visibility = ViewStates.Visible;

                this.liveWallPaperImageView = FindViewById<ImageView>(Resource.Id.liveWallPaperImageView);

                liveWallpaperMaintainAspectRatio = FindViewById<IconizedSwitch>(Resource.Id.liveWallpaperMaintainAspectRatio);
                liveWallpaperMaintainAspectRatio.Checked = this.MainActivity.LauncherSettings.LiveWallperSettings.KeepAspect;

                // The handler is attached after Checked is set, so the initial value read from
                // settings is not written back.
                liveWallpaperMaintainAspectRatio.CheckedChange += LiveWallpaperMaintainAspectRatio_CheckedChange;

                this.movie = await LiveWallpaperService.CreateMovieAsync();
                // A view disposed while the movie loaded makes no bitmap, canvas or handler.
                if (isDisposed)
                {
                    return;
                }

                var metrics = this.MainActivity.Resources.DisplayMetrics;

                // The bitmap is ARGB_8888 at full screen size. At 1080 by 2340 pixels and 4 bytes
                // per pixel that is 10,108,800 bytes, which is why its release is handled
                // explicitly.
                this.bitmap = Bitmap.CreateBitmap(metrics.WidthPixels, metrics.HeightPixels, Bitmap.Config.Argb8888);
                this.canvas = new Canvas(this.bitmap);

                Action action = () =>
                {
                    this.DrawGifFramesToImageView();
                };

                handler = new WeakHandler(action);

                // The first frame is drawn directly; every later frame comes from the handler
                // posts.
                this.DrawGifFramesToImageView();
            }
            finally
            {
                if (!isDisposed)
                {
                    liveWallpaperImageLoadingProgress.Visibility = ViewStates.Gone;
                }
            }
        }

        private void LiveWallpaperMaintainAspectRatio_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            this.MainActivity.LauncherSettings.UpdateLiveWallperSettingsMaintainAspectRatio(liveWallpaperMaintainAspectRatio.Checked);
        }

        /// <summary>
        /// The null check on the handler also acts as the stop signal, since Dispose nulls it.
        /// activityClosed covers a close that happens before disposal finishes.
        /// </summary>
        private void DrawGifFramesToImageView()
        {
            if (!this.activityClosed && this.handler != null)
            {
                LiveWallpaperService.DrawMovieFrameToCanvas(movie, canvas, this.MainActivity.LauncherSettings.LiveWallperSettings, null);
                this.liveWallPaperImageView.SetImageBitmap(this.bitmap);
                handler.PostDelayed(50);
            }
        }

        /// <summary>
        /// The flag is set before Dispose, so a draw that is already queued returns without
        /// touching the released canvas.
        /// </summary>
        internal void OnActivityClose()
        {
            this.activityClosed = true;
            this.Dispose();
        }

        private bool isDisposed = false;
        private ProgressBar liveWallpaperImageLoadingProgress;

        /// <summary>
        /// The isDisposed guard makes a second call return at once; the flag is set only after the
        /// release work. Errors while clearing and disposing the canvas are ignored.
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

                liveWallPaperImageView.Dispose();

                handler?.Dispose();
                handler = null;

                try
                {
                    if (this.canvas != null)
                    {
                        this.canvas.DrawColor(Color.White);
                        this.canvas.Dispose();
                        this.canvas = null;
                    }
                }
                catch
                {

                }

                liveWallpaperMaintainAspectRatio.CheckedChange -= LiveWallpaperMaintainAspectRatio_CheckedChange;
                liveWallpaperMaintainAspectRatio?.Dispose();
                liveWallpaperMaintainAspectRatio = null;


                liveWallpaperImageLoadingProgress?.Dispose();
                liveWallpaperImageLoadingProgress = null;

                DisposeBitmapAsync();

                Log.Debug(TAG, "Disposed");
            }
            isDisposed = true;
            base.Dispose(disposing);
        }
    }
}
