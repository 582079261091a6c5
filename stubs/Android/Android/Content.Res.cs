// Stand-in for Android.Content.Res and Android.Util.DisplayMetrics: resources come from the app
// assembly's embedded Resources/** XML; ids map to names through the app's Resource class.
// Another app's assets and drawables come from the device folder's apps/<package>/.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;
using Android.Runtime;

namespace Android.OS
{
    public partial class LocaleList : Java.Lang.Object
    {
        /// <summary>
        /// The index is ignored and the default locale is always returned, where Android gives the
        /// locale at that index.
        /// </summary>
        public Java.Util.Locale Get(int index) => Java.Util.Locale.Default;
    }
}

namespace Android.Content.Res
{
    public enum Orientation { Portrait = 1, Landscape = 2 }

    [Flags]
    public enum UiMode { NightNo = 0x10, NightYes = 0x20, NightMask = 0x30 }

    /// <summary>Orientation from the screen size, night mode from the device JSON's "darkMode", the locale from the host.</summary>
    public partial class Configuration : Java.Lang.Object
    {
        public Orientation Orientation => Device.ScreenWidth > Device.ScreenHeight ? Orientation.Landscape : Orientation.Portrait;
        public UiMode UiMode => Device.Get("darkMode", false) ? UiMode.NightYes : UiMode.NightNo;
        public Android.OS.LocaleList Locales => new Android.OS.LocaleList();
        public Android.Views.LayoutDirection LayoutDirection => CultureInfo.CurrentCulture.TextInfo.IsRightToLeft ? Android.Views.LayoutDirection.Rtl : Android.Views.LayoutDirection.Ltr;
    }

    /// <summary>Another app's assets are the device folder's apps/&lt;package&gt;/assets/.</summary>
    public partial class AssetManager : Java.Lang.Object
    {
        internal string Package;
        public Stream Open(string fileName) => File.OpenRead(Path.Combine(Device.Folder ?? "", "apps", Package ?? Android.Content.Context.AppPackage, "assets", fileName));
    }

    public partial class Resources : Java.Lang.Object
    {
        private static readonly Dictionary<string, string> TypeNames = new Dictionary<string, string>
        {
            ["Animation"] = "anim", ["Animator"] = "animator", ["Array"] = "array", ["Attribute"] = "attr", ["Boolean"] = "bool",
            ["Color"] = "color", ["Dimension"] = "dimen", ["Drawable"] = "drawable", ["Font"] = "font", ["Id"] = "id",
            ["Integer"] = "integer", ["Layout"] = "layout", ["Menu"] = "menu", ["Mipmap"] = "mipmap", ["Plurals"] = "plurals",
            ["Raw"] = "raw", ["String"] = "string", ["Style"] = "style", ["Xml"] = "xml",
        };
        private readonly Dictionary<int, (string Type, string Name)> names = new Dictionary<int, (string, string)>();
        private readonly Dictionary<(string Type, string Name), int> ids = new Dictionary<(string, string), int>();
        private readonly Dictionary<(string Type, string Name), XElement> values = new Dictionary<(string, string), XElement>();
        private readonly Assembly app;
        public AssetManager Assets { get; } = new AssetManager();

        /// <summary>Another app's resources: its assets and its drawables (apps/&lt;package&gt;/res/drawable/&lt;name&gt;.png), read from the device folder.</summary>
        internal Resources(string package)
        {
            Assets.Package = package;
            string drawables = Path.Combine(Device.Folder ?? "", "apps", package, "res", "drawable");
            foreach (var file in Directory.Exists(drawables) ? Directory.GetFiles(drawables, "*.png") : Array.Empty<string>())
            {
                int id = 0x7f010000 + names.Count;
                names[id] = ("drawable", Path.GetFileNameWithoutExtension(file));
                ids[names[id]] = id;
            }
        }

        /// <summary>Another app's drawable file, or null for the app's own resources.</summary>
        internal string DrawableFile(int id) => Assets.Package != null && names.TryGetValue(id, out var n)
            ? Path.Combine(Device.Folder ?? "", "apps", Assets.Package, "res", n.Type, n.Name + ".png") : null;

