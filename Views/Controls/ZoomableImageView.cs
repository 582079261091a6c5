using System;
using System.IO;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Com.TalmeRex.Launcher.WinX.Views.Controls
{
    /// <summary>
    /// An image of the media viewer that a double tap zooms in and out and that turns by quarter
    /// turns. While zoomed it asks the viewer to stop swiping pages.
    /// </summary>
    public class ZoomableImageView : ImageView
    {
        private static readonly string TAG = "TalmeRexWinX_" + typeof(ZoomableImageView).Name;

        private const float ZoomedScale = 2f;
        private const int DoubleTapMilliseconds = 300;

        private DateTime lastTapTime = DateTime.MinValue;
        private float zoomScale = 1f;

        public event EventHandler OnEnableSwipe;
        public event EventHandler OnDisableSwipe;

        public ZoomableImageView(Context context) : base(context) { Initialize(); }
        public ZoomableImageView(Context context, IAttributeSet attrs) : base(context, attrs) { Initialize(); }
        public ZoomableImageView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { Initialize(); }
        protected ZoomableImageView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        private void Initialize()
        {
            SetScaleType(ScaleType.FitCenter);
            SwipingEnabled = true;
        }

        /// <summary>
        /// Whether the pager may swipe away from this image.
        /// </summary>
        public bool SwipingEnabled { get; set; }

        public bool IsZoomedIn()
        {
            return zoomScale > 1f;
        }

        public void ResetZoom()
        {
            SetZoom(1f);
        }

        /// <summary>
        /// Turns the image a further quarter turn clockwise.
        /// </summary>
        public void RotateView()
        {
            Rotation = (Rotation + 90f) % 360f;
        }

        /// <summary>
        /// Shows the first frame of a GIF read from the stream.
        /// </summary>
        public async Task SetGIFImageStreamAsync(Stream stream)
        {
            try
            {
                var bitmap = await BitmapFactory.DecodeStreamAsync(stream);
                if (bitmap != null)
                {
                    SetImageBitmap(bitmap);
                }
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"SetGIFImageStreamAsync. Exception: {exception}");
            }
        }

        private void SetZoom(float scale)
        {
            zoomScale = scale;
            ScaleX = scale;
            ScaleY = scale;
            SwipingEnabled = scale <= 1f;
            if (SwipingEnabled)
            {
                OnEnableSwipe?.Invoke(this, EventArgs.Empty);
            }
            else
            {
                OnDisableSwipe?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Two taps within the double-tap time toggle the zoom.
        /// </summary>
        public override bool OnTouchEvent(MotionEvent e)
        {
            if (e.Action == MotionEventActions.Up)
            {
                var now = DateTime.Now;
                if ((now - lastTapTime).TotalMilliseconds <= DoubleTapMilliseconds)
                {
                    lastTapTime = DateTime.MinValue;
                    SetZoom(IsZoomedIn() ? 1f : ZoomedScale);
                }
                else
                {
                    lastTapTime = now;
                }
            }

            return true;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                OnEnableSwipe = null;
                OnDisableSwipe = null;
            }

            base.Dispose(disposing);
        }
    }
}
