/*
 * A subclass of CustomFontTextView with no members of its own: each of its four constructors
 * forwards to the matching base constructor, including the JNI handle one, so it acts exactly as
 * its base and differs from it only in its type.
 */
using Android.Content;
using Android.Runtime;
using Android.Util;
using System;

namespace Com.TalmeRex.Launcher.WinX.Views.Controls
{
    /// <summary>
    /// The taskbar's battery percentage text; the taskbar sizes it with the small text size.
    /// </summary>
    public class CustomFontTextView_batteryPercentage : CustomFontTextView
    {
        public CustomFontTextView_batteryPercentage(Context context) : base(context)
        {
        }

        public CustomFontTextView_batteryPercentage(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public CustomFontTextView_batteryPercentage(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        protected CustomFontTextView_batteryPercentage(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }
    }
}
