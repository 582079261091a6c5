// Stand-in for Android.App.Dialog/AlertDialog and the AndroidX libraries the app uses (Fragment,
// DialogFragment, FragmentManager, AppCompat widgets, ViewPager, ViewPager2, ConstraintLayout,
// ContextCompat) and Google Material's AppBarLayout: dialogs show as extra windows.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Android.Content
{
    public interface IDialogInterface : IJavaObject { }
    public class DialogClickEventArgs : EventArgs { public DialogClickEventArgs(int which) { Which = which; } public int Which { get; } }
}

namespace Android.App
{
    /// <summary>A dialog is a window of its own while shown.</summary>
    public partial class Dialog : Java.Lang.Object, IDialogInterface
    {
        public Dialog(Context context) { Context = context; Window = new Window(context) { Name = "dialog", Outside = () => { Dismiss(); return true; } }; }
        public Context Context { get; }
        public Window Window { get; }
        public bool IsShowing { get; private set; }
        public event EventHandler DismissEvent;
        internal Action Dismissed;
        public void SetContentView(View view) => content = view;
        /// <summary>
        /// The message is ignored here; on Android it is sent when the dialog is dismissed.
        /// </summary>
        public void SetDismissMessage(Message msg) { }
        private View content;

        public virtual void Show()
        {
            if (IsShowing) return;
            IsShowing = true;
            OnCreateContent();
            Window.SetContentView(content ?? new FrameLayout(Context));
        }

        internal virtual void OnCreateContent() { }

        public virtual void Dismiss()
        {
            if (!IsShowing) return;
            IsShowing = false;
            Runtime.Screen.Close(Window);
            DismissEvent?.Invoke(this, EventArgs.Empty);
            Dismissed?.Invoke();
        }
    }

    /// <summary>Title, message and the buttons as views that can be tapped.</summary>
    public partial class AlertDialog : Dialog
    {
        private string title, message;
        private readonly List<(int which, string text, EventHandler<DialogClickEventArgs> handler)> buttons = new List<(int, string, EventHandler<DialogClickEventArgs>)>();
        protected AlertDialog(Context context) : base(context) { }

        internal override void OnCreateContent()
        {
            var layout = new LinearLayout(Context) { Orientation = Orientation.Vertical };
            if (title != null) layout.AddView(new TextView(Context) { Text = title });
            if (message != null) layout.AddView(new TextView(Context) { Text = message });
            foreach (var (which, text, handler) in buttons)
            {
                var button = new Button(Context) { Text = text, Id = Android.Resource.Id.Button1 - which - 1 };
                button.Click += (s, e) => { handler?.Invoke(this, new DialogClickEventArgs(which)); Dismiss(); };
                layout.AddView(button);
            }
            SetContentView(layout);
        }

        public partial class Builder : Java.Lang.Object
        {
            private readonly AlertDialog dialog;
            public Builder(Context context) { dialog = new AlertDialog(context); }
            public Builder SetTitle(string title) { dialog.title = title; return this; }
            public Builder SetTitle(int titleId) => SetTitle(dialog.Context.Resources.GetString(titleId));
            public Builder SetMessage(string message) { dialog.message = message; return this; }
            public Builder SetMessage(int messageId) => SetMessage(dialog.Context.Resources.GetString(messageId));
            public Builder SetPositiveButton(int textId, EventHandler<DialogClickEventArgs> handler) => Add(-1, dialog.Context.Resources.GetString(textId), handler);
            private Builder Add(int which, string text, EventHandler<DialogClickEventArgs> handler) { dialog.buttons.Add((which, text, handler)); return this; }
            /// <summary>
            /// Every call gives back the same dialog this builder has been filling in, whereas
            /// Android's Builder creates a new AlertDialog on each Create.
            /// </summary>
            public AlertDialog Create() => dialog;
        }
    }
}

namespace AndroidX.Fragment.App
{
    /// <summary>A fragment's view comes from OnCreateView; the lifecycle runs when it is added or shown.</summary>
    public partial class Fragment : Java.Lang.Object
    {
        public Fragment() { }
        protected Fragment(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public FragmentActivity Activity { get; internal set; }
        public View View { get; private set; }
        public string Tag { get; internal set; }
        public bool RetainInstance { get; set; }

        public virtual void OnCreate(Bundle savedInstanceState) { }
        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;
        public virtual void OnViewCreated(View view, Bundle savedInstanceState) { }
        public virtual void OnStart() { }
        public virtual void OnResume() { }
        public virtual void OnPause() { }
        public virtual void OnStop() { }
        public virtual void OnDestroyView() { }
        public virtual void OnDestroy() { }

        /// <summary>OnCreate, OnCreateView, OnViewCreated, OnStart and OnResume; gives the view.</summary>
        internal View Create(FragmentActivity activity, ViewGroup container)
        {
            Activity = activity;
            OnCreate(null);
            View = OnCreateView(LayoutInflater.From(activity), container, null);
            if (View != null) OnViewCreated(View, null);
            return View;
        }
        internal void Resume() { OnStart(); OnResume(); }
        internal void Destroy() { OnPause(); OnStop(); OnDestroyView(); View = null; OnDestroy(); Activity = null; }
    }

