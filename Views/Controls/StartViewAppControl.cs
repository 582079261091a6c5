/*
 * Sets up the app entry shown as a list row in the start view. After the shared base setup, it
 * stretches the row to the parent's full width with a height that wraps its content. It also keeps
 * the label on a single line, cut off with an ellipsis at the end.
 */
using System;
using Android.Content;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Com.TalmeRex.Launcher.WinX.Views.Controls
{
    public class StartViewAppControl : AppControlBase
    {
        public StartViewAppControl(MainActivity context)
           : base(context) { }

        public StartViewAppControl(MainActivity context, IAttributeSet attrs)
            : base(context, attrs) { }

        public StartViewAppControl(MainActivity context, IAttributeSet attrs, int defStyleAttr)
            : base(context, attrs, defStyleAttr) { }

        protected StartViewAppControl(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer) { }

        #region Overrides

        protected override void SetCustomConfiguration()
        {
            // Runs the base setup first, so the overrides below win over it.
            base.SetCustomConfiguration();

            LayoutParameters = new LinearLayout.LayoutParams(
                ViewGroup.LayoutParams.MatchParent,
                ViewGroup.LayoutParams.WrapContent);

            // Stops the label from wrapping, so a long name stays on one line and the ellipsis
            // applies.
            labelTextView.SetHorizontallyScrolling(true);
            labelTextView.Ellipsize = TextUtils.TruncateAt.End;
        }

        #endregion

    }
}
