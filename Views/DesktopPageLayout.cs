using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Com.TalmeRex.Launcher.WinX.Utility;
using System;

namespace Com.TalmeRex.Launcher.WinX.Views
{
    /// <summary>
    /// One page of the desktop, holding its icons and widgets at grid positions. It tells the
    /// DesktopView which half was touched last, which page a drag is over and when an empty spot is
    /// double tapped, and a long press on an empty spot opens the desktop menu there.
    /// </summary>
    public class DesktopPageLayout : RelativeLayout
    {
        static readonly string TAG = "TalmeRexWinX_" + typeof(DesktopPageLayout).Name;

        float lastDownRawX;
        float lastDownRawY;
        DateTime lastEmptySpotDownTime = DateTime.MinValue;

        /// <summary>
        /// The index of this page among the desktops.
        /// </summary>
        public int PageIndex { get; set; }

        public DesktopPageLayout(Context context) : base(context)
        {
            Initialize();
        }

        public DesktopPageLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize();
        }

        public DesktopPageLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            Initialize();
        }

        protected DesktopPageLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        void Initialize()
        {
            LongClickable = true;
            LongClick += OnPageLongClick;
        }

        DesktopView DesktopView
        {
            get
            {
                var parent = Parent;
                while (parent != null && !(parent is DesktopView))
                {
                    parent = (parent as View)?.Parent;
                }
                return parent as DesktopView ?? MainActivity.MainActivityInstance?.FindViewById<DesktopView>(Resource.Id.view_desktop);
            }
        }

        public override bool OnInterceptTouchEvent(MotionEvent ev)
        {
            try
            {
                if (ev.Action == MotionEventActions.Down)
                {
                    lastDownRawX = ev.RawX;
                    lastDownRawY = ev.RawY;
                    DesktopView?.UpdateWhereUserTouchedLast((int)ev.RawX);
                }
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"OnInterceptTouchEvent. Exception: {exception}");
            }
            return base.OnInterceptTouchEvent(ev);
        }

        public override bool OnTouchEvent(MotionEvent e)
        {
            // Touches on an empty spot come here without passing OnInterceptTouchEvent. Two of
            // them within 400 ms are a double tap.
            if (e.Action == MotionEventActions.Down)
            {
                lastDownRawX = e.RawX;
                lastDownRawY = e.RawY;
                DesktopView?.UpdateWhereUserTouchedLast((int)e.RawX);
                if (BaseUtilities.IsTimeWithinThreshold(lastEmptySpotDownTime, 400))
                {
                    lastEmptySpotDownTime = DateTime.MinValue;
                    DesktopView?.OnDoubleTap();
                }
                else
                {
                    lastEmptySpotDownTime = DateTime.Now;
                }
            }
            return base.OnTouchEvent(e);
        }

        /// <summary>
        /// Opens the desktop menu at the spot pressed (in the DesktopView's coordinates).
        /// </summary>
        void OnPageLongClick(object sender, LongClickEventArgs e)
        {
            try
            {
                var desktopView = DesktopView;
                if (desktopView == null || desktopView.IsInScrollMode())
                {
                    e.Handled = false;
                    return;
                }
                var location = new int[2];
                desktopView.GetLocationOnScreen(location);
                desktopView.OnLongClick(new Point((int)lastDownRawX - location[0], (int)lastDownRawY - location[1]));
                e.Handled = true;
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"OnPageLongClick. Exception: {exception}");
            }
        }

        public override bool OnDragEvent(DragEvent e)
        {
            if (e.Action == DragAction.Entered || e.Action == DragAction.Location || e.Action == DragAction.Drop)
            {
                DesktopView?.UpdateActiveDesktopForDragAndDrop(PageIndex);
            }
            return base.OnDragEvent(e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                LongClick -= OnPageLongClick;
            }
            base.Dispose(disposing);
        }
    }
}
