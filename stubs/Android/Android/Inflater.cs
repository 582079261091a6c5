// Stand-in for Android's layout inflation (LayoutInflater's engine) and the attribute sets it hands
// to view constructors: builds views from the layout XML embedded in the app assembly.
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Util;
using Android.Widget;

namespace Android.Views
{
    internal static class Inflater
    {
        internal static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";
        private static readonly ConcurrentDictionary<string, Type> types = new ConcurrentDictionary<string, Type>(StringComparer.OrdinalIgnoreCase);

        public static View Inflate(Context context, int resource, ViewGroup root, bool attachToRoot)
        {
            var element = context.Resources.LoadXmlResource(resource).Root;
            if (element.Name.LocalName == "merge")
            {
                // Only a null root is refused here. Android also throws when attachToRoot is
                // false, while this stub still adds the merged children to the root.
                if (root == null) throw new InflateException("<merge /> can be used only with a valid ViewGroup root and attachToRoot=true");
                InflateChildren(context, element, root);
                return root;
            }
            var view = Create(context, element);
            var layoutParams = Params(context, element, root);
            InflateChildren(context, element, view as ViewGroup);
            view.FinishInflate();
            if (root != null && attachToRoot) { root.AddView(view, layoutParams); return root; }
            // With no root, the params read from the XML are still set. Android leaves a view
            // inflated without a root with no layout params.
            view.LayoutParameters = root != null ? root.GenerateLayoutParams(layoutParams) : layoutParams;
            return view;
        }

        private static void InflateChildren(Context context, XElement element, ViewGroup parent)
        {
            foreach (var child in element.Elements())
            {
                if (child.Name.LocalName == "include")
                {
                    var layout = Resolve(context, (string)child.Attribute("layout"), "layout");
                    var included = Inflate(context, layout, parent, false);
                    if (included == parent) continue;
                    var id = (string)child.Attribute(AndroidNs + "id");
                    if (id != null) included.Id = Resolve(context, id, "id");
                    if (child.Attribute(AndroidNs + "layout_width") != null) included.LayoutParameters = parent.GenerateLayoutParams(Params(context, child, parent));
                    parent.AddView(included);
                    continue;
                }
                // A requestFocus tag is skipped, whereas Android gives focus to the enclosing
                // view.
                if (child.Name.LocalName == "requestFocus" || parent == null) continue;
                var view = Create(context, child);
                var layoutParams = Params(context, child, parent);
                InflateChildren(context, child, view as ViewGroup);
                parent.AddView(view, layoutParams);
                view.FinishInflate();
            }
        }

        private static View Create(Context context, XElement element)
        {
            string tag = element.Name.LocalName == "view" ? (string)element.Attribute("class") : element.Name.LocalName;
            var type = types.GetOrAdd(tag, Find);
            if (type == null) throw new InflateException($"Binary XML file: Error inflating class {tag}");
            var attrs = new XmlAttributeSet(context, element);
            View view;
            try { view = (View)Activator.CreateInstance(type, context, attrs); }
            catch (System.Reflection.TargetInvocationException e) { throw new InflateException($"Binary XML file: Error inflating class {tag}: {e.InnerException}"); }
            Apply(context, view, attrs);
            return view;
        }

        /// <summary>Framework tags by short name, the others by their C# full name, in any loaded assembly.</summary>
        private static Type Find(string tag)
        {
            // Lookup ignores case, and a dotted name falls back to Android.Views plus its last
            // part, so com.example.Foo can match Android.Views.Foo. Android needs the exact class
            // name and fails otherwise.
            var names = tag.Contains('.') ? new[] { tag, "Android.Views." + tag.Split('.').Last() }
                : new[] { "Android.Widget." + tag, "Android.Views." + tag, "Android.Webkit." + tag };
            var assemblies = AppDomain.CurrentDomain.GetAssemblies();
            foreach (var name in names)
                foreach (var assembly in assemblies)
                {
                    var type = assembly.GetType(name, false, true) ?? assembly.GetType(AndroidX(name), false, true);
                    if (type != null && typeof(View).IsAssignableFrom(type)) return type;
                }
            return null;
        }

