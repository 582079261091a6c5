// Stand-in for Android.Content.PM of .NET for Android: the installed apps, shortcuts and features
// come from the device JSON (Android.Runtime.Device).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;

namespace Android.Content.PM
{
    public enum Permission { Denied = -1, Granted = 0 }

    [Flags]
    public enum ConfigChanges { Orientation = 0x80, KeyboardHidden = 0x20, Navigation = 0x40, ScreenLayout = 0x100, UiMode = 0x200, ScreenSize = 0x400, LayoutDirection = 0x2000 }

    [Flags]
    public enum PackageInfoFlags { MatchDefaultOnly = 0x10000, MatchAll = 0x20000 }

    public partial class PackageInfo : Java.Lang.Object
    {
        public string PackageName { get; internal set; }
        public string VersionName { get; internal set; }
    }

    public enum PinItemRequestType { Shortcut = 1 }

    public partial class ActivityInfo : Java.Lang.Object
    {
        public string PackageName { get; set; }
        public string Name { get; set; }
        internal string Label;
    }

    /// <summary>Labels from the device JSON; icons are placeholders.</summary>
    public partial class ResolveInfo : Java.Lang.Object
    {
        public ActivityInfo ActivityInfo { get; set; }
        public string LoadLabel(PackageManager pm) => ActivityInfo.Label;
        public Drawable LoadIcon(PackageManager pm) => new ColorDrawable(Android.Graphics.Color.Gray);
    }

    /// <summary>One launchable activity of an app on the device.</summary>
    public partial class LauncherActivityInfo : Java.Lang.Object
    {
        public LauncherActivityInfo() { }
        internal LauncherActivityInfo(JsonNode app)
        {
            Label = (string)app["label"];
            ComponentName = new ComponentName((string)app["package"], (string)app["activity"] ?? (string)app["package"] + ".MainActivity");
        }
        public string Label { get; set; }
        public ComponentName ComponentName { get; set; }
        internal ActivityInfo ActivityInfo => new ActivityInfo { PackageName = ComponentName?.PackageName, Name = ComponentName?.ClassName, Label = Label };
        /// <summary>
        /// This is always a grey placeholder whatever the density, not the app's icon.
        /// </summary>
        public Drawable GetIcon(int density) => new ColorDrawable(Android.Graphics.Color.Gray);
    }

    public partial class ShortcutInfo : Java.Lang.Object
    {
        internal ShortcutInfo(JsonNode shortcut)
        {
            Package = (string)shortcut["package"];
            Id = (string)shortcut["id"];
            ShortLabelFormatted = new Java.Lang.String((string)shortcut["label"]);
        }
        public string Package { get; }
        public string Id { get; }
        public Java.Lang.ICharSequence ShortLabelFormatted { get; }
        public Java.Lang.ICharSequence LongLabelFormatted => ShortLabelFormatted;
        public string ShortLabel => ShortLabelFormatted?.ToString();
        public string LongLabel => ShortLabel;
    }

    [Flags]
    public enum LauncherAppsShortcutQueryFlags { MatchDynamic = 1, MatchPinned = 2, MatchManifest = 8 }

    /// <summary>The launcher's view of the apps: activity lists, shortcuts, starts printed as [activity] lines, change callbacks.</summary>
    public partial class LauncherApps : Java.Lang.Object
    {
        public const string ActionConfirmPinShortcut = "android.content.pm.action.CONFIRM_PIN_SHORTCUT", ExtraPinItemRequest = "android.content.pm.extra.PIN_ITEM_REQUEST";

        public PinItemRequest GetPinItemRequest(Intent intent) => intent.GetParcelableExtra(ExtraPinItemRequest) as PinItemRequest;

        public partial class PinItemRequest : Java.Lang.Object, IParcelable
        {
            public bool IsValid => ShortcutInfo != null;
            public PinItemRequestType RequestType => PinItemRequestType.Shortcut;
            public ShortcutInfo ShortcutInfo { get; internal set; }
            /// <summary>
            /// Nothing is pinned: Accept only reports whether the request has a shortcut, whereas
            /// Android's Accept pins it.
            /// </summary>
            public bool Accept() => IsValid;
        }

        public IList<LauncherActivityInfo> GetActivityList(string packageName, UserHandle user) =>
            Device.List("apps").Where(a => packageName == null || (string)a["package"] == packageName).Select(a => new LauncherActivityInfo(a)).ToList();

        public IList<ShortcutInfo> GetShortcuts(ShortcutQuery query, UserHandle user) =>
            Device.List("shortcuts").Where(s => (query.Package == null || (string)s["package"] == query.Package) && (query.Ids == null || query.Ids.Contains((string)s["id"])))
                .Select(s => new ShortcutInfo(s)).ToList();

