// Stand-in for Android.Content and Android.Content.PM/Res of .NET for Android.
namespace Android.Content
{
    public class Intent : Java.Lang.Object { }
}

namespace Android.Content.PM
{
    public class LauncherActivityInfo : Java.Lang.Object
    {
        public string Label { get; set; }
    }
}

namespace Android.Content.Res
{
    public enum Orientation { Undefined = 0, Portrait = 1, Landscape = 2 }
}