        /// <summary>androidx.appcompat.widget.X is AndroidX.AppCompat.Widget.X in C#.</summary>
        private static string AndroidX(string name) => name.Replace("androidx.", "AndroidX.").Replace("com.google.android.material", "Google.Android.Material");

        private static ViewGroup.LayoutParams Params(Context context, XElement element, ViewGroup parent)
        {
            // A missing layout_width or layout_height counts as wrap_content here, while Android's
            // inflation fails on it.
            int width = Size(context, (string)element.Attribute(AndroidNs + "layout_width"));
            int height = Size(context, (string)element.Attribute(AndroidNs + "layout_height"));
            var m = new ViewGroup.MarginLayoutParams(width, height);
            string Attribute(string name) => (string)element.Attribute(AndroidNs + name);
            // Here a side's own attribute beats layout_margin. On Android, layout_margin overrides
            // all four sides, and the horizontal and vertical forms override left, right, top and
            // bottom. Padding below is read the same way as margins.
            int all = Side(context, Attribute, 0, "layout_margin");
            m.SetMargins(Side(context, Attribute, all, "layout_marginLeft", "layout_marginStart", "layout_marginHorizontal"),
                Side(context, Attribute, all, "layout_marginTop", "layout_marginVertical"),
                Side(context, Attribute, all, "layout_marginRight", "layout_marginEnd", "layout_marginHorizontal"),
                Side(context, Attribute, all, "layout_marginBottom", "layout_marginVertical"));
            var p = parent?.GenerateLayoutParams(m) ?? m;
            var gravity = (string)element.Attribute(AndroidNs + "layout_gravity");
            var weight = (string)element.Attribute(AndroidNs + "layout_weight");
            if (p is LinearLayout.LayoutParams lp) { lp.Gravity = Gravity(gravity); if (weight != null) lp.Weight = float.Parse(weight, CultureInfo.InvariantCulture); }
            if (p is FrameLayout.LayoutParams fp) fp.Gravity = Gravity(gravity);
            if (p is RelativeLayout.LayoutParams rp)
            {
                foreach (var rule in Enum.GetValues<LayoutRules>())
                {
                    var verb = rule.ToString();
                    var name = "layout_" + (verb.EndsWith("Of") ? "to" + verb : char.ToLowerInvariant(verb[0]) + verb.Substring(1));
                    var value = (string)element.Attribute(AndroidNs + name);
                    if (value == "true") rp.AddRule(rule);
                    else if (value != null && value.StartsWith("@")) rp.AddRule(rule, Resolve(context, value, "id"));
                }
            }
            return p;
        }

        /// <summary>The first of these android: attributes that is there, in pixels; else the fallback.</summary>
        private static int Side(Context context, Func<string, string> attribute, int fallback, params string[] names) =>
            names.Select(attribute).FirstOrDefault(v => v != null) is string value ? Size(context, value) : fallback;

        internal static GravityFlags Gravity(string value) => value == null ? GravityFlags.NoGravity
            : value.Split('|').Aggregate(GravityFlags.NoGravity, (g, part) => g | Enum.Parse<GravityFlags>(part.Replace("_", ""), true));

        /// <summary>match_parent, wrap_content, Ndp, Nsp, Npx or @dimen/x, in pixels.</summary>
        internal static int Size(Context context, string value)
        {
            if (value == null || value == "wrap_content") return ViewGroup.LayoutParams.WrapContent;
            if (value == "match_parent" || value == "fill_parent") return ViewGroup.LayoutParams.MatchParent;
            // The size is truncated, so 5dp at density 1.5 (7.5) gives 7. Android rounds such
            // sizes and gives 8.
            return (int)Dimension(context, value);
        }

