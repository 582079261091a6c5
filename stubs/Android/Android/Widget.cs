// Stand-in for Android.Widget of .NET for Android: widgets keep their state (text, checked,
// progress, selection), raise their events, and adapters are asked for their item views.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;

namespace Android.Widget
{
    /// <summary>
    /// Imitates Android.Widget widgets as plain objects that keep their state (text, checked flag,
    /// progress, drawable, selected date) in fields, and some of them raise a C# event or listener
    /// call when that state changes. The layouts derive from ViewGroup and override MeasureContent,
    /// OnLayout and ChildGravity with simplified rules. A CompoundButton whose Checked value
    /// changes calls back into a parent RadioGroup. When the button is now checked, the group
    /// unchecks the other radio buttons and records its id.
    /// </summary>
    public enum Orientation { Horizontal = 0, Vertical = 1 }
    public enum LayoutRules
    {
        LeftOf = 0, RightOf = 1, Above = 2, Below = 3, AlignBaseline = 4, AlignLeft = 5, AlignTop = 6, AlignRight = 7,
        AlignBottom = 8, AlignParentLeft = 9, AlignParentTop = 10, AlignParentRight = 11, AlignParentBottom = 12,
        CenterInParent = 13, CenterHorizontal = 14, CenterVertical = 15, StartOf = 16, EndOf = 17, AlignStart = 18,
        AlignEnd = 19, AlignParentStart = 20, AlignParentEnd = 21,
    }
    /// <summary>
    /// Only Short is defined here, while Android's ToastLength also has Long, so code that asks for
    /// a long toast will not build against this stub.
    /// </summary>
    public enum ToastLength { Short = 0 }

