// Stand-in for Android.OS of .NET for Android: one UI thread with a Looper and a message queue on
// a virtual clock (Phone.Wait advances it), Handler, Bundle, Build.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Android.OS
{
    /// <summary>Named values, as an intent's extras or saved state.</summary>
    public partial class Bundle : Java.Lang.Object
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();
        public ICollection<string> Keys => values.Keys;
        public object Get(string key) => values.TryGetValue(key, out var v) ? v : null;
        public int GetInt(string key, int defaultValue) => Get(key) is int v ? v : defaultValue;
        public bool GetBoolean(string key, bool defaultValue) => Get(key) is bool v ? v : defaultValue;
        public IParcelable GetParcelable(string key) => Get(key) as IParcelable;
        internal void Put(string key, object value) => values[key] = value;
    }

    public partial interface IParcelable : Android.Runtime.IJavaObject { }

    public enum BuildVersionCodes { M = 23, P = 28, R = 30, UpsideDownCake = 34 }

    public static partial class Build
    {
        /// <summary>The device JSON's "sdk" (an older Android, for example 28), else 34.</summary>
        public static partial class VERSION { public static BuildVersionCodes SdkInt => (BuildVersionCodes)Android.Runtime.Device.Get("sdk", (int)BuildVersionCodes.UpsideDownCake); }
    }

    /// <summary>External storage is the device folder's storage/.</summary>
    public static partial class Environment
    {
        public static Java.IO.File ExternalStorageDirectory => new Java.IO.File(Android.Runtime.Device.StorageFolder);
        public static bool IsExternalStorageManager => !Android.Runtime.Device.List("deniedPermissions").Any(p => (string)p == "android.permission.MANAGE_EXTERNAL_STORAGE");
    }

    public enum BatteryProperty { Capacity = 4 }

    /// <summary>The device JSON's "battery": { "level", "charging" }.</summary>
    public partial class BatteryManager : Java.Lang.Object
    {
        public bool IsCharging => Android.Runtime.Device.Get("battery.charging", false);
        public int GetIntProperty(int id) => id == (int)BatteryProperty.Capacity ? Android.Runtime.Device.Get("battery.level", 100) : int.MinValue;
    }

    public static partial class SystemClock
    {
        /// <summary>Milliseconds of the virtual clock since the phone started.</summary>
        public static long UptimeMillis() => MessageQueue.Now;
    }

    public partial interface IBinder : Android.Runtime.IJavaObject { }

    public partial class Message : Java.Lang.Object { }

    public sealed partial class UserHandle : Java.Lang.Object { }

    public static partial class Process
    {
        public static UserHandle MyUserHandle() => Owner;
        internal static readonly UserHandle Owner = new UserHandle();
    }

    public static partial class StrictMode
    {
        public static void SetVmPolicy(VmPolicy policy) { }
        public sealed partial class VmPolicy : Java.Lang.Object
        {
            public sealed partial class Builder : Java.Lang.Object { public VmPolicy Build() => new VmPolicy(); }
        }
    }

    /// <summary>The UI thread's loop: runs the queue's due messages one at a time.</summary>
    public sealed partial class Looper : Java.Lang.Object
    {
        internal readonly MessageQueue Queue = new MessageQueue();
        internal Thread Thread;
        public static Looper MainLooper { get; internal set; }
        public static Looper MyLooper() => MainLooper != null && Thread.CurrentThread == MainLooper.Thread ? MainLooper : null;

        /// <summary>Starts the main looper's thread, marked as the phone's work, with a SynchronizationContext that posts to it.</summary>
        internal static void StartMain()
        {
            var looper = new Looper();
            MainLooper = looper;
            looper.Thread = new Thread(() =>
            {
                Android.Runtime.Phone.PhoneWork.Value = true;
                SynchronizationContext.SetSynchronizationContext(new LooperSynchronizationContext(looper));
                looper.Queue.Loop();
            }) { IsBackground = true, Name = "main" };
            looper.Thread.Start();
        }

        private sealed class LooperSynchronizationContext : SynchronizationContext
        {
            private readonly Looper looper;
            public LooperSynchronizationContext(Looper looper) { this.looper = looper; }
            public override void Post(SendOrPostCallback d, object state) => looper.Queue.Enqueue(null, () => d(state), null, 0);
            public override void Send(SendOrPostCallback d, object state) => Android.Runtime.Phone.Run(() => d(state));
            public override SynchronizationContext CreateCopy() => this;
        }
    }

    /// <summary>Messages ordered by due time on the virtual clock; a failing message is reported and the loop goes on.</summary>
    public sealed partial class MessageQueue : Java.Lang.Object
    {
        private sealed record Message(Handler Target, Action Action, object Key, long When, long Seq);
        private readonly List<Message> messages = new List<Message>();
        private long seq;
        private bool running, quit;
        internal static long Now;

        internal void Enqueue(Handler target, Action action, object key, long delay)
        {
            lock (this) { messages.Add(new Message(target, action, key, Now + Math.Max(0, delay), seq++)); Monitor.PulseAll(this); }
        }

        internal void Remove(Handler target, object key)
        {
            lock (this) messages.RemoveAll(m => m.Target == target && (key == null || Equals(m.Key, key)));
        }

        private Message NextDue() => messages.Where(m => m.When <= Now).OrderBy(m => m.When).ThenBy(m => m.Seq).FirstOrDefault();

        /// <summary>Due time of the first message that is not due yet, or null.</summary>
        internal long? NextLater() { lock (this) return messages.Count == 0 ? null : messages.Min(m => m.When); }

        /// <summary>Blocks until nothing is due and no message is running.</summary>
        internal void WaitIdle() { lock (this) while (running || NextDue() != null) Monitor.Wait(this); }

        internal void Advance(long to) { lock (this) { Now = Math.Max(Now, to); Monitor.PulseAll(this); } }

        internal void Quit() { lock (this) { quit = true; Monitor.PulseAll(this); } }

        internal void Loop()
        {
            while (true)
            {
                Message next;
                lock (this)
                {
                    running = false;
                    Monitor.PulseAll(this);
                    while (!quit && (next = NextDue()) == null) Monitor.Wait(this);
                    if (quit) return;
                    next = NextDue();
                    messages.Remove(next);
                    running = true;
                }
                try { next.Action(); }
                catch (System.Exception ex)
                {
                    Android.Runtime.AndroidEnvironment.Raise(ex);
                    Android.Util.Log.Error("AndroidRuntime", $"Uncaught exception on the UI thread: {ex}");
                }
            }
        }
    }

    public partial class Handler : Java.Lang.Object
    {
        public Handler(Looper looper) { Looper = looper; }
        public Looper Looper { get; }
        public bool Post(Action action) => PostDelayed(action, 0);
        public bool PostDelayed(Action action, long delayMillis) { Looper.Queue.Enqueue(this, action, action, delayMillis); return true; }
        public void RemoveCallbacks(Action action) => Looper.Queue.Remove(this, action);
    }
}
