using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using AndroidX.ViewPager.Widget;
using Com.TalmeRex.Launcher.WinX.Views.Controls;
using System;

namespace Com.TalmeRex.Launcher.WinX.Views
{
    /// <summary>
    /// The pager of the desktop pages. While an icon is being moved on the desktop it does not
    /// take the touch, so the move is not read as a page swipe.
    /// </summary>
    public class LauncherViewPager : ViewPager
    {
        static readonly string TAG = "TalmeRexWinX_" + typeof(LauncherViewPager).Name;

        public LauncherViewPager(Context context) : base(context)
        {
        }

        public LauncherViewPager(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        protected LauncherViewPager(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// An icon's long press allows it to be moved with the touch (its first Move then makes it
        /// the desktop's moving control).
        /// </summary>
        bool IsIconMoving => DesktopAppControlBase.CanAppBeMovedWithTouch || FindDesktopView()?.MovingAppControl != null;

        DesktopView FindDesktopView()
        {
            var parent = Parent;
            while (parent != null && !(parent is DesktopView))
            {
                parent = (parent as View)?.Parent;
            }
            return parent as DesktopView;
        }

        public override bool OnInterceptTouchEvent(MotionEvent ev)
        {
            try
            {
                // A new touch moves no icon until its own long press allows it.
                if (ev.Action == MotionEventActions.Down)
                {
                    DesktopAppControlBase.CanAppBeMovedWithTouch = false;
                }
                return !IsIconMoving && base.OnInterceptTouchEvent(ev);
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"OnInterceptTouchEvent. Exception: {exception}");
                return false;
            }
        }

        public override bool OnTouchEvent(MotionEvent e)
        {
            try
            {
                return !IsIconMoving && base.OnTouchEvent(e);
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"OnTouchEvent. Exception: {exception}");
                return false;
            }
        }
    }
}
