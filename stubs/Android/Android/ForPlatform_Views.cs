// Stand-in parts of stubplatform's classes that the view stand-in needs before they are merged
// (Context, Resources, Looper/Handler, Activity, Graphics, Java.Lang, Phone, Device): signatures
// only, to be folded into stubplatform's files at merge; see /work/coord/NOTES.md.
using System;
using System.Xml.Linq;

namespace Android.Content
{
    public partial class Context : Java.Lang.Object
    {
        public virtual Res.Resources Resources => throw new NotImplementedException();
    }
    public partial class ClipData : Java.Lang.Object { public static ClipData NewPlainText(string label, string text) => new ClipData(); }
}

namespace Android.Content.Res
{
    public partial class Resources : Java.Lang.Object
    {
        public XDocument LoadXmlResource(int id) => throw new NotImplementedException();
        public int GetIdentifier(string name, string defType, string defPackage) => throw new NotImplementedException();
        public string GetResourceEntryName(int resid) => throw new NotImplementedException();
        public string GetString(int id) => throw new NotImplementedException();
        public string[] GetStringArray(int id) => throw new NotImplementedException();
        public float GetDimension(int id) => throw new NotImplementedException();
        public bool GetBoolean(int id) => throw new NotImplementedException();
        public int GetInteger(int id) => throw new NotImplementedException();
        public Graphics.Drawables.Drawable GetDrawable(int id) => throw new NotImplementedException();
        public Util.DisplayMetrics DisplayMetrics => throw new NotImplementedException();
    }
    public partial class ColorStateList : Java.Lang.Object { }
}

namespace Android.Util
{
    public partial class DisplayMetrics : Java.Lang.Object { public float Density { get; set; } = 1; public float Xdpi { get; set; } = 160; }
}

namespace Android.App
{
    public partial class Activity : Content.Context { }
}

namespace Android.OS
{
    public partial class Looper : Java.Lang.Object { public static Looper MainLooper => throw new NotImplementedException(); }
    public partial class Handler : Java.Lang.Object
    {
        public Handler(Looper looper) { }
        public bool Post(Action action) => throw new NotImplementedException();
        public bool PostDelayed(Action action, long delayMillis) => throw new NotImplementedException();
    }
    public partial class Message : Java.Lang.Object { }
    public partial class Bundle : Java.Lang.Object { }
    public interface IBinder : Runtime.IJavaObject { }
}

namespace Android.Graphics
{
    public partial struct Color { }
    public partial class Canvas : Java.Lang.Object { }
    public partial class Paint : Java.Lang.Object { }
    public partial class Rect : Java.Lang.Object { public void Set(int left, int top, int right, int bottom) { } }
    public partial class Typeface : Java.Lang.Object { }
    public enum TypefaceStyle { Normal = 0, Bold = 1, Italic = 2, BoldItalic = 3 }
}

namespace Android.Media
{
    public partial class MediaPlayer : Java.Lang.Object { public interface IOnCompletionListener : Runtime.IJavaObject { void OnCompletion(MediaPlayer mp); } }
}

namespace Android.Runtime
{
    public static partial class Phone
    {
        public static void Run(Action action) => action();
        public static T Run<T>(Func<T> func) => func();
        public static void Print(string line) => Console.WriteLine(line);
    }
    public static partial class Device
    {
        public static int ScreenWidth => 0;
        public static int ScreenHeight => 0;
    }
}

namespace Java.Lang
{
    public interface ICharSequence : Android.Runtime.IJavaObject { }
    public partial class String : Object, ICharSequence { public String(string value) { } }
    public partial class IllegalStateException : System.Exception { public IllegalStateException(string message) : base(message) { } }
    public partial class Object
    {
        public static implicit operator Object(int value) => throw new NotImplementedException();
        public static implicit operator Object(string value) => throw new NotImplementedException();
        public static explicit operator int(Object value) => throw new NotImplementedException();
        public static explicit operator string(Object value) => throw new NotImplementedException();
    }
}
