using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using System;

namespace Com.TalmeRex.Launcher.WinX.Views
{
    /// <summary>
    /// The root of main_layout: it holds the desktop, the taskbar and the taskbar panels. It
    /// watches every touch for the swipe gestures (up from the bottom part or down from the top
    /// part of the screen, on its left or right half) and hands them to the KeyboardService, which
    /// raises Swiped; the touch itself still goes to the views below.
    /// </summary>
    public class MainLayout : RelativeLayout
    {
        static readonly string TAG = "TalmeRexWinX_" + typeof(MainLayout).Name;

        /// <summary>
        /// A gesture starts in the bottom or top quarter of the screen.
        /// </summary>
        const int EdgeZoneDivisor = 4;

        /// <summary>
        /// Minimum vertical travel, in pixels.
        /// </summary>
        const int SwipeDistance = 150;

        float downX;
        float downY;
        bool gestureTracking;

        public MainLayout(Context context) : base(context)
        {
        }

        public MainLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public MainLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        protected MainLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public override bool OnInterceptTouchEvent(MotionEvent ev)
        {
            try
            {
                DetectSwipe(ev);
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"OnInterceptTouchEvent. Exception: {exception}");
            }
            return base.OnInterceptTouchEvent(ev);
        }

        public override bool OnTouchEvent(MotionEvent e)
        {
            try
            {
                DetectSwipe(e);
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"OnTouchEvent. Exception: {exception}");
            }
            // Keeps receiving the moves of a touch that no child took.
            return base.OnTouchEvent(e) || e.Action == MotionEventActions.Down;
        }

        void DetectSwipe(MotionEvent e)
        {
            var height = Height;
            switch (e.Action)
            {
                case MotionEventActions.Down:
                    downX = e.GetX();
                    downY = e.GetY();
                    gestureTracking = height > 0 && (downY > height - height / EdgeZoneDivisor || downY < height / EdgeZoneDivisor);
                    break;
                case MotionEventActions.Move:
                case MotionEventActions.Up:
                    // An icon that is being moved on the desktop makes no swipe.
                    if (!gestureTracking || FindViewById<DesktopView>(Resource.Id.view_desktop)?.MovingAppControl != null)
                    {
                        break;
                    }
                    var dx = e.GetX() - downX;
                    var dy = e.GetY() - downY;
                    if (Math.Abs(dy) < SwipeDistance || Math.Abs(dy) < 2 * Math.Abs(dx))
                    {
                        break;
                    }
                    gestureTracking = false;
                    OnSwipe(dy < 0, downX < Width / 2);
                    break;
                case MotionEventActions.Cancel:
                    gestureTracking = false;
                    break;
            }
        }

        /// <summary>
        /// An upward swipe counts when it started in the bottom part, a downward one when it
        /// started in the top part.
        /// </summary>
        void OnSwipe(bool up, bool fromLeft)
        {
            var mainActivity = Context as MainActivity;
            var keyboardService = mainActivity?.KeyboardService;
            if (keyboardService == null || !mainActivity.LauncherSettings.EnableGestures)
            {
                return;
            }
            var height = Height;
            if (up && downY > height - height / EdgeZoneDivisor)
            {
                if (fromLeft)
                {
                    keyboardService.OnSwipeUpFromLeft();
                }
                else
                {
                    keyboardService.OnSwipeUpFromRight();
                }
            }
            else if (!up && downY < height / EdgeZoneDivisor)
            {
                if (fromLeft)
                {
                    keyboardService.OnSwipeDownFromLeft();
                }
                else
                {
                    keyboardService.OnSwipeDownFromRight();
                }
            }
        }
    }
}
