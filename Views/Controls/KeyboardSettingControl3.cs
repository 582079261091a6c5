/*
 * KeyboardSettingControl under a distinct type name; its four constructors each forward their
 * arguments unchanged to the base, leaving all behaviour to the base class.
 */
using Android.Content.Res;
using Android.Graphics;
using Android.Runtime;
using Android.Text.Util;
using Android.Util;
using Android.Views;
using Android.Widget;
using Com.TalmeRex.Launcher.WinX.Api;

namespace Com.TalmeRex.Launcher.WinX.Views.Controls
{
    public class KeyboardSettingControl3 : KeyboardSettingControl
    {
        public KeyboardSettingControl3(Android.Content.Context context) : base(context)
        {
        }

        public KeyboardSettingControl3(Android.Content.Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public KeyboardSettingControl3(Android.Content.Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        /// <summary>
        /// Needed by the Xamarin.Android runtime when it creates a managed wrapper for an existing
        /// Java view.
        /// </summary>
        protected KeyboardSettingControl3(global::System.IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }
    }
}
