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
            hostBusy = BusyPoolThreads();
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

        /// <summary>Pool threads now running the phone's own work: work that the UI thread starts (tasks,
        /// timers, their continuations) carries this mark in its execution context, a host's work does not.</summary>
        internal static readonly AsyncLocal<bool> PhoneWork = new AsyncLocal<bool>(change =>
        {
            if (change.ThreadContextChanged && Thread.CurrentThread.IsThreadPoolThread && change.CurrentValue != change.PreviousValue)
                Interlocked.Add(ref busyWorkers, change.CurrentValue ? 1 : -1);
        });
        private static int busyWorkers;

        /// <summary>Pool threads the host itself kept busy when the phone started (a test runner's), the caller's own aside:
        /// work that carries no mark (the runtime's own file I/O) shows as pool threads busy beyond these.</summary>
        private static int hostBusy;

        private static int BusyPoolThreads()
        {
            ThreadPool.GetMaxThreads(out int max, out _);
            ThreadPool.GetAvailableThreads(out int available, out _);
            return max - available - (Thread.CurrentThread.IsThreadPoolThread ? 1 : 0);
        }

        /// <summary>Waits until the UI thread has nothing due and no background work is queued or running
        /// (the phone's own, not the host's), steadily for a few checks; gives up after 30 s.</summary>
        public static void Idle()
        {
            if (Looper.MyLooper() != null) return;
            var queue = Looper.MainLooper.Queue;
            var limit = DateTime.UtcNow.AddSeconds(30);
            for (int quiet = 0; quiet < 3 && DateTime.UtcNow < limit; quiet++)
            {
                queue.WaitIdle();
                Thread.Sleep(10);
                if (queue.NextLater() <= SystemClock.UptimeMillis() || ThreadPool.PendingWorkItemCount > 0 || Volatile.Read(ref busyWorkers) > 0 || BusyPoolThreads() > hostBusy) quiet = -1;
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

        /// <summary>A key press (down and up) to the activity; with ctrl, Ctrl is held down around it; with mouse,
        /// the key comes from the mouse (its right button sends Back).</summary>
        public static void Key(Keycode code, bool ctrl, bool mouse = false)
        {
            var source = mouse ? InputSourceType.Mouse : InputSourceType.Keyboard;
            Run(() =>
            {
                if (ctrl) Activity.OnKeyDown(Keycode.CtrlLeft, new KeyEvent(KeyEventActions.Down, Keycode.CtrlLeft));
                Activity.OnKeyDown(code, new KeyEvent(KeyEventActions.Down, code) { Source = source });
                Activity.OnKeyUp(code, new KeyEvent(KeyEventActions.Up, code) { Source = source });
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

        /// <summary>Answers the activity's StartActivityForResult; accepting ADD_DEVICE_ADMIN makes the admin active,
        /// APPWIDGET_BIND binds, APPWIDGET_PICK picks the first provider. PICK_ACTIVITY answers with the first app that
        /// takes the asked intent (its CREATE_SHORTCUT), CREATE_SHORTCUT with that app's first shortcut in device.json,
        /// GET_CONTENT with the first file of the storage of the asked type; others with the request's own intent.</summary>
        public static void Result(int requestCode, bool ok)
        {
            Run(() =>
            {
                Pending.Remove(requestCode, out var intent);
                if (ok && intent?.Action == Android.App.Admin.DevicePolicyManager.ActionAddDeviceAdmin && intent.GetParcelableExtra(Android.App.Admin.DevicePolicyManager.ExtraDeviceAdmin) is ComponentName admin)
                    lock (Android.App.Admin.DevicePolicyManager.Active) Android.App.Admin.DevicePolicyManager.Active.Add(admin);
                if (ok && intent != null) Android.Appwidget.AppWidgetManager.Answer(intent);
                Activity.OnActivityResult(requestCode, ok ? Android.App.Result.Ok : Android.App.Result.Canceled, ok && intent != null ? Answer(intent) : null);
            });
            Idle();
        }

        private static Intent Answer(Intent request)
        {
            switch (request.Action)
            {
                case Intent.ActionPickActivity:
                    var asked = (Intent)request.GetParcelableExtra(Intent.ExtraIntent);
                    var chosen = Activity.PackageManager.QueryIntentActivities(asked, 0).FirstOrDefault()?.ActivityInfo;
                    return chosen == null ? null : new Intent(asked.Action).SetClassName(chosen.PackageName, chosen.Name);
                case Intent.ActionCreateShortcut:
                    var shortcut = Device.List("shortcuts").FirstOrDefault(s => (string)s["package"] == request.Component?.PackageName);
                    if (shortcut == null) return null;
                    var launch = new Intent(Intent.ActionMain).SetComponent(request.Component).PutExtra("shortcut", (string)shortcut["id"]);
                    return new Intent().PutExtra(Intent.ExtraShortcutIntent, launch).PutExtra(Intent.ExtraShortcutName, (string)shortcut["label"])
                        .PutExtra(Intent.ExtraShortcutIcon, Android.Graphics.Bitmap.CreateBitmap(48, 48, Android.Graphics.Bitmap.Config.Argb8888));
                case Intent.ActionGetContent:
                    var type = request.Type?.TrimEnd('*') ?? "";
                    var file = System.IO.Directory.Exists(Device.StorageFolder) ? System.IO.Directory.EnumerateFiles(Device.StorageFolder, "*", System.IO.SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal)
                        .FirstOrDefault(f => Android.Webkit.MimeTypeMap.Singleton.GetMimeTypeFromExtension(System.IO.Path.GetExtension(f).TrimStart('.'))?.StartsWith(type) ?? false) : null;
                    return file == null ? null : new Intent(Intent.ActionView, Android.Net.Uri.Parse("file://" + file));
                default:
                    return request;
            }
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
