// Stand-in for Android.OS and Android.Net of .NET for Android.
namespace Android.OS { internal static class Namespace { } }
namespace Android.Net.Wifi { internal static class Namespace { } }
