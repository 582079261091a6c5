// Stand-in for Android.Views of .NET for Android: views are plain objects in a tree.
namespace Android.Views
{
    public class View : Java.Lang.Object { }
}

namespace Android.Views.Animations
{
    public class Animation : Java.Lang.Object { }
}
