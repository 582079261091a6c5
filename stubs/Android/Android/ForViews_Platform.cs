// Stand-in parts of stubviews' Android.Views / Android.Widget / AndroidX.Fragment types that the
// platform side needs before stubviews' own files exist. Remove each part once stubviews has it.
using System;
using Android.Content;
using Android.Runtime;

namespace Android.Views
{
    public enum Keycode { A = 29, Back = 4, CtrlLeft = 113, CtrlRight = 114 }
    public enum KeyEventActions { Down = 0, Up = 1 }
    public enum SoftInput { AdjustNothing = 48 }
    public enum LayoutDirection { Ltr = 0, Rtl = 1 }

    public partial class KeyEvent : Java.Lang.Object
    {
        public KeyEvent(KeyEventActions action, Keycode code) { }
    }

    public partial class ViewGroup : View { }

    public partial class Window : Java.Lang.Object
    {
        public Window(Context context) { }
        public void SetContentView(View view) { }
        public View FindViewById(int id) => null;
    }

    public partial class LayoutInflater : Java.Lang.Object
    {
        public static LayoutInflater From(Context context) => new LayoutInflater();
        public View Inflate(int resource, ViewGroup root) => null;
    }
}

namespace Android.Runtime
{
    public static partial class Screen { internal static void Close(Android.Views.Window window) { } }
}

namespace Android.Widget
{
    public partial class FrameLayout : Android.Views.ViewGroup
    {
        public FrameLayout(Context context) { }
        protected FrameLayout(IntPtr javaReference, JniHandleOwnership transfer) { }
    }
}

namespace AndroidX.AppCompat.App
{
    public partial class AppCompatActivity : Android.App.Activity { }
}