        public Drawable GetShortcutBadgedIconDrawable(ShortcutInfo shortcut, int density) => new ColorDrawable(Android.Graphics.Color.Gray);
        public Drawable GetShortcutIconDrawable(ShortcutInfo shortcut, int density) => GetShortcutBadgedIconDrawable(shortcut, density);

        public void StartMainActivity(ComponentName component, UserHandle user, Android.Graphics.Rect sourceBounds, Bundle opts) =>
            Phone.Print($"[activity] {Intent.ActionMain} {component.FlattenToString()}");

        public void StartShortcut(string packageName, string shortcutId, Android.Graphics.Rect sourceBounds, Bundle startActivityOptions, UserHandle user) =>
            Phone.Print($"[activity] shortcut {packageName}/{shortcutId}");

        public partial class ShortcutQuery : Java.Lang.Object
        {
            internal string Package;
            internal IList<string> Ids;
            public ShortcutQuery SetShortcutIds(IList<string> ids) { Ids = ids; return this; }
            public ShortcutQuery SetPackage(string packageName) { Package = packageName; return this; }
            /// <summary>
            /// The flags are ignored, so dynamic, pinned and manifest shortcuts all match, unlike
            /// Android, which filters by them.
            /// </summary>
            public ShortcutQuery SetQueryFlags(LauncherAppsShortcutQueryFlags flags) => this;
        }
    }

    public partial class PackageManager : Java.Lang.Object
    {
        public const string FeatureTelephony = "android.hardware.telephony", FeatureBluetooth = "android.hardware.bluetooth", FeatureFingerprint = "android.hardware.fingerprint", FeatureSensorHingeAngle = "android.hardware.sensor.hinge_angle";
        internal static readonly PackageManager Instance = new PackageManager();

        private static JsonNode App(string package) => Device.List("apps").FirstOrDefault(a => (string)a["package"] == package);

        public bool HasSystemFeature(string name) => Device.HasFeature(name);

        public Intent GetLaunchIntentForPackage(string packageName) => App(packageName) is JsonNode app
            ? new Intent(Intent.ActionMain).AddCategory(Intent.CategoryLauncher).SetComponent(new LauncherActivityInfo(app).ComponentName) : null;


        /// <summary>
        /// The flags are ignored. This app's own version is always "1.0", and another app's comes
        /// from its "version" entry, defaulting to "1.0".
        /// </summary>
        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags) => packageName == Context.AppPackage
            ? new PackageInfo { PackageName = packageName, VersionName = "1.0" }
            : App(packageName) is JsonNode app ? new PackageInfo { PackageName = packageName, VersionName = (string)app["version"] ?? "1.0" }
            : throw new NameNotFoundException(packageName);

        public Android.Content.Res.Resources GetResourcesForApplication(string packageName) =>
            App(packageName) != null ? new Android.Content.Res.Resources(packageName) : throw new NameNotFoundException(packageName);
        public Drawable GetApplicationIcon(string packageName) => App(packageName) != null ? new ColorDrawable(Android.Graphics.Color.Gray) : throw new NameNotFoundException(packageName);

        /// <summary>For HOME the home apps (this launcher and the device's "homes"); for MAIN every app; for
        /// another action the apps whose device JSON entry lists it in "actions".</summary>
        public IList<ResolveInfo> QueryIntentActivities(Intent intent, PackageInfoFlags flags)
        {
            IEnumerable<LauncherActivityInfo> found = intent.Categories.Contains(Intent.CategoryHome)
                ? new[] { Home(Context.AppPackage, "MainActivity") }.Concat(Device.List("homes").Select(h => Home((string)h, "Home")))
                : Device.List("apps").Where(a => intent.Action == null || intent.Action == Intent.ActionMain || ((a["actions"] as JsonArray)?.Any(x => (string)x == intent.Action) ?? false))
                    .Select(a => new LauncherActivityInfo(a)).Where(a => intent.Package == null || a.ComponentName.PackageName == intent.Package);
            return found.Select(a => new ResolveInfo { ActivityInfo = a.ActivityInfo }).ToList();
        }

        private static LauncherActivityInfo Home(string package, string activity) => new LauncherActivityInfo { Label = package, ComponentName = new ComponentName(package, package + "." + activity) };

        /// <summary>For HOME: the device's default home ("defaultHome"), or the chooser when none is set.</summary>
        public ResolveInfo ResolveActivity(Intent intent, PackageInfoFlags flags)
        {
            if (!intent.Categories.Contains(Intent.CategoryHome)) return QueryIntentActivities(intent, flags).FirstOrDefault();
            string home = Device.Get<string>("defaultHome", null);
            return new ResolveInfo { ActivityInfo = home == null ? new ActivityInfo { PackageName = "android", Name = "com.android.internal.app.ResolverActivity" } : Home(home, "MainActivity").ActivityInfo };
        }

        public partial class NameNotFoundException : Java.Lang.Exception { public NameNotFoundException(string name) : base(name) { } }
    }
}
