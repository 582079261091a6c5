// Stand-in for Android.Views of .NET for Android: views are plain objects in a tree, with a plain
// measure/layout pass, listeners and C# events, and touch delivered by Android.Runtime.Screen.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;

namespace Android.Views
{
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }
    public enum TextAlignment { ViewStart = 5 }
    public enum FocusSearchDirection { Left = 17, Right = 66, Down = 130 }
    public enum LayoutDirection { Ltr = 0, Rtl = 1 }

    [Flags]
    public enum GravityFlags
    {
        NoGravity = 0, Left = 3, Right = 5, Top = 48, Bottom = 80, CenterVertical = 16, CenterHorizontal = 1,
        Center = 17, FillVertical = 112, FillHorizontal = 7, Fill = 119, Start = 8388611, End = 8388613,
    }

    public enum MotionEventActions { Down = 0, Up = 1, Move = 2, Cancel = 3, HoverEnter = 9, HoverExit = 10 }
    public enum DragAction { Started = 1, Location = 2, Drop = 3, Ended = 4, Entered = 5, Exited = 6 }
    public enum KeyEventActions { Down = 0, Up = 1 }
    public enum InputSourceType { Keyboard = 257, Mouse = 8194 }
    public enum SoundEffects { Click = 0 }

    public enum Keycode
    {
        Unknown = 0, Home = 3, Back = 4, Num0 = 7, Num1 = 8, Num2 = 9, Num3 = 10, Num4 = 11, Num5 = 12, Num6 = 13,
        Num7 = 14, Num8 = 15, Num9 = 16, DpadUp = 19, DpadDown = 20, DpadLeft = 21, DpadRight = 22, DpadCenter = 23,
        VolumeUp = 24, VolumeDown = 25, A = 29, B = 30, C = 31, D = 32, E = 33, F = 34, G = 35, H = 36, I = 37, J = 38,
        K = 39, L = 40, M = 41, N = 42, O = 43, P = 44, Q = 45, R = 46, S = 47, T = 48, U = 49, V = 50, W = 51, X = 52,
        Y = 53, Z = 54, Tab = 61, Space = 62, Enter = 66, Del = 67, Menu = 82, Search = 84, Escape = 111,
        CtrlLeft = 113, CtrlRight = 114, MetaLeft = 117, MetaRight = 118,
    }

    /// <summary>A touch at a screen point; X/Y are local to the view it is delivered to.</summary>
    public partial class MotionEvent : InputEvent
    {
        public MotionEvent(MotionEventActions action, float rawX, float rawY) { Action = action; RawX = rawX; RawY = rawY; X = rawX; Y = rawY; }
        public MotionEventActions Action { get; internal set; }
        public float RawX { get; }
        public float RawY { get; }
        public float X { get; internal set; }
        public float Y { get; internal set; }
        public float GetX() => X;
        public float GetY() => Y;
    }

    public partial class InputEvent : Java.Lang.Object { }

    public partial class KeyEvent : InputEvent
    {
        public KeyEvent(KeyEventActions action, Keycode code) { Action = action; KeyCode = code; }
        public KeyEventActions Action { get; }
        public Keycode KeyCode { get; }
        public int RepeatCount { get; set; }
        public InputSourceType Source { get; set; } = InputSourceType.Keyboard;
    }

    public partial class DragEvent : Java.Lang.Object
    {
        public DragEvent(DragAction action, float x, float y, Java.Lang.Object localState) { Action = action; X = x; Y = y; LocalState = localState; }
        public DragAction Action { get; }
        public float X { get; internal set; }
        public float Y { get; internal set; }
        public Java.Lang.Object LocalState { get; }
    }

    public partial class View : Java.Lang.Object
    {
        public View(Context context) { Context = context; }
        /// <summary>
        /// The attributes are not read here. Android's View applies its standard attributes, such
        /// as id, padding and visibility, from them.
        /// </summary>
        public View(Context context, IAttributeSet attrs) : this(context) { }
        public View(Context context, IAttributeSet attrs, int defStyleAttr) : this(context, attrs) { }
        public View(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public Context Context { get; private set; }
        public Android.Content.Res.Resources Resources => Context.Resources;
        public virtual int Id { get; set; } = -1;
        public Java.Lang.Object Tag { get; set; }
        public virtual ViewStates Visibility { get => visibility; set { visibility = value; RequestLayout(); } }
        private ViewStates visibility;
        public virtual bool Enabled { get; set; } = true;
        public bool Clickable { get; set; }
        public bool LongClickable { get; set; }
        public bool Focusable { get; set; }
        public bool Selected { get; set; }
        public bool IsFocused { get; private set; }
        public bool IsAttachedToWindow => Root is View root && Runtime.Screen.Windows.Any(w => w.DecorView == root);
        public string ContentDescription { get; set; }
        /// <summary>
        /// Alpha, Rotation and the two scales are only stored. Nothing is drawn or transformed by
        /// them, and GetLocationOnScreen ignores them.
        /// </summary>
        public float Alpha { get; set; } = 1;
        public float Rotation { get; set; }
        public float ScaleX { get; set; } = 1;
        public float ScaleY { get; set; } = 1;
        public Drawable Background { get; set; }
        public float TranslationX { get; set; }
        public float TranslationY { get; set; }
        public float X { get => Left + TranslationX; set => TranslationX = value - Left; }
        public float Y { get => Top + TranslationY; set => TranslationY = value - Top; }
        public float GetX() => X;
        public float GetY() => Y;
        public void SetX(float x) => X = x;
        public void SetY(float y) => Y = y;
        public TextAlignment TextAlignment { get; set; }
        public ViewGroup.LayoutParams LayoutParameters { get => layoutParameters; set { layoutParameters = value; RequestLayout(); } }
        private ViewGroup.LayoutParams layoutParameters;
        public IViewParent Parent { get; internal set; }
        /// <summary>No window manager here: there is no token to give the keyboard.</summary>
        public OS.IBinder WindowToken => null;
        internal object Root { get { View v = this; while (v.Parent is View p) v = p; return v; } }

        #region Geometry
        public int Left { get; private set; }
        public int Top { get; private set; }
        public int Right { get; private set; }
        public int Bottom { get; private set; }
        public int Width => Right - Left;
        public int Height => Bottom - Top;
        public int MeasuredWidth { get; private set; }
        public int MeasuredHeight { get; private set; }
        public int PaddingLeft { get; private set; }
        public int PaddingTop { get; private set; }
        public int PaddingRight { get; private set; }
        public int PaddingBottom { get; private set; }

        public void SetPadding(int left, int top, int right, int bottom) { PaddingLeft = left; PaddingTop = top; PaddingRight = right; PaddingBottom = bottom; }
        public void SetPaddingRelative(int start, int top, int end, int bottom) => SetPadding(start, top, end, bottom);

        /// <summary>Left/top of this view on the screen (window origin plus parents' positions).</summary>
        public void GetLocationOnScreen(int[] location)
        {
            float x = 0, y = 0;
            for (View v = this; v != null; v = v.Parent as View) { x += v.X; y += v.Y; if (v.Parent == null) { var w = Runtime.Screen.WindowOf(v); if (w != null) { x += w.Left; y += w.Top; } } }
            location[0] = (int)x; location[1] = (int)y;
        }

        public static class MeasureSpec
        {
            public static int MakeMeasureSpec(int size, MeasureSpecMode mode) => (size & 0x3FFFFFFF) | (int)mode;
            public static int GetSize(int spec) => spec & 0x3FFFFFFF;
            public static MeasureSpecMode GetMode(int spec) => (MeasureSpecMode)(spec & unchecked((int)0xC0000000));
        }

        /// <summary>
        /// OnMeasure runs on every call with no caching, and nothing checks that it called
        /// SetMeasuredDimension. Android throws IllegalStateException when an override does not.
        /// </summary>
        public void Measure(int widthMeasureSpec, int heightMeasureSpec) => OnMeasure(widthMeasureSpec, heightMeasureSpec);

        /// <summary>Exactly: that size; otherwise what the content needs, capped by AtMost.</summary>
        protected virtual void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            var (contentWidth, contentHeight) = MeasureContent(widthMeasureSpec, heightMeasureSpec);
            // Android's View.onMeasure gives the whole offered size for both Exactly and AtMost,
            // and the suggested minimum for Unspecified. Here AtMost gives the content plus
            // padding, capped at the offered size: 40 of content and 8 of padding under AtMost 100
            // gives 48, not 100.
            SetMeasuredDimension(Resolve(contentWidth + PaddingLeft + PaddingRight, widthMeasureSpec), Resolve(contentHeight + PaddingTop + PaddingBottom, heightMeasureSpec));
        }

        /// <summary>The size the content needs without padding; leaves have none but text.</summary>
        internal virtual (int, int) MeasureContent(int widthMeasureSpec, int heightMeasureSpec) => (0, 0);

        private static int Resolve(int wanted, int spec)
        {
            int size = MeasureSpec.GetSize(spec);
            return spec < 0 && spec > -3 ? wanted : MeasureSpec.GetMode(spec) switch { MeasureSpecMode.Exactly => size, MeasureSpecMode.AtMost => Math.Min(wanted, size), _ => wanted };
        }

        protected void SetMeasuredDimension(int measuredWidth, int measuredHeight) { MeasuredWidth = measuredWidth; MeasuredHeight = measuredHeight; }

        public void Layout(int l, int t, int r, int b)
        {
            bool changed = l != Left || t != Top || r != Right || b != Bottom;
            Left = l; Top = t; Right = r; Bottom = b;
            // OnLayout runs on every Layout call, whether or not anything changed. Android skips
            // it when the bounds are unchanged and no layout was requested.
            OnLayout(changed, l, t, r, b);
        }

        protected virtual void OnLayout(bool changed, int left, int top, int right, int bottom) { }
        /// <summary>The screen is laid out again before the next View.Post runnable, dump or input.</summary>
        public virtual void RequestLayout() => Runtime.Screen.Dirty = true;
        protected virtual void DispatchDraw(Canvas canvas) { }
        #endregion

        #region Tree
        public T FindViewById<T>(int id) where T : View => FindViewById(id) as T;
        /// <summary>
        /// An id of -1 matches any view still at the default Id of -1, this view first. Android's
        /// findViewById returns null for NO_ID (-1).
        /// </summary>
        public View FindViewById(int id) => Find(v => v.Id == id);
        internal virtual View Find(Func<View, bool> match) => match(this) ? this : null;
        internal virtual IEnumerable<View> Children => Enumerable.Empty<View>();
        internal virtual IEnumerable<View> ShownChildren => Children;

        protected virtual void OnFinishInflate() { }
        internal void FinishInflate() => OnFinishInflate();
        protected virtual void OnAttachedToWindow() { }

        /// <summary>Raises OnAttachedToWindow over a subtree put on a shown window.</summary>
        internal void Attach()
        {
            OnAttachedToWindow();
            foreach (var child in Children.ToList()) child.Attach();
        }

        public void BringToFront() { if (Parent is ViewGroup parent) parent.MoveToFront(this); }
        /// <summary>As on Android, a runnable posted to a view sees it laid out.</summary>
        public bool Post(Action action) => new OS.Handler(OS.Looper.MainLooper).Post(() => { Runtime.Screen.LayoutIfDirty(); action(); });
        public bool PostDelayed(Action action, long delayMillis) => new OS.Handler(OS.Looper.MainLooper).PostDelayed(() => { Runtime.Screen.LayoutIfDirty(); action(); }, delayMillis);
        #endregion

        #region Appearance that draws nothing
        public virtual void SetBackgroundColor(Color color) { }
        public void SetBackgroundResource(int resid) { }
        #endregion

        #region Input
        public event EventHandler Click { add { click += value; Clickable = true; } remove => click -= value; }
        private EventHandler click;
        public event EventHandler<LongClickEventArgs> LongClick { add { longClick += value; LongClickable = true; } remove => longClick -= value; }
        private EventHandler<LongClickEventArgs> longClick;
        public event EventHandler<TouchEventArgs> Touch;
        public event EventHandler<DragEventArgs> Drag;
        public event EventHandler<FocusChangeEventArgs> FocusChange;
        public event EventHandler<HoverEventArgs> Hover;

        /// <summary>Set on an adapter view's rows: a tap there is an item click.</summary>
        internal Action ItemClick;
        private IOnClickListener onClickListener;
        private IOnLongClickListener onLongClickListener;
        private IOnTouchListener onTouchListener;
        public void SetOnClickListener(IOnClickListener l) { onClickListener = l; Clickable = true; }
        public void SetOnLongClickListener(IOnLongClickListener l) { onLongClickListener = l; LongClickable = true; }
        public void SetOnTouchListener(IOnTouchListener l) => onTouchListener = l;

        public virtual bool PerformClick()
        {
            // A disabled view returns false without calling its listeners. Android's performClick
            // calls the click listener whatever the enabled state, and it also plays the click
            // sound.
            if (!Enabled) return false;
            onClickListener?.OnClick(this);
            click?.Invoke(this, EventArgs.Empty);
            return onClickListener != null || click != null;
        }

        public virtual bool PerformLongClick()
        {
            if (!Enabled) return false;
            if (onLongClickListener != null && onLongClickListener.OnLongClick(this)) return true;
            var args = new LongClickEventArgs(true);
            if (longClick == null) return false;
            longClick(this, args);
            return args.Handled;
        }

        /// <summary>The mouse pointer's hover: handled when the view has a Hover handler that takes it.</summary>
        internal bool DispatchHoverEvent(MotionEvent e)
        {
            var args = new HoverEventArgs(true, e);
            Hover?.Invoke(this, args);
            return Hover != null && args.Handled;
        }

        /// <summary>The touch listener or Touch event first, then OnTouchEvent; a disabled view only takes the touch.</summary>
        public virtual bool DispatchTouchEvent(MotionEvent e)
        {
            if (!Enabled) return Clickable || LongClickable;
            if (onTouchListener != null && onTouchListener.OnTouch(this, e)) return true;
            if (Touch != null) { var args = new TouchEventArgs(true, e); Touch(this, args); if (args.Handled) return true; }
            return OnTouchEvent(e);
        }

        /// <summary>A clickable view takes the gesture and clicks on Up inside it; a long-clickable one long-clicks when
        /// the press is held for the long-press timeout (then Up does not click), as Android's View does.</summary>
        public virtual bool OnTouchEvent(MotionEvent e)
        {
            if (ItemClick != null && !Clickable) { if (e.Action == MotionEventActions.Up) ItemClick(); return true; }
            if (!Clickable && !LongClickable) return false;
            // Move events are not looked at, so leaving the view does not cancel the pending long
            // press. Android cancels it once the finger moves beyond the touch slop.
            if (e.Action == MotionEventActions.Down && LongClickable)
            {
                longPressed = false;
                longPressHandler ??= new OS.Handler(OS.Looper.MainLooper);
                longPressHandler.PostDelayed(pendingLongPress ??= () => longPressed = PerformLongClick(), LongPressTimeout);
            }
            if (e.Action is MotionEventActions.Up or MotionEventActions.Cancel && pendingLongPress != null) longPressHandler.RemoveCallbacks(pendingLongPress);
            // The click depends only on where Up lands, edges included. A press that leaves the
            // view and comes back still clicks here, while Android drops the pressed state on
            // leaving and then does not click.
            if (e.Action == MotionEventActions.Up && !longPressed && e.X >= 0 && e.Y >= 0 && e.X <= Width && e.Y <= Height) PerformClick();
            if (e.Action is MotionEventActions.Up or MotionEventActions.Cancel) longPressed = false;
            return true;
        }

        /// <summary>ViewConfiguration.getLongPressTimeout().</summary>
        internal const int LongPressTimeout = 500;
        private OS.Handler longPressHandler;
        private Action pendingLongPress;
        private bool longPressed;

        public virtual bool DispatchDragEvent(DragEvent e)
        {
            if (Drag != null) { var args = new DragEventArgs(true, e); Drag(this, args); if (args.Handled) return true; }
            return OnDragEvent(e);
        }

        public virtual bool OnDragEvent(DragEvent e) => false;

        /// <summary>
        /// The clip data, shadow builder and flags are not used, and true is always returned. Drop
        /// targets get only the local state, and no ClipData reaches them.
        /// </summary>
        public bool StartDragAndDrop(ClipData data, DragShadowBuilder shadowBuilder, Java.Lang.Object myLocalState, int flags)
        {
            Runtime.Screen.StartDrag(this, myLocalState);
            return true;
        }

        public bool RequestFocus() => RequestFocus(FocusSearchDirection.Down);
        /// <summary>
        /// The direction is ignored and focus is always taken with true returned, even for a view
        /// that is not focusable, enabled or visible. Android refuses such a view and returns
        /// false.
        /// </summary>
        public bool RequestFocus(FocusSearchDirection direction)
        {
            if (IsFocused) return true;
            if (Root is View root) foreach (var other in Runtime.Screen.Descendants(root).Where(v => v.IsFocused && v != this)) other.SetFocus(false);
            SetFocus(true);
            return true;
        }
        private void SetFocus(bool focused)
        {
            if (IsFocused == focused) return;
            IsFocused = focused;
            FocusChange?.Invoke(this, new FocusChangeEventArgs(focused));
        }
        public void PlaySoundEffect(SoundEffects soundConstant) { }
        public void RefreshDrawableState() { }

        /// <summary>Nothing moves: an animation is over as soon as it starts.</summary>
        public void StartAnimation(Animations.Animation animation) { }
        #endregion

        public interface IOnClickListener : IJavaObject { void OnClick(View v); }
        public interface IOnLongClickListener : IJavaObject { bool OnLongClick(View v); }
        public interface IOnTouchListener : IJavaObject { bool OnTouch(View v, MotionEvent e); }

        public partial class DragShadowBuilder : Java.Lang.Object { public DragShadowBuilder(View view) { } }

        public class HoverEventArgs : EventArgs { public HoverEventArgs(bool handled, MotionEvent e) { Handled = handled; Event = e; } public bool Handled { get; set; } public MotionEvent Event { get; } }
        public class LongClickEventArgs : EventArgs { public LongClickEventArgs(bool handled) { Handled = handled; } public bool Handled { get; set; } }
        public class TouchEventArgs : EventArgs { public TouchEventArgs(bool handled, MotionEvent e) { Handled = handled; Event = e; } public bool Handled { get; set; } public MotionEvent Event { get; } }
        public class DragEventArgs : EventArgs { public DragEventArgs(bool handled, DragEvent e) { Handled = handled; Event = e; } public bool Handled { get; set; } public DragEvent Event { get; } }
        public class FocusChangeEventArgs : EventArgs { public FocusChangeEventArgs(bool hasFocus) { HasFocus = hasFocus; } public bool HasFocus { get; } }
    }

    public enum MeasureSpecMode { Unspecified = 0, Exactly = 1073741824, AtMost = -2147483648 }

    public interface IViewParent : IJavaObject { }

    public partial class ViewGroup : View, IViewParent
    {
        private readonly List<View> children = new List<View>();
        public ViewGroup(Context context) : base(context) { }
        public ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public ViewGroup(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        public ViewGroup(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public int ChildCount => children.Count;
        internal override IEnumerable<View> Children => children;
        public View GetChildAt(int index) => index >= 0 && index < children.Count ? children[index] : null;
        public int IndexOfChild(View child) => children.IndexOf(child);

        public virtual void AddView(View child) => AddView(child, -1);
        public virtual void AddView(View child, int index) => AddView(child, index, child.LayoutParameters ?? GenerateDefaultLayoutParams());
        public virtual void AddView(View child, ViewGroup.LayoutParams @params) => AddView(child, -1, @params);
        public virtual void AddView(View child, int index, ViewGroup.LayoutParams @params)
        {
            if (child.Parent != null) throw new Java.Lang.IllegalStateException("The specified child already has a parent. You must call removeView() on the child's parent first.");
            child.LayoutParameters = @params is LayoutParams ? GenerateLayoutParams(@params) : @params;
            children.Insert(index < 0 || index > children.Count ? children.Count : index, child);
            child.Parent = this;
            RequestLayout();
            if (IsAttachedToWindow) child.Attach();
        }

        protected virtual LayoutParams GenerateDefaultLayoutParams() => new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);

        /// <summary>Turns plain params into the margin params this group's children carry.</summary>
        internal virtual LayoutParams GenerateLayoutParams(LayoutParams p) => p;

        public virtual void RemoveView(View view) => RemoveViewAt(children.IndexOf(view));
        public void RemoveViewAt(int index)
        {
            if (index < 0 || index >= children.Count) return;
            // The removed view gets no detach callback. Android calls OnDetachedFromWindow on a
            // removed view that was attached.
            children[index].Parent = null;
            children.RemoveAt(index);
            RequestLayout();
        }
        public virtual void RemoveAllViews() { while (children.Count > 0) RemoveViewAt(children.Count - 1); }
        internal void MoveToFront(View child) { children.Remove(child); children.Add(child); }

        internal override View Find(Func<View, bool> match)
        {
            if (match(this)) return this;
            foreach (var child in children) { var found = child.Find(match); if (found != null) return found; }
            return null;
        }

        public virtual bool OnInterceptTouchEvent(MotionEvent ev) => false;

        /// <summary>
        /// A plain ViewGroup here measures and lays out like a FrameLayout. On Android, ViewGroup's
        /// onLayout is abstract and each subclass supplies its own.
        /// </summary>
        internal override (int, int) MeasureContent(int widthMeasureSpec, int heightMeasureSpec)
        {
            int width = 0, height = 0;
            foreach (var child in children.Where(c => c.Visibility != ViewStates.Gone))
            {
                var m = MeasureChild(child, widthMeasureSpec, heightMeasureSpec, 0, 0);
                width = Math.Max(width, child.MeasuredWidth + m.LeftMargin + m.RightMargin);
                height = Math.Max(height, child.MeasuredHeight + m.TopMargin + m.BottomMargin);
            }
            return (width, height);
        }

        /// <summary>Measures a child against this group's size less padding, margins and what is used.</summary>
        internal MarginLayoutParams MeasureChild(View child, int widthSpec, int heightSpec, int usedWidth, int usedHeight)
        {
            var p = child.LayoutParameters ?? GenerateDefaultLayoutParams();
            var m = p as MarginLayoutParams ?? new MarginLayoutParams(p.Width, p.Height);
            child.Measure(ChildSpec(widthSpec, PaddingLeft + PaddingRight + m.LeftMargin + m.RightMargin + usedWidth, p.Width),
                ChildSpec(heightSpec, PaddingTop + PaddingBottom + m.TopMargin + m.BottomMargin + usedHeight, p.Height));
            return m;
        }

        private static int ChildSpec(int spec, int used, int childSize)
        {
            int size = Math.Max(0, MeasureSpec.GetSize(spec) - used);
            bool bounded = spec >= 0 || spec < -2 ? MeasureSpec.GetMode(spec) != MeasureSpecMode.Unspecified : false;
            if (childSize >= 0) return MeasureSpec.MakeMeasureSpec(childSize, MeasureSpecMode.Exactly);
            if (!bounded) return MeasureSpec.MakeMeasureSpec(0, MeasureSpecMode.Unspecified);
            return MeasureSpec.MakeMeasureSpec(size, childSize == LayoutParams.MatchParent && MeasureSpec.GetMode(spec) == MeasureSpecMode.Exactly ? MeasureSpecMode.Exactly : MeasureSpecMode.AtMost);
        }

        /// <summary>Children at their margins inside the padding (FrameLayout-like, gravity right/bottom/center kept).</summary>
        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            foreach (var child in children.Where(c => c.Visibility != ViewStates.Gone))
            {
                var m = child.LayoutParameters as MarginLayoutParams ?? new MarginLayoutParams(0, 0);
                var gravity = ChildGravity(child);
                int x = PaddingLeft + m.LeftMargin, y = PaddingTop + m.TopMargin;
                int spaceX = r - l - PaddingLeft - PaddingRight - m.LeftMargin - m.RightMargin - child.MeasuredWidth;
                int spaceY = b - t - PaddingTop - PaddingBottom - m.TopMargin - m.BottomMargin - child.MeasuredHeight;
                // Start (low bits 3) and End (low bits 5) act as Left and Right whatever the
                // layout direction, while Android swaps them in a right-to-left layout. The fill
                // bits (7) fall to the left or top edge without stretching, as in FrameLayout.
                int horizontal = (int)gravity & 7, vertical = (int)gravity >> 4 & 7;
                x += horizontal == 5 ? spaceX : horizontal == 1 ? spaceX / 2 : 0;
                y += vertical == 5 ? spaceY : vertical == 1 ? spaceY / 2 : 0;
                child.Layout(x, y, x + child.MeasuredWidth, y + child.MeasuredHeight);
            }
        }

        internal virtual GravityFlags ChildGravity(View child) => (child.LayoutParameters as Widget.FrameLayout.LayoutParams)?.Gravity ?? GravityFlags.NoGravity;

        public partial class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;
            public LayoutParams(int width, int height) { Width = width; Height = height; }
            public LayoutParams(LayoutParams source) : this(source.Width, source.Height) { }
            public int Width { get; set; }
            public int Height { get; set; }
        }

        public partial class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height) : base(width, height) { }
            public MarginLayoutParams(LayoutParams source) : base(source)
            {
                if (source is MarginLayoutParams m) SetMargins(m.LeftMargin, m.TopMargin, m.RightMargin, m.BottomMargin);
            }
            public int LeftMargin { get; set; }
            public int TopMargin { get; set; }
            public int RightMargin { get; set; }
            public int BottomMargin { get; set; }
            public int MarginStart { get => LeftMargin; set => LeftMargin = value; }
            public int MarginEnd { get => RightMargin; set => RightMargin = value; }
            public void SetMargins(int left, int top, int right, int bottom) { LeftMargin = left; TopMargin = top; RightMargin = right; BottomMargin = bottom; }
        }
    }


    [Flags] public enum WindowManagerFlags { Fullscreen = 1024 }
    [Flags] public enum SoftInput { AdjustNothing = 48 }

    /// <summary>A window: a FrameLayout root (DecorView), placed on the screen at Left/Top.</summary>
    public partial class Window : Java.Lang.Object
    {
        public Window(Context context) { Context = context; DecorView = new Widget.FrameLayout(context) { LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent) }; }
        public Context Context { get; }
        public View DecorView { get; }
        internal ViewGroup Decor => (ViewGroup)DecorView;
        internal int Left, Top;
        /// <summary>How the dump names the window: "dialog", "popup", else the activity's type.</summary>
        internal string Name;
        /// <summary>A touch on a window below: a popup or dialog closes; true when it takes that touch.</summary>
        internal Func<bool> Outside;
        public WindowManagerLayoutParams Attributes { get; set; } = new WindowManagerLayoutParams();

        /// <summary>The content replaces what was there; the window shows on the screen from then on.</summary>
        public void SetContentView(View view)
        {
            Decor.RemoveAllViews();
            Decor.AddView(view, view.LayoutParameters ?? new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent));
            Runtime.Screen.Show(this);
        }
        public View FindViewById(int id) => DecorView.FindViewById(id);
        /// <summary>
        /// The flags are ignored, so Fullscreen changes nothing here.
        /// </summary>
        public void AddFlags(WindowManagerFlags flags) { }
    }

    public partial class WindowManagerLayoutParams : ViewGroup.LayoutParams
    {
        public WindowManagerLayoutParams() : base(MatchParent, MatchParent) { }
        public GravityFlags Gravity { get; set; }
    }

    /// <summary>Builds views from the layout XML of the app's resources.</summary>
    public partial class LayoutInflater : Java.Lang.Object
    {
        private LayoutInflater(Context context) { Context = context; }
        public Context Context { get; }
        public static LayoutInflater From(Context context) => new LayoutInflater(context);

        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);
        public View Inflate(int resource, ViewGroup root, bool attachToRoot) => Inflater.Inflate(Context, resource, root, attachToRoot);
    }

}

// MainActivity imports Android.Animation; nothing is taken from it.
namespace Android.Animation { internal static class Namespace { } }

namespace Android.Views.Animations
{
    public partial class Animation : Java.Lang.Object { }

    public static partial class AnimationUtils
    {
        /// <summary>The anim resource must exist; what it animates does not matter here.</summary>
        public static Animation LoadAnimation(Context context, int id) { context.Resources.LoadXmlResource(id); return new Animation(); }
    }
}

namespace Android.Views.InputMethods
{
    public enum ImeAction { Done = 6 }
    [Flags] public enum HideSoftInputFlags { None = 0 }
    [Flags] public enum ShowFlags { Implicit = 1 }

    /// <summary>There is no keyboard to show or hide.</summary>
    public partial class InputMethodManager : Java.Lang.Object
    {
        public bool ShowSoftInput(View view, ShowFlags flags) => true;
        public bool HideSoftInputFromWindow(OS.IBinder windowToken, HideSoftInputFlags flags) => true;
    }
}