        internal static float Dimension(Context context, string value)
        {
            if (value.StartsWith("@")) return context.Resources.GetDimension(Resolve(context, value, "dimen"));
            var unit = new string(value.SkipWhile(c => char.IsDigit(c) || c == '.' || c == '-').ToArray());
            var number = float.Parse(value.Substring(0, value.Length - unit.Length), CultureInfo.InvariantCulture);
            // sp is scaled by density here, not by the font scale as on Android. Units such as pt,
            // in and mm stay as plain numbers instead of being converted to pixels.
            return unit == "dp" || unit == "dip" || unit == "sp" ? number * context.Resources.DisplayMetrics.Density : number;
        }

        /// <summary>@+id/x, @id/x, @string/x, @android:id/x... to the id of that resource.</summary>
        internal static int Resolve(Context context, string reference, string type)
        {
            var parts = reference.TrimStart('@', '+').Split('/');
            var kind = parts.Length > 1 ? parts[0] : type;
            return context.Resources.GetIdentifier(parts.Last(), kind.Replace("android:", ""), kind.StartsWith("android:") ? "android" : null);
        }

        internal static string Text(Context context, string value) =>
            value != null && value.StartsWith("@string/") ? context.Resources.GetString(Resolve(context, value, "string")) : value;

        /// <summary>The common android: attributes every view takes.</summary>
        private static void Apply(Context context, View view, XmlAttributeSet attrs)
        {
            var id = attrs.Android("id");
            if (id != null) view.Id = Resolve(context, id, "id");
            var tag = attrs.Android("tag");
            if (tag != null) view.Tag = new Java.Lang.String(Text(context, tag));
            var visibility = attrs.Android("visibility");
            if (visibility != null) view.Visibility = Enum.Parse<ViewStates>(visibility, true);
            if (attrs.Android("enabled") == "false") view.Enabled = false;
            if (attrs.Android("clickable") is string clickable) view.Clickable = clickable == "true";
            if (attrs.Android("contentDescription") is string description) view.ContentDescription = Text(context, description);
            if (attrs.Element.Attributes().Any(a => a.Name.Namespace == AndroidNs && a.Name.LocalName.StartsWith("padding")))
            {
                int all = Side(context, attrs.Android, 0, "padding");
                view.SetPadding(Side(context, attrs.Android, all, "paddingLeft", "paddingStart", "paddingHorizontal"), Side(context, attrs.Android, all, "paddingTop", "paddingVertical"),
                    Side(context, attrs.Android, all, "paddingRight", "paddingEnd", "paddingHorizontal"), Side(context, attrs.Android, all, "paddingBottom", "paddingVertical"));
            }
            if (view is LinearLayout linear && attrs.Android("orientation") is string orientation) linear.Orientation = orientation == "vertical" ? Orientation.Vertical : Orientation.Horizontal;
            if (view is LinearLayout gravityLinear && attrs.Android("gravity") is string g) gravityLinear.SetGravity(Gravity(g));
            if (view is TextView text)
            {
                if (attrs.Android("text") is string t) text.Text = Text(context, t);
                if (attrs.Android("hint") is string h) text.Hint = Text(context, h);
                if (attrs.Android("textSize") is string size) text.TextSize = Dimension(context, size);
            }
            if (view is CompoundButton compound && attrs.Android("checked") == "true") compound.Checked = true;
            if (view is ProgressBar progress)
            {
                if (attrs.Android("max") is string max) progress.Max = int.Parse(max);
                if (attrs.Android("progress") is string p) progress.Progress = int.Parse(p);
            }
        }
    }

    public partial class InflateException : Exception { public InflateException(string message) : base(message) { } }

    /// <summary>The attributes of one element of a layout, for view constructors and ObtainStyledAttributes.</summary>
    internal sealed class XmlAttributeSet : Java.Lang.Object, IAttributeSet
    {
        public XmlAttributeSet(Context context, XElement element) { Context = context; Element = element; }
        public Context Context { get; }
        public XElement Element { get; }
        public string Android(string name) => (string)Element.Attribute(Inflater.AndroidNs + name);
        /// <summary>An attribute of the app's own namespace (res-auto or the package's).</summary>
        public string Custom(string name) => Element.Attributes().FirstOrDefault(a => a.Name.LocalName == name && a.Name.Namespace != Inflater.AndroidNs && a.Name.Namespace != XNamespace.None)?.Value;
    }
}
