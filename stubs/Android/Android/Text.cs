// Stand-in for Android.Text (text watchers, input types, TextUtils), Android.Util's IAttributeSet
// and TypedValue, and Context.ObtainStyledAttributes with the TypedArray it gives: custom
// attributes are read from the layout element through the app's Resource.Styleable arrays.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Text
{
    [Flags]
    public enum InputTypes
    {
        Null = 0, ClassText = 1, ClassNumber = 2, ClassPhone = 3, ClassDatetime = 4, TextVariationUri = 16,
        TextVariationEmailAddress = 32, TextVariationPassword = 128, TextVariationVisiblePassword = 144,
        TextFlagCapSentences = 16384, TextFlagMultiLine = 131072, TextFlagNoSuggestions = 524288,
    }

    public interface IEditable : IJavaObject { }
    public interface ITextWatcher : IJavaObject
    {
        void AfterTextChanged(IEditable s);
        void BeforeTextChanged(Java.Lang.ICharSequence s, int start, int count, int after);
        void OnTextChanged(Java.Lang.ICharSequence s, int start, int before, int count);
    }

    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(IEnumerable<char> text, int start, int beforeCount, int afterCount) { Text = text; Start = start; BeforeCount = beforeCount; AfterCount = afterCount; }
        public IEnumerable<char> Text { get; }
        public int Start { get; }
        public int BeforeCount { get; }
        public int AfterCount { get; }
    }
    public class AfterTextChangedEventArgs : EventArgs { public AfterTextChangedEventArgs(IEditable editable) { Editable = editable; } public IEditable Editable { get; } }

    public static partial class TextUtils
    {
        public static bool IsEmpty(string str) => string.IsNullOrEmpty(str);
        public sealed partial class TruncateAt : Java.Lang.Object
        {
            public static readonly TruncateAt End = new TruncateAt(), Start = new TruncateAt(), Middle = new TruncateAt(), Marquee = new TruncateAt();
        }
    }
}

namespace Android.Text.Method
{
    public interface IMovementMethod : IJavaObject { }
}

namespace Android.Text.Util
{
    [Flags] public enum MatchOptions { WebUrls = 1, EmailAddresses = 2, Email = 2, PhoneNumbers = 4, All = 15 }
    public static partial class Linkify { public static bool AddLinks(Widget.TextView text, MatchOptions mask) => true; }
}

namespace Android.Util
{
    public interface IAttributeSet : IJavaObject
    {
        int AttributeCount { get; }
        string GetAttributeValue(string namespaceUri, string name);
    }

    public enum ComplexUnitType { Px = 0, Dip = 1, Sp = 2, Pt = 3, In = 4, Mm = 5 }

    public partial class TypedValue : Java.Lang.Object
    {
        public static float ApplyDimension(ComplexUnitType unit, float value, DisplayMetrics metrics) => unit switch
        {
            ComplexUnitType.Dip or ComplexUnitType.Sp => value * metrics.Density,
            ComplexUnitType.Pt => value * metrics.Xdpi / 72,
            ComplexUnitType.In => value * metrics.Xdpi,
            ComplexUnitType.Mm => value * metrics.Xdpi / 25.4f,
            _ => value,
        };
    }
}

namespace Android.Content.Res
{
    /// <summary>The values of one layout element's custom attributes, indexed as the styleable array lists them.</summary>
    public partial class TypedArray : Java.Lang.Object
    {
        private readonly Context context;
        private readonly string[] values;
        internal TypedArray(Context context, string[] values) { this.context = context; this.values = values; }
        public int Length() => values.Length;
        public bool HasValue(int index) => Value(index) != null;
        public string GetString(int index) => Views.Inflater.Text(context, Value(index));
        public bool GetBoolean(int index, bool defValue) => Value(index) is string v ? (v.StartsWith("@") ? context.Resources.GetBoolean(Views.Inflater.Resolve(context, v, "bool")) : v == "true") : defValue;
        public int GetInt(int index, int defValue) => Value(index) is string v ? (v.StartsWith("@") ? context.Resources.GetInteger(Views.Inflater.Resolve(context, v, "integer")) : int.Parse(v)) : defValue;
        public float GetDimension(int index, float defValue) => Value(index) is string v ? Views.Inflater.Dimension(context, v) : defValue;
        public int GetDimensionPixelSize(int index, int defValue) => Value(index) is string v ? (int)Views.Inflater.Dimension(context, v) : defValue;
        public int GetResourceId(int index, int defValue) => Value(index) is string v && v.StartsWith("@") ? Views.Inflater.Resolve(context, v, null) : defValue;
        public void Recycle() { }
        private string Value(int index) => index >= 0 && index < values.Length ? values[index] : null;
    }
}

namespace Android.Content
{
    public partial class Context
    {
        /// <summary>Each attr id of the styleable array, by its name, from the element's app-namespace attributes.</summary>
        public Res.TypedArray ObtainStyledAttributes(IAttributeSet set, int[] attrs, int defStyleAttr, int defStyleRes) => ObtainStyledAttributes(set, attrs);
        public Res.TypedArray ObtainStyledAttributes(IAttributeSet set, int[] attrs) =>
            new Res.TypedArray(this, attrs.Select(id => (set as XmlAttributeSet)?.Custom(Resources.GetResourceEntryName(id))).ToArray());
    }
}
