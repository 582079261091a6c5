/*
 * Builds one colour swatch. Initialize parses the colour onto an inner square view, sizes this
 * frame to hold it plus an outline-wide padding on every side, and makes the frame clickable. The
 * frame's own background shows through that padding as the outline, so setting Selected repaints
 * it with ThemeUtilities.OutlineColor1 or clears it to transparent.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Com.TalmeRex.Launcher.WinX.Utility;

namespace Com.TalmeRex.Launcher.WinX.Views.Controls
{
    /// <summary>
    /// One colour swatch of the colour picker; the selected swatch is drawn with an outline.
    /// </summary>
    public class ThumbnailColorControl : FrameLayout
    {
        private static readonly string TAG = "TalmeRexWinX_" + typeof(ThumbnailColorControl).Name;

        private const int SwatchSizeDp = 32;
        private const int OutlineDp = 3;

        public ThumbnailColorControl(Context context) : base(context) { }
        public ThumbnailColorControl(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public ThumbnailColorControl(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected ThumbnailColorControl(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        /// <summary>
        /// The swatch's colour as given to Initialize ("#AARRGGBB").
        /// </summary>
        public string ThemeColor { get; private set; }

        private View swatch;

        public void Initialize(string themeColor)
        {
            try
            {
                ThemeColor = themeColor;
                float density = Resources.DisplayMetrics.Density;
                // Sizes are dp times density, truncated to whole pixels. At density 2.0 the swatch
                // is 64 px and the outline 6 px, so the frame is 64 + 2 * 6 = 76 px square.
                int size = (int)(SwatchSizeDp * density);
                int outline = (int)(OutlineDp * density);
                LayoutParameters = new LayoutParams(size + 2 * outline, size + 2 * outline);
                SetPadding(outline, outline, outline, outline);
                swatch = new View(Context);
                // Color.ParseColor throws on a string it cannot parse. The catch then logs it,
                // with ThemeColor already set and the remaining steps skipped.
                swatch.SetBackgroundColor(Color.ParseColor(themeColor));
                AddView(swatch, new LayoutParams(size, size));
                Clickable = true;
                UpdateOutline();
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"Initialize. Exception: {exception}");
            }
        }

        /// <summary>
        /// This hides the base property with new, so the outline is updated only when Selected is
        /// set through this type, not through a View reference.
        /// </summary>
        public new bool Selected
        {
            get => base.Selected;
            set
            {
                base.Selected = value;
                UpdateOutline();
            }
        }

        private void UpdateOutline()
        {
            SetBackgroundColor(Selected ? ThemeUtilities.OutlineColor1 : Color.Transparent);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                swatch?.Dispose();
                swatch = null;
            }

            base.Dispose(disposing);
        }
    }
}
