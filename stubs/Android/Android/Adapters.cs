// Stand-in for the adapter views and adapters of Android.Widget (ListView, Spinner,
// ExpandableListView, ArrayAdapter, BaseExpandableListAdapter, Filter, SearchView): adapters are
// asked for their item views, which become the rows in the view tree.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public interface IAdapter : IJavaObject
    {
        int Count { get; }
        long GetItemId(int position);
        View GetView(int position, View convertView, ViewGroup parent);
    }
    public interface IListAdapter : IAdapter { }
    public interface ISpinnerAdapter : IAdapter { }
    public interface IFilterable : IJavaObject { Filter Filter { get; } }

    public abstract partial class BaseAdapter : Java.Lang.Object, IListAdapter, ISpinnerAdapter
    {
        internal event Action Changed;
        protected BaseAdapter() { }
        public abstract int Count { get; }
        public abstract long GetItemId(int position);
        public abstract View GetView(int position, View convertView, ViewGroup parent);
        public virtual void NotifyDataSetChanged() => Changed?.Invoke();
    }

    /// <summary>Rows are TextViews (framework item layouts) or the given layout with its text view.</summary>
    public partial class ArrayAdapter : BaseAdapter, IFilterable
    {
        private readonly Context context;
        private readonly int resource;
        private readonly List<object> items;
        private int dropDownResource;
        public ArrayAdapter(Context context, int resource, System.Collections.IList objects) { this.context = context; this.resource = resource; items = objects.Cast<object>().ToList(); }
        public static ArrayAdapter CreateFromResource(Context context, int textArrayResId, int textViewResId) => new ArrayAdapter(context, textViewResId, context.Resources.GetStringArray(textArrayResId));
        public override int Count => items.Count;
        public override long GetItemId(int position) => position;
        /// <summary>
        /// The drop-down layout is stored but no view is ever made from it; Android's ArrayAdapter
        /// uses it for the spinner's drop-down rows.
        /// </summary>
        public void SetDropDownViewResource(int resource) => dropDownResource = resource;
        /// <summary>
        /// No filter, unlike Android's ArrayAdapter, which returns a working filter over its items.
        /// </summary>
        public Filter Filter => null;
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // A new view is made on every call and convertView is ignored, unlike Android, which
            // reuses it. A framework item layout gives a bare TextView instead of being inflated.
            var view = (resource >> 24) == 1 ? new TextView(context) : LayoutInflater.From(context).Inflate(resource, parent, false);
            var text = view as TextView ?? Runtime.Screen.Descendants(view).OfType<TextView>().FirstOrDefault();
            if (text != null) text.Text = items[position]?.ToString();
            return view;
        }
    }

    public abstract partial class BaseExpandableListAdapter : Java.Lang.Object, IExpandableListAdapter
    {
        internal event Action Changed;
        protected BaseExpandableListAdapter() { }
        protected BaseExpandableListAdapter(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public abstract int GroupCount { get; }
        public abstract int GetChildrenCount(int groupPosition);
        public abstract Java.Lang.Object GetGroup(int groupPosition);
        public abstract Java.Lang.Object GetChild(int groupPosition, int childPosition);
        public abstract long GetGroupId(int groupPosition);
        public abstract long GetChildId(int groupPosition, int childPosition);
        public abstract bool HasStableIds { get; }
        public abstract View GetGroupView(int groupPosition, bool isExpanded, View convertView, ViewGroup parent);
        public abstract View GetChildView(int groupPosition, int childPosition, bool isLastChild, View convertView, ViewGroup parent);
        public abstract bool IsChildSelectable(int groupPosition, int childPosition);
        public virtual void NotifyDataSetChanged() => Changed?.Invoke();
        public virtual void NotifyDataSetInvalidated() => Changed?.Invoke();
    }

    public interface IExpandableListAdapter : IJavaObject { }

    /// <summary>Runs PerformFiltering on the pool and PublishResults back on the UI thread.</summary>
    public abstract partial class Filter : Java.Lang.Object
    {
        protected Filter() { }
        protected Filter(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        protected abstract FilterResults PerformFiltering(Java.Lang.ICharSequence constraint);
        protected abstract void PublishResults(Java.Lang.ICharSequence constraint, FilterResults results);
        public void InvokeFilter(string text)
        {
            var constraint = text == null ? null : new Java.Lang.String(text);
            var handler = new OS.Handler(OS.Looper.MainLooper);
            Task.Run(() => { var results = PerformFiltering(constraint); handler.Post(() => PublishResults(constraint, results)); });
        }

        public partial class FilterResults : Java.Lang.Object
        {
            public int Count { get; set; }
            public Java.Lang.Object Values { get; set; }
        }
    }

    /// <summary>An adapter's views are its children; they are made again when the data changes.</summary>
    public abstract partial class AdapterView : ViewGroup
    {
        protected AdapterView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected AdapterView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        private IAdapter adapter;
        protected IAdapter RawAdapter
        {
            get => adapter;
            set
            {
                if (adapter is BaseAdapter old) old.Changed -= Populate;
                adapter = value;
                if (adapter is BaseAdapter now) now.Changed += Populate;
                Populate();
            }
        }
        public int Count => adapter?.Count ?? 0;
        public IOnItemClickListener OnItemClickListener { get; set; }
        public event EventHandler<ItemClickEventArgs> ItemClick;
        public event EventHandler<ItemSelectedEventArgs> ItemSelected;
        public int SelectedItemPosition { get; protected set; } = -1;

        protected virtual void Populate()
        {
            RemoveAllViews();
            // All rows are made at once with no recycling; Android's ListView makes only the rows
            // on screen.
            for (int i = 0; i < Count; i++) AddRow(adapter.GetView(i, null, this), i);
        }

        /// <summary>A row taps as the adapter view's item click at its position.</summary>
        protected void AddRow(View row, int position)
        {
            if (row == null) return;
            if (row.Parent is ViewGroup parent) parent.RemoveView(row);
            row.ItemClick = () => PerformItemClick(row, position, adapter?.GetItemId(position) ?? position);
            AddView(row);
        }

        public virtual bool PerformItemClick(View view, int position, long id)
        {
            OnItemClickListener?.OnItemClick(this, view, position, id);
            ItemClick?.Invoke(this, new ItemClickEventArgs(this, view, position, id));
            return OnItemClickListener != null || ItemClick != null;
        }

        protected void RaiseItemSelected(int position) => ItemSelected?.Invoke(this, new ItemSelectedEventArgs(this, GetChildAt(0), position, position));

        internal override (int, int) MeasureContent(int widthSpec, int heightSpec)
        {
            int width = 0, height = 0;
            foreach (var child in Children.Where(c => c.Visibility != ViewStates.Gone))
            {
                var m = MeasureChild(child, widthSpec, heightSpec, 0, height);
                width = Math.Max(width, child.MeasuredWidth + m.LeftMargin + m.RightMargin);
                height += child.MeasuredHeight + m.TopMargin + m.BottomMargin;
            }
            return (width, height);
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            int y = PaddingTop;
            foreach (var child in Children.Where(c => c.Visibility != ViewStates.Gone))
            {
                child.Layout(PaddingLeft, y, PaddingLeft + child.MeasuredWidth, y + child.MeasuredHeight);
                y += child.MeasuredHeight;
            }
        }

        public interface IOnItemClickListener : IJavaObject { void OnItemClick(AdapterView parent, View view, int position, long id); }
        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(AdapterView parent, View view, int position, long id) { Parent = parent; View = view; Position = position; Id = id; }
            public AdapterView Parent { get; }
            public View View { get; }
            public int Position { get; }
            public long Id { get; }
        }
        public class ItemSelectedEventArgs : ItemClickEventArgs { public ItemSelectedEventArgs(AdapterView parent, View view, int position, long id) : base(parent, view, position, id) { } }
    }

    public partial class ListView : AdapterView
    {
        public ListView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public ListView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public virtual IListAdapter Adapter { get => (IListAdapter)RawAdapter; set => RawAdapter = value; }
        /// <summary>
        /// Empty: nothing scrolls, unlike Android, which scrolls the list to the position.
        /// </summary>
        public void SmoothScrollToPosition(int position) { }
    }

    /// <summary>Only the selected item's view is in the tree; Select(N) picks another.</summary>
    public partial class Spinner : AdapterView
    {
        public Spinner(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public Spinner(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public ISpinnerAdapter Adapter { get => (ISpinnerAdapter)RawAdapter; set { SelectedItemPosition = value != null && value.Count > 0 ? 0 : -1; RawAdapter = value; if (SelectedItemPosition >= 0) Post(() => RaiseItemSelected(SelectedItemPosition)); } }

        protected override void Populate()
        {
            RemoveAllViews();
            if (SelectedItemPosition >= 0 && SelectedItemPosition < Count) AddView(RawAdapter.GetView(SelectedItemPosition, null, this));
        }

        public void SetSelection(int position)
        {
            if (position == SelectedItemPosition || position < 0 || position >= Count) return;
            SelectedItemPosition = position;
            Populate();
            RaiseItemSelected(position);
        }
    }

    /// <summary>Group rows, and under an expanded group its child rows.</summary>
    public partial class ExpandableListView : ListView
    {
        public ExpandableListView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public ExpandableListView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        private BaseExpandableListAdapter adapter;
        private readonly HashSet<int> expanded = new HashSet<int>();
        private IOnGroupClickListener groupClickListener;
        private IOnChildClickListener childClickListener;

        public void SetAdapter(IExpandableListAdapter adapter)
        {
            if (this.adapter != null) this.adapter.Changed -= Populate;
            this.adapter = adapter as BaseExpandableListAdapter;
            if (this.adapter != null) this.adapter.Changed += Populate;
            Populate();
        }
        public void SetOnGroupClickListener(IOnGroupClickListener l) => groupClickListener = l;
        public bool ExpandGroup(int groupPosition) { bool added = expanded.Add(groupPosition); if (added) Populate(); return added; }
        public bool CollapseGroup(int groupPosition) { bool removed = expanded.Remove(groupPosition); if (removed) Populate(); return removed; }
        /// <summary>Selects the group's row: its position counts the rows above it.</summary>
        public void SetSelectedGroup(int groupPosition) => SelectedItemPosition = Enumerable.Range(0, groupPosition).Sum(g => 1 + (expanded.Contains(g) ? adapter.GetChildrenCount(g) : 0));

        protected override void Populate()
        {
            if (adapter == null) { base.Populate(); return; }
            RemoveAllViews();
            for (int g = 0; g < adapter.GroupCount; g++)
            {
                int group = g;
                var groupView = adapter.GetGroupView(g, expanded.Contains(g), null, this);
                if (groupView == null) continue;
                if (groupView.Parent is ViewGroup p) p.RemoveView(groupView);
                groupView.ItemClick = () => OnGroupClicked(groupView, group);
                AddView(groupView);
                if (!expanded.Contains(g)) continue;
                int count = adapter.GetChildrenCount(g);
                for (int c = 0; c < count; c++)
                {
                    int child = c;
                    var childView = adapter.GetChildView(g, c, c == count - 1, null, this);
                    if (childView == null) continue;
                    if (childView.Parent is ViewGroup cp) cp.RemoveView(childView);
                    childView.ItemClick = () => OnChildClicked(childView, group, child);
                    AddView(childView);
                }
            }
        }

        private void OnGroupClicked(View view, int group)
        {
            long id = adapter.GetGroupId(group);
            if (groupClickListener != null && groupClickListener.OnGroupClick(this, view, group, id)) return;
            if (!ExpandGroup(group)) CollapseGroup(group);
        }

        private void OnChildClicked(View view, int group, int child)
        {
            childClickListener?.OnChildClick(this, view, group, child, adapter.GetChildId(group, child));
        }

        public interface IOnGroupClickListener : IJavaObject { bool OnGroupClick(ExpandableListView parent, View v, int groupPosition, long id); }
        public interface IOnChildClickListener : IJavaObject { bool OnChildClick(ExpandableListView parent, View v, int groupPosition, int childPosition, long id); }
    }

    /// <summary>A query text box: typing into it is a query text change, Enter submits.</summary>
    public partial class SearchView : LinearLayout
    {
        public SearchView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public SearchView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        private string query = "";
        private IOnQueryTextListener listener;
        public string Query => query;
        public void SetOnQueryTextListener(IOnQueryTextListener l) => listener = l;

        public void SetQuery(string text, bool submit)
        {
            text ??= "";
            if (text != query)
            {
                query = text;
                listener?.OnQueryTextChange(text);
            }
            // Any query is submitted, empty ones included; Android's SearchView calls
            // OnQueryTextSubmit only for text that is not blank after trimming.
            if (submit) listener?.OnQueryTextSubmit(text);
        }

        public class QueryTextChangeEventArgs : EventArgs
        {
        }

        public interface IOnQueryTextListener : IJavaObject { bool OnQueryTextChange(string newText); bool OnQueryTextSubmit(string query); }
    }
}

namespace Android
{
    /// <summary>The framework's own resources the app names (item layouts, ids), by their real values.</summary>
    public partial class Resource
    {
        public partial class Layout { public const int SimpleSpinnerItem = 17367048, SimpleSpinnerDropDownItem = 17367049; }
        public partial class Id { public const int Button1 = 16908313, Text1 = 16908308; }
    }
}
