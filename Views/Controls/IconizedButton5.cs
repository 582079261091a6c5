/*
 * IconizedButton under its own type name; its four constructors forward unchanged to the base, and
 * every layout, colour and behaviour is inherited from IconizedButton.
 */
using Android.Content.Res;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Com.TalmeRex.Launcher.WinX.Utility;

namespace Com.TalmeRex.Launcher.WinX.Views.Controls
{
    public class IconizedButton5 : IconizedButton
    {
        public IconizedButton5(Android.Content.Context context) : base(context)
        {           
        }

        public IconizedButton5(Android.Content.Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public IconizedButton5(Android.Content.Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        /// <summary>
        /// Used by the Xamarin.Android runtime to wrap an existing Java instance of this view.
        /// </summary>
        protected IconizedButton5(global::System.IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }
    }
}
