// Stand-in for Android.Net (+Wifi), Android.Nfc, Android.Telephony, Android.Provider,
// Android.Util.Log and Xamarin.Android.Net.AndroidMessageHandler of .NET for Android: the state
// comes from the device JSON; the network from the device folder's web/ (no run calls out).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Runtime;

namespace Android.Net
{
    /// <summary>A parsed URI: scheme, scheme-specific part, path; "file" URIs and bare paths map to files.</summary>
    public partial class Uri : Java.Lang.Object, Android.OS.IParcelable
    {
        private readonly string text;
        private Uri(string text) { this.text = text; }
        public static Uri Parse(string uriString) => new Uri(uriString);
        public static Uri WithAppendedPath(Uri baseUri, string pathSegment) => new Uri(baseUri.text.TrimEnd('/') + "/" + System.Uri.EscapeDataString(pathSegment));
        public static Uri FromFile(Java.IO.File file) => new Uri("file://" + file.Path);
        public string Scheme => System.Text.RegularExpressions.Regex.Match(text, "^([A-Za-z][A-Za-z0-9+.-]*):") is { Success: true } m ? m.Groups[1].Value : null;
        public string SchemeSpecificPart => Scheme == null ? text : text[(Scheme.Length + 1)..];
        public string Path => Scheme == null ? text : SchemeSpecificPart.StartsWith("//") ? "/" + string.Join('/', SchemeSpecificPart[2..].Split('/').Skip(1)) : SchemeSpecificPart;
        public string LastPathSegment => Path?.Split('/').LastOrDefault(s => s.Length > 0);
        internal string LocalPath => Scheme == "file" || Scheme == null ? Path : System.IO.Path.Combine(Device.StorageFolder, Path.TrimStart('/'));
        public override string ToString() => text;
    }

    public enum ConnectivityType { Wifi = 1 }
    public enum TransportType { Cellular = 0, Wifi = 1 }

    public partial class Network : Java.Lang.Object { }

    public partial class NetworkInfo : Java.Lang.Object
    {
        public ConnectivityType Type { get; internal set; }
    }

    public partial class NetworkCapabilities : Java.Lang.Object
    {
        internal TransportType Transport;
        public bool HasTransport(TransportType transportType) => Transport == transportType;
    }

    /// <summary>Connected over Wi-Fi when the device's wifi has a connected network, else over cellular when it has telephony, else not at all.</summary>
    public partial class ConnectivityManager : Java.Lang.Object
    {
        private static TransportType? Transport => Device.Get<string>("wifi.connected", null) != null && Device.Get("wifi.enabled", true) ? TransportType.Wifi
            : Device.Json.ContainsKey("telephony") ? TransportType.Cellular : null;
        public Network ActiveNetwork => Transport == null ? null : new Network();
        public NetworkInfo ActiveNetworkInfo => Transport is TransportType t ? new NetworkInfo { Type = (ConnectivityType)(int)t } : null;
        public NetworkCapabilities GetNetworkCapabilities(Network network) => Transport is TransportType t ? new NetworkCapabilities { Transport = t } : null;
    }
}

namespace Android.Net.Wifi
{
    public partial class ScanResult : Java.Lang.Object
    {
        public string Ssid { get; internal set; }
        public int Level { get; internal set; }
        public string Capabilities { get; internal set; }
    }

    public partial class WifiInfo : Java.Lang.Object
    {
        public string SSID { get; internal set; }
        public int Rssi { get; internal set; }
    }

    /// <summary>Wi-Fi from the device JSON's "wifi"; a scan broadcasts SCAN_RESULTS_AVAILABLE to the registered receivers.</summary>
    public partial class WifiManager : Java.Lang.Object
    {
        public const string ScanResultsAvailableAction = "android.net.wifi.SCAN_RESULTS";

        /// <summary>Android's formula: -100 dBm and below is 0, -55 and above the top level.</summary>
        public static int CalculateSignalLevel(int rssi, int numLevels) =>
            rssi <= -100 ? 0 : rssi >= -55 ? numLevels - 1 : (rssi + 100) * (numLevels - 1) / 45;
        public bool IsWifiEnabled => Device.Get("wifi.enabled", true);

        /// <summary>
        /// This always applies the change and returns true. On recent Android versions, an ordinary
        /// app's call does nothing and returns false.
        /// </summary>
        public bool SetWifiEnabled(bool enabled)
        {
            ((System.Text.Json.Nodes.JsonObject)(Device.Json["wifi"] ??= new System.Text.Json.Nodes.JsonObject()))["enabled"] = enabled;
            return true;
        }

