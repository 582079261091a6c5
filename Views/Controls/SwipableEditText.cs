/*
 * Raises OnSwipeLeft or OnSwipeRight when a touch lifts far enough from where it went down, moving
 * mostly sideways. The Down event stores the start point and the following Up measures against it,
 * while every event still reaches the base editor.
 */
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using System;

namespace Com.TalmeRex.Launcher.WinX.Views.Controls
{
    /// <summary>
    /// A text editor that reports a horizontal swipe across it (the notepad page passes it on to
    /// the media viewer to go to the next or previous file).
    /// </summary>
    public class SwipableEditText : EditText
    {
        static readonly string TAG = "TalmeRexWinX_" + typeof(SwipableEditText).Name;

        /// <summary>
        /// Minimum horizontal travel of a swipe, in pixels.
        /// </summary>
        const int SwipeDistance = 150;

        /// <summary>
        /// Screen coordinates of the last Down, so the distance does not depend on where the view
        /// sits on screen.
        /// </summary>
        float downX;
        float downY;

        public event EventHandler OnSwipeLeft;
        public event EventHandler OnSwipeRight;

        public SwipableEditText(Context context) : base(context)
        {
        }

        public SwipableEditText(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public SwipableEditText(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        protected SwipableEditText(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public override bool OnTouchEvent(MotionEvent e)
        {
            try
            {
                switch (e.Action)
                {
                    case MotionEventActions.Down:
                        downX = e.RawX;
                        downY = e.RawY;
                        break;
                    case MotionEventActions.Up:
                        // With dx = -200 and dy = 60, 200 ≥ 150 and 200 > 120, so OnSwipeLeft
                        // fires. With dx = 160 and dy = 90, 160 < 180, so nothing fires.
                        var dx = e.RawX - downX;
                        var dy = e.RawY - downY;
                        // A swipe is mostly horizontal.
                        if (Math.Abs(dx) >= SwipeDistance && Math.Abs(dx) > 2 * Math.Abs(dy))
                        {
                            (dx < 0 ? OnSwipeLeft : OnSwipeRight)?.Invoke(this, EventArgs.Empty);
                        }
                        break;
                }
            }
            catch (Exception exception)
            {
                // The exception is only logged, so the event still reaches the base editor below.
                Log.Error(TAG, $"OnTouchEvent. Exception: {exception}");
            }
            // The base result is returned even after a swipe, so typing, the cursor and selection
            // keep working.
            return base.OnTouchEvent(e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Dropping the handlers releases the subscribers this view would otherwise keep
                // referenced.
                OnSwipeLeft = null;
                OnSwipeRight = null;
            }
            base.Dispose(disposing);
        }
    }
}
