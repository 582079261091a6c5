// Stand-in for the phone around the app: the host that starts the launcher activity on the UI
// thread and plays the user and the system (keys, Home, installs, notifications, results).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;

namespace Android.Runtime
{
    public static partial class Phone
    {
        public static Activity Activity { get; private set; }
        internal static readonly List<(BroadcastReceiver Receiver, IntentFilter Filter)> Receivers = new List<(BroadcastReceiver, IntentFilter)>();
        private static Android.Service.Notification.NotificationListenerService listener;

        /// <summary>Loads the device, starts the UI thread and brings the activity through OnCreate, OnStart, OnResume.
        /// A new start forgets the previous phone's receivers, services, results, bindings and open preferences.</summary>
        public static void Start(string deviceFolder, Type activityType)
        {
            Looper.MainLooper?.Queue.Quit();
            listener = null;
            Receivers.Clear();
            Pending.Clear();
            SharedPreferences.open.Clear();
            Android.Service.Notification.NotificationListenerService.active.Clear();
            Android.Appwidget.AppWidgetManager.Bound.Clear();
            Android.App.Admin.DevicePolicyManager.Active.Clear();
            Android.Hardware.Camera2.CameraManager.Callbacks.Clear();
            Device.Load(deviceFolder);
            for (int sample = 0; sample < 5; sample++, Thread.Sleep(2)) hostBusy = Math.Min(hostBusy, BusyPoolThreads());
            Looper.StartMain();
            Run(() =>
            {
                Activity = (Activity)Activator.CreateInstance(activityType);
                Activity.Intent = new Intent(Intent.ActionMain).AddCategory(Intent.CategoryHome);
                Activity.PerformCreate();
                Activity.PerformStart();
                Activity.PerformResume();
            });
            Idle();
        }

        internal static void Replace(Activity activity) => Activity = activity;

        /// <summary>Runs code on the UI thread and waits for it; its exception comes back to the caller.</summary>
        public static void Run(Action action) => Run<object>(() => { action(); return null; });

        public static T Run<T>(Func<T> func)
        {
            if (Looper.MyLooper() != null) return func();
            T result = default;
            ExceptionDispatchInfo error = null;
            using var done = new ManualResetEventSlim();
            Looper.MainLooper.Queue.Enqueue(null, () =>
            {
                try { result = func(); }
                catch (Exception ex) { error = ExceptionDispatchInfo.Capture(ex); }
                finally { done.Set(); }
            }, null, 0);
            done.Wait();
            error?.Throw();
            return result;
        }

        /// <summary>Pool threads the host itself keeps busy (a test runner's), the caller's own aside: the fewest seen busy
        /// at a start or an idle check, so that work running by chance when a phone starts is not taken for the host's.</summary>
        private static int hostBusy = int.MaxValue;

        private static int BusyPoolThreads()
        {
            ThreadPool.GetMaxThreads(out int max, out _);
            ThreadPool.GetAvailableThreads(out int available, out _);
            return max - available - (Thread.CurrentThread.IsThreadPoolThread ? 1 : 0);
        }

        /// <summary>Waits until the UI thread has nothing due and no background work is queued or running
        /// (beyond the host's own pool threads), steadily for a few checks; gives up after 30 s.</summary>
        public static void Idle()
        {
            if (Looper.MyLooper() != null) return;
            var queue = Looper.MainLooper.Queue;
            var limit = DateTime.UtcNow.AddSeconds(30);
            for (int quiet = 0; quiet < 3 && DateTime.UtcNow < limit; quiet++)
            {
                queue.WaitIdle();
                Thread.Sleep(10);
                int busy = BusyPoolThreads();
                if (queue.NextLater() <= SystemClock.UptimeMillis() || ThreadPool.PendingWorkItemCount > 0 || busy > hostBusy) quiet = -1;
                hostBusy = Math.Min(hostBusy, busy);
            }
        }

        /// <summary>Advances the virtual clock, running the delayed messages that come due on the way.</summary>
        public static void Wait(long ms)
        {
            long end = SystemClock.UptimeMillis() + ms;
            Idle();
            while (Looper.MainLooper.Queue.NextLater() is long next && next <= end)
            {
                Looper.MainLooper.Queue.Advance(next);
                Idle();
            }
            Looper.MainLooper.Queue.Advance(end);
            Idle();
        }

        /// <summary>Home pressed while the launcher is in front: it pauses and resumes.</summary>
        public static void Home() { Run(() => { Activity.PerformPause(); Activity.PerformResume(); }); Idle(); }

        public static void Back() => Key(Keycode.Back, false);

