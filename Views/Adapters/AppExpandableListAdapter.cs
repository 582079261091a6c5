/*
 * Feeds an Android ExpandableListView with apps arranged into groups: an optional newly installed
 * group, an optional recently used group, then one group per leading character of the app labels,
 * ordered as in AtoZ. The original data is three parallel lists of apps, group names and group
 * ids. A second trio, the filtered view, points at those same list instances until AppListFilter
 * publishes its own lists. Each update method invalidates the data, edits the originals, points
 * the filtered trio back at them and calls NotifyDataSetChanged, which expands every group and
 * raises DataSetChanged. Header button clicks are passed on as adapter events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Java.Lang;
using System.Text.RegularExpressions;
using Android.Util;
using Com.TalmeRex.Launcher.WinX.Data.App;
using Com.TalmeRex.Launcher.WinX.Utility;
using Com.TalmeRex.Launcher.WinX.Views.Controls;
using Android.Database;
using System.Text;

namespace Com.TalmeRex.Launcher.WinX.Views.Adapters
{
    /// <summary>
    /// Serves rows from the filtered trio and keeps every group expanded; group clicks are consumed
    /// so groups cannot be collapsed by tapping.
    /// </summary>
    public class AppExpandableListAdapter : BaseExpandableListAdapter,
        ExpandableListView.IOnGroupClickListener, IFilterable
    {
        #region variables
        private static readonly string TAG = "TalmeRexWinX_" + typeof(AppExpandableListAdapter).Name;
        private bool isDisposed = false;
        private MainActivity MainActivity => MainActivity.MainActivityInstance;
        /// <summary>
        /// Set only by UpdateAllLists. UpdateRecentlyUsedApps and text filtering read it, so
        /// UpdateAllLists is expected to run before them.
        /// </summary>
        private List<List<Data.App.App>> OriginalApps { get; set; }
        /// <summary>
        /// Index i of the names, ids and apps lists describes the same group; every edit changes
        /// all three at that index so they stay aligned.
        /// </summary>
        public List<string> OriginalGroupNames { get; private set; } = new List<string>();
        private List<int> OriginalGroupIds { get; set; }
        /// <summary>
        /// Points at the original lists except after a filter publishes its results; every update
        /// method points it back at the originals.
        /// </summary>
        private List<List<Data.App.App>> FilteredApps { get; set; }
        public List<string> FilteredGroupNames { get; private set; }
        private List<int> FilteredGroupIds { get; set; }

        /// <summary>
        /// Letter groups take ids from AllAppsGroupId upward, one per letter present, so their ids
        /// depend on which letters occur. With only "A" and "C" groups, for example, "A" gets 2 and
        /// "C" gets 3.
        /// </summary>
        public const int UpdatedAppsGroupId = 0;
        private const int RecentAppsGroupId = 1;
        private const int AllAppsGroupId = 2;
        /// <summary>
        /// Fixes the order of the letter groups: "#" holds labels starting with a digit, and "~"
        /// holds everything GetStartCharOfWord cannot place under a letter or "#".
        /// </summary>
        private const string AtoZ = "#ABCDEFGHIJKLMNOPQRSTUVWXYZ~";
        private ExpandableListView parentListView;
        private AppListFilter listFilter;
        private readonly Regex alphabetsRegex;
        private readonly Regex numbersRegex;
        /// <summary>
        /// When true, the icon load is left to the control's Initialize or InitializeLight, and
        /// GetChildView skips its own AQuery-gated LoadImageAsync call.
        /// </summary>
        private readonly bool loadImageRightAway;
        #endregion variables

        #region events
        public event EventHandler OnFreshAppsClearButtonPressed;
        public event EventHandler OnLabelButtonPressed;
        public event EventHandler DataSetChanged;
        #endregion events

        #region constructors        
        /// <summary>
        /// FilteredGroupNames shares OriginalGroupNames from the start, so GroupCount is 0 before
        /// the first update. FilteredApps stays null until then, and GetChildrenCount handles that.
        /// </summary>
        public AppExpandableListAdapter(ExpandableListView parentListView,
            bool loadImageRightAway = false)
        {
            FilteredGroupNames = OriginalGroupNames;
            this.loadImageRightAway = loadImageRightAway;
            OriginalGroupIds = new List<int>();
            FilteredGroupIds = OriginalGroupIds;
            this.parentListView = parentListView;
            //filtering
            listFilter = new AppListFilter(this);
            alphabetsRegex = new Regex(@"^[a-zA-Z]");
            numbersRegex = new Regex(@"^[0-9]");
        }

        /// <summary>
        /// Used by the Android runtime to wrap an existing Java object. It sets none of the lists,
        /// the regexes or the filter.
        /// </summary>
        protected AppExpandableListAdapter(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        { }
        #endregion constructors

        #region methods
        /// <summary>
        /// Rebuilds every group in the order newly installed (id 0), recently used (id 1), then
        /// letters. The given lists are stored as the group lists themselves, not copies. Example:
        /// no updated apps, two recent apps, and all apps "Maps", "9gag", "camera" give the groups
        /// Recently used (1), "#" (2), "C" (3), "M" (4).
        /// </summary>
        internal void UpdateAllLists(List<Data.App.App> allApps, List<Data.App.App> recentlyUsedApps,
            List<Data.App.App> updatedApps)
        {
            // Observers are told the data is invalid before the lists are cleared and refilled.
            NotifyDataSetInvalidated();
            OriginalApps = new List<List<Data.App.App>>();
            OriginalGroupNames.Clear();
            OriginalGroupIds.Clear();

            if (updatedApps != null && updatedApps.Count > 0)
            {
                OriginalGroupIds.Add(UpdatedAppsGroupId);
                OriginalApps.Add(updatedApps);
                OriginalGroupNames.Add(MainActivity.GetString(Resource.String.NewInstalled));
            }

            if (recentlyUsedApps != null && recentlyUsedApps.Count > 0)
            {
                OriginalGroupIds.Add(RecentAppsGroupId);
                OriginalApps.Add(recentlyUsedApps);
                OriginalGroupNames.Add(MainActivity.GetString(Resource.String.RecentlyUsed));
            }

            if (allApps != null && allApps.Count > 0)
            {
                GroupAllApps(allApps);
            }

            // Any active filter result is dropped; the view shows the full rebuilt data.
            FilteredApps = OriginalApps;
            FilteredGroupNames = OriginalGroupNames;
            FilteredGroupIds = OriginalGroupIds;
            NotifyDataSetChanged();
        }

        /// <summary>
        /// A null list only invalidates the data and changes nothing else. Otherwise the recent
        /// group is created, refilled in place or removed, depending on whether it exists and
        /// whether the new list is empty.
        /// </summary>
        internal void UpdateRecentlyUsedApps(List<Data.App.App> recentlyUsedApps)
        {
            NotifyDataSetInvalidated();
            if (recentlyUsedApps != null)
            {
                int index = OriginalGroupIds.IndexOf(RecentAppsGroupId);
                int updatedAppsGroupIndex = OriginalGroupIds.IndexOf(UpdatedAppsGroupId);

                if (index == -1)//first time
                {
                    if (recentlyUsedApps.Count > 0)
                    {
                        // Index 1 relies on the newly installed group sitting at index 0 whenever
                        // it exists, which UpdateAllLists ensures by adding it first.
                        int posToInsert = updatedAppsGroupIndex == -1 ? 0 : 1;
                        OriginalApps.Insert(posToInsert, recentlyUsedApps);
                        OriginalGroupNames.Insert(posToInsert, MainActivity.GetString(Resource.String.RecentlyUsed));
                        OriginalGroupIds.Insert(posToInsert, RecentAppsGroupId);
                    }
                }
                else
                {
                    if (recentlyUsedApps.Count > 0)
                    {
                        // The stored list object is kept and refilled, so the group keeps its
                        // position and id.
                        var apps = OriginalApps[index];
                        apps.Clear();
                        apps.AddRange(recentlyUsedApps);
                    }
                    else//empty now, remove recently used apps
                    {
                        // An empty list removes the group from all three parallel lists at the
                        // same index.
                        OriginalGroupNames.RemoveAt(index);
                        OriginalGroupIds.RemoveAt(index);
                        OriginalApps.RemoveAt(index);
                    }
                }
                FilteredApps = OriginalApps;
                FilteredGroupNames = OriginalGroupNames;
                FilteredGroupIds = OriginalGroupIds;
                NotifyDataSetChanged();
            }
        }

        /// <summary>
        /// Every group is re-expanded after each change, because new or re-ordered groups would
        /// otherwise appear collapsed. DataSetChanged is raised only after expansion.
        /// </summary>
        public override void NotifyDataSetChanged()
        {
            base.NotifyDataSetChanged();
            ExpandAllGroupsOnPopulate();
            DataSetChanged?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Removes the newly installed group if present. It always points the filtered trio back at
        /// the originals and notifies, so an active filter is cleared even when no group is
        /// removed.
        /// </summary>
        internal void RemoveFreshApps()
        {
            NotifyDataSetInvalidated();
            int index = OriginalGroupIds.IndexOf(UpdatedAppsGroupId);
            if (index > -1)
            {
                OriginalGroupNames.RemoveAt(index);
                OriginalGroupIds.RemoveAt(index);
                OriginalApps.RemoveAt(index);
            }
            FilteredApps = OriginalApps;
            FilteredGroupNames = OriginalGroupNames;
            FilteredGroupIds = OriginalGroupIds;
            NotifyDataSetChanged();
        }

        /// <summary>
        /// Buckets apps by GetStartCharOfWord, keeping input order within each bucket. The groups
        /// are then added by walking AtoZ, so group order follows that string rather than
        /// dictionary order, and ids count up from AllAppsGroupId.
        /// </summary>
        private void GroupAllApps(List<Data.App.App> allApps)
        {
            var categorized = new Dictionary<string, List<Data.App.App>>();
            foreach (var item in allApps)
            {
                var key = GetStartCharOfWord(item.Label);
                if (categorized.ContainsKey(key))
                {
                    categorized[key].Add(item);
                }
                else
                {
                    var value = new List<Data.App.App>() { item };
                    categorized.Add(key, value);
                }
            }

            //sort the hashmap
            int GroupId = AllAppsGroupId;
            for (int i = 0; i < AtoZ.Length; i++)
            {
                var eachChar = $"{AtoZ[i]}";
                if (categorized.ContainsKey(eachChar))
                {//get all of it
                    OriginalGroupIds.Add(GroupId++);
                    var value = categorized[eachChar];
                    OriginalApps.Add(value);
                    OriginalGroupNames.Add(eachChar);
                }
            }
        }

        private string GetStartCharOfWord(string word)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(word))
                {
                    var eachChar = $"{word[0]}";
                    if (alphabetsRegex.IsMatch(eachChar))
                    {
                        return eachChar.ToUpper();
                    }
                    else if (numbersRegex.IsMatch(eachChar))
                    {
                        return "#";
                    }
                }
            }
            catch { }
            return "~";//this is to cater for special characters
        }
        #endregion methods

        #region overrides        
        /// <summary>
        /// Counts filtered groups, so while a filter is active only groups with matches are shown.
        /// </summary>
        public override int GroupCount => FilteredGroupNames.Count;

        /// <summary>
        /// Group ids come from the filtered id list and travel with their groups through filtering;
        /// child ids are positions.
        /// </summary>
        public override bool HasStableIds => true;

        public Filter Filter => listFilter;

        /// <summary>
        /// Returns null because GetChildView reads apps straight from FilteredApps.
        /// </summary>
        public override Java.Lang.Object GetChild(int groupPosition, int childPosition)
        {
            return null;
        }

        public override long GetChildId(int groupPosition, int childPosition)
        {
            return childPosition;
        }

        public override int GetChildrenCount(int groupPosition)
        {
            if (FilteredApps != null && FilteredApps.Count > groupPosition)
            {
                return FilteredApps[groupPosition].Count;
            }
            return 0;
        }

        public override View GetChildView(int groupPosition, int childPosition, bool isLastChild, View convertView, ViewGroup parent)
        {
            var app = FilteredApps[groupPosition][childPosition];
            AppControlBase view;
            // A recycled view is reused only when it is of the type the app needs; a contact row
            // and a normal row are never recycled into each other.
            if (app is ContactApp)
            {
                if (convertView is ContactAppControl)
                {
                    view = (ContactAppControl)convertView;
                    view.InitializeLight(app, loadImageRightAway);
                }
                else
                {
                    view = new ContactAppControl(MainActivity);
                    view.Initialize(app, loadImageRightAway);
                }
            }
            else
            {
                if (convertView is StartViewAppControl)
                {
                    view = (StartViewAppControl)convertView;
                    view.InitializeLight(app, loadImageRightAway);
                }
                else
                {
                    view = new StartViewAppControl(MainActivity);
                    view.Initialize(app, loadImageRightAway);
                }
                // Size settings are applied on every bind, including recycled rows, so setting
                // changes reach existing views; contact rows are not resized.
                view.SetAppSize(MainActivity.LauncherSettings.StartPanelAppSize);
                view.SetAppLabelSize(MainActivity.LauncherSettings.StartPanelAppLabelSize);
            }

            // When images are not loaded right away, the icon loads here only if AQuery's
            // ShouldDelay check for this position returns false.
            if (!loadImageRightAway && !new Com.Androidquery.AQuery(view).ShouldDelay(groupPosition, childPosition, false,
                    view, parent, "some dummy url"))
            {
                view.LoadImageAsync(app);
            }

            // Uses the group id, not the position, so the flag stays correct when filtering
            // removes the groups before it.
            view.IsRecentlyUsedApp = (RecentAppsGroupId == GetGroupId(groupPosition));
            return view;
        }

        public override Java.Lang.Object GetGroup(int groupPosition)
        {
            return null;
        }

        /// <summary>
        /// Out-of-range positions return 0, the same value as UpdatedAppsGroupId.
        /// </summary>
        public override long GetGroupId(int groupPosition)
        {
            if (FilteredGroupIds.Count > groupPosition)
            {
                return FilteredGroupIds[groupPosition];
            }
            return 0;
        }

        public override View GetGroupView(int groupPosition, bool isExpanded, View convertView, ViewGroup parent)
        {
            AppListHeader view = null;
            if (convertView != null)
            {
                // Only AppListHeader views are returned as group views, so a recycled one can be
                // cast directly.
                view = (AppListHeader)convertView;
            }
            else
            {
                var mInflater = MainActivity.GetSystemService(Context.LayoutInflaterService) as LayoutInflater;
                view = (AppListHeader)mInflater.Inflate(Resource.Layout.appListHeader, null);
            }

            view.Initialize(FilteredGroupNames[groupPosition], (int)GetGroupId(groupPosition));
            // Removing the handler before adding it keeps a recycled header from gaining a second
            // subscription and firing the event twice.
            view.OnClearButtonPressed -= AppListHeader_OnClearButtonPressed;
            view.OnClearButtonPressed += AppListHeader_OnClearButtonPressed;

            view.OnLabelButtonClicked -= AppHeaderControl_OnLabelButtonClicked;
            view.OnLabelButtonClicked += AppHeaderControl_OnLabelButtonClicked;
            return view;
        }

        private void AppHeaderControl_OnLabelButtonClicked(object sender, EventArgs e)
        {
            OnLabelButtonPressed?.Invoke(this, new EventArgs());
        }

        private void AppListHeader_OnClearButtonPressed(object sender, EventArgs e)
        {
            OnFreshAppsClearButtonPressed?.Invoke(this, new EventArgs());
        }

        public override bool IsChildSelectable(int groupPosition, int childPosition)
        {
            return true;
        }

        /// <summary>
        /// Returning true marks the click handled, so the list view does not toggle the group when
        /// this adapter is its group click listener.
        /// </summary>
        public bool OnGroupClick(ExpandableListView parent, View clickedView, int groupPosition, long id)
        {
            return true;
        }
        #endregion overrides

        private void ExpandAllGroupsOnPopulate()
        {
            // Uses the filtered group count, so only the groups currently shown are expanded.
            var count = this.GroupCount;
            for (int i = 0; i < count; i++)
            {
                parentListView.ExpandGroup(i);
            }
        }


        #region filtering        
        /// <summary>
        /// Follows Android's Filter split: PerformFiltering builds results off the UI thread, and
        /// PublishResults applies them on the UI thread. The three lists cross between the two
        /// inside FilterResults.Values as a wrapped FilteredResultData.
        /// </summary>
        public class AppListFilter : Filter
        {
            private bool isDisposed = false;
            private AppExpandableListAdapter adapter;

            private readonly object lockObj = new object();

            public AppListFilter(AppExpandableListAdapter adapter)
            {
                this.adapter = adapter;
            }

            protected AppListFilter(IntPtr javaReference, JniHandleOwnership transfer)
                : base(javaReference, transfer)
            { }

            /// <summary>
            /// An empty constraint yields the original list instances. Otherwise each group keeps
            /// only apps passing SearchAppsFilterPredicate, groups left with no match are dropped,
            /// and surviving groups keep their name and id.
            /// </summary>
            protected override FilterResults PerformFiltering(Java.Lang.ICharSequence constraint)
            {
                var results = new FilterResults();
                try
                {
                    // Returning results with no Values makes PublishResults invalidate the data
                    // instead of swapping lists.
                    if (isDisposed || adapter == null) return results;

                    List<List<Data.App.App>> finalResults = null;
                    List<string> groupNames = null;
                    List<int> groupIds = null;

                    if (constraint == null || constraint.Length() == 0)
                    {
                        lock (lockObj)
                        {
                            finalResults = adapter.OriginalApps;
                            groupNames = adapter.OriginalGroupNames;
                            groupIds = adapter.OriginalGroupIds;
                        }
                    }
                    else
                    {
                        // With no groups, finalResults stays null, so no Values are set and the
                        // data is invalidated.
                        if (adapter.OriginalApps.Any())
                        {
                            finalResults = new List<List<Data.App.App>>();
                            groupNames = new List<string>();
                            groupIds = new List<int>();

                            for (int i = 0; i < adapter.OriginalApps.Count; i++)
                            {
                                var filtered = adapter.OriginalApps[i].Where(app =>
                                    BaseUtilities.SearchAppsFilterPredicate(app, constraint.ToString()));

                                if (filtered.Any())
                                {
                                    finalResults.Add(filtered.ToList());
                                    groupNames.Add(adapter.OriginalGroupNames[i]);
                                    groupIds.Add(adapter.OriginalGroupIds[i]);
                                }
                            }
                        }
                    }

                    if (finalResults != null && groupNames != null)
                    {
                        var filteredResult = new FilteredResultData()
                        {
                            FilteredApps = finalResults,
                            FilteredGroupNames = groupNames,
                            FilteredGroupIds = groupIds
                        };

                        results.Values = filteredResult.ToJavaObject();
                        // The count is the number of groups kept, not the number of apps.
                        results.Count = finalResults.Count;
                    }
                }
                catch { }
                finally
                {
                    constraint?.Dispose();
                }
                return results;
            }

            /// <summary>
            /// Swaps in the filtered trio and notifies. A missing result, from an early return, no
            /// groups or a caught exception, only invalidates the data.
            /// </summary>
            protected override void PublishResults(Java.Lang.ICharSequence constraint, FilterResults results)
            {
                try
                {
                    if (isDisposed || adapter == null) return;

                    FilteredResultData filteredResult = null;
                    using (var filteredResultJava = results.Values)
                    {
                        if (filteredResultJava != null)
                        {
                            filteredResult = filteredResultJava.ToNetObject<FilteredResultData>();
                        }
                    }
                    if (filteredResult != null)
                    {
                        adapter.FilteredApps = filteredResult.FilteredApps;
                        adapter.FilteredGroupNames = filteredResult.FilteredGroupNames;
                        adapter.FilteredGroupIds = filteredResult.FilteredGroupIds;
                        adapter.NotifyDataSetChanged();
                    }
                    else
                    {
                        adapter.NotifyDataSetInvalidated();
                    }
                }
                catch { }
                finally
                {
                    constraint?.Dispose();
                    results?.Dispose();
                }
            }

            /// <summary>
            /// Dropping the adapter reference makes later PerformFiltering and PublishResults calls
            /// return at once.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                if (isDisposed) return;

                if (disposing)
                {
                    adapter = null;
                }
                isDisposed = true;
                base.Dispose(disposing);
            }
        }
        #endregion filtering        

        #region IFilterable
        /// <summary>
        /// Returns the same filter object as the public Filter property.
        /// </summary>
        Filter IFilterable.Filter => listFilter;
        #endregion IFilterable

        #region dispose
        /// <summary>
        /// Guarded so repeated calls do nothing. It detaches all event subscribers and the list
        /// view, then disposes the filter, which stops any later filter publish from touching this
        /// adapter.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (isDisposed) return;

            if (disposing)
            {
                Log.Debug(TAG, "Disposing");
                OnFreshAppsClearButtonPressed = null;
                OnLabelButtonPressed = null;
                DataSetChanged = null;
                parentListView = null;
                listFilter?.Dispose();
                listFilter = null;
                Log.Debug(TAG, "Disposed");
            }
            isDisposed = true;
            base.Dispose(disposing);
        }
        #endregion
    }
}
