/*
 * Adds no behaviour to CustomFontTextView: its four constructors only forward their arguments to
 * the matching base constructors and it declares nothing else, so it acts exactly as its base and
 * differs only in its type.
 */
using Android.Content;
using Android.Runtime;
using Android.Util;
using System;

namespace Com.TalmeRex.Launcher.WinX.Views.Controls
{
    /// <summary>
    /// A glyph view made in code: the "+" marks of the desktop grid.
    /// </summary>
    public class CustomFontTextView2 : CustomFontTextView
    {
        public CustomFontTextView2(Context context) : base(context)
        {
        }

        public CustomFontTextView2(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public CustomFontTextView2(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        protected CustomFontTextView2(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }
    }
}
