// Stand-in for Android.Content of .NET for Android: Context, Intent, receivers, preferences.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Android.Runtime;

namespace Android.Content
{
    /// <summary>What an app reaches the system through; here every context shares the one device.</summary>
    public partial class Context : Java.Lang.Object
    {
        public const string LayoutInflaterService = "layout_inflater", ConnectivityService = "connectivity", WifiService = "wifi",
            TelephonyService = "phone", LauncherAppsService = "launcherapps", NfcService = "nfc", AudioService = "audio",
            BatteryService = "batterymanager", DevicePolicyService = "device_policy", KeyguardService = "keyguard", InputMethodService = "input_method", SensorService = "sensor",
            FingerprintService = "fingerprint", CameraService = "camera", NotificationService = "notification";

        private static Res.Resources resources;
        private static readonly Dictionary<string, Java.Lang.Object> services = new Dictionary<string, Java.Lang.Object>();

        public virtual Res.Resources Resources => resources ??= new Res.Resources();
        public virtual Context ApplicationContext => this;
        internal const string AppPackage = "com.TalmeRex.Launcher.WinX";
        public string PackageName => AppPackage;
        public PM.PackageManager PackageManager => PM.PackageManager.Instance;
        public ContentResolver ContentResolver => ContentResolver.Instance;
        public string GetString(int resId) => Resources.GetString(resId);

        public Java.IO.File FilesDir => Dir(Path.Combine(Device.DataFolder, "files"));
        public Java.IO.File GetExternalFilesDir(string type) => Dir(Path.Combine(Device.StorageFolder, "Android", "data", AppPackage, "files", type ?? ""));
        private static Java.IO.File Dir(string path) { Directory.CreateDirectory(path); return new Java.IO.File(path); }
        public Android.Graphics.Drawables.Drawable GetDrawable(int id) => Resources.GetDrawable(id);

        public virtual Java.Lang.Object GetSystemService(string name)
        {
            if (name == LayoutInflaterService) return Android.Views.LayoutInflater.From(this);
            lock (services)
            {
                if (!services.TryGetValue(name, out var service))
                    services[name] = service = name switch
                    {
                        ConnectivityService => new Net.ConnectivityManager(),
                        WifiService => new Net.Wifi.WifiManager(),
                        TelephonyService => new Telephony.TelephonyManager(),
                        LauncherAppsService => new PM.LauncherApps(),
                        NfcService => new Nfc.NfcManager(),
                        AudioService => new Media.AudioManager(),
                        KeyguardService => new App.KeyguardManager(),
                        DevicePolicyService => new App.Admin.DevicePolicyManager(),
                        SensorService => new Hardware.SensorManager(),
                        FingerprintService => new Hardware.Fingerprints.FingerprintManager(),
                        BatteryService => new OS.BatteryManager(),
                        "statusbar" => new App.StatusBarManager(),
                        CameraService => new Hardware.Camera2.CameraManager(),
                        NotificationService => new App.NotificationManager(),
                        _ => null,
                    };
                return service;
            }
        }

        public Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            lock (Phone.Receivers) Phone.Receivers.Add((receiver, filter));
            // The stub only records the receiver and always returns null; Android also returns the
            // current sticky broadcast (such as the battery state) that matches the filter.
            return null;
        }

        public void UnregisterReceiver(BroadcastReceiver receiver)
        {
            lock (Phone.Receivers) Phone.Receivers.RemoveAll(r => r.Receiver == receiver);
        }

        /// <summary>
        /// Only prints the intent; Android launches the matching activity and throws
        /// ActivityNotFoundException when none matches.
        /// </summary>
        public virtual void StartActivity(Intent intent) => Phone.Print("[activity] " + intent);
        /// <summary>A service of the app itself is created and runs here; others are only printed.</summary>
        public ComponentName StartService(Intent service)
        {
            if (AppType(service) is Type type) Phone.StartService(type); else Phone.Print("[service] " + service);
            return service.Component;
        }

        public bool StopService(Intent service)
        {
            if (AppType(service) is Type type) Phone.StopService(type);
            // Always returns true; Android returns false when no matching service was running.
            return true;
        }

