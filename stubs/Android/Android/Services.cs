// Stand-in for Android.Appwidget, Android.Service.Notification, Android.Media and the namespaces
// the app only names in using lines (Android.Sax, Android.Database, Android.Hardware.Biometrics,
// Android.Media.Tv, Android.Bluetooth).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;

namespace Android.Appwidget
{
    /// <summary>
    /// Mimics the widget, notification-listener and media-player classes with state kept in this
    /// process. Widget providers come from the device JSON list "widgets", and bound ids live in
    /// the static Bound map, which the manager, the host and Answer share under a lock. Posted
    /// notifications are kept in the static active list that listeners read. MediaPlayer tracks a
    /// position against SystemClock uptime and schedules completion on the main looper, taking its
    /// duration from a WAV or MP4 header. The namespaces at the end hold empty classes only.
    /// </summary>
    [Flags]
    public enum AppWidgetCategory { HomeScreen = 1 }

    public partial class AppWidgetProviderInfo : Java.Lang.Object
    {
        public AppWidgetCategory WidgetCategory { get; internal set; } = AppWidgetCategory.HomeScreen;
        public ComponentName Provider { get; internal set; }
        public ComponentName Configure { get; internal set; }
        public UserHandle Profile => Android.OS.Process.Owner;
        public int MinWidth { get; internal set; }
        public int MinHeight { get; internal set; }
        internal string Label;
        public string LoadLabel(Android.Content.PM.PackageManager packageManager) => Label;
        internal int[] Preview;
        /// <summary>The device JSON's "preview" [width, height] in pixels of the screen, at the asked density (0: the screen's).</summary>
        public Drawable LoadPreviewImage(Context context, int density) => Preview == null ? null
            : new BitmapDrawable(null, Android.Graphics.Bitmap.CreateBitmap(Scale(Preview[0], density), Scale(Preview[1], density), Android.Graphics.Bitmap.Config.Argb8888));
        private static int Scale(int pixels, int density) => density == 0 ? pixels : Math.Max(1, (int)(pixels * density / (Device.Density * 160)));
        /// <summary>
        /// Gives a plain gray drawable in this stub, unlike Android, which loads the provider's own
        /// icon.
        /// </summary>
        public Drawable LoadIcon(Context context, int density) => new ColorDrawable(Android.Graphics.Color.Gray);
    }

    /// <summary>Widget providers from the device JSON's "widgets"; bound ids are kept for the run.</summary>
    public partial class AppWidgetManager : Java.Lang.Object
    {
        public const string ExtraAppwidgetId = "appWidgetId", ExtraAppwidgetProvider = "appWidgetProvider",
            ExtraCustomInfo = "customInfo", ExtraCustomExtras = "customExtras",
            ActionAppwidgetPick = "android.appwidget.action.APPWIDGET_PICK", ActionAppwidgetConfigure = "android.appwidget.action.APPWIDGET_CONFIGURE",
            ActionAppwidgetBind = "android.appwidget.action.APPWIDGET_BIND";
        private static readonly AppWidgetManager instance = new AppWidgetManager();
        internal static readonly Dictionary<int, ComponentName> Bound = new Dictionary<int, ComponentName>();
        public static AppWidgetManager GetInstance(Context context) => instance;

        public IList<AppWidgetProviderInfo> InstalledProviders => Device.List("widgets").Select(w => new AppWidgetProviderInfo
        {
            Provider = new ComponentName((string)w["package"], (string)w["class"]),
            Label = (string)w["label"],
            MinWidth = (int?)w["minWidth"] ?? 110,
            MinHeight = (int?)w["minHeight"] ?? 110,
            Configure = (string)w["configure"] is string c ? new ComponentName((string)w["package"], c) : null,
            WidgetCategory = (AppWidgetCategory)((int?)w["category"] ?? 1),
            Preview = w["preview"] is System.Text.Json.Nodes.JsonArray preview ? new[] { (int)preview[0], (int)preview[1] } : null,
        }).ToList();

