// Stand-in for Android.App and AndroidX.AppCompat.App of .NET for Android: the activity lifecycle
// that Phone drives, its Window, other apps' activities printed as [activity] lines, services.
using System;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Android.App
{
    /// <summary>
    /// Imitates the Android activity, service, notification and manifest types: Phone drives the
    /// lifecycle steps, and other apps' activities are printed as lines rather than launched.
    /// </summary>
    public enum Result { Canceled = 0, Ok = -1 }

    public partial class Activity : ContextWrapper
    {
        public Activity() { }
        private Window window;
        public Window Window => window ??= new Window(this);
        public Intent Intent { get; set; }
        public LayoutInflater LayoutInflater => LayoutInflater.From(this);

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnSaveInstanceState(Bundle outState) { }
        protected virtual void OnRestoreInstanceState(Bundle savedInstanceState) { }
        protected internal virtual void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data) { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults) { }
        public virtual bool OnKeyDown([GeneratedEnum] Keycode keyCode, KeyEvent e) => false;
        public virtual bool OnKeyUp([GeneratedEnum] Keycode keyCode, KeyEvent e) => false;

        /// <summary>
        /// Restores state right after OnCreate and before OnStart, whereas Android calls
        /// OnRestoreInstanceState only after OnStart.
        /// </summary>
        internal void PerformCreate(Bundle state = null) { OnCreate(state); if (state != null) OnRestoreInstanceState(state); }
        internal void PerformStart() => OnStart();
        internal void PerformResume() => OnResume();
        internal void PerformPause() => OnPause();
        internal void PerformStop() => OnStop();
        /// <summary>After OnDestroy the activity's window leaves the screen.</summary>
        internal void PerformDestroy()
        {
            OnDestroy();
            if (window != null) Screen.Close(window);
        }

        public void SetContentView(int layoutResID) => Window.SetContentView(LayoutInflater.From(this).Inflate(layoutResID, null));
        public T FindViewById<T>(int id) where T : View => Window.FindViewById(id) as T;

        public void RunOnUiThread(Action action)
        {
            if (Looper.MyLooper() != null) action();
            else Looper.MainLooper.Queue.Enqueue(null, action, null, 0);
        }

        /// <summary>
        /// Launches nothing, unlike Android, which starts the target activity: the intent is only
        /// stored in Phone.Pending under its request code and printed.
        /// </summary>
        public void StartActivityForResult(Intent intent, int requestCode)
        {
            Phone.Pending[requestCode] = intent;
            Phone.Print($"[activity] {intent} (request {requestCode})");
        }

        /// <summary>Destroys this instance and brings a new one of the same type through the lifecycle, as a configuration change does.</summary>
        public void Recreate() => Looper.MainLooper.Queue.Enqueue(null, () =>
        {
            var state = new Bundle();
            PerformPause();
            PerformStop();
            OnSaveInstanceState(state);
            PerformDestroy();
            var next = (Activity)Activator.CreateInstance(GetType());
            next.Intent = Intent;
            Phone.Replace(next);
            next.PerformCreate(state);
            next.PerformStart();
            next.PerformResume();
        }, null, 0);

        public ISharedPreferences GetPreferences(FileCreationMode mode) => SharedPreferences.Open(GetType().FullName);

        /// <summary>
        /// Always false here, whereas Android gives true after the user has denied the permission
        /// without asking not to be asked again.
        /// </summary>
        public bool ShouldShowRequestPermissionRationale(string permission) => false;

        /// <summary>The device answers at once: what it grants (see CheckSelfPermission) is granted.</summary>
        public void RequestPermissions(string[] permissions, int requestCode)
        {
            Phone.Print($"[permission] {string.Join(" ", permissions)}");
            var results = permissions.Select(p => CheckSelfPermission(p)).ToArray();
            Looper.MainLooper.Queue.Enqueue(null, () => OnRequestPermissionsResult(requestCode, permissions, results), null, 0);
        }
    }

    public partial class Application : ContextWrapper
    {
        /// <summary>
        /// Gives the current activity, whereas Android gives the application-wide context.
        /// </summary>
        public static Context Context => Phone.Activity;
    }

    /// <summary>Reached by reflection (expandNotificationsPanel); pulls the shade down as an [activity] line.</summary>
    public partial class StatusBarManager : Java.Lang.Object
    {
        public void ExpandNotificationsPanel() => Phone.Print("[activity] notifications panel");
    }

    public abstract partial class Service : ContextWrapper
    {
        public virtual void OnCreate() { }
        public virtual void OnDestroy() { }
        public abstract IBinder OnBind(Intent intent);
    }

    public enum LaunchMode { SingleTask = 2 }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed partial class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public LaunchMode LaunchMode { get; set; }
        public bool Exported { get; set; }
        public SoftInput WindowSoftInputMode { get; set; }
        public bool StateNotNeeded { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public bool ClearTaskOnLaunch { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed partial class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }
        public string[] Actions { get; }
        public string[] Categories { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed partial class ServiceAttribute : Attribute
    {
        public string Label { get; set; }
        public string Permission { get; set; }
        public bool Exported { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed partial class MetaDataAttribute : Attribute
    {
        public MetaDataAttribute(string name) { Name = name; }
        public string Name { get; }
        public string Resource { get; set; }
    }

    /// <summary>An intent held for later; sending it starts it as an [activity] line.</summary>
    public sealed partial class PendingIntent : Java.Lang.Object
    {
        private readonly Intent intent;
        internal PendingIntent(Intent intent) { this.intent = intent; }
        public void Send() => Phone.Print("[activity] " + intent);
    }

    /// <summary>Do Not Disturb access: granted when the device JSON has "notificationPolicyAccess": true.</summary>
    public partial class NotificationManager : Java.Lang.Object
    {
        public bool IsNotificationPolicyAccessGranted => Device.Get("notificationPolicyAccess", false);
    }

    public partial class Notification : Java.Lang.Object
    {
        public Bundle Extras { get; } = new Bundle();
        public long When { get; set; }
        public string Category { get; set; }
        public Java.Lang.ICharSequence TickerText { get; set; }
        public PendingIntent ContentIntent { get; set; }
        public Android.Widget.RemoteViews ContentView { get; set; }
        public Android.Graphics.Drawables.Icon SmallIcon { get; set; }
        /// <summary>
        /// Always null, whereas Android returns the notification's large icon when it has one.
        /// </summary>
        public Android.Graphics.Drawables.Icon GetLargeIcon() => null;
        public Action[] Actions { get; set; }

        public partial class Action : Java.Lang.Object
        {
        }
    }
}

namespace Android
{
    public static partial class Manifest
    {
        public static partial class Permission
        {
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION", AccessCoarseLocation = "android.permission.ACCESS_COARSE_LOCATION",
                ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE", WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE",
                UseBiometric = "android.permission.USE_BIOMETRIC", CallPhone = "android.permission.CALL_PHONE",
                AccessNotificationPolicy = "android.permission.ACCESS_NOTIFICATION_POLICY", Camera = "android.permission.CAMERA",
                MediaContentControl = "android.permission.MEDIA_CONTENT_CONTROL", ManageDocuments = "android.permission.MANAGE_DOCUMENTS";
        }
    }
}
