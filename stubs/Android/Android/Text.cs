// Stand-in for Android.Text (TextChangedEventArgs, TextUtils.TruncateAt, Linkify's MatchOptions),
// Android.Util's IAttributeSet and ComplexUnitType, and Context.ObtainStyledAttributes with the TypedArray it gives: custom
// attributes are read from the layout element through the app's Resource.Styleable arrays.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Text
{
    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(IEnumerable<char> text, int start, int beforeCount, int afterCount) { Text = text; Start = start; BeforeCount = beforeCount; AfterCount = afterCount; }
        public IEnumerable<char> Text { get; }
        public int Start { get; }
        public int BeforeCount { get; }
        public int AfterCount { get; }
    }

    public static partial class TextUtils
    {
        public sealed partial class TruncateAt : Java.Lang.Object
        {
            public static readonly TruncateAt End = new TruncateAt();
        }
    }
}

namespace Android.Text.Util
{
    [Flags] public enum MatchOptions { WebUrls = 1, Email = 2 }
}

namespace Android.Util
{
    public interface IAttributeSet : IJavaObject { }

    public enum ComplexUnitType { Px = 0, Sp = 2 }
}

namespace Android.Content.Res
{
    /// <summary>The values of one layout element's custom attributes, indexed as the styleable array lists them.</summary>
    public partial class TypedArray : Java.Lang.Object
    {
        private readonly Context context;
        private readonly string[] values;
        internal TypedArray(Context context, string[] values) { this.context = context; this.values = values; }
        public string GetString(int index) => Views.Inflater.Text(context, Value(index));
        public bool GetBoolean(int index, bool defValue) => Value(index) is string v ? (v.StartsWith("@") ? context.Resources.GetBoolean(Views.Inflater.Resolve(context, v, "bool")) : v == "true") : defValue;
        public float GetDimension(int index, float defValue) => Value(index) is string v ? Views.Inflater.Dimension(context, v) : defValue;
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