        public bool StartScan()
        {
            if (!IsWifiEnabled) return false;
            Phone.Broadcast(new Intent(ScanResultsAvailableAction));
            return true;
        }

        public IList<ScanResult> ScanResults => !IsWifiEnabled ? new List<ScanResult>() : Device.List("wifi.scan").Select(s => new ScanResult
        {
            Ssid = (string)s["ssid"], Level = (int?)s["level"] ?? -70, Capabilities = (string)s["capabilities"] ?? "[ESS]",
        }).ToList();

        /// <summary>The connected network; SSID in quotes as Android reports it, "&lt;unknown ssid&gt;" when none.</summary>
        public WifiInfo ConnectionInfo
        {
            get
            {
                // No location permission is checked here. Android reports <unknown ssid> to apps
                // that lack it.
                string ssid = IsWifiEnabled ? Device.Get<string>("wifi.connected", null) : null;
                return new WifiInfo
                {
                    SSID = ssid == null ? "<unknown ssid>" : $"\"{ssid}\"",
                    Rssi = ssid == null ? -127 : ScanResults.FirstOrDefault(s => s.Ssid == ssid)?.Level ?? -60,
                };
            }
        }
    }
}

namespace Android.Nfc
{
    public partial class NfcManager : Java.Lang.Object
    {
        public NfcAdapter DefaultAdapter => Device.HasFeature("android.hardware.nfc") ? new NfcAdapter() : null;
    }

    public partial class NfcAdapter : Java.Lang.Object
    {
        public bool IsEnabled => Device.Get("nfc", false);
    }
}

namespace Android.Telephony
{
    [Flags]
    public enum PhoneStateListenerFlags { None = 0, ServiceState = 1, SignalStrengths = 256, CallState = 32, DataConnectionState = 64 }
    public enum CallState { Idle = 0, Ringing = 1, Offhook = 2 }
    public enum NetworkType { Unknown = 0, Lte = 13 }

    public partial class SignalStrength : Java.Lang.Object { public int Level { get; internal set; } }
    public partial class ServiceState : Java.Lang.Object { public bool Roaming { get; internal set; } }

    public abstract partial class PhoneStateListener : Java.Lang.Object
    {
        public PhoneStateListener() { }
        protected PhoneStateListener(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        [Obsolete("deprecated in API 31")] public virtual void OnSignalStrengthsChanged(SignalStrength signalStrength) { }
        [Obsolete("deprecated in API 31")] public virtual void OnServiceStateChanged(ServiceState serviceState) { }
        [Obsolete("deprecated in API 31")] public virtual void OnCallStateChanged([GeneratedEnum] CallState state, string phoneNumber) { }
    }

    public partial class CellSignalStrength : Java.Lang.Object
    {
        public int Dbm { get; internal set; }
        /// <summary>
        /// The LTE scale (dBm + 140, held to 0 to 97) is used for every cell type, whereas
        /// Android's other cell types have their own ASU scales.
        /// </summary>
        public int AsuLevel => Math.Clamp(Dbm + 140, 0, 97);
    }

    public abstract partial class CellInfo : Java.Lang.Object { public bool IsRegistered { get; internal set; } }
    public partial class CellInfoLte : CellInfo { public CellSignalStrength CellSignalStrength { get; internal set; } }
    public partial class CellInfoGsm : CellInfo { public CellSignalStrength CellSignalStrength { get; internal set; } }
    public partial class CellInfoWcdma : CellInfo { public CellSignalStrength CellSignalStrength { get; internal set; } }
    public partial class CellInfoCdma : CellInfo { public CellSignalStrength CellSignalStrength { get; internal set; } }

    /// <summary>The device JSON's "telephony"; no SIM (no telephony key) gives no operator and no cells.</summary>
    public partial class TelephonyManager : Java.Lang.Object
    {
        private static bool HasSim => Device.Json.ContainsKey("telephony");
        public string NetworkOperatorName => Device.Get("telephony.operator", "");
        public NetworkType NetworkType => (NetworkType)Device.Get("telephony.networkType", 0);

        public IList<CellInfo> AllCellInfo => HasSim
            ? new List<CellInfo> { new CellInfoLte { IsRegistered = true, CellSignalStrength = new CellSignalStrength { Dbm = Device.Get("telephony.dbm", -90) } } }
            : new List<CellInfo>();

