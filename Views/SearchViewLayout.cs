/*
 * Builds the taskbar search panel and answers its query box, engine picker, web button and resize
 * dialog. Initialize wires the views and listeners, and OneTimePopulationWorkAsync refreshes the
 * results for the current query. Every query change, submit or history tap ends in ShowResults,
 * which throws away the previous rows and builds new ones. LauncherSettings is the shared state:
 * it holds the panel size, the engine index and the flags that hide history or suggestions. The
 * resize dialog's arrow callbacks all pass through ChangeSize, which clamps the size, saves it and
 * then re-applies it through ApplySize.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Com.TalmeRex.Launcher.WinX.Utility;
using Com.TalmeRex.Launcher.WinX.Views.Controls;

namespace Com.TalmeRex.Launcher.WinX.Views
{
    /// <summary>
    /// The search panel of the taskbar: a query box, the installed apps whose label matches the
    /// query, the search history while the box is empty, and a web search of the query with the
    /// chosen engine. Its resize button opens the resize dialog, whose arrows change the panel's
    /// width and height; the size is kept in the launcher settings.
    /// </summary>
    public class SearchViewLayout : DynamicViewLayoutBase, IResizableControl, SearchView.IOnQueryTextListener
    {
        private static readonly string TAG = "TalmeRexWinX_" + typeof(SearchViewLayout).Name;

        /// <summary>
        /// Both fields exist only while the resize dialog is open: they are replaced on every
        /// resize click and cleared in OnDialogDismiss.
        /// </summary>
        private ResizeControl resizeControl;
        private TransparentDialogFragment dialogFrag;
        /// <summary>
        /// The four view fields are set in Initialize and stay null if it fails before reaching
        /// them.
        /// </summary>
        private SearchView searchView;
        private Spinner searchEngineSpinner;
        private TextView searchWebButton;
        private LinearLayout searchResultsLayout;

        public SearchViewLayout(Context context) : base(context) { }
        public SearchViewLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public SearchViewLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected SearchViewLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        /// <summary>
        /// Together with RecurringPopulationWorkAsync returning false, this panel has no periodic
        /// work; its content changes only on query and button events.
        /// </summary>
        protected override int RecurringIntervalInMilliSeconds => 0;

        /// <summary>
        /// The panel takes the size stored in the launcher settings; the engine picker shows the
        /// stored search engine.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();
            try
            {
                // If the view has no LayoutParameters yet, ApplySize does nothing, and the stored
                // size only takes effect on a later ChangeSize.
                ApplySize();
                searchView = FindViewById<SearchView>(Resource.Id.searchView);
                // Registering this instance routes the box's text changes and submits to
                // OnQueryTextChange and OnQueryTextSubmit.
                searchView.SetOnQueryTextListener(this);
                searchResultsLayout = FindViewById<LinearLayout>(Resource.Id.searchResultsLayout);
                searchWebButton = FindViewById<TextView>(Resource.Id.searchWebButton);
                // The same handler is detached in Dispose with RemoveButtonHandlers.
                BaseUtilities.ConfigureAsyncButtonHandlers(searchWebButton, OnSearchWebButtonClicked);

                searchEngineSpinner = FindViewById<Spinner>(Resource.Id.searchEngineSpinner);
                // Spinner positions double as indexes into searchEngineUrls_array in
                // OnSearchWebButtonClicked, so the two arrays must list the engines in the same
                // order.
                var adapter = ArrayAdapter.CreateFromResource(MainActivityBase, Resource.Array.searchEngines_array, Android.Resource.Layout.SimpleSpinnerItem);
                adapter.SetDropDownViewResource(Resource.Layout.spinnerText);
                searchEngineSpinner.Adapter = adapter;
                // The stored setting is a spinner position, the same number
                // SearchEngineSpinner_ItemSelected saves.
                searchEngineSpinner.SetSelection(MainActivityBase.LauncherSettings.SearchEngine);
                searchEngineSpinner.ItemSelected += SearchEngineSpinner_ItemSelected;
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"Initialize. Exception: {exception}");
            }
        }

        /// <summary>
        /// Each opening starts with an empty box unless KeepQueryText keeps the last query.
        /// </summary>
        protected override Task OneTimePopulationWorkAsync()
        {
            if (!MainActivityBase.LauncherSettings.KeepQueryText)
            {
                // Passing false only replaces the text and does not submit it.
                searchView.SetQuery(string.Empty, false);
            }
            // Calling the change handler directly rebuilds the results for whatever is now in the
            // box; an emptied box, for example, shows the history.
            OnQueryTextChange(searchView.Query);
            return Task.CompletedTask;
        }

        private void SearchEngineSpinner_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            // The position is saved as-is and read back as the URL index at web-search time.
            MainActivityBase.LauncherSettings.SetSearchEngine(e.Position);
        }

        /// <summary>
        /// With HideSuggestions the matching apps are listed only once the query is submitted.
        /// </summary>
        public bool OnQueryTextChange(string newText)
        {
            ShowResults(newText, !MainActivityBase.LauncherSettings.HideSuggestions);
            // Returning false leaves the SearchView's own default handling in place.
            return false;
        }

        public bool OnQueryTextSubmit(string query)
        {
            // The query is recorded before the results are built, so a blank submit is not stored
            // but still shows the history.
            KeepInSearchHistory(query);
            ShowResults(query, true);
            return false;
        }

        private void KeepInSearchHistory(string query)
        {
            if (!MainActivityBase.LauncherSettings.HideSearchHistory && !string.IsNullOrWhiteSpace(query))
            {
                // Stored trimmed, so "  maps " is kept as "maps".
                MainActivityBase.LauncherAgnosticSettings.AddToSearchHistory(query.Trim());
            }
        }

        /// <summary>
        /// An empty query lists the search history, whose rows search again; any other query lists
        /// the apps whose label holds it, as the start list would show them, when listApps.
        /// </summary>
        private void ShowResults(string query, bool listApps)
        {
            try
            {
                // The old rows are removed and disposed on every call, so results never pile up
                // across keystrokes.
                BaseUtilities.DisposeAndRemoveChildren(searchResultsLayout);
                // The web button's visibility follows whether the query is blank.
                searchWebButton.Visibility = string.IsNullOrWhiteSpace(query).ToViewStates(false);
                if (string.IsNullOrWhiteSpace(query))
                {
                    if (MainActivityBase.LauncherSettings.HideSearchHistory)
                    {
                        // With HideSearchHistory an empty query leaves the list empty.
                        return;
                    }
                    foreach (string pastQuery in MainActivityBase.LauncherAgnosticSettings.SearchHistory)
                    {
                        var row = new TextView(MainActivityBase) { Text = pastQuery };
                        // Passing true submits the query, so a tapped history entry goes through
                        // OnQueryTextSubmit: it is recorded again and the matching apps are
                        // listed.
                        row.Click += (sender, e) => searchView.SetQuery(pastQuery, true);
                        searchResultsLayout.AddView(row);
                    }
                    return;
                }
                if (!listApps)
                {
                    // Only reached when HideSuggestions is on and the text merely changed without
                    // a submit.
                    return;
                }

                var appService = MainActivityBase.AppService;
                var securedAppPackages = appService.GetSecuredAppPackages();
                // Apps whose package is in the secured set are left out even when their label
                // matches.
                foreach (var app in appService.GetAllInstalledApps().Where(app => !securedAppPackages.Contains(app.PackageName) && BaseUtilities.SearchAppsFilterPredicate(app, query)))
                {
                    // Each row is built on the static MainActivityInstance, not on the
                    // MainActivityBase used elsewhere in this class.
                    var control = new SearchViewAppControl(MainActivity.MainActivityInstance);
                    control.Initialize(app);
                    searchResultsLayout.AddView(control);
                }
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"ShowResults. Exception: {exception}");
            }
        }

        /// <summary>
        /// Opens the engine's result page for the query, which is kept in the history.
        /// </summary>
        private async void OnSearchWebButtonClicked(object sender, EventArgs e)
        {
            // An async void method has no caller to observe its exceptions, so the whole body sits
            // inside the try.
            try
            {
                await BaseUtilities.ShowPressEffectAsync((View)sender);
                // The query is read at click time. With " cat videos " it is trimmed to "cat
                // videos", escaped to "cat%20videos", and placed into the chosen engine's URL
                // pattern.
                var query = searchView.Query;
                KeepInSearchHistory(query);
                var searchEngineUrls = MainActivityBase.Resources.GetStringArray(Resource.Array.searchEngineUrls_array);
                // The stored engine index must be within searchEngineUrls_array.
                var url = string.Format(searchEngineUrls[MainActivityBase.LauncherSettings.SearchEngine], Uri.EscapeDataString(query.Trim()));
                await BaseUtilities.OpenBrowserAsync(MainActivityBase, url);
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"OnSearchWebButtonClicked. Exception: {exception}");
            }
        }

        protected override Task<bool> RecurringPopulationWorkAsync() => Task.FromResult(false);

        public async void OnResizeButtonClicked(object sender, EventArgs e)
        {
            try
            {
                if (sender is View view)
                {
                    await BaseUtilities.ShowPressEffectAsync(view);
                }

                // Any control left over from an earlier click is disposed before a new one is
                // built.
                resizeControl?.Dispose();
                resizeControl = new ResizeControl(MainActivityBase);
                dialogFrag = new TransparentDialogFragment(resizeControl);
                // Passing this as the IResizableControl makes the dialog's arrows and reset call
                // back into the methods below.
                resizeControl.Initialize(this);
                dialogFrag.Show(MainActivityBase.SupportFragmentManager, "SearchViewResize_fragment");
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"OnResizeButtonClicked. Exception: {exception}");
            }
        }

        #region IResizableControl

        public bool SupportSmoothResize => true;

        public bool IsWidthChangeable => true;

        public bool SupportsResettingSize => true;

        /// <summary>
        /// Sets the panel's size, keeps it at least the smallest search view size and stores it in
        /// the launcher settings.
        /// </summary>
        private void ChangeSize(int width, int height)
        {
            try
            {
                var settings = MainActivityBase.LauncherSettings;
                int minSize = MainActivityBase.DeviceConstants.MinSearchViewSize;
                // Only a lower bound is applied. With a minimum of 200, a requested width of 150
                // becomes 200, while larger values pass through unchanged.
                settings.SearchViewWidth = Math.Max(minSize, width);
                settings.SearchViewHeight = Math.Max(minSize, height);
                // The settings are saved before ApplySize, which reads the size back from them.
                MainActivityBase.LocalStorageService.SaveSettings(settings);
                ApplySize();
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"ChangeSize. Exception: {exception}");
            }
        }

        private void ApplySize()
        {
            var layoutParams = LayoutParameters;
            if (layoutParams == null)
            {
                return;
            }

            layoutParams.Width = MainActivityBase.LauncherSettings.SearchViewWidth;
            layoutParams.Height = MainActivityBase.LauncherSettings.SearchViewHeight;
            // Reassigning LayoutParameters makes the view lay itself out again at the new size.
            LayoutParameters = layoutParams;
        }

        /// <summary>
        /// These three values are read fresh on every press, so each step builds on the last saved
        /// size.
        /// </summary>
        private int Step => MainActivityBase.DeviceConstants.ResizeStep;

        private int StoredWidth => MainActivityBase.LauncherSettings.SearchViewWidth;

        private int StoredHeight => MainActivityBase.LauncherSettings.SearchViewHeight;

        public void OnDialogLaunch() { }

        /// <summary>
        /// As in the widgets picker: up grows the height, down shrinks it, left grows the width
        /// and right shrinks it.
        /// </summary>
        public void OnPressUpArrow() => ChangeSize(StoredWidth, StoredHeight + Step);

        /// <summary>
        /// Repeated presses stop shrinking once ChangeSize's minimum is reached.
        /// </summary>
        public void OnPressDownArrow() => ChangeSize(StoredWidth, StoredHeight - Step);

        public void OnPressLeftArrow() => ChangeSize(StoredWidth + Step, StoredHeight);

        public void OnPressRightArrow() => ChangeSize(StoredWidth - Step, StoredHeight);

        public void OnResetSize()
        {
            // The defaults pass through the same clamp and save as any arrow press.
            ChangeSize(MainActivityBase.DeviceConstants.DefaultSearchViewWidth, MainActivityBase.DeviceConstants.DefaultSearchViewHeight);
        }

        public void OnDialogDismiss()
        {
            // The dialog is dismissed before its control is disposed. Clearing both fields lets
            // the next resize click start fresh.
            dialogFrag?.Dismiss();
            dialogFrag = null;
            resizeControl?.Dispose();
            resizeControl = null;
        }

        #endregion IResizableControl

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                resizeControl?.Dispose();
                resizeControl = null;
                dialogFrag = null;
                // The listeners are detached so the query box, web button and spinner no longer
                // call into a disposed panel.
                searchView?.SetOnQueryTextListener(null);
                BaseUtilities.RemoveButtonHandlers(searchWebButton, OnSearchWebButtonClicked);
                if (searchEngineSpinner != null)
                {
                    searchEngineSpinner.ItemSelected -= SearchEngineSpinner_ItemSelected;
                }
            }

            base.Dispose(disposing);
        }
    }
}
