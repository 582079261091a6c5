/*
 * Lays out a search-result entry as one full-width row whose label stays on a single line.
 */
using System;
using Android.Content;
using Android.Text;
using Android.Util;
using Android.Widget;

namespace Com.TalmeRex.Launcher.WinX.Views.Controls
{
    public class SearchViewAppControl : AppControlBase
    {
        public SearchViewAppControl(MainActivity context) : base(context) { }
        public SearchViewAppControl(MainActivity context, IAttributeSet attrs) : base(context, attrs) { }
        public SearchViewAppControl(MainActivity context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected SearchViewAppControl(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

        protected override void SetCustomConfiguration()
        {
            // After base setup, the label may grow to any width and does not wrap; text that does
            // not fit ends in an ellipsis, and the row fills its parent's width.
            base.SetCustomConfiguration();
            labelTextView.SetMaxWidth(int.MaxValue);
            LayoutParameters = new LinearLayout.LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent);
            labelTextView.SetHorizontallyScrolling(true);
            labelTextView.Ellipsize = TextUtils.TruncateAt.End;
        }
    }
}
