/*
 * Desktop-style app entry whose label may grow to any width and whose layout fills the parent's
 * width; long presses are consumed without a menu or drag.
 */
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Com.TalmeRex.Launcher.WinX.Views.Controls
{
    public class DemoAppControl : DesktopAppControlBase
    {
        public DemoAppControl(Context context) : base(context)
        {
        }

        public DemoAppControl(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public DemoAppControl(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs,
            defStyleAttr)
        {
        }

        protected DemoAppControl(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// Runs the base configuration first so the click listeners stay, then lifts the label
        /// width limit, passes landscape to SetTextViewGravity and replaces the layout parameters
        /// with full-width ones.
        /// </summary>
        protected override void SetCustomConfiguration()
        {
            base.SetCustomConfiguration();
            labelTextView.SetMaxWidth(int.MaxValue);
            SetTextViewGravity(Android.Content.Res.Orientation.Landscape);
            LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent,
                ViewGroup.LayoutParams.WrapContent);
        }

        /// <summary>
        /// Returning true consumes the press, so neither menu nor drag starts; a focused
        /// right-click, which calls OnLongClick, does nothing either.
        /// </summary>
        public override bool OnLongClick(View v)
        {
            return true;
        }
    }
}
