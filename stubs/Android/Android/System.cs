// Stand-in for the system services the app's services reach: Android.Media.AudioManager,
// Android.App (KeyguardManager, WallpaperManager, Admin.DevicePolicyManager), Android.Hardware
// (sensors, camera torch, fingerprint), Android.Graphics.Movie, Android.Webkit.MimeTypeMap and Play Core
// (no update; review does nothing). State comes from the device JSON.
using System.Collections.Generic;
using System.IO;
using Android.Content;
using Android.OS;
using Android.Runtime;

namespace Android.Media
{
    public enum RingerMode { Silent = 0, Vibrate = 1, Normal = 2 }
    public enum Stream { VoiceCall = 0, System = 1, Ring = 2, Music = 3, Notification = 5 }
    [System.Flags] public enum VolumeNotificationFlags { ShowUi = 1 }

    /// <summary>Volumes ("audio.volume.&lt;stream&gt;": [current, max]) and the ringer mode from the device JSON; changes stay for the run.</summary>
    public partial class AudioManager : Java.Lang.Object
    {
        public const string RingerModeChangedAction = "android.media.RINGER_MODE_CHANGED";
        private static readonly object gate = new object();

        public RingerMode RingerMode
        {
            get => (RingerMode)Device.Get("audio.ringerMode", 2);
            set
            {
                // No Do Not Disturb access is checked here. Android throws SecurityException when
                // an app without that access makes a ringer change that would toggle Do Not
                // Disturb.
                lock (gate) ((System.Text.Json.Nodes.JsonObject)(Device.Json["audio"] ??= new System.Text.Json.Nodes.JsonObject()))["ringerMode"] = (int)value;
                Phone.Broadcast(new Intent(RingerModeChangedAction));
            }
        }

        private static System.Text.Json.Nodes.JsonArray Volume(Stream stream)
        {
            lock (gate)
            {
                var volumes = (System.Text.Json.Nodes.JsonObject)(((System.Text.Json.Nodes.JsonObject)(Device.Json["audio"] ??= new System.Text.Json.Nodes.JsonObject()))["volume"] ??= new System.Text.Json.Nodes.JsonObject());
                string name = stream.ToString().ToLowerInvariant();
                // A stream missing from the device JSON gets a fixed default instead of the
                // device's real levels: [4, 7] for voice call, [7, 15] for music and [7, 7] for
                // any other stream.
                return (System.Text.Json.Nodes.JsonArray)(volumes[name] ??= new System.Text.Json.Nodes.JsonArray(stream == Stream.VoiceCall ? 4 : 7, stream == Stream.Music ? 15 : 7));
            }
        }

        public int GetStreamVolume(Stream streamType) => (int)Volume(streamType)[0];
        public int GetStreamMaxVolume(Stream streamType) => (int)Volume(streamType)[1];
        public void SetStreamVolume(Stream streamType, int index, VolumeNotificationFlags flags)
        {
            var volume = Volume(streamType);
            // The flags are ignored, so ShowUi brings up no volume panel as it would on Android.
            lock (gate) volume[0] = System.Math.Clamp(index, 0, (int)volume[1]);
        }
    }
}

namespace Android.App
{
    /// <summary>The device is secure when the device JSON has "screenLock": true.</summary>
    public partial class KeyguardManager : Java.Lang.Object
    {
        public bool IsDeviceSecure => Device.Get("screenLock", false);
        public Intent CreateConfirmDeviceCredentialIntent(string title, string description) =>
            IsDeviceSecure ? new Intent("android.app.action.CONFIRM_DEVICE_CREDENTIAL") : null;
    }

    /// <summary>Setting the wallpaper prints a [wallpaper] line.</summary>
    public partial class WallpaperManager : Java.Lang.Object
    {
        private static readonly WallpaperManager instance = new WallpaperManager();
        public static WallpaperManager GetInstance(Context context) => instance;
        public void SetResource(int resid) => Phone.Print("[wallpaper] " + Phone.Activity.Resources.GetResourceEntryName(resid));
        public void SetBitmap(Android.Graphics.Bitmap bitmap) => Phone.Print($"[wallpaper] bitmap {bitmap.Width}x{bitmap.Height}");
    }
}

namespace Android.App.Admin
{
    public partial class DeviceAdminReceiver : BroadcastReceiver
    {
        /// <summary>
        /// This body is empty. Android's DeviceAdminReceiver sends the admin broadcasts on to
        /// callbacks such as OnEnabled and OnDisabled, which never run here.
        /// </summary>
        public override void OnReceive(Context context, Intent intent) { }
    }