    public partial class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context) { }
        public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public FrameLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        public FrameLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        internal override ViewGroup.LayoutParams GenerateLayoutParams(ViewGroup.LayoutParams p) => p as LayoutParams ?? new LayoutParams(p);

        public new partial class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
            public LayoutParams(ViewGroup.LayoutParams source) : base(source) { if (source is LayoutParams f) Gravity = f.Gravity; }
            public GravityFlags Gravity { get; set; }
        }
    }

    public partial class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }
        public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public LinearLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        public LinearLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public virtual Orientation Orientation { get; set; }
        public GravityFlags Gravity { get; private set; }
        public void SetGravity(GravityFlags gravity) => Gravity = gravity;
        internal override ViewGroup.LayoutParams GenerateLayoutParams(ViewGroup.LayoutParams p) => p as LayoutParams ?? new LayoutParams(p);
        bool Vertical => Orientation == Orientation.Vertical;

        /// <summary>Children one after another; weighted ones share what is left.</summary>
        internal override (int, int) MeasureContent(int widthSpec, int heightSpec)
        {
            int along = 0, across = 0;
            var shown = Children.Where(c => c.Visibility != ViewStates.Gone).ToList();
            foreach (var child in shown.Where(c => Weight(c) == 0))
            {
                var m = Vertical ? MeasureChild(child, widthSpec, heightSpec, 0, along) : MeasureChild(child, widthSpec, heightSpec, along, 0);
                along += Vertical ? child.MeasuredHeight + m.TopMargin + m.BottomMargin : child.MeasuredWidth + m.LeftMargin + m.RightMargin;
                across = Math.Max(across, Vertical ? child.MeasuredWidth + m.LeftMargin + m.RightMargin : child.MeasuredHeight + m.TopMargin + m.BottomMargin);
            }
            float weights = shown.Sum(Weight);
            int spec = Vertical ? heightSpec : widthSpec;
            int left = Math.Max(0, MeasureSpec.GetSize(spec) - along - (Vertical ? PaddingTop + PaddingBottom : PaddingLeft + PaddingRight));
            foreach (var child in shown.Where(c => Weight(c) > 0))
            {
                int share = MeasureSpec.GetMode(spec) == MeasureSpecMode.Unspecified ? 0 : (int)(left * Weight(child) / weights);
                var exact = MeasureSpec.MakeMeasureSpec(share, MeasureSpecMode.Exactly);
                var p = child.LayoutParameters as MarginLayoutParams;
                int keep = Vertical ? p.Height : p.Width;
                if (Vertical) p.Height = share; else p.Width = share;
                var m = MeasureChild(child, Vertical ? widthSpec : exact, Vertical ? exact : heightSpec, 0, 0);
                if (Vertical) p.Height = keep; else p.Width = keep;
                along += Vertical ? child.MeasuredHeight + m.TopMargin + m.BottomMargin : child.MeasuredWidth + m.LeftMargin + m.RightMargin;
                across = Math.Max(across, Vertical ? child.MeasuredWidth + m.LeftMargin + m.RightMargin : child.MeasuredHeight + m.TopMargin + m.BottomMargin);
            }
            return Vertical ? (across, along) : (along, across);
        }

        private static float Weight(View child) => (child.LayoutParameters as LayoutParams)?.Weight ?? 0;

        /// <summary>
        /// The layout's gravity only shifts each child across the orientation axis here. Android's
        /// LinearLayout also uses it to move the whole run of children along that axis when space
        /// is left over.
        /// </summary>
        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            int at = Vertical ? PaddingTop : PaddingLeft;
            foreach (var child in Children.Where(c => c.Visibility != ViewStates.Gone))
            {
                var m = child.LayoutParameters as MarginLayoutParams ?? new MarginLayoutParams(0, 0);
                if (Vertical)
                {
                    int x = PaddingLeft + m.LeftMargin, space = r - l - PaddingLeft - PaddingRight - m.LeftMargin - m.RightMargin - child.MeasuredWidth;
                    int h = (int)(ChildGravity(child) != 0 ? ChildGravity(child) : Gravity) & 7;
                    x += h == 5 ? space : h == 1 ? space / 2 : 0;
                    at += m.TopMargin;
                    child.Layout(x, at, x + child.MeasuredWidth, at + child.MeasuredHeight);
                    at += child.MeasuredHeight + m.BottomMargin;
                }
                else
                {
                    int y = PaddingTop + m.TopMargin, space = b - t - PaddingTop - PaddingBottom - m.TopMargin - m.BottomMargin - child.MeasuredHeight;
                    int v = (int)(ChildGravity(child) != 0 ? ChildGravity(child) : Gravity) >> 4 & 7;
                    y += v == 5 ? space : v == 1 ? space / 2 : 0;
                    at += m.LeftMargin;
                    child.Layout(at, y, at + child.MeasuredWidth, y + child.MeasuredHeight);
                    at += child.MeasuredWidth + m.RightMargin;
                }
            }
        }

        internal override GravityFlags ChildGravity(View child) => (child.LayoutParameters as LayoutParams)?.Gravity ?? GravityFlags.NoGravity;

        public new partial class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
            public LayoutParams(int width, int height, float weight) : base(width, height) { Weight = weight; }
            public LayoutParams(ViewGroup.LayoutParams source) : base(source) { if (source is LayoutParams l) { Weight = l.Weight; Gravity = l.Gravity; } }
            public float Weight { get; set; }
            public GravityFlags Gravity { get; set; }
        }
    }

    public partial class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context) { }
        public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public RelativeLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        public RelativeLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        internal override ViewGroup.LayoutParams GenerateLayoutParams(ViewGroup.LayoutParams p) => p as LayoutParams ?? new LayoutParams(p);

        /// <summary>Parent alignment and centring first, then the sibling rules against the siblings' places.</summary>
        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            // Only the RightOf/EndOf, LeftOf/StartOf, Below and Above sibling rules move a child
            // here, and the Align* sibling and baseline rules are ignored. Android's
            // RelativeLayout sorts children by their dependencies. This stub walks them in child
            // order, so a sibling that comes later in the list is read at its parent-aligned
            // place, before its own rules have moved it.
            base.OnLayout(changed, l, t, r, b);
            foreach (var child in Children.Where(c => c.Visibility != ViewStates.Gone && c.LayoutParameters is LayoutParams))
            {
                var p = (LayoutParams)child.LayoutParameters;
                View Sibling(LayoutRules a, LayoutRules b) => Children.FirstOrDefault(c => c != child && (p.Rules.TryGetValue(a, out var id) || p.Rules.TryGetValue(b, out id)) && c.Id == id);
                MarginLayoutParams M(View v) => v.LayoutParameters as MarginLayoutParams ?? new MarginLayoutParams(0, 0);
                int x = child.Left, y = child.Top;
                if (Sibling(LayoutRules.RightOf, LayoutRules.EndOf) is View right) x = right.Right + M(right).RightMargin + p.LeftMargin;
                else if (Sibling(LayoutRules.LeftOf, LayoutRules.StartOf) is View left) x = left.Left - M(left).LeftMargin - p.RightMargin - child.MeasuredWidth;
                if (Sibling(LayoutRules.Below, LayoutRules.Below) is View below) y = below.Bottom + M(below).BottomMargin + p.TopMargin;
                else if (Sibling(LayoutRules.Above, LayoutRules.Above) is View above) y = above.Top - M(above).TopMargin - p.BottomMargin - child.MeasuredHeight;
                child.Layout(x, y, x + child.MeasuredWidth, y + child.MeasuredHeight);
            }
        }

        internal override GravityFlags ChildGravity(View child)
        {
            var rules = (child.LayoutParameters as LayoutParams)?.Rules;
            if (rules == null) return GravityFlags.NoGravity;
            GravityFlags g = 0;
            if (rules.ContainsKey(LayoutRules.AlignParentRight) || rules.ContainsKey(LayoutRules.AlignParentEnd)) g |= GravityFlags.Right;
            if (rules.ContainsKey(LayoutRules.AlignParentBottom)) g |= GravityFlags.Bottom;
            if (rules.ContainsKey(LayoutRules.CenterInParent) || rules.ContainsKey(LayoutRules.CenterHorizontal)) g |= GravityFlags.CenterHorizontal;
            if (rules.ContainsKey(LayoutRules.CenterInParent) || rules.ContainsKey(LayoutRules.CenterVertical)) g |= GravityFlags.CenterVertical;
            return g;
        }

        public new partial class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
            public LayoutParams(ViewGroup.LayoutParams source) : base(source) { if (source is LayoutParams r) foreach (var rule in r.Rules) Rules[rule.Key] = rule.Value; }
            internal readonly Dictionary<LayoutRules, int> Rules = new Dictionary<LayoutRules, int>();
            public void AddRule(LayoutRules verb) => Rules[verb] = -1;
            public void AddRule(LayoutRules verb, int subject) => Rules[verb] = subject;
            public void RemoveRule(LayoutRules verb) => Rules.Remove(verb);
        }
    }

    public partial class GridLayout : ViewGroup
    {
        public GridLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public GridLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public int ColumnCount { get; set; } = 1;
        internal override ViewGroup.LayoutParams GenerateLayoutParams(ViewGroup.LayoutParams p) => p as LayoutParams ?? new LayoutParams(p);

        /// <summary>Children row by row, ColumnCount to a row; a column is as wide as its widest cell.</summary>
        private (int[] widths, int[] heights) Cells(bool measure, int widthSpec = 0, int heightSpec = 0)
        {
            var shown = Children.Where(c => c.Visibility != ViewStates.Gone).ToList();
            int columns = Math.Max(1, ColumnCount);
            var widths = new int[columns];
            var heights = new int[(shown.Count + columns - 1) / columns];
            for (int i = 0; i < shown.Count; i++)
            {
                var m = measure ? MeasureChild(shown[i], widthSpec, heightSpec, 0, 0) : (MarginLayoutParams)shown[i].LayoutParameters;
                widths[i % columns] = Math.Max(widths[i % columns], shown[i].MeasuredWidth + m.LeftMargin + m.RightMargin);
                heights[i / columns] = Math.Max(heights[i / columns], shown[i].MeasuredHeight + m.TopMargin + m.BottomMargin);
            }
            return (widths, heights);
        }

        internal override (int, int) MeasureContent(int widthSpec, int heightSpec)
        {
            var (widths, heights) = Cells(true, widthSpec, heightSpec);
            return (widths.Sum(), heights.Sum());
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            var (widths, heights) = Cells(false);
            var shown = Children.Where(c => c.Visibility != ViewStates.Gone).ToList();
            int columns = widths.Length;
            for (int i = 0; i < shown.Count; i++)
            {
                var m = (MarginLayoutParams)shown[i].LayoutParameters;
                int x = PaddingLeft + widths.Take(i % columns).Sum() + m.LeftMargin, y = PaddingTop + heights.Take(i / columns).Sum() + m.TopMargin;
                shown[i].Layout(x, y, x + shown[i].MeasuredWidth, y + shown[i].MeasuredHeight);
            }
        }

        public new partial class LayoutParams : MarginLayoutParams
        {
            /// <summary>
            /// Children fill one cell each in child order. Android's GridLayout.LayoutParams also
            /// carries row and column specs with spans and weights, which this stub has no way to
            /// set.
            /// </summary>
            public LayoutParams(ViewGroup.LayoutParams source) : base(source) { }
        }
    }

    public partial class ScrollView : FrameLayout
    {
        public ScrollView(Context context) : base(context) { }
        public ScrollView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public ScrollView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    public partial class HorizontalScrollView : FrameLayout
    {
        public HorizontalScrollView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public HorizontalScrollView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        /// <summary>
        /// Nothing scrolls and the answer is always true. Android's HorizontalScrollView actually
        /// scrolls to the start or the end and reports whether it handled the request.
        /// </summary>
        public bool FullScroll(FocusSearchDirection direction) => true;
    }

    public partial class TextView : View
    {
        public TextView(Context context) : base(context) { }
        public TextView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public TextView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        public TextView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        private string text = "";
        public virtual string Text
        {
            get => text;
            set
            {
                var before = text;
                text = value ?? "";
                SelectionStart = SelectionEnd = 0;
                if (before == text) return;
                TextChanged?.Invoke(this, new TextChangedEventArgs(text, 0, before.Length, text.Length));
            }
        }
        public string Hint { get; set; }
        public float TextSize { get; set; } = 14;
        public GravityFlags Gravity { get; set; }
        public ImeAction ImeOptions { get; set; }
        public TextUtils.TruncateAt Ellipsize { get; set; }
        public Android.Text.Util.MatchOptions AutoLinkMask { get; set; }
        public int CompoundDrawablePadding { get; set; }
        /// <summary>The selection (the cursor when both ends meet); setting the text puts it at the start, as Android does.</summary>
        public int SelectionStart { get; internal set; }
        public int SelectionEnd { get; internal set; }
        public void SetText(string value, BufferType type) => Text = value;
        public void SetText(int resid) => Text = Context.Resources.GetString(resid);
        /// <summary>
        /// This setter, and those for max width, single line, horizontal scrolling and relative
        /// compound drawables below, keep nothing. Android's TextView applies them to how the text
        /// is drawn or measured, so they have no effect on MeasureContent here.
        /// </summary>
        public void SetTextColor(Color color) { }
        public void SetTextSize(ComplexUnitType unit, float size) => TextSize = size;
        public void SetMaxWidth(int maxPixels) { }
        public void SetSingleLine(bool singleLine) { }
        public void SetHorizontallyScrolling(bool whether) { }
        public void SetCompoundDrawablesRelative(Drawable start, Drawable top, Drawable end, Drawable bottom) { }

        /// <summary>Text takes about half its size a character and one line; enough for taps to land.</summary>
        internal override (int, int) MeasureContent(int w, int h)
        {
            var shown = string.IsNullOrEmpty(Text) ? Hint ?? "" : Text;
            return ((int)(shown.Length * TextSize * 0.6f), (int)(TextSize * 1.3f));
        }

        public event EventHandler<TextChangedEventArgs> TextChanged;
        private IOnEditorActionListener editorActionListener;
        public void SetOnEditorActionListener(IOnEditorActionListener l) => editorActionListener = l;

        /// <summary>The IME action key, as the keyboard sends it.</summary>
        public void OnEditorAction(ImeAction actionCode) => editorActionListener?.OnEditorAction(this, actionCode, new KeyEvent(KeyEventActions.Down, Keycode.Enter));

        public enum BufferType { Normal = 0 }
        public interface IOnEditorActionListener : IJavaObject { bool OnEditorAction(TextView v, ImeAction actionId, KeyEvent e); }
    }

    public partial class EditText : TextView
    {
        public EditText(Context context) : base(context) { Clickable = true; }
        public EditText(Context context, IAttributeSet attrs) : base(context, attrs) { Clickable = true; }
        public EditText(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { Clickable = true; }
        public EditText(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public void SetSelection(int start, int stop) => (SelectionStart, SelectionEnd) = (start, stop);
    }

    public partial class Button : TextView
    {
        public Button(Context context) : base(context) { Clickable = true; }
        public Button(Context context, IAttributeSet attrs) : base(context, attrs) { Clickable = true; }
        public Button(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    public partial class CompoundButton : Button
    {
        public CompoundButton(Context context) : base(context) { }
        public CompoundButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public CompoundButton(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        private bool isChecked;
        public virtual bool Checked
        {
            get => isChecked;
            set
            {
                if (isChecked == value) return;
                isChecked = value;
                CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
                (Parent as RadioGroup)?.ChildChecked(this);
            }
        }
        public virtual void Toggle() => Checked = !Checked;
        /// <summary>
        /// The result is true even when no click listener was set. Android's CompoundButton returns
        /// whatever View.performClick reports, which is false when there is no listener.
        /// </summary>
        public override bool PerformClick() { Toggle(); base.PerformClick(); return true; }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;
        public class CheckedChangeEventArgs : EventArgs { public CheckedChangeEventArgs(bool isChecked) { IsChecked = isChecked; } public bool IsChecked { get; } }
    }

    public partial class CheckBox : CompoundButton
    {
        public CheckBox(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public CheckBox(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    public partial class RadioButton : CompoundButton
    {
        public RadioButton(Context context) : base(context) { }
        public RadioButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public RadioButton(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        /// <summary>A tap checks a radio button; only another one in its group unchecks it.</summary>
        public override void Toggle() { if (!Checked) Checked = true; }
    }

    /// <summary>One checked RadioButton among its children.</summary>
    public partial class RadioGroup : LinearLayout
    {
        public RadioGroup(Context context) : base(context) { Orientation = Orientation.Vertical; }
        public RadioGroup(Context context, IAttributeSet attrs) : base(context, attrs) { Orientation = Orientation.Vertical; }
        public RadioGroup(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public int CheckedRadioButtonId { get; private set; } = -1;
        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        internal void ChildChecked(CompoundButton button)
        {
            if (!button.Checked) return;
            foreach (var other in Children.OfType<RadioButton>().Where(b => b != button)) other.Checked = false;
            CheckedRadioButtonId = button.Id;
            CheckedChange?.Invoke(this, new CheckedChangeEventArgs(button.Id));
        }

        public class CheckedChangeEventArgs : EventArgs { public CheckedChangeEventArgs(int checkedId) { CheckedId = checkedId; } public int CheckedId { get; } }
    }

    public partial class ImageView : View
    {
        public ImageView(Context context) : base(context) { }
        public ImageView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public ImageView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        public ImageView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public Drawable Drawable { get; private set; }
        public void SetImageBitmap(Bitmap bm) => Drawable = bm == null ? null : new BitmapDrawable(Context?.Resources, bm);
        public void SetImageDrawable(Drawable drawable) => Drawable = drawable;
        /// <summary>
        /// The resource is not loaded, so Drawable becomes null. On Android, ImageView shows the
        /// drawable that the id names.
        /// </summary>
        public void SetImageResource(int resId) => Drawable = null;
        /// <summary>
        /// The scale type is dropped. Android's ImageView uses it to fit the image into its bounds.
        /// </summary>
        public void SetScaleType(ScaleType scaleType) { }

        public sealed partial class ScaleType : Java.Lang.Object
        {
            /// <summary>
            /// Only three of Android's ScaleType values exist here. Center, CenterCrop, FitStart,
            /// FitEnd and Matrix are absent, so code that uses them will not build.
            /// </summary>
            public static readonly ScaleType CenterInside = new ScaleType(), FitCenter = new ScaleType(), FitXy = new ScaleType();
        }
    }

    public partial class ProgressBar : View
    {
        public ProgressBar(Context context) : base(context) { }
        public ProgressBar(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public ProgressBar(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        private int progress;
        public int Max { get; set; } = 100;
        public int Min { get; set; }
        public virtual int Progress { get => progress; set => SetProgress(value, false); }
        internal virtual void SetProgress(int value, bool fromUser) => progress = Math.Clamp(value, Min, Max);
    }

    /// <summary>A month calendar: only the selected date (milliseconds since the epoch) is kept.</summary>
    public partial class CalendarView : FrameLayout
    {
        public CalendarView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public long Date { get; set; }
    }

    public partial class SeekBar : ProgressBar
    {
        public SeekBar(Context context) : base(context) { }
        public SeekBar(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public SeekBar(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        private IOnSeekBarChangeListener listener;
        public void SetOnSeekBarChangeListener(IOnSeekBarChangeListener l) => listener = l;

        internal override void SetProgress(int value, bool fromUser)
        {
            int before = Progress;
            base.SetProgress(value, fromUser);
            if (before == Progress) return;
            listener?.OnProgressChanged(this, Progress, fromUser);
        }

        /// <summary>A user's drag to a value: start, change, stop.</summary>
        internal void Seek(int value)
        {
            listener?.OnStartTrackingTouch(this);
            SetProgress(value, true);
            listener?.OnStopTrackingTouch(this);
        }

        public interface IOnSeekBarChangeListener : IJavaObject
        {
            void OnProgressChanged(SeekBar seekBar, int progress, bool fromUser);
            void OnStartTrackingTouch(SeekBar seekBar);
            void OnStopTrackingTouch(SeekBar seekBar);
        }
    }

    /// <summary>Plays nothing; the position advances with the phone's clock while playing; the duration as MediaPlayer reads it.</summary>
    public partial class VideoView : SurfaceView
    {
        public VideoView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public VideoView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        private int position;
        private long startedAt;
        public int CurrentPosition => Math.Min(Duration > 0 ? Duration : int.MaxValue, position + (IsPlaying ? (int)(Android.OS.SystemClock.UptimeMillis() - startedAt) : 0));
        public int Duration { get; private set; }
        public bool IsPlaying { get; private set; }
        private Android.Media.MediaPlayer.IOnCompletionListener completionListener;
        public void SetOnCompletionListener(Android.Media.MediaPlayer.IOnCompletionListener l) => completionListener = l;
        public void SetVideoPath(string path) { position = 0; Duration = Android.Media.MediaPlayer.MediaDuration(path); }

        /// <summary>Plays from the position; at the end (when the duration is known) the completion listener hears of it.</summary>
        public void Start()
        {
            if (IsPlaying) return;
            startedAt = Android.OS.SystemClock.UptimeMillis();
            IsPlaying = true;
            int run = ++runs;
            // The listener is called with null as its MediaPlayer argument, whereas Android's
            // VideoView passes its own player. The run counter drops a callback left over from a
            // play that was later paused, seeked or restarted.
            if (Duration > 0) PostDelayed(() => { if (run == runs && IsPlaying) { Pause(); completionListener?.OnCompletion(null); } }, Duration - position);
        }
        private int runs;
        public void Pause() { position = CurrentPosition; IsPlaying = false; runs++; }
        public void StopPlayback() { Pause(); position = 0; }
        public void SeekTo(int msec) { bool playing = IsPlaying; Pause(); position = msec; if (playing) Start(); }
    }

    public partial class SurfaceView : View
    {
        public SurfaceView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public SurfaceView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    /// <summary>Prints "[toast] text" when shown.</summary>
    public partial class Toast : Java.Lang.Object
    {
        private string text;
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast { text = text };
        public void Show() => Phone.Print($"[toast] {text}");
    }

    /// <summary>Shows its content view as an extra window at the spot asked.</summary>
    public partial class PopupWindow : Java.Lang.Object
    {
        private Window window;
        public PopupWindow(View contentView) { ContentView = contentView; }
        public View ContentView { get; set; }
        public int Width { get; set; } = ViewGroup.LayoutParams.WrapContent;
        public int Height { get; set; } = ViewGroup.LayoutParams.WrapContent;
        public bool Focusable { get; set; }
        public bool OutsideTouchable { get; set; }
        public bool Touchable { get; set; } = true;
        public int AnimationStyle { get; set; }
        public event EventHandler DismissEvent;
        /// <summary>
        /// The background is ignored. On Android, a PopupWindow's background also takes part in how
        /// touches outside the popup and dismissal are handled.
        /// </summary>
        public void SetBackgroundDrawable(Drawable background) { }

        public void ShowAsDropDown(View anchor) => ShowAsDropDown(anchor, 0, 0);
        public void ShowAsDropDown(View anchor, int xoff, int yoff)
        {
            var at = new int[2];
            anchor.GetLocationOnScreen(at);
            Show(at[0] + xoff, at[1] + anchor.Height + yoff, GravityFlags.NoGravity);
        }

        private void Show(int x, int y, GravityFlags gravity)
        {
            Dismiss();
            window = new Window(ContentView.Context) { Left = x, Top = y, Name = "popup" };
            window.Outside = () => { if (!Focusable && !OutsideTouchable) return false; Dismiss(); return Focusable; };
            window.Attributes.Width = Width; window.Attributes.Height = Height; window.Attributes.Gravity = gravity;
            ContentView.LayoutParameters = new ViewGroup.LayoutParams(Width, Height);
            window.SetContentView(ContentView);
        }

        public void Dismiss()
        {
            if (window == null) return;
            Runtime.Screen.Close(window);
            ((ViewGroup)window.DecorView).RemoveAllViews();
            window = null;
            DismissEvent?.Invoke(this, EventArgs.Empty);
        }
    }
}