        /// <summary>A launcher that is the default home (device.json "defaultHome") may bind any installed provider;
        /// another asks the user (APPWIDGET_BIND).</summary>
        public bool BindAppWidgetIdIfAllowed(int appWidgetId, UserHandle profile, ComponentName provider, Bundle options)
        {
            if (Device.Get<string>("defaultHome", null) != Context.AppPackage || !InstalledProviders.Any(p => p.Provider.Equals(provider))) return false;
            lock (Bound) Bound[appWidgetId] = provider;
            return true;
        }

        internal static void Answer(Intent intent)
        {
            int id = intent.GetIntExtra(ExtraAppwidgetId, -1);
            var provider = intent.Action == ActionAppwidgetBind ? intent.GetParcelableExtra(ExtraAppwidgetProvider) as ComponentName
                : intent.Action == ActionAppwidgetPick ? instance.InstalledProviders.FirstOrDefault()?.Provider : null;
            if (id >= 0 && provider != null) lock (Bound) Bound[id] = provider;
        }

        public AppWidgetProviderInfo GetAppWidgetInfo(int appWidgetId)
        {
            ComponentName provider;
            lock (Bound) if (!Bound.TryGetValue(appWidgetId, out provider)) return null;
            return InstalledProviders.FirstOrDefault(p => p.Provider.Equals(provider));
        }
    }

    public partial class AppWidgetHost : Java.Lang.Object
    {
        private static int nextId = 1;
        private readonly Context context;
        public AppWidgetHost(Context context, int hostId) { this.context = context; }
        protected AppWidgetHost(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        /// <summary>
        /// Ids come from one counter shared by all hosts, so the first id given is 2; the host id
        /// passed to the constructor is ignored.
        /// </summary>
        public int AllocateAppWidgetId() => System.Threading.Interlocked.Increment(ref nextId);
        public void DeleteAppWidgetId(int appWidgetId) { lock (AppWidgetManager.Bound) AppWidgetManager.Bound.Remove(appWidgetId); }
        /// <summary>Starts the provider's configure activity as an [activity] line; Phone.Result answers it.</summary>
        public void StartAppWidgetConfigureActivityForResult(global::Android.App.Activity activity, int appWidgetId, int intentFlags, int requestCode, Bundle options)
        {
            var intent = new Intent(AppWidgetManager.ActionAppwidgetConfigure).SetComponent(AppWidgetManager.GetInstance(activity).GetAppWidgetInfo(appWidgetId)?.Configure);
            intent.PutExtra(AppWidgetManager.ExtraAppwidgetId, appWidgetId);
            activity.StartActivityForResult(intent, requestCode);
        }

        /// <summary>
        /// Listening does nothing here, unlike Android, where it starts and stops delivering the
        /// providers' updates to the host's views.
        /// </summary>
        public virtual void StartListening() { }
        public virtual void StopListening() { }
        protected virtual AppWidgetHostView OnCreateView(Context context, int appWidgetId, AppWidgetProviderInfo appWidget) => new AppWidgetHostView(context);
        protected virtual void OnProviderChanged(int appWidgetId, AppWidgetProviderInfo appWidget) { }

        public AppWidgetHostView CreateView(Context context, int appWidgetId, AppWidgetProviderInfo appWidget)
        {
            var view = OnCreateView(context, appWidgetId, appWidget);
            view.SetAppWidget(appWidgetId, appWidget);
            return view;
        }
    }

