/*
 * IconizedButton under a distinct type name, adding only four constructors that each hand their
 * arguments to the base, so all its layout, colours and behaviour are inherited.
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
    public class IconizedButton4 : IconizedButton
    {
        public IconizedButton4(Android.Content.Context context) : base(context)
        {
        }

        public IconizedButton4(Android.Content.Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public IconizedButton4(Android.Content.Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        /// <summary>
        /// Used by the Xamarin.Android runtime to wrap an existing Java instance of this view.
        /// </summary>
        protected IconizedButton4(global::System.IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }
    }
}