        /// <summary>A key press (down and up) to the activity; with ctrl, Ctrl is held down around it.</summary>
        public static void Key(Keycode code, bool ctrl)
        {
            Run(() =>
            {
                if (ctrl) Activity.OnKeyDown(Keycode.CtrlLeft, new KeyEvent(KeyEventActions.Down, Keycode.CtrlLeft));
                Activity.OnKeyDown(code, new KeyEvent(KeyEventActions.Down, code));
                Activity.OnKeyUp(code, new KeyEvent(KeyEventActions.Up, code));
                if (ctrl) Activity.OnKeyUp(Keycode.CtrlLeft, new KeyEvent(KeyEventActions.Up, Keycode.CtrlLeft));
            });
            Idle();
        }

        public static void Install(string package, string label)
        {
            Device.List("apps").Add(new System.Text.Json.Nodes.JsonObject { ["package"] = package, ["activity"] = package + ".MainActivity", ["label"] = label });
            PackageChanged(Intent.ActionPackageAdded, package);
        }

        public static void Uninstall(string package)
        {
            var apps = Device.List("apps");
            foreach (var app in apps.Where(a => (string)a["package"] == package).ToList()) apps.Remove(app);
            PackageChanged(Intent.ActionPackageRemoved, package);
        }

        private static void PackageChanged(string action, string package)
        {
            Broadcast(new Intent(action, Android.Net.Uri.Parse("package:" + package)));
            Idle();
        }

        /// <summary>Delivers an intent to each registered receiver whose filter takes it, on the UI thread.</summary>
        internal static void Broadcast(Intent intent)
        {
            List<(BroadcastReceiver Receiver, IntentFilter Filter)> matching;
            lock (Receivers) matching = Receivers.Where(r => r.Filter.Matches(intent)).ToList();
            foreach (var (receiver, _) in matching) Looper.MainLooper.Queue.Enqueue(null, () => receiver.OnReceive(Activity, intent), null, 0);
        }

        /// <summary>A notification from a package, posted to the app's notification listener (connected on first use).</summary>
        public static void Notify(string package, string title, string text)
        {
            Run(() =>
            {
                if (listener == null)
                {
                    var type = Activity.GetType().Assembly.GetTypes().FirstOrDefault(t => t.IsSubclassOf(typeof(Android.Service.Notification.NotificationListenerService)));
                    if (type == null) return;
                    StartService(type);
                }
                listener.Post(new Android.Service.Notification.StatusBarNotification(package, title, text));
            });
            Idle();
        }

        /// <summary>The package's notifications dismissed (as from the shade): the listener hears each removal.</summary>
        public static void Unnotify(string package)
        {
            Run(() => listener?.Remove(sbn => sbn.PackageName == package));
            Idle();
        }

        /// <summary>Creates an app service once (OnCreate); the notification listener also connects.</summary>
        internal static void StartService(Type type)
        {
            if (listener?.GetType() == type) return;
            var service = (Android.App.Service)Activator.CreateInstance(type);
            service.OnCreate();
            if (service is Android.Service.Notification.NotificationListenerService l) { listener = l; l.OnListenerConnected(); }
        }

        internal static void StopService(Type type)
        {
            if (listener?.GetType() != type) return;
            listener.OnDestroy();
            listener = null;
        }

        internal static readonly Dictionary<int, Intent> Pending = new Dictionary<int, Intent>();

        /// <summary>Answers the activity's StartActivityForResult with the request's own intent as data; accepting
        /// ADD_DEVICE_ADMIN makes the admin active, APPWIDGET_BIND binds, APPWIDGET_PICK picks the first provider.</summary>
        public static void Result(int requestCode, bool ok)
        {
            Run(() =>
            {
                Pending.Remove(requestCode, out var intent);
                if (ok && intent?.Action == Android.App.Admin.DevicePolicyManager.ActionAddDeviceAdmin && intent.GetParcelableExtra(Android.App.Admin.DevicePolicyManager.ExtraDeviceAdmin) is ComponentName admin)
                    lock (Android.App.Admin.DevicePolicyManager.Active) Android.App.Admin.DevicePolicyManager.Active.Add(admin);
                if (ok && intent != null) Android.Appwidget.AppWidgetManager.Answer(intent);
                Activity.OnActivityResult(requestCode, ok ? Android.App.Result.Ok : Android.App.Result.Canceled, ok ? intent : null);
            });
            Idle();
        }

        public static void Quit()
        {
            Run(() => { Activity.PerformPause(); Activity.PerformStop(); Activity.PerformDestroy(); });
            Looper.MainLooper.Queue.Quit();
        }

        /// <summary>A line for the watcher: [activity] and [toast] lines go to standard output.</summary>
        public static void Print(string line) { lock (Console.Out) { Console.Out.WriteLine(line); Console.Out.Flush(); } }
    }
}