    /// <summary>An admin becomes active when the user accepts the ADD_DEVICE_ADMIN screen (Phone.Result ok); locking prints an [activity] line.</summary>
    public partial class DevicePolicyManager : Java.Lang.Object
    {
        public const string ActionAddDeviceAdmin = "android.app.action.ADD_DEVICE_ADMIN", ExtraDeviceAdmin = "android.app.extra.DEVICE_ADMIN";
        internal static readonly HashSet<ComponentName> Active = new HashSet<ComponentName>();
        public bool IsAdminActive(ComponentName admin) { lock (Active) return Active.Contains(admin); }
        /// <summary>Only an active admin may lock; the screen going off prints a [lock] line.</summary>
        public void LockNow()
        {
            // Any active admin in the set allows the lock. Android requires the calling app's own
            // admin to be active and to hold the force-lock policy.
            lock (Active) if (Active.Count == 0) throw new Java.Lang.SecurityException("No active admin");
            Phone.Print("[lock] screen locked");
        }
        public void RemoveActiveAdmin(ComponentName admin) { lock (Active) Active.Remove(admin); }
    }
}

namespace Android.Hardware
{
    public enum SensorType { HingeAngle = 36 }
    public enum SensorDelay { Normal = 3 }

    public partial class Sensor : Java.Lang.Object { public SensorType Type { get; internal set; } }

    public partial class SensorEvent : Java.Lang.Object
    {
        public Sensor Sensor { get; internal set; }
        public IList<float> Values { get; internal set; }
    }

    public partial interface ISensorEventListener : IJavaObject
    {
        void OnSensorChanged(SensorEvent e);
    }

    /// <summary>A hinge sensor exists with the feature android.hardware.sensor.hinge_angle; it reports the device JSON's "hingeAngle" (default 180).</summary>
    public partial class SensorManager : Java.Lang.Object
    {
        public Sensor GetDefaultSensor(SensorType type) =>
            type == SensorType.HingeAngle && Device.HasFeature(Content.PM.PackageManager.FeatureSensorHingeAngle) ? new Sensor { Type = type } : null;

        public bool RegisterListener(ISensorEventListener listener, Sensor sensor, SensorDelay samplingPeriod)
        {
            if (sensor == null) return false;
            // One event with the current "hingeAngle" is posted and nothing after it. The sampling
            // period is ignored, and a later change to the angle is not reported as Android would
            // report it.
            new Handler(Looper.MainLooper).Post(() => listener.OnSensorChanged(new SensorEvent { Sensor = sensor, Values = new List<float> { Device.Get("hingeAngle", 180f) } }));
            return true;
        }

        public void UnregisterListener(ISensorEventListener listener) { }
    }
}

namespace Android.Hardware.Camera2
{
    /// <summary>One camera ("0") with a flash; the torch state is the device JSON's "torch", kept for the run.
    /// As on Android, a registered callback hears the current state at once and every change after.</summary>
    public partial class CameraManager : Java.Lang.Object
    {
        internal static readonly List<TorchCallback> Callbacks = new List<TorchCallback>();
        public string[] GetCameraIdList() => new[] { "0" };

        public void SetTorchMode(string cameraId, bool enabled)
        {
            Device.Json["torch"] = enabled;
            foreach (var callback in Callbacks.ToArray()) callback.OnTorchModeChanged(cameraId, enabled);
        }

        public void RegisterTorchCallback(TorchCallback callback, Handler handler)
        {
            Callbacks.Add(callback);
            // The handler argument is ignored. The first report is posted to the main looper, and
            // later ones from SetTorchMode run at once on the caller's thread, whereas Android
            // posts every report to the given handler.
            new Handler(Looper.MainLooper).Post(() => callback.OnTorchModeChanged("0", Device.Get("torch", false)));
        }

        public void UnregisterTorchCallback(TorchCallback callback) => Callbacks.Remove(callback);

        public abstract partial class TorchCallback : Java.Lang.Object
        {
            public virtual void OnTorchModeChanged(string cameraId, bool enabled) { }
        }
    }
}

namespace Android.Hardware.Fingerprints
{
    /// <summary>Hardware with the fingerprint feature; a fingerprint is enrolled when the device JSON's "fingerprintEnrolled" says so.</summary>
    public partial class FingerprintManager : Java.Lang.Object
    {
        public bool IsHardwareDetected => Device.HasFeature(Content.PM.PackageManager.FeatureFingerprint);
        public bool HasEnrolledFingerprints => Device.Get("fingerprintEnrolled", false);
    }
}