    /// <summary>Shown: its view in a Dialog, an extra window.</summary>
    public partial class DialogFragment : Fragment, IDialogInterface
    {
        public const int StyleNoFrame = 2;
        public DialogFragment() { }
        protected DialogFragment(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public Android.App.Dialog Dialog { get; private set; }
        /// <summary>
        /// Style and theme are ignored here; AndroidX applies them to the dialog it creates.
        /// </summary>
        public void SetStyle(int style, int theme) { }
        public virtual Android.App.Dialog OnCreateDialog(Bundle savedInstanceState) => new Android.App.Dialog(Activity);
        public virtual void OnDismiss(IDialogInterface dialog) { }

        public virtual void Show(FragmentManager manager, string tag)
        {
            manager.Added(this, tag);
            var view = Create(manager.Activity, null);
            // OnCreateDialog runs after OnCreateView here, while AndroidX calls it after OnCreate
            // and before OnCreateView. The whole lifecycle also runs at once, where AndroidX
            // commits the transaction asynchronously.
            Dialog = OnCreateDialog(null);
            if (view != null) Dialog.SetContentView(view);
            Dialog.Dismissed = Dismissed;
            Dialog.Show();
            Resume();
        }

        public virtual void Dismiss() => Dialog?.Dismiss();

        private void Dismissed()
        {
            var manager = Activity?.SupportFragmentManager;
            var dialog = Dialog;
            Destroy();
            manager?.Removed(this);
            // OnDismiss runs after the fragment is destroyed, so Activity is already null; in
            // AndroidX OnDismiss comes first and starts the removal.
            OnDismiss(dialog);
            Dialog = null;
        }
    }

    public partial class FragmentManager : Java.Lang.Object
    {
        internal FragmentManager(FragmentActivity activity) { Activity = activity; }
        internal FragmentActivity Activity { get; }
        private readonly List<Fragment> fragments = new List<Fragment>();
        internal void Added(Fragment fragment, string tag) { fragment.Tag = tag; if (!fragments.Contains(fragment)) fragments.Add(fragment); }
        internal void Removed(Fragment fragment) => fragments.Remove(fragment);
    }

