// Stand-in for Android.Runtime of .NET for Android: the marker types that bound code names.
using System;

namespace Android.Runtime
{
    public enum JniHandleOwnership { }

    public interface IJavaObject : IDisposable { }

    [AttributeUsage(AttributeTargets.All)]
    public sealed partial class GeneratedEnumAttribute : Attribute { }
}

namespace Android.Runtime
{
    public partial class RaiseThrowableEventArgs : EventArgs
    {
        public RaiseThrowableEventArgs(Exception exception) { Exception = exception; }
        public Exception Exception { get; }
    }

    /// <summary>Exceptions that escape a UI-thread message are raised here before they are logged.</summary>
    public static partial class AndroidEnvironment
    {
        public static event EventHandler<RaiseThrowableEventArgs> UnhandledExceptionRaiser;
        internal static void Raise(Exception exception) => UnhandledExceptionRaiser?.Invoke(null, new RaiseThrowableEventArgs(exception));
    }

    public static partial class Extensions
    {
        public static T JavaCast<T>(this IJavaObject instance) where T : class, IJavaObject => instance as T;
    }
}