        private Type AppType(Intent intent) => intent.Component?.PackageName == AppPackage ? GetType().Assembly.GetType(intent.Component.ClassName) : null;

        /// <summary>Normal permissions are granted; the ones the device lists as denied are not.</summary>
        public PM.Permission CheckSelfPermission(string permission) =>
            permission == Android.Manifest.Permission.MediaContentControl || permission == Android.Manifest.Permission.ManageDocuments
            || Device.List("deniedPermissions").Any(p => (string)p == permission) ? PM.Permission.Denied : PM.Permission.Granted;
    }

    public partial class ClipData : Java.Lang.Object
    {
        /// <summary>
        /// The label and text are ignored and the clip stays empty; Android's ClipData holds the
        /// label and one item with the text.
        /// </summary>
        public static ClipData NewPlainText(string label, string text) => new ClipData();
    }

    public partial class ContextWrapper : Context
    {
        public ContextWrapper() { }
    }

    public enum FileCreationMode { Private = 0 }

    [Flags]
    public enum ActivityFlags { GrantReadUriPermission = 1, NewTask = 0x10000000 }

    public partial class Intent : Java.Lang.Object
    {
        public const string ActionMain = "android.intent.action.MAIN", ActionView = "android.intent.action.VIEW", ActionSend = "android.intent.action.SEND",
            ActionDelete = "android.intent.action.DELETE", ActionPackageAdded = "android.intent.action.PACKAGE_ADDED",
            ActionPackageRemoved = "android.intent.action.PACKAGE_REMOVED", ActionPackageChanged = "android.intent.action.PACKAGE_CHANGED",
            ActionGetContent = "android.intent.action.GET_CONTENT", ActionEdit = "android.intent.action.EDIT",
            ActionChooser = "android.intent.action.CHOOSER", ActionBatteryLow = "android.intent.action.BATTERY_LOW",
            ActionBatteryOkay = "android.intent.action.BATTERY_OKAY", ActionPowerConnected = "android.intent.action.ACTION_POWER_CONNECTED",
            ActionPowerDisconnected = "android.intent.action.ACTION_POWER_DISCONNECTED", ActionAirplaneModeChanged = "android.intent.action.AIRPLANE_MODE",
            ActionSendMultiple = "android.intent.action.SEND_MULTIPLE", ActionPickActivity = "android.intent.action.PICK_ACTIVITY",
            ActionCreateShortcut = "android.intent.action.CREATE_SHORTCUT", ActionPowerUsageSummary = "android.intent.action.POWER_USAGE_SUMMARY", ExtraIntent = "android.intent.extra.INTENT",
            CategoryHome = "android.intent.category.HOME", CategoryDefault = "android.intent.category.DEFAULT",
            CategoryLauncher = "android.intent.category.LAUNCHER", CategoryOpenable = "android.intent.category.OPENABLE",
            ExtraText = "android.intent.extra.TEXT", ExtraSubject = "android.intent.extra.SUBJECT", ExtraStream = "android.intent.extra.STREAM",
            ExtraShortcutIntent = "android.intent.extra.shortcut.INTENT", ExtraShortcutName = "android.intent.extra.shortcut.NAME", ExtraShortcutIcon = "android.intent.extra.shortcut.ICON";

        public Intent() { }
        public Intent(string action) { Action = action; }
        public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }
        public Intent(Context context, Type type) { Component = new ComponentName(context.PackageName, type.FullName); }

        public string Action { get; set; }
        public Android.Net.Uri Data { get; set; }
        public string Type { get; set; }
        public string Package { get; set; }
        public ComponentName Component { get; set; }
        public ActivityFlags Flags { get; set; }
        public ICollection<string> Categories { get; } = new List<string>();
        public Android.OS.Bundle Extras { get; } = new Android.OS.Bundle();

        public Intent AddCategory(string category) { Categories.Add(category); return this; }
        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
        public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
        public Intent SetType(string type) { Type = type; return this; }
        public Intent SetDataAndType(Android.Net.Uri data, string type) { Data = data; Type = type; return this; }
        public Intent SetComponent(ComponentName component) { Component = component; return this; }
        public Intent SetClassName(string package, string className) { Component = new ComponentName(package, className); return this; }
        public Intent PutExtra(string name, string value) => Put(name, value);
        public Intent PutExtra(string name, int value) => Put(name, value);
        public Intent PutExtra(string name, bool value) => Put(name, value);
        public Intent PutExtra(string name, Java.Lang.Object value) => Put(name, value);
        public Intent PutParcelableArrayListExtra<T>(string name, IList<T> value) => Put(name, value);
        public string GetStringExtra(string name) => Extras.Get(name) as string;
        public int GetIntExtra(string name, int defaultValue) => Extras.GetInt(name, defaultValue);
        public bool GetBooleanExtra(string name, bool defaultValue) => Extras.GetBoolean(name, defaultValue);
        public Java.Lang.Object GetParcelableExtra(string name) => Extras.Get(name) as Java.Lang.Object;
        private Intent Put(string name, object value) { Extras.Put(name, value); return this; }

        public static Intent CreateChooser(Intent target, string title) => new Intent(ActionChooser).PutExtra("android.intent.extra.INTENT", target.ToString()).PutExtra("android.intent.extra.TITLE", title);

        public static Intent ParseUri(string uri, IntentUriType flags)
        {
            var intent = new Intent();
            foreach (var part in uri.Split(';'))
            {
                var kv = part.Split('=', 2);
                if (kv.Length < 2) continue;
                switch (kv[0])
                {
                    case "action": intent.Action = kv[1]; break;
                    case "category": intent.AddCategory(kv[1]); break;
                    case "package": intent.Package = kv[1]; break;
                    case "component": intent.Component = ComponentName.UnflattenFromString(kv[1]); break;
                    case "launchFlags": intent.Flags = (ActivityFlags)Convert.ToInt32(kv[1], 16); break;
                    default: if (kv[0].Length > 2 && kv[0][1] == '.') intent.Extras.Put(kv[0][2..], Uri.UnescapeDataString(kv[1])); break;
                }
            }
            return intent;
        }

        public string ToUri(IntentUriType flags)
        {
            var parts = new List<string> { "#Intent" };
            if (Action != null) parts.Add("action=" + Action);
            parts.AddRange(Categories.Select(c => "category=" + c));
            if (Flags != 0) parts.Add($"launchFlags=0x{(int)Flags:x}");
            if (Package != null) parts.Add("package=" + Package);
            if (Component != null) parts.Add("component=" + Component.FlattenToString());
            // Every extra is written with the "S." string prefix, and ParseUri reads each back as
            // a string; Android marks ints, booleans and others with their own prefixes ("i.",
            // "B.") so they keep their types.
            parts.AddRange(Extras.Keys.Select(k => "S." + k + "=" + Uri.EscapeDataString(Extras.Get(k)?.ToString() ?? "")));
            return (Data?.ToString() ?? "") + string.Join(";", parts) + ";end";
        }

        /// <summary>Short form for the [activity] lines: action, data, type, component or package, extras.</summary>
        public override string ToString()
        {
            var parts = new List<string>();
            if (Action != null) parts.Add(Action);
            if (Data != null) parts.Add(Data.ToString());
            if (Type != null) parts.Add("type=" + Type);
            if (Component != null) parts.Add(Component.FlattenToString());
            else if (Package != null) parts.Add("pkg=" + Package);
            if (Extras.Keys.Count > 0) parts.Add("{" + string.Join(", ", Extras.Keys.Select(k => k.Split('.').Last() + "=" + Extras.Get(k))) + "}");
            return string.Join(" ", parts).Replace("\r", "").Replace("\n", "\\n");
        }
    }

    [Flags]
    public enum IntentUriType { None = 0 }

    public partial class IntentFilter : Java.Lang.Object
    {
        private readonly List<string> actions = new List<string>(), schemes = new List<string>();
        public IntentFilter() { }
        public IntentFilter(string action) { actions.Add(action); }
        public void AddAction(string action) => actions.Add(action);
        public void AddDataScheme(string scheme) => schemes.Add(scheme);
        /// <summary>
        /// Only the action and data scheme are tested; Android's IntentFilter also requires every
        /// category of the intent to be in the filter and checks data types.
        /// </summary>
        internal bool Matches(Intent intent) => actions.Contains(intent.Action) && (schemes.Count == 0 || schemes.Contains(intent.Data?.Scheme));
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed partial class BroadcastReceiverAttribute : Attribute
    {
        public string Label { get; set; }
        public string Permission { get; set; }
        public bool Exported { get; set; }
    }

    public abstract partial class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    public sealed partial class ComponentName : Java.Lang.Object
    {
        public ComponentName(string package, string className) { PackageName = package; ClassName = className.StartsWith(".") ? package + className : className; }
        public ComponentName(Context context, Type type) : this(context.PackageName, type.FullName) { }
        public ComponentName(Context context, Java.Lang.Class type) : this(context, type.Type) { }
        public string PackageName { get; }
        public string ClassName { get; }
        public string ShortClassName => ClassName.StartsWith(PackageName + ".") ? ClassName[PackageName.Length..] : ClassName;
        public string FlattenToString() => PackageName + "/" + ClassName;
        /// <summary>
        /// Text with more than one '/' gives null here; Android splits at the first '/' only and
        /// keeps the rest as the class name.
        /// </summary>
        public static ComponentName UnflattenFromString(string text) { var p = text.Split('/'); return p.Length == 2 ? new ComponentName(p[0], p[1]) : null; }
        public override bool Equals(object obj) => obj is ComponentName c && c.PackageName == PackageName && c.ClassName == ClassName;
        public override int GetHashCode() => HashCode.Combine(PackageName, ClassName);
        public override string ToString() => "ComponentInfo{" + FlattenToString() + "}";
    }

    /// <summary>File URIs open as files of the device storage; the contacts provider is the device JSON's "contacts".</summary>
    public partial class ContentResolver : Java.Lang.Object
    {
        internal static readonly ContentResolver Instance = new ContentResolver();
        public Stream OpenInputStream(Android.Net.Uri uri) => File.OpenRead(uri.LocalPath);
        public Stream OpenOutputStream(Android.Net.Uri uri, string mode) => mode.Contains('a') ? new FileStream(uri.LocalPath, FileMode.Append) : File.Create(uri.LocalPath);

        /// <summary>Contacts rows; a selection is one "column = ?" test, the order one "column ASC|DESC".</summary>
        public Android.Database.ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
        {
            if (!uri.ToString().StartsWith(Android.Provider.ContactsContract.Contacts.ContentUri.ToString())) return null;
            var rows = Contacts(selection, selectionArgs).Select(c => projection.Select(p => Android.Provider.ContactsContract.Contacts.Column(c, p)).ToArray());
            if (sortOrder?.Split(' ') is [var column, ..] && Array.IndexOf(projection, column) is int i and >= 0)
                rows = sortOrder.EndsWith("DESC") ? rows.OrderByDescending(r => r[i]?.ToString()) : rows.OrderBy(r => r[i]?.ToString());
            return new Android.Database.Cursor(projection, rows.ToList());
        }

        /// <summary>
        /// The uri is ignored and the where clause selects the rows; Android lets the uri pick the
        /// table or row.
        /// </summary>
        public int Update(Android.Net.Uri uri, ContentValues values, string where, string[] selectionArgs)
        {
            var found = Contacts(where, selectionArgs).ToList();
            foreach (var c in found) foreach (var (key, value) in values.Values) c[Android.Provider.ContactsContract.Contacts.Key(key)] = System.Text.Json.Nodes.JsonValue.Create(value);
            return found.Count;
        }

        /// <summary>
        /// The where clause and its arguments are ignored; only the last segment of the uri,
        /// compared with each contact's lookup key, selects the rows.
        /// </summary>
        public int Delete(Android.Net.Uri uri, string where, string[] selectionArgs)
        {
            var list = Device.List("contacts");
            var found = list.Where(c => Android.Provider.ContactsContract.Contacts.Column(c, "lookup")?.ToString() == uri.LastPathSegment).ToList();
            found.ForEach(c => list.Remove(c));
            return found.Count;
        }

        private static IEnumerable<System.Text.Json.Nodes.JsonNode> Contacts(string selection, string[] args)
        {
            var all = Device.List("contacts").AsEnumerable();
            if (string.IsNullOrEmpty(selection)) return all;
            string column = selection.Split('=')[0].Trim();
            return all.Where(c => Android.Provider.ContactsContract.Contacts.Column(c, column)?.ToString() == args[0]);
        }
    }

    public partial class ContentValues : Java.Lang.Object
    {
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();
        public void Put(string key, int value) => Values[key] = value;
    }

    public partial interface ISharedPreferences : IJavaObject
    {
        string GetString(string key, string defValue);
        ICollection<string> GetStringSet(string key, ICollection<string> defValues);
        ISharedPreferencesEditor Edit();
    }

    public partial interface ISharedPreferencesEditor : IJavaObject
    {
        ISharedPreferencesEditor PutString(string key, string value);
        ISharedPreferencesEditor PutStringSet(string key, ICollection<string> values);
        ISharedPreferencesEditor Remove(string key);
        bool Commit();
        void Apply();
    }

    /// <summary>Preferences kept in memory and written as one JSON file in the device's data folder.</summary>
    internal sealed partial class SharedPreferences : Java.Lang.Object, ISharedPreferences
    {
        internal static readonly Dictionary<string, SharedPreferences> open = new Dictionary<string, SharedPreferences>();
        private readonly string file;
        private readonly Dictionary<string, JsonElement> values;

        private SharedPreferences(string file)
        {
            this.file = file;
            values = File.Exists(file) ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(file)) : new Dictionary<string, JsonElement>();
        }

        internal static SharedPreferences Open(string name)
        {
            string file = Path.Combine(Device.DataFolder, name + ".json");
            lock (open) return open.TryGetValue(file, out var p) ? p : open[file] = new SharedPreferences(file);
        }

        /// <summary>
        /// A stored value that is not a string gives the default here; Android throws
        /// ClassCastException.
        /// </summary>
        public string GetString(string key, string defValue) { lock (values) return values.TryGetValue(key, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : defValue; }

        /// <summary>A set keeps no order (Android gives a HashSet): read back in reverse, so an order the app needs is its own to keep.</summary>
        public ICollection<string> GetStringSet(string key, ICollection<string> defValues)
        {
            lock (values) return values.TryGetValue(key, out var v) && v.ValueKind == JsonValueKind.Array ? v.EnumerateArray().Select(e => e.GetString()).Reverse().ToList() : defValues;
        }

        public ISharedPreferencesEditor Edit() => new Editor(this);

        private sealed class Editor : Java.Lang.Object, ISharedPreferencesEditor
        {
            private readonly SharedPreferences owner;
            private readonly List<Action<Dictionary<string, JsonElement>>> changes = new List<Action<Dictionary<string, JsonElement>>>();
            public Editor(SharedPreferences owner) { this.owner = owner; }
            public ISharedPreferencesEditor PutString(string key, string value) => Change(d => d[key] = JsonSerializer.SerializeToElement(value));
            public ISharedPreferencesEditor PutStringSet(string key, ICollection<string> values) => Change(d => d[key] = JsonSerializer.SerializeToElement(values));
            public ISharedPreferencesEditor Remove(string key) => Change(d => d.Remove(key));
            private ISharedPreferencesEditor Change(Action<Dictionary<string, JsonElement>> change) { changes.Add(change); return this; }
            /// <summary>
            /// Writes the file at once on the calling thread; Android applies the changes in memory
            /// and writes to disk in the background.
            /// </summary>
            public void Apply() => Commit();

            public bool Commit()
            {
                lock (owner.values)
                {
                    changes.ForEach(c => c(owner.values));
                    changes.Clear();
                    // A failed write throws out of Commit; Android's Commit returns false instead.
                    File.WriteAllText(owner.file, JsonSerializer.Serialize(owner.values));
                }
                return true;
            }
        }
    }
}