    /// <summary>Shows nothing of the remote app: a frame holding the widget's id and provider.</summary>
    public partial class AppWidgetHostView : Android.Widget.FrameLayout
    {
        public AppWidgetHostView(Context context) : base(context) { }
        protected AppWidgetHostView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public AppWidgetProviderInfo AppWidgetInfo { get; private set; }
        protected virtual Android.Views.View ErrorView => null;
        /// <summary>
        /// Only the info is kept and the id argument is dropped, unlike Android, where the view
        /// also records its widget id.
        /// </summary>
        public void SetAppWidget(int appWidgetId, AppWidgetProviderInfo info) => AppWidgetInfo = info;
    }
}

namespace Android.Service.Notification
{
    public partial class StatusBarNotification : Java.Lang.Object
    {
        private static int nextId;
        internal StatusBarNotification(string package, string title, string text)
        {
            PackageName = package;
            Id = System.Threading.Interlocked.Increment(ref nextId);
            Key = $"0|{package}|{Id}|null|10000";
            PostTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            Notification = new Android.App.Notification { When = PostTime, 
                ContentIntent = Android.Content.PM.PackageManager.Instance.GetLaunchIntentForPackage(package) is Intent launch ? new Android.App.PendingIntent(launch) : null };
            Notification.Extras.Put("android.title", title);
            Notification.Extras.Put("android.text", text);
        }
        public string PackageName { get; }
        public int Id { get; }
        public string Key { get; }
        /// <summary>
        /// Tag, user id and the ongoing flag are fixed in this stub, where Android reports the
        /// values of the posting app and user.
        /// </summary>
        public string Tag => null;
        public long PostTime { get; }
        public int UserId => 0;
        public bool IsOngoing => false;
        public Android.App.Notification Notification { get; }
    }

    /// <summary>Gets the notifications that Phone.Notify posts and Phone.Unnotify or CancelNotification removes; keeps the active ones.</summary>
    public abstract partial class NotificationListenerService : Android.App.Service
    {
        internal static readonly List<StatusBarNotification> active = new List<StatusBarNotification>();
        /// <summary>
        /// Returns null in this stub, unlike Android, where the service's bind hands the system the
        /// binder it delivers notifications through.
        /// </summary>
        public override IBinder OnBind(Intent intent) => null;
        public virtual void OnListenerConnected() { }
        public virtual void OnNotificationPosted(StatusBarNotification sbn) { }
        public virtual void OnNotificationRemoved(StatusBarNotification sbn) { }
        public StatusBarNotification[] GetActiveNotifications() { lock (active) return active.ToArray(); }

        internal void Post(StatusBarNotification sbn)
        {
            lock (active) active.Add(sbn);
            OnNotificationPosted(sbn);
        }

        public void CancelNotification(string key) => Remove(sbn => sbn.Key == key);

        internal void Remove(Func<StatusBarNotification, bool> match)
        {
            List<StatusBarNotification> gone;
            lock (active) { gone = active.Where(match).ToList(); active.RemoveAll(gone.Contains); }
            gone.ForEach(OnNotificationRemoved);
        }
    }
}

namespace Android.Widget
{
    /// <summary>A notification's custom view; never shown here.</summary>
    public partial class RemoteViews : Java.Lang.Object { }
}

namespace Android.Media
{
    /// <summary>Plays nothing: the position advances with the virtual clock while playing; the duration comes from a WAV or MP4 header, else 0.</summary>
    public partial class MediaPlayer : Java.Lang.Object
    {
        private readonly Handler handler = new Handler(Looper.MainLooper);
        private IOnCompletionListener completion;
        private long startedAt;
        private int position;
        public bool IsPlaying { get; private set; }
        public int Duration { get; private set; }
        public int CurrentPosition => IsPlaying ? (int)Math.Min(Duration, position + SystemClock.UptimeMillis() - startedAt) : position;

        public void SetDataSource(string path) => Duration = MediaDuration(path);
        /// <summary>
        /// Prepare does nothing and no call checks the player's state, unlike Android, whose
        /// MediaPlayer must be prepared before it can start.
        /// </summary>
        public void Prepare() { }
        public void SetOnCompletionListener(IOnCompletionListener listener) => completion = listener;

        public void Start()
        {
            if (IsPlaying) return;
            if (position >= Duration) position = 0;
            IsPlaying = true;
            startedAt = SystemClock.UptimeMillis();
            handler.PostDelayed(Complete, Duration - position);
        }