        public Resources()
        {
            var resource = AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic)
                .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); } })
                .FirstOrDefault(t => t.Name == "Resource" && t.BaseType == typeof(object) && t.GetNestedType("Layout") != null && t.Assembly != typeof(Resources).Assembly);
            if (resource == null) return;
            app = resource.Assembly;
            foreach (var nested in resource.GetNestedTypes())
                if (TypeNames.TryGetValue(nested.Name, out var type))
                    foreach (var field in nested.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int)))
                    {
                        int id = (int)field.GetValue(null);
                        names.TryAdd(id, (type, field.Name));
                        ids[(type, field.Name)] = id;
                    }
            int smallestWidth = (int)(Math.Min(Device.ScreenWidth, Device.ScreenHeight) / Device.Density);
            // Only values/ and values-swNdp/ files are read, so other qualifiers such as language
            // or night mode never select a value, unlike Android's resource lookup.
            foreach (var name in app.GetManifestResourceNames().Where(n => SmallestWidth(n) <= smallestWidth).OrderBy(SmallestWidth))
                foreach (var e in Load(name).Root.Elements())
                {
                    string type = e.Name.LocalName switch { "string-array" or "integer-array" => "array", "item" => (string)e.Attribute("type"), var n => n };
                    if (e.Attribute("name") is XAttribute a) values[(type, a.Value.Replace('.', '_'))] = e;
                }
        }

        private XDocument Load(string name)
        {
            using var stream = app.GetManifestResourceStream(name);
            return XDocument.Load(stream);
        }

        /// <summary>The smallest screen width in dp a values file asks: 0 for values/, 600 for values-sw600dp/ (so the
        /// device's screen picks the most specific value), null for no values file.</summary>
        private static int? SmallestWidth(string name) => System.Text.RegularExpressions.Regex.Match(name, @"^Resources/values(-sw(\d+)dp)?/[^/]+\.xml$") is { Success: true } m
            ? m.Groups[2].Success ? int.Parse(m.Groups[2].Value) : 0 : null;

        private (string Type, string Name) Name(int id) => app == null ? throw new NotFoundException($"Resource ID #0x{id:x}") : OwnName(id);
        private (string Type, string Name) OwnName(int id) => names.TryGetValue(id, out var n) ? n : throw new NotFoundException($"Resource ID #0x{id:x}");

        private XElement Value(int id) => values.TryGetValue(Name(id), out var e) ? e : throw new NotFoundException($"Resource ID #0x{id:x} {Name(id)}");

        /// <summary>A value's text with @type/name references followed.</summary>
        private string Text(XElement e)
        {
            string text = e.Value.Trim();
            if (text.StartsWith("@") && text.Contains('/'))
            {
                var parts = text.TrimStart('@').Split('/');
                if (values.TryGetValue((parts[0], parts[1]), out var target)) return Text(target);
            }
            if (text.Length > 1 && text[0] == '"' && text[^1] == '"') return text[1..^1];
            return text.Replace("\\'", "'").Replace("\\\"", "\"").Replace("\\n", "\n");
        }

        /// <summary>An id by name; package "android" looks in the framework's Android.Resource (text1 → Id.Text1).</summary>
        public int GetIdentifier(string name, string defType, string defPackage)
        {
            if (defPackage != "android") return ids.TryGetValue((defType, name), out var id) ? id : 0;
            string nested = TypeNames.FirstOrDefault(t => t.Value == defType).Key, field = string.Concat(name.Split('_').Select(p => p.Length == 0 ? p : char.ToUpperInvariant(p[0]) + p[1..]));
            return typeof(Resources).Assembly.GetType("Android.Resource+" + nested)?.GetField(field)?.GetValue(null) is int value ? value : 0;
        }
        public string GetResourceEntryName(int resid) => Name(resid).Name;
        public string GetString(int id) => Text(Value(id));
        public string[] GetStringArray(int id) => Value(id).Elements("item").Select(Text).ToArray();
        public string[] GetTextArray(int id) => GetStringArray(id);
        public int GetInteger(int id) => int.Parse(Text(Value(id)), CultureInfo.InvariantCulture);
        public bool GetBoolean(int id) => bool.Parse(Text(Value(id)));
        public float GetDimension(int id) => Dimension(Text(Value(id)));
        /// <summary>
        /// The theme is ignored, and only colours defined in values files resolve. A colour state
        /// list in Resources/color/ throws NotFoundException here, unlike on Android.
        /// </summary>
        public Android.Graphics.Color GetColor(int id, Theme theme) => Android.Graphics.Color.ParseColor(Text(Value(id)));
        /// <summary>A colour resource as its colour; any other drawable is a blank placeholder.</summary>
        public Android.Graphics.Drawables.Drawable GetDrawable(int id) => Name(id).Type == "color"
            ? new Android.Graphics.Drawables.ColorDrawable(GetColor(id, null)) : new Android.Graphics.Drawables.GradientDrawable();
        public Android.Util.DisplayMetrics DisplayMetrics => new Android.Util.DisplayMetrics();
        public Configuration Configuration => new Configuration();

        /// <summary>"16dp", "12sp", "3px" in pixels on the device.</summary>
        internal static float Dimension(string text)
        {
            string number = new string(text.TakeWhile(c => char.IsDigit(c) || c == '.' || c == '-').ToArray());
            float value = float.Parse(number, CultureInfo.InvariantCulture);
            // sp is scaled by density alone, without the user's font scale, and pt, in and mm are
            // taken as plain pixels, unlike Android's TypedValue conversion.
            return text.EndsWith("dp") || text.EndsWith("dip") || text.EndsWith("sp") ? value * Device.Density : value;
        }

        /// <summary>The XML file of a layout, menu, anim, xml or drawable resource.</summary>
        public XDocument LoadXmlResource(int id)
        {
            var (type, name) = Name(id);
            string file = app.GetManifestResourceNames().FirstOrDefault(n => n.StartsWith($"Resources/{type}/") && Path.GetFileNameWithoutExtension(n) == name && n.EndsWith(".xml"));
            return file == null ? throw new NotFoundException($"Resource ID #0x{id:x} {type}/{name}") : Load(file);
        }

        /// <summary>The resource's XML as the compiled form reads: references become "@id".</summary>
        public XmlReader GetXml(int id)
        {
            var document = LoadXmlResource(id);
            foreach (var a in document.Descendants().Attributes().Where(a => a.Value.StartsWith("@") && a.Value.Contains('/')))
            {
                var parts = a.Value.TrimStart('@', '+').Split('/');
                if (ids.TryGetValue((parts[0], parts[1].Replace('.', '_')), out var refId)) a.Value = "@" + refId;
            }
            return document.CreateReader();
        }

        public partial class Theme : Java.Lang.Object { }

        public partial class NotFoundException : Java.Lang.Exception { public NotFoundException(string message) : base(message) { } }
    }
}

namespace Android.Util
{
    public partial class DisplayMetrics : Java.Lang.Object
    {
        public int WidthPixels => Device.ScreenWidth;
        public int HeightPixels => Device.ScreenHeight;
        public float Density => Device.Density;
        public int DensityDpi => (int)(Device.Density * 160);
    }
}
