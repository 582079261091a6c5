// Stand-in for Android.App of .NET for Android.
namespace Android.App
{
    public enum Result { Canceled = 0, FirstUser = 1, Ok = -1 }
}
