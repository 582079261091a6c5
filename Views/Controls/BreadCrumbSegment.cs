/*
 * One clickable part of the breadcrumb row: it inflates its own layout, shows a folder name and,
 * on a tap, plays a press effect and hands itself back to the owning BreadCrumbControl, which
 * reads SegmentIndex to build its event. Initialize must run before taps or Dispose, since it sets
 * the parent, index and text view. Dispose clears the parent link and the tap handler and marks
 * the object, so later taps and repeated disposal do nothing.
 */
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Com.TalmeRex.Launcher.WinX.Utility;
using System;

namespace Com.TalmeRex.Launcher.WinX.Views.Controls
{
	public class BreadCrumbSegment : LinearLayout
    {
        private static readonly string TAG = "TalmeRexWinX_" + typeof(BreadCrumbSegment).Name;
        BreadCrumbControl parentControl;
        public BreadCrumbSegment(Context context) : base(context)
        {
            DrawViews(context);
        }

        public BreadCrumbSegment(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            DrawViews(context);
        }

        public BreadCrumbSegment(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            DrawViews(context);
        }

        protected BreadCrumbSegment(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public string SegmentName { get; set; }
        public int SegmentIndex { get; private set; }

        TextView textView;

        private void DrawViews(Context context)
        {
            LayoutInflater inflater = (LayoutInflater)context.GetSystemService(Context.LayoutInflaterService);
            inflater.Inflate(Resource.Layout.control_breadcrumb_segment, this);
            this.Focusable = true;
        }

        internal void Initialize(BreadCrumbControl parentControl, string segmentName, int segmentIndex)
        {
            // Width wraps the name and height fills the row, replacing any layout params the view
            // already had.
            this.LayoutParameters = new LayoutParams(LayoutParams.WrapContent, LayoutParams.MatchParent);
            this.parentControl = parentControl;
            this.SegmentName = segmentName;
            // Index in the parent's full Segments array, not a count among visible segments.
            this.SegmentIndex = segmentIndex;

            textView = FindViewById<TextView>(Resource.Id.controlBreadcrumb_textView);
            textView.Text = segmentName;
            textView.ConfigureAsyncButtonHandlers(OnSegmentClickedAsync);
        }

        private async void OnSegmentClickedAsync(object sender, EventArgs e)
        {
            // A tap handled after Dispose returns here, before the released text view or parent is
            // touched.
            if (isDisposed)
            {
                return;
            }
            await BaseUtilities.ShowPressEffectAsync((View)sender);
            // parentControl becomes null if Dispose runs while the press effect is being awaited.
            if (parentControl != null)
            {
                await parentControl.SegmentClickedAsync(this);
            }
        }

        bool isDisposed;
        /// <summary>
        /// The isDisposed guard makes a second call return early without touching released views.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (isDisposed)
            {
                return;
            }
            if (disposing)
            {
                parentControl = null;
                textView.RemoveButtonHandlers(OnSegmentClickedAsync);
                // The arrow icon is looked up again because no field holds it.
                FindViewById<CustomFontTextView>(Resource.Id.controlBreadcrumb_iconArrow)?.Dispose();
                textView?.Dispose();
            }
            isDisposed = true;
            base.Dispose(disposing);
        }
    }
}