        /// <summary>As on Android, a new listener hears the current state at once.</summary>
        public void Listen(PhoneStateListener listener, PhoneStateListenerFlags events)
        {
            // The listener hears the state only once, posted to the main looper. Later changes in
            // the device JSON never reach it, while Android calls it on each change.
            if (events == PhoneStateListenerFlags.None) return;
            var handler = new Android.OS.Handler(Android.OS.Looper.MainLooper);
#pragma warning disable CS0618 // the listener API is what the app implements
            handler.Post(() =>
            {
                if (events.HasFlag(PhoneStateListenerFlags.SignalStrengths)) listener.OnSignalStrengthsChanged(new SignalStrength { Level = HasSim ? Device.Get("telephony.signalLevel", 0) : 0 });
                if (events.HasFlag(PhoneStateListenerFlags.ServiceState)) listener.OnServiceStateChanged(new ServiceState { Roaming = Device.Get("telephony.roaming", false) });
                if (events.HasFlag(PhoneStateListenerFlags.CallState)) listener.OnCallStateChanged((CallState)Device.Get("telephony.callState", 0), "");
            });
#pragma warning restore CS0618
        }
    }
}

namespace Android.Provider
{
    /// <summary>System settings from the device JSON's "settings": { "system", "global", "secure" }.</summary>
    public static partial class Settings
    {
        public const string ActionAirplaneModeSettings = "android.settings.AIRPLANE_MODE_SETTINGS", ActionWirelessSettings = "android.settings.WIRELESS_SETTINGS",
            ActionWifiSettings = "android.settings.WIFI_SETTINGS", ActionLocaleSettings = "android.settings.LOCALE_SETTINGS",
            ActionSettings = "android.settings.SETTINGS", ActionApplicationSettings = "android.settings.APPLICATION_SETTINGS",
            ActionApplicationDetailsSettings = "android.settings.APPLICATION_DETAILS_SETTINGS", ActionHomeSettings = "android.settings.HOME_SETTINGS",
            ActionManageAppAllFilesAccessPermission = "android.settings.MANAGE_APP_ALL_FILES_ACCESS_PERMISSION",
            ActionManageWriteSettings = "android.settings.action.MANAGE_WRITE_SETTINGS", ActionBluetoothSettings = "android.settings.BLUETOOTH_SETTINGS",
            ActionDreamSettings = "android.settings.DREAM_SETTINGS", ActionNotificationPolicyAccessSettings = "android.settings.NOTIFICATION_POLICY_ACCESS_SETTINGS";

        public static partial class Panel { public const string ActionWifi = "android.settings.panel.action.WIFI"; }

        public partial class NameValueTable : Java.Lang.Object
        {
            internal static int Int(string table, string name, int def) => int.TryParse(Device.Get<string>($"settings.{table}.{name}", null), out int v) ? v : def;
        }

        public partial class System : NameValueTable
        {
            public const string AccelerometerRotation = "accelerometer_rotation";
            public static int GetInt(ContentResolver cr, string name, int def) => Int("system", name, def);

            /// <summary>Kept in the device JSON's settings for the run.</summary>
            public static bool PutInt(ContentResolver cr, string name, int value)
            {
                // This writes whatever CanWrite says. On Android this throws a SecurityException
                // without the write-settings permission.
                var settings = (global::System.Text.Json.Nodes.JsonObject)(Device.Json["settings"] ??= new global::System.Text.Json.Nodes.JsonObject());
                ((global::System.Text.Json.Nodes.JsonObject)(settings["system"] ??= new global::System.Text.Json.Nodes.JsonObject()))[name] = value.ToString();
                return true;
            }

            /// <summary>Granted when the device JSON has "canWriteSettings": true.</summary>
            public static bool CanWrite(Context context) => Device.Get("canWriteSettings", false);
        }

        public partial class Global : NameValueTable
        {
            public const string AirplaneModeOn = "airplane_mode_on";
            public static int GetInt(ContentResolver cr, string name, int def) => Int("global", name, def);
        }

