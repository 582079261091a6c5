// Stand-in for the phone's hardware and system state: the device folder that the example and the
// tests give. folder/device.json (every key optional), folder/storage/ = external storage,
// folder/data/ = the app's preferences and files, folder/apps/<package>/assets/ = other apps' assets,
// folder/apps/<package>/res/drawable/<name>.png = other apps' drawables (an icon pack's icons),
// folder/web/<host>/<path> = what the network answers (Xamarin.Android.Net.AndroidMessageHandler).
// { "screen": { "width": 1080, "height": 1920, "density": 2.625 },
//   "apps": [ { "package": "com.android.chrome", "activity": "com.google.android.apps.chrome.Main", "label": "Chrome", "version": "1.0",
//               "actions": [ "org.adw.launcher.THEMES" ] } ],
//   "shortcuts": [ { "package": "com.android.chrome", "id": "new_tab", "label": "New tab" } ],
//   "widgets": [ { "package": "com.android.deskclock", "class": "com.android.alarmclock.DigitalAppWidgetProvider",
//                  "label": "Clock", "minWidth": 250, "minHeight": 110, "category": 1, "configure": null,
//                  "preview": [ 300, 150 ] } ],
//   "contacts": [ { "id": 1, "lookup": "ann", "name": "Ann", "phone": "555 0101", "starred": 1, "photo": null } ],
//   "wifi": { "enabled": true, "connected": "Home", "scan": [ { "ssid": "Home", "level": -50, "capabilities": "[WPA2-PSK-CCMP][ESS]" } ] },
//   "battery": { "level": 80, "charging": false },
//   "telephony": { "operator": "Carrier", "networkType": 13, "signalLevel": 3, "dbm": -90, "roaming": false, "callState": 0 },
//   "audio": { "ringerMode": 2, "volume": { "music": [ 5, 15 ], "ring": [ 4, 7 ] } }, "torch": false, "sdk": 34,
//   "features": [ "android.hardware.telephony", "android.hardware.bluetooth", "android.hardware.nfc",
//                 "android.hardware.fingerprint", "android.hardware.sensor.hinge_angle" ],
//   "nfc": false, "screenLock": false, "fingerprintEnrolled": false, "darkMode": false, "canWriteSettings": false, "hingeAngle": 180,
//   "notificationPolicyAccess": false,
//   "deniedPermissions": [ "android.permission.CALL_PHONE" ], "homes": [ "com.android.launcher3" ],
//   "settings": { "system": {}, "global": { "airplane_mode_on": 0 }, "secure": { "enabled_notification_listeners": "" } },
//   "defaultHome": "com.TalmeRex.Launcher.WinX" }
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;

namespace Android.Runtime
{
    public static partial class Device
    {
        public static string Folder { get; private set; }
        public static JsonObject Json { get; private set; } = new JsonObject();
        public static int ScreenWidth => Get("screen.width", 1080);
        public static int ScreenHeight => Get("screen.height", 1920);
        public static float Density => Get("screen.density", 2.625f);
        public static string DataFolder => Path.Combine(Folder ?? Path.GetTempPath(), "data");
        public static string StorageFolder => Path.Combine(Folder ?? Path.GetTempPath(), "storage");

        internal static void Load(string folder)
        {
            Folder = Path.GetFullPath(folder);
            string file = Path.Combine(Folder, "device.json");
            Json = File.Exists(file) ? (JsonObject)JsonNode.Parse(File.ReadAllText(file)) : new JsonObject();
            Directory.CreateDirectory(DataFolder);
            Directory.CreateDirectory(StorageFolder);
        }

        /// <summary>The value at a dotted path ("wifi.enabled"), or the fallback when absent.</summary>
        internal static T Get<T>(string path, T fallback)
        {
            JsonNode node = Json;
            foreach (var part in path.Split('.')) node = node is JsonObject o && o.TryGetPropertyValue(part, out var n) ? n : null;
            try { return node == null ? fallback : node.GetValue<T>(); }
            catch (System.Exception) { return node is JsonValue v && typeof(T) == typeof(string) ? (T)(object)v.ToJsonString().Trim('"') : fallback; }
        }

        /// <summary>The objects of an array at a dotted path (created when absent, so it can be added to).</summary>
        internal static JsonArray List(string path)
        {
            var parts = path.Split('.');
            JsonObject o = Json;
            foreach (var part in parts.Take(parts.Length - 1)) o = (JsonObject)(o[part] ??= new JsonObject());
            return (JsonArray)(o[parts[^1]] ??= new JsonArray());
        }

        internal static bool HasFeature(string name) => List("features").Any(f => (string)f == name);
    }
}
