/*
 * Backs a list of widget providers that the user narrows by typing. The adapter keeps a private
 * copy of all providers and a shown list, which is either that copy or a new filtered list. The
 * nested filter computes matches through the adapter's Match, then swaps in the shown list and
 * notifies the list to redraw. Rows are WidgetPreviewControl views, reused when the list hands one
 * back, and a tap is forwarded to the row's own click handler. Disposing releases the filter and
 * the activity reference.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Util;
using Android.Views;
using Android.Widget;
using Com.TalmeRex.Launcher.WinX.Views.Widgets;
using Com.TalmeRex.Launcher.WinX.Widgets;
using Java.Lang;

namespace Com.TalmeRex.Launcher.WinX.Views.Adapters
{
    /// <summary>
    /// The rows of the widgets picker: one WidgetPreviewControl per widget provider, filtered by
    /// the search text (label or package contains it, case ignored). A tapped row adds its widget.
    /// </summary>
    public class WidgetsFilterableAdapter : BaseAdapter, IFilterable, AdapterView.IOnItemClickListener
    {
        private static readonly string TAG = "TalmeRexWinX_" + typeof(WidgetsFilterableAdapter).Name;

        private MainActivityBase mainActivity;
        private readonly int layoutResource;
        /// <summary>
        /// Copied by ToList, so later changes to the caller's list do not change the rows.
        /// </summary>
        private readonly List<LauncherAppWidgetInfo> allWidgets;
        /// <summary>
        /// Starts as the full list itself; Count and GetView read only this list.
        /// </summary>
        private List<LauncherAppWidgetInfo> shownWidgets;
        private WidgetsFilter filter;

        public WidgetsFilterableAdapter(MainActivityBase mainActivity, int layoutResource, IList<LauncherAppWidgetInfo> widgets)
        {
            this.mainActivity = mainActivity;
            this.layoutResource = layoutResource;
            allWidgets = widgets?.ToList() ?? new List<LauncherAppWidgetInfo>();
            shownWidgets = allWidgets;
        }

        public override int Count => shownWidgets?.Count ?? 0;

        /// <summary>
        /// Created on first access and then kept, so every search reuses one filter and its last
        /// matches.
        /// </summary>
        public Filter Filter => filter ??= new WidgetsFilter(this);

        /// <summary>
        /// Ids are positions in the current shown list, so an id refers to a different widget after
        /// each filter.
        /// </summary>
        public override long GetItemId(int position) => position;

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            try
            {
                // Three sources, in order: the recycled row if it is a WidgetPreviewControl, the
                // inflated layout if its root is one, or a control built in code.
                var row = convertView as WidgetPreviewControl
                    ?? LayoutInflater.From(mainActivity).Inflate(layoutResource, parent, false) as WidgetPreviewControl
                    ?? new WidgetPreviewControl(mainActivity);
                row.Initialize(shownWidgets[position]);
                return row;
            }
            catch (System.Exception exception)
            {
                Log.Error(TAG, $"GetView. Exception: {exception}");
                // On any failure the recycled view is returned unchanged, which is null when the
                // list supplied none.
                return convertView;
            }
        }

        public void OnItemClick(AdapterView parent, View view, int position, long id)
        {
            (view as WidgetPreviewControl)?.OnClick(view);
        }

        /// <summary>
        /// A null, empty or blank query returns the full list instance, not a copy. Otherwise the
        /// trimmed text must occur in the label or the package name, ignoring case, with a null
        /// label or package treated as empty; for example clo matches a label Clock.
        /// </summary>
        private List<LauncherAppWidgetInfo> Match(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return allWidgets;
            }

            text = text.Trim();
            return allWidgets.Where(w => (w.Label ?? string.Empty).Contains(text, StringComparison.OrdinalIgnoreCase)
                || (w.PackageName ?? string.Empty).Contains(text, StringComparison.OrdinalIgnoreCase)).ToList();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                filter?.Dispose();
                filter = null;
                mainActivity = null;
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Works out the matching widgets and hands them to the adapter when the results are
        /// published.
        /// </summary>
        private class WidgetsFilter : Filter
        {
            private readonly WidgetsFilterableAdapter adapter;
            /// <summary>
            /// Kept between the two steps because the FilterResults built below carries only the
            /// count.
            /// </summary>
            private List<LauncherAppWidgetInfo> matches;

            public WidgetsFilter(WidgetsFilterableAdapter adapter)
            {
                this.adapter = adapter;
            }

            protected override FilterResults PerformFiltering(ICharSequence constraint)
            {
                // Android runs this step off the UI thread and PublishResults on it, so the shown
                // list is replaced only on the UI thread.
                matches = adapter.Match(constraint?.ToString());
                return new FilterResults { Count = matches.Count };
            }

            protected override void PublishResults(ICharSequence constraint, FilterResults results)
            {
                // Falls back to the full list if no filtering has run yet.
                adapter.shownWidgets = matches ?? adapter.allWidgets;
                adapter.NotifyDataSetChanged();
            }
        }
    }
}