        public void Pause() { if (!IsPlaying) return; position = CurrentPosition; IsPlaying = false; handler.RemoveCallbacks(Complete); }
        public void Stop() { Pause(); position = 0; }
        public void SeekTo(int msec) { bool playing = IsPlaying; Pause(); position = Math.Clamp(msec, 0, Duration); if (playing) Start(); }
        public void Reset() { Stop(); Duration = 0; }
        /// <summary>
        /// Release only resets, so the player stays usable here, unlike Android, where a released
        /// player can no longer be used.
        /// </summary>
        public void Release() => Reset();

        private void Complete() { position = Duration; IsPlaying = false; completion?.OnCompletion(this); }

        /// <summary>Milliseconds of a WAV or MP4 file; 0 for any other file.</summary>
        internal static int MediaDuration(string path) => WavDuration(path) is int wav and > 0 ? wav : Mp4Duration(path);

        /// <summary>Data bytes over bytes per second of a RIFF/WAVE file's fmt chunk; 0 for any other file.</summary>
        private static int WavDuration(string path)
        {
            try
            {
                using var reader = new BinaryReader(File.OpenRead(path));
                if (new string(reader.ReadChars(4)) != "RIFF") return 0;
                reader.ReadInt32();
                if (new string(reader.ReadChars(4)) != "WAVE") return 0;
                int byteRate = 0;
                while (reader.BaseStream.Position + 8 <= reader.BaseStream.Length)
                {
                    string id = new string(reader.ReadChars(4));
                    int size = reader.ReadInt32();
                    if (id == "data") return byteRate == 0 ? 0 : (int)(size * 1000L / byteRate);
                    long next = reader.BaseStream.Position + size + (size & 1);
                    if (id == "fmt ") { reader.ReadInt64(); byteRate = reader.ReadInt32(); }
                    reader.BaseStream.Position = next;
                }
            }
            catch (Exception) { }
            return 0;
        }

        /// <summary>Duration over time scale of the movie header (moov/mvhd) of an MP4 (ISO media) file; 0 for any other file.</summary>
        private static int Mp4Duration(string path)
        {
            try
            {
                var data = File.ReadAllBytes(path);
                int BigEndian(long at) => data[at] << 24 | data[at + 1] << 16 | data[at + 2] << 8 | data[at + 3];
                long start = 0, end = data.Length;
                while (start + 8 <= end)
                {
                    long size = (uint)BigEndian(start);
                    string type = System.Text.Encoding.ASCII.GetString(data, (int)start + 4, 4);
                    long body = start + 8;
                    if (size == 1) { size = (long)BigEndian(body) << 32 | (uint)BigEndian(body + 4); body += 8; }
                    else if (size == 0) size = end - start;
                    if (size < 8 || start + size > end) return 0;
                    if (type == "moov") { end = start + size; start = body; continue; }
                    if (type == "mvhd")
                    {
                        bool wide = data[body] == 1;
                        long scaleAt = body + (wide ? 20 : 12);
                        long timeScale = (uint)BigEndian(scaleAt);
                        long duration = wide ? (long)BigEndian(scaleAt + 4) << 32 | (uint)BigEndian(scaleAt + 8) : (uint)BigEndian(scaleAt + 4);
                        return timeScale > 0 ? (int)(duration * 1000 / timeScale) : 0;
                    }
                    start += size;
                }
            }
            catch (Exception) { }
            return 0;
        }

        public partial interface IOnCompletionListener : IJavaObject { void OnCompletion(MediaPlayer mp); }
    }
}

namespace Android.Media.Session
{
    public partial class MediaSession : Java.Lang.Object
    {
        public sealed partial class Token : Java.Lang.Object, IParcelable { }
    }
}

namespace Android.Sax { internal static class Namespace { } }
namespace Android.Hardware.Biometrics { internal static class Namespace { } }
namespace Android.Media.Tv { internal static class Namespace { } }
