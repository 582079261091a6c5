// Stand-in for the Java.Lang bindings of .NET for Android: plain managed objects, no JNI.
using System;
using Android.Runtime;

namespace Java.Lang
{
    /// <summary>Base of every bound Java type; Handle is only a number here.</summary>
    public partial class Object : IDisposable, IJavaObject
    {
        public Object() { }
        public Object(IntPtr handle, JniHandleOwnership transfer) { Handle = handle; }
        public IntPtr Handle { get; private set; }
        public bool IsDisposed { get; private set; }
        public void Dispose() { if (!IsDisposed) { IsDisposed = true; Dispose(true); GC.SuppressFinalize(this); } }
        protected virtual void Dispose(bool disposing) { }
    }
}
