/*
 * A CustomFontTextView made into a round glyph button: each constructor except the JNI one makes
 * it clickable and focusable, centres the glyph and paints the unpressed button colour with a
 * radius of 1000 and the first outline colour. ButtonIcon only reads and writes Text.
 */
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Com.TalmeRex.Launcher.WinX.Utility;
using System;

namespace Com.TalmeRex.Launcher.WinX.Views.Controls
{
    /// <summary>
    /// A round glyph button (the arrows and close button of the resize dialogs).
    /// </summary>
    public class RoundedIcon : CustomFontTextView
    {
        public RoundedIcon(Context context) : base(context)
        {
            DrawViews();
        }

        public RoundedIcon(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            DrawViews();
        }

        public RoundedIcon(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            DrawViews();
        }

        protected RoundedIcon(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        void DrawViews()
        {
            // Set here because a plain text view takes neither clicks nor focus by default.
            Clickable = true;
            Focusable = true;
            Gravity = GravityFlags.Center;
            this.SetRoundedViewColorAndRadius(ThemeUtilities.UnpressedButtonColor, 1000, ThemeUtilities.OutlineColor1);
        }

        /// <summary>
        /// The glyph shown.
        /// </summary>
        public string ButtonIcon
        {
            get => Text;
            set => Text = value;
        }
    }
}