    public partial class FragmentActivity : Android.App.Activity
    {
        public FragmentActivity() { }
        protected FragmentActivity(IntPtr javaReference, JniHandleOwnership transfer) { }
        private FragmentManager fragmentManager;
        public FragmentManager SupportFragmentManager => fragmentManager ??= new FragmentManager(this);
    }
}

namespace AndroidX.AppCompat.App
{
    public partial class AppCompatActivity : AndroidX.Fragment.App.FragmentActivity
    {
        public AppCompatActivity() { }
        protected AppCompatActivity(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    public partial class AppCompatDialogFragment : AndroidX.Fragment.App.DialogFragment
    {
        public AppCompatDialogFragment() { }
        protected AppCompatDialogFragment(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }
}

namespace AndroidX.AppCompat.Widget
{
    public partial class AppCompatSeekBar : SeekBar
    {
        public AppCompatSeekBar(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public AppCompatSeekBar(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    public partial class SwitchCompat : CompoundButton
    {
        public SwitchCompat(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public SwitchCompat(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }
}

namespace AndroidX.ConstraintLayout.Widget { internal static class Namespace { } }

namespace AndroidX.Core.Content
{
    public static partial class ContextCompat
    {
        public static Android.Graphics.Drawables.Drawable GetDrawable(Context context, int id) => context.Resources.GetDrawable(id);
    }
}

namespace AndroidX.ViewPager.Widget
{
    public abstract partial class PagerAdapter : Java.Lang.Object
    {
        public const int PositionUnchanged = -1, PositionNone = -2;
        internal event Action Changed;
        protected PagerAdapter() { }
        protected PagerAdapter(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public abstract int Count { get; }
        public abstract bool IsViewFromObject(View view, Java.Lang.Object @object);
        public virtual Java.Lang.Object InstantiateItem(ViewGroup container, int position) => null;
        public virtual void DestroyItem(ViewGroup container, int position, Java.Lang.Object @object) { }
        public virtual int GetItemPosition(Java.Lang.Object @object) => PositionUnchanged;
        public virtual float GetPageWidth(int position) => 1f;
        public virtual Java.Lang.ICharSequence GetPageTitleFormatted(int position) => null;
        public virtual void NotifyDataSetChanged() => Changed?.Invoke();
    }

    /// <summary>Every page is instantiated; the current one is shown, a horizontal swipe turns it.</summary>
    public partial class ViewPager : ViewGroup
    {
        public ViewPager(Context context) : base(context) { }
        public ViewPager(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public ViewPager(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        private PagerAdapter adapter;
        private readonly List<Java.Lang.Object> pages = new List<Java.Lang.Object>();
        private readonly List<IOnPageChangeListener> listeners = new List<IOnPageChangeListener>();
        private float downX;
        public int CurrentItem { get; private set; }

        public PagerAdapter Adapter
        {
            get => adapter;
            set
            {
                if (adapter != null) { adapter.Changed -= Populate; for (int i = 0; i < pages.Count; i++) adapter.DestroyItem(this, i, pages[i]); pages.Clear(); }
                adapter = value;
                CurrentItem = 0;
                if (adapter != null) { adapter.Changed += Populate; Populate(); }
            }
        }

        /// <summary>Pages whose position is gone are destroyed; new positions are instantiated.</summary>
        private void Populate()
        {
            // A position other than PositionNone leaves the page at its index, whereas Android's
            // ViewPager moves the page to the returned position.
            for (int i = pages.Count - 1; i >= 0; i--)
                if (i >= adapter.Count || adapter.GetItemPosition(pages[i]) == PagerAdapter.PositionNone) { adapter.DestroyItem(this, i, pages[i]); pages.RemoveAt(i); }
            // Every page stays instantiated, unlike Android's ViewPager, which by default keeps
            // only the current page and one on each side.
            for (int i = pages.Count; i < adapter.Count; i++) pages.Add(adapter.InstantiateItem(this, i));
            if (CurrentItem >= adapter.Count) CurrentItem = Math.Max(0, adapter.Count - 1);
        }

        public void AddOnPageChangeListener(IOnPageChangeListener listener) => listeners.Add(listener);
        public void SetCurrentItem(int item, bool smoothScroll)
        {
            if (adapter == null || item < 0 || item >= adapter.Count || item == CurrentItem) return;
            CurrentItem = item;
            // smoothScroll is ignored: the page changes at once, with one scroll report at offset
            // 0 and no dragging or settling states.
            foreach (var l in listeners.ToList()) { l.OnPageScrolled(item, 0, 0); l.OnPageSelected(item); l.OnPageScrollStateChanged(0); }
        }

        /// <summary>Only the current page's views are on the screen.</summary>
        internal override IEnumerable<View> ShownChildren => CurrentItem < pages.Count ? Children.Where(c => adapter.IsViewFromObject(c, pages[CurrentItem])) : Enumerable.Empty<View>();

        /// <summary>
        /// Every page is one container width wide; GetPageWidth is not consulted, unlike in
        /// Android's ViewPager.
        /// </summary>
        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            foreach (var child in Children)
            {
                int page = pages.FindIndex(p => adapter.IsViewFromObject(child, p));
                int x = (page - CurrentItem) * (r - l);
                child.Layout(x, 0, x + child.MeasuredWidth, child.MeasuredHeight);
            }
        }

        public override bool OnInterceptTouchEvent(MotionEvent ev) => Dragged(ev, ref downX);

        public override bool OnTouchEvent(MotionEvent e)
        {
            int turn = Turn(e, ref downX);
            if (turn != 0) SetCurrentItem(CurrentItem + turn, true);
            return true;
        }

        /// <summary>Remembers where a touch went down; true once it has moved sideways past the touch slop.</summary>
        internal static bool Dragged(MotionEvent e, ref float downX)
        {
            if (e.Action == MotionEventActions.Down) downX = e.RawX;
            // The slop is a fixed 24 raw pixels at any density, where Android takes the scaled
            // touch slop from ViewConfiguration.
            return e.Action == MotionEventActions.Move && Math.Abs(e.RawX - downX) > 24;
        }

        /// <summary>At the end of a sideways drag: +1 (next page) to the left, -1 to the right, else 0.</summary>
        internal static int Turn(MotionEvent e, ref float downX)
        {
            Dragged(e, ref downX);
            // Any release more than 24 pixels from the down point turns the page. There is no
            // fling velocity or half-page distance check like the one Android's ViewPager makes.
            return e.Action == MotionEventActions.Up && Math.Abs(e.RawX - downX) > 24 ? (e.RawX < downX ? 1 : -1) : 0;
        }

        public interface IOnPageChangeListener : IJavaObject
        {
            void OnPageScrollStateChanged(int state);
            void OnPageScrolled(int position, float positionOffset, int positionOffsetPixels);
            void OnPageSelected(int position);
        }
    }
}

namespace AndroidX.RecyclerView.Widget
{
    public partial class RecyclerView : ViewGroup
    {
        public RecyclerView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public RecyclerView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public abstract partial class Adapter : Java.Lang.Object
        {
            internal event Action Changed;
            protected Adapter() { }
            public abstract int ItemCount { get; }
        }
    }
}

namespace AndroidX.ViewPager2.Adapter
{
    public abstract partial class FragmentStateAdapter : AndroidX.RecyclerView.Widget.RecyclerView.Adapter
    {
        protected FragmentStateAdapter(AndroidX.Fragment.App.FragmentActivity fragmentActivity) { Activity = fragmentActivity; }
        internal AndroidX.Fragment.App.FragmentActivity Activity { get; }
        public abstract AndroidX.Fragment.App.Fragment CreateFragment(int position);
    }
}

namespace AndroidX.ViewPager2.Widget
{
    /// <summary>Shows the current page: a FragmentStateAdapter's fragment for it is created and resumed.</summary>
    public partial class ViewPager2 : ViewGroup
    {
        public ViewPager2(Context context) : base(context) { }
        public ViewPager2(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public ViewPager2(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        private AndroidX.RecyclerView.Widget.RecyclerView.Adapter adapter;
        private AndroidX.Fragment.App.Fragment shown;
        private readonly List<OnPageChangeCallback> callbacks = new List<OnPageChangeCallback>();
        public int CurrentItem { get; private set; }
        public bool UserInputEnabled { get; set; } = true;

        public AndroidX.RecyclerView.Widget.RecyclerView.Adapter Adapter
        {
            get => adapter;
            set
            {
                if (adapter != null) adapter.Changed -= Show;
                adapter = value;
                CurrentItem = 0;
                if (adapter != null) adapter.Changed += Show;
                Show();
            }
        }

        public void RegisterOnPageChangeCallback(OnPageChangeCallback callback) => callbacks.Add(callback);
        public void UnregisterOnPageChangeCallback(OnPageChangeCallback callback) => callbacks.Remove(callback);
        public void SetCurrentItem(int item, bool smoothScroll)
        {
            if (adapter == null || item < 0 || item >= adapter.ItemCount || item == CurrentItem) return;
            CurrentItem = item;
            // As on Android, the change is reported while the old page still stands.
            foreach (var c in callbacks.ToList()) c.OnPageSelected(item);
            Show();
        }

        private void Show()
        {
            // Each page change destroys the old fragment and calls CreateFragment again.
            // AndroidX's FragmentStateAdapter keeps fragments by item id and can keep off-screen
            // pages.
            if (shown != null) { shown.Destroy(); shown = null; }
            RemoveAllViews();
            // Only a FragmentStateAdapter shows anything here; any other RecyclerView adapter
            // leaves the pager empty, unlike AndroidX's ViewPager2, which accepts any adapter.
            if (adapter is not AndroidX.ViewPager2.Adapter.FragmentStateAdapter fragments || CurrentItem >= adapter.ItemCount) return;
            shown = fragments.CreateFragment(CurrentItem);
            var view = shown.Create(fragments.Activity, this);
            if (view != null) AddView(view, new LayoutParams(LayoutParams.MatchParent, LayoutParams.MatchParent));
            shown.Resume();
        }

        private float downX;
        public override bool OnInterceptTouchEvent(MotionEvent ev) => AndroidX.ViewPager.Widget.ViewPager.Dragged(ev, ref downX) && UserInputEnabled;

        public override bool OnTouchEvent(MotionEvent e)
        {
            int turn = AndroidX.ViewPager.Widget.ViewPager.Turn(e, ref downX);
            if (turn != 0 && UserInputEnabled) SetCurrentItem(CurrentItem + turn, true);
            return true;
        }

        public abstract partial class OnPageChangeCallback : Java.Lang.Object
        {
            protected OnPageChangeCallback() { }
            public virtual void OnPageScrolled(int position, float positionOffset, int positionOffsetPixels) { }
            public virtual void OnPageSelected(int position) { }
        }
    }
}

namespace Google.Android.Material.AppBar
{
    public partial class AppBarLayout : LinearLayout
    {
        public AppBarLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public new partial class LayoutParams : LinearLayout.LayoutParams { public LayoutParams(int width, int height) : base(width, height) { } }
    }
}

namespace AndroidX.Core.View { internal static class Namespace { } }