namespace Android.Graphics
{
    /// <summary>A GIF's size from its header; frames are not decoded, so the duration is 0.</summary>
    public partial class Movie : Java.Lang.Object
    {
        private int width, height;
        public static Movie DecodeFile(string pathName)
        {
            var head = new byte[10];
            using (var file = File.OpenRead(pathName)) if (file.Read(head, 0, 10) < 10) return null;
            if (head[0] != 'G' || head[1] != 'I' || head[2] != 'F') return null;
            return new Movie { width = head[6] | head[7] << 8, height = head[8] | head[9] << 8 };
        }
        public int Width() => width;
        public int Height() => height;
        public int Duration() => 0;
        public bool SetTime(int relativeMilliseconds) => true;
        public void Draw(Canvas canvas, float x, float y, Paint paint) { }
    }
}

namespace Android.Webkit
{
    public partial class MimeTypeMap : Java.Lang.Object
    {
        public static MimeTypeMap Singleton { get; } = new MimeTypeMap();
        public string GetMimeTypeFromExtension(string extension) => extension?.ToLowerInvariant() switch
        {
            "png" => "image/png", "jpg" or "jpeg" => "image/jpeg", "gif" => "image/gif", "bmp" => "image/bmp", "webp" => "image/webp",
            "txt" => "text/plain", "wav" => "audio/x-wav", "mp3" => "audio/mpeg", "ogg" => "audio/ogg", "mp4" => "video/mp4", "3gp" => "video/3gpp",
            "zip" => "application/zip", "pdf" => "application/pdf", "apk" => "application/vnd.android.package-archive", _ => null,
        };
    }
}

namespace Android.InputMethodServices { internal static class Namespace { } }

namespace Xamarin.Google.Android.Play.Core.Tasks
{
    public partial interface IOnSuccessListener : IJavaObject { void OnSuccess(Java.Lang.Object result); }

    /// <summary>A finished Play task: success listeners run on the UI thread with its result.</summary>
    public partial class PlayTask : Java.Lang.Object
    {
        private readonly Java.Lang.Object result;
        internal PlayTask(Java.Lang.Object result) { this.result = result; }
        public PlayTask AddOnSuccessListener(IOnSuccessListener listener)
        {
            new Handler(Looper.MainLooper).Post(() => listener.OnSuccess(result));
            return this;
        }
    }
}

namespace Xamarin.Google.Android.Play.Core.Install.Model
{
    public static partial class UpdateAvailability { public const int UpdateNotAvailable = 1, UpdateAvailable = 2; }
    public static partial class AppUpdateType { public const int Flexible = 0; }
}

namespace Xamarin.Google.Android.Play.Core.AppUpdate
{
    public partial class AppUpdateInfo : Java.Lang.Object
    {
        public int UpdateAvailability() => Install.Model.UpdateAvailability.UpdateNotAvailable;
        public bool IsUpdateTypeAllowed(int appUpdateType) => false;
    }

    public partial interface IAppUpdateManager : IJavaObject
    {
        Tasks.PlayTask AppUpdateInfo { get; }
        bool StartUpdateFlowForResult(AppUpdateInfo appUpdateInfo, int appUpdateType, global::Android.App.Activity activity, int requestCode);
    }

    /// <summary>The store has no newer version.</summary>
    public static partial class AppUpdateManagerFactory
    {
        public static IAppUpdateManager Create(Context context) => new Manager();
        private sealed class Manager : Java.Lang.Object, IAppUpdateManager
        {
            public Tasks.PlayTask AppUpdateInfo => new Tasks.PlayTask(new AppUpdateInfo());
            public bool StartUpdateFlowForResult(AppUpdateInfo appUpdateInfo, int appUpdateType, global::Android.App.Activity activity, int requestCode) => false;
        }
    }
}

namespace Xamarin.Google.Android.Play.Core.Review
{
    public partial class ReviewInfo : Java.Lang.Object { }

    public partial interface IReviewManager : IJavaObject
    {
        Tasks.PlayTask RequestReviewFlow();
        Tasks.PlayTask LaunchReviewFlow(global::Android.App.Activity activity, ReviewInfo reviewInfo);
    }

    /// <summary>Review requests succeed and show nothing.</summary>
    public static partial class ReviewManagerFactory
    {
        public static IReviewManager Create(Context context) => new Manager();
        private sealed class Manager : Java.Lang.Object, IReviewManager
        {
            public Tasks.PlayTask RequestReviewFlow() => new Tasks.PlayTask(new ReviewInfo());
            public Tasks.PlayTask LaunchReviewFlow(global::Android.App.Activity activity, ReviewInfo reviewInfo) => new Tasks.PlayTask(null);
        }
    }
}