        public partial class Secure : NameValueTable
        {
            public static string GetString(ContentResolver resolver, string name) => Device.Get<string>("settings.secure." + name, null);
        }
    }
}

namespace Android.Provider
{
    /// <summary>The contacts provider's names; rows come from the device JSON's "contacts" (id, lookup, name, phone, starred, photo).</summary>
    public static partial class ContactsContract
    {
        public static partial class Contacts
        {
            public static readonly Android.Net.Uri ContentUri = Android.Net.Uri.Parse("content://com.android.contacts/contacts");
            public static readonly Android.Net.Uri ContentLookupUri = Android.Net.Uri.Parse("content://com.android.contacts/contacts/lookup");
            public static Android.Net.Uri GetLookupUri(long contactId, string lookupKey) => Android.Net.Uri.Parse($"{ContentLookupUri}/{lookupKey}/{contactId}");

            /// <summary>The JSON key for a provider column.</summary>
            internal static string Key(string column) => column switch { "_id" => "id", "display_name" => "name", "photo_thumb_uri" => "photo", "lookup" => "lookup", var c => c };

            internal static object Column(System.Text.Json.Nodes.JsonNode contact, string column) => column switch
            {
                "lookup" => (string)contact["lookup"] ?? contact["id"]?.ToString(),
                _ => contact[Key(column)] is System.Text.Json.Nodes.JsonValue v ? (v.TryGetValue<long>(out long n) ? n : v.ToString()) : null,
            };
        }
    }
}

namespace Android.Database
{
    public partial interface ICursor : IJavaObject, IDisposable
    {
        bool MoveToNext();
        int GetColumnIndex(string columnName);
        string GetString(int columnIndex);
        long GetLong(int columnIndex);
        int GetInt(int columnIndex);
        void Close();
    }

    internal sealed partial class Cursor : Java.Lang.Object, ICursor
    {
        private readonly string[] columns;
        private readonly List<object[]> rows;
        private int position = -1;
        public Cursor(string[] columns, List<object[]> rows) { this.columns = columns; this.rows = rows; }
        public bool MoveToNext() => ++position < rows.Count;
        public int GetColumnIndex(string columnName) => Array.IndexOf(columns, columnName);
        public string GetString(int columnIndex) => rows[position][columnIndex]?.ToString();
        public long GetLong(int columnIndex) => Convert.ToInt64(rows[position][columnIndex] ?? 0L);
        public int GetInt(int columnIndex) => Convert.ToInt32(rows[position][columnIndex] ?? 0);
        /// <summary>
        /// This does nothing, so the rows stay readable after Close, whereas an Android cursor
        /// refuses reads once closed.
        /// </summary>
        public void Close() { }
    }
}

namespace Android.Util
{
    /// <summary>Errors and warnings go to standard error; the other levels are silent.</summary>
    public static partial class Log
    {
        /// <summary>
        /// These methods return 0, while Android's Log methods return the number of bytes written.
        /// </summary>
        public static int Error(string tag, string msg) { Console.Error.WriteLine($"E/{tag}: {msg}"); return 0; }
        public static int Warn(string tag, string msg) { Console.Error.WriteLine($"W/{tag}: {msg}"); return 0; }
        public static int Info(string tag, string msg) => 0;
        public static int Debug(string tag, string msg) => 0;
    }
}

namespace Xamarin.Android.Net
{
    /// <summary>The platform's HTTP handler: a GET of https://host/path?query answers with the file web/host/path of the
    /// device folder (the query is not read); with no such file the request fails, as on a phone that is offline.</summary>
    public partial class AndroidMessageHandler : System.Net.Http.HttpMessageHandler
    {
        protected override System.Threading.Tasks.Task<System.Net.Http.HttpResponseMessage> SendAsync(System.Net.Http.HttpRequestMessage request, System.Threading.CancellationToken cancellationToken)
        {
            // The HTTP method, body, headers and cancellation token are ignored, so a POST gets
            // the same file as a GET. Every answer is 200 with no content type.
            var uri = request.RequestUri;
            var file = System.IO.Path.Combine(global::Android.Runtime.Device.Folder ?? "", "web", uri.Host, Uri.UnescapeDataString(uri.AbsolutePath).TrimStart('/'));
            if (!System.IO.File.Exists(file)) throw new System.Net.Http.HttpRequestException($"No network: {uri.Host} cannot be reached.");
            return System.Threading.Tasks.Task.FromResult(new System.Net.Http.HttpResponseMessage(System.Net.HttpStatusCode.OK)
                { RequestMessage = request, Content = new System.Net.Http.ByteArrayContent(System.IO.File.ReadAllBytes(file)) });
        }
    }
}
