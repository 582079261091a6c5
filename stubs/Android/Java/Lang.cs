// Stand-in for the Java.Lang bindings of .NET for Android: plain managed objects, no JNI.
using System;
using System.Linq;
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

        /// <summary>A .NET value carried as a Java object (as Java.Lang.Integer / String are).</summary>
        private object boxed;
        /// <summary>
        /// An int becomes a plain Object wrapping the .NET value, which then drives Equals, hashing
        /// and ToString; the binding makes a Java.Lang.Integer instead.
        /// </summary>
        public static implicit operator Object(int value) => new Object { boxed = value };
        public static implicit operator Object(string value) => value == null ? null : new Object { boxed = value };
        public static explicit operator int(Object value) => (int)value.boxed;
        public static explicit operator string(Object value) => value?.boxed is string s ? s : value?.ToString();
        public override bool Equals(object obj) => boxed == null ? ReferenceEquals(this, obj) : obj is Object o && Equals(boxed, o.boxed);
        public override int GetHashCode() => boxed?.GetHashCode() ?? base.GetHashCode();
        public override string ToString() => boxed?.ToString() ?? base.ToString();
        public Class Class => Class.FromType(GetType());
    }

    public partial interface ICharSequence : IJavaObject { int Length() => ToString().Length; }

    public sealed partial class String : Object, ICharSequence
    {
        private readonly string value;
        public String(string value) { this.value = value; }
        public override string ToString() => value;
    }

    public sealed partial class Class : Object
    {
        internal Type Type;
        public static Class FromType(Type type) => new Class { Type = type };

        /// <summary>A public method by its Java (camelCase) name.</summary>
        public Reflect.Method GetMethod(string name, params Class[] parameterTypes) =>
            Type.GetMethods().FirstOrDefault(m => string.Equals(m.Name, name, StringComparison.OrdinalIgnoreCase)) is System.Reflection.MethodInfo m
                ? new Reflect.Method { Info = m } : throw new NoSuchMethodException(name);
    }

    public partial class Throwable : System.Exception
    {
        public Throwable(string message) : base(message) { }
    }

    public partial class Exception : Throwable
    {
        public Exception(string message) : base(message) { }
    }

    public partial class RuntimeException : Exception { public RuntimeException(string message) : base(message) { } }
    public partial class IllegalStateException : RuntimeException { public IllegalStateException(string message) : base(message) { } }
    public partial class NoSuchMethodException : Exception { public NoSuchMethodException(string message) : base(message) { } }
    public partial class SecurityException : RuntimeException { public SecurityException(string message) : base(message) { } }
}

namespace Java.Lang.Reflect
{
    public sealed partial class Method : Object
    {
        internal System.Reflection.MethodInfo Info;
        /// <summary>
        /// Runs the .NET method by reflection, and a result that is not a Java.Lang.Object becomes
        /// null.
        /// </summary>
        public Object Invoke(Object obj, params Object[] args) => Info.Invoke(obj, args) as Object;
    }
}

namespace Java.IO
{
    public partial class File : Java.Lang.Object
    {
        public File(string path) { Path = path; }
        public string Path { get; }
        public string AbsolutePath => System.IO.Path.GetFullPath(Path);
        public bool Exists() => System.IO.File.Exists(Path) || System.IO.Directory.Exists(Path);
        public override string ToString() => Path;
    }
}

namespace Java.Util
{
    public sealed partial class Locale : Java.Lang.Object
    {
        private readonly System.Globalization.CultureInfo culture;
        public Locale(string tag) { culture = new System.Globalization.CultureInfo(tag); }
        /// <summary>
        /// Uses the .NET current culture, or en-US when its name is empty, instead of the JVM
        /// default locale.
        /// </summary>
        public static Locale Default => new Locale(System.Globalization.CultureInfo.CurrentCulture.Name is { Length: > 0 } name ? name : "en-US");
        public string ToLanguageTag() => culture.Name;
        public override string ToString() => culture.Name.Replace('-', '_');
    }
}
