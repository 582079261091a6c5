using Android.Content;
using Android.Runtime;
using Android.Util;
using System;

namespace Com.TalmeRex.Launcher.WinX.Views.Controls
{
    /// <summary>
    /// A text view that shows icon-font glyphs (button icons of the taskbar, menus and controls); its text is the glyph.
    /// </summary>
    public class CustomFontTextView : Android.Widget.TextView
    {
        public CustomFontTextView(Context context) : base(context)
        {
        }

        public CustomFontTextView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public CustomFontTextView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        protected CustomFontTextView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }
    }
}
