/*
 * Shows a resizable, searchable picker of installed app widgets. On one-time population it clears
 * the search box and builds a LauncherAppWidgetInfo for every provider the app widget host
 * reports. The list is sorted by label and bound to a WidgetsFilterableAdapter, which also handles
 * item clicks. Text typed in the SearchView filters that adapter, and the close button hides the
 * dynamic views through BaseUtilities. The resize button opens a ResizeControl in a
 * TransparentDialogFragment, and it calls back through the IResizableControl arrow and reset
 * methods. Those methods change the size by fixed steps and save it to LauncherSettings.
 * WinXSettingsChanged reapplies the saved size, corner radii and theme colors, and the view has no
 * recurring work.
 */
using Android.Appwidget;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using Com.TalmeRex.Launcher.WinX.Utility;
using Com.TalmeRex.Launcher.WinX.Views;
using Com.TalmeRex.Launcher.WinX.Views.Adapters;
using Com.TalmeRex.Launcher.WinX.Views.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Com.TalmeRex.Launcher.WinX.Widgets
{
    public class WidgetsPickerLayout : DynamicViewLayoutBase, SearchView.IOnQueryTextListener, IResizableControl
    {
        private static readonly string TAG = "TalmeRexWinX_" + typeof(WidgetsPickerLayout).Name;

        private SearchView searchTextView;
        private ListView resultListView;
        private IList<LauncherAppWidgetInfo> widgetInfoList;
        private WidgetsFilterableAdapter filteredAdapter;
        /// <summary>
        /// Minimum size in both directions for the arrow methods; OnResetSize does not apply it.
        /// </summary>
        private int minWidgetsPickerViewSize;
        /// <summary>
        /// Amount each arrow press adds to or removes from the width or height.
        /// </summary>
        private int sizeChangeStep;
        /// <summary>
        /// The current resize control; a new one replaces it on each resize button click.
        /// </summary>
        private ResizeControl resizeControl;
        private TransparentDialogFragment dialogFrag;
        private CustomFontTextView closeButton;
        private CustomFontTextView resizeButton;

        #region Constructor
        public WidgetsPickerLayout(Context context) : base(context)
        {
        }

        public WidgetsPickerLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public WidgetsPickerLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        protected WidgetsPickerLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }
        #endregion

        /// <summary>
        /// Sizes come from device constants before the views are looked up, and this view becomes
        /// the SearchView's query listener.
        /// </summary>
        protected override void Initialize()
        {
            Log.Info(TAG, "Initialize");
            base.Initialize();

            minWidgetsPickerViewSize = MainActivityBase.DeviceConstants.MinSearchViewSize;
            sizeChangeStep = MainActivityBase.DeviceConstants.ResizeStep;
            searchTextView = FindViewById<SearchView>(Resource.Id.searchView);
            searchTextView.SetOnQueryTextListener(this);
            resultListView = FindViewById<ListView>(Resource.Id.result_list);
            closeButton = FindViewById<CustomFontTextView>(Resource.Id.closeButton);
            resizeButton = FindViewById<CustomFontTextView>(Resource.Id.resizeButton);

            BaseUtilities.ConfigureAsyncButtonHandlers(resizeButton, OnResizeButtonClicked);
            closeButton.Click += CloseButton_Click;
        }

        private void CloseButton_Click(object sender, EventArgs e)
        {
            // The helper's out result is discarded.
            BaseUtilities.UpdateDynamicViewsVisibility(MainActivityBase, null, out _, false);
        }

        /// <summary>
        /// Rebuilds the widget list and swaps in a new adapter. The new adapter is bound before the
        /// old one is disposed, so the ListView never points at a disposed adapter. Any exception
        /// is logged and reported, and the previously bound adapter stays in place if the swap was
        /// not reached.
        /// </summary>
        private void InitializeAdapter()
        {
            Log.Info(TAG, "Initialize");

            try
            {
                widgetInfoList = new List<LauncherAppWidgetInfo>();

                foreach (AppWidgetProviderInfo info in MainActivityBase.AppWidgetHost.GetInstalledProviders())
                {
                    widgetInfoList.Add(new LauncherAppWidgetInfo(MainActivityBase, info));
                }

                // OrderBy is a stable sort, so widgets with equal labels keep the order the host
                // returned them in.
                widgetInfoList = widgetInfoList.OrderBy(t => t.Label).ToList();

                WidgetsFilterableAdapter formerAdapter = filteredAdapter;
                // The row views made by the old adapter are released before the new adapter
                // supplies rows.
                DisposeExistingWidgetListChildren();
                filteredAdapter = new WidgetsFilterableAdapter(MainActivityBase, Resource.Layout.widget_result_item, widgetInfoList);
                resultListView.OnItemClickListener = filteredAdapter;
                resultListView.Adapter = filteredAdapter;
                formerAdapter?.Dispose();
            }
            catch (Exception e)
            {
                Log.Error(TAG, string.Format("Initialize: Exception: {0}", e));
                BaseUtilities.SendEmailForBenignException(MainActivityBase, e, "WidgetPickerLayout.InitializeAdapter. Investigate");
            }
        }

        /// <summary>
        /// An interval of 0 goes with RecurringPopulationWorkAsync, which always returns false.
        /// </summary>
        protected override int RecurringIntervalInMilliSeconds => 0;

        /// <summary>
        /// These three flags tell the resize control that this view allows smooth resizing, width
        /// changes and a size reset.
        /// </summary>
        bool IResizableControl.SupportSmoothResize => true;

        bool IResizableControl.IsWidthChangeable => true;

        bool IResizableControl.SupportsResettingSize => true;

        protected override async Task OneTimePopulationWorkAsync()
        {
            Log.Info(TAG, "Inside OneTimePopulationWorkAsync");

            // Passing false sets the text without submitting it. The text change can reach
            // OnQueryTextChange before the first adapter exists, which the null-conditional there
            // allows.
            searchTextView.SetQuery(string.Empty, false);
            InitializeAdapter();
            await Task.Delay(0);
        }

        protected override async Task<bool> RecurringPopulationWorkAsync()
        {
            await Task.Delay(0);
            return false;
        }

        /// <summary>
        /// Any filter failure is swallowed so typing never fails. Returning false leaves the
        /// SearchView's default handling in place.
        /// </summary>
        public bool OnQueryTextChange(string newText)
        {
            try
            {
                filteredAdapter?.Filter.InvokeFilter(newText);
            }
            catch
            {
            }
            return false;
        }

        public bool OnQueryTextSubmit(string query)
        {
            // The filter is applied only when some label contains the query, ignoring case. For
            // example, "clo" matches "Clock", while a query that matches nothing leaves the
            // current filter unchanged.
            if (widgetInfoList.Any(widgetInfo => widgetInfo.Label.Contains(query, StringComparison.OrdinalIgnoreCase)))
            {
                filteredAdapter.Filter.InvokeFilter(query);
            }

            return false;
        }

        protected override void WinXSettingsChanged(object sender, EventArgs e)
        {
            base.WinXSettingsChanged(sender, e);

            ViewGroup.LayoutParams layoutParmeters = LayoutParameters;
            var launcherSettings = MainActivityBase.LauncherSettings;
            layoutParmeters.Height = launcherSettings.WidgetViewHeight;
            layoutParmeters.Width = launcherSettings.WidgetViewWidth;
            LayoutParameters = layoutParmeters;

            LinearLayout linearLayout = FindViewById<LinearLayout>(Resource.Id.searchViewLayout);
            // Legacy Windows 10 mode uses square corners by setting both radii to 0.
            int narrowRadius = launcherSettings.IsLegacyWindows10Mode ? 0 : MainActivityBase.DeviceConstants.NarrowRadius;
            int wideRadius = launcherSettings.IsLegacyWindows10Mode ? 0 : MainActivityBase.DeviceConstants.WideRadius;

            this.SetRoundedViewColorAndRadius(ThemeUtilities.WindowColor, wideRadius, ThemeUtilities.OutlineColor1);
            // The inner search layout has no outline in dark mode unless super dark mode is also
            // active.
            linearLayout.SetRoundedViewColorAndRadius(ThemeUtilities.WindowContentColor, narrowRadius, (!launcherSettings.IsSuperDarkModeActive && launcherSettings.IsDarkMode) ? (Android.Graphics.Color?)null : ThemeUtilities.OutlineColor1);
        }

        /// <summary>
        /// This is an async void event handler, so the try block keeps failures from escaping and
        /// shows a toast instead. The press effect is awaited before the dialog opens, outside the
        /// try.
        /// </summary>
        private async void OnResizeButtonClicked(object sender, EventArgs e)
        {
            await BaseUtilities.ShowPressEffectAsync((View)sender);

            try
            {
                string dialogTag = "WidgetsPickerViewResize_fragment";

                // Any earlier resize control is disposed before a new one and its dialog are
                // created.
                resizeControl?.Dispose();
                resizeControl = new ResizeControl(MainActivityBase);
                dialogFrag = new TransparentDialogFragment(resizeControl);

                // Hands this view to the resize control before the dialog is shown.
                resizeControl.Initialize(this);
                dialogFrag.Show(MainActivityBase.SupportFragmentManager, dialogTag);
            }
            catch (Exception eX)
            {
                BaseUtilities.ShowToast(MainActivityBase, Resource.String.genericErrorMessage);
                BaseUtilities.SendEmailForBenignException(MainActivityBase, eX, "Error during WidgetViewResizeButtonClick");
            }
        }

        void IResizableControl.OnDialogLaunch()
        {
        }

        void IResizableControl.OnDialogDismiss()
        {
            // The dialog is dismissed first, then the control it showed is disposed.
            dialogFrag.Dismiss();
            resizeControl?.Dispose();
        }

        /// <summary>
        /// Shrinks height by one step, but never below the minimum. For example, with a height of
        /// 600, a step of 50 and a minimum of 400, the result is 550; from 420 it is 400. The new
        /// size is applied to the view first and then saved.
        /// </summary>
        public void OnPressDownArrow()
        {
            try
            {
                ViewGroup.LayoutParams layoutParmeters = LayoutParameters;
                var height = Math.Max(minWidgetsPickerViewSize, MainActivityBase.LauncherSettings.WidgetViewHeight - sizeChangeStep);
                layoutParmeters.Height = height;
                LayoutParameters = layoutParmeters;

                MainActivityBase.LauncherSettings.UpdateWidgetViewHeight(height);
            }
            catch
            {
            }
        }

        /// <summary>
        /// The left arrow widens the view by one step; only the minimum bound is applied.
        /// </summary>
        public void OnPressLeftArrow()
        {
            try
            {
                ViewGroup.LayoutParams layoutParmeters = LayoutParameters;
                var width = Math.Max(minWidgetsPickerViewSize, MainActivityBase.LauncherSettings.WidgetViewWidth + sizeChangeStep);
                layoutParmeters.Width = width;
                LayoutParameters = layoutParmeters;

                MainActivityBase.LauncherSettings.UpdateWidgetViewWidth(width);
            }
            catch
            {
            }
        }

        /// <summary>
        /// The right arrow narrows the view by one step and stops at the minimum.
        /// </summary>
        public void OnPressRightArrow()
        {
            try
            {
                ViewGroup.LayoutParams layoutParmeters = LayoutParameters;
                var width = Math.Max(minWidgetsPickerViewSize, MainActivityBase.LauncherSettings.WidgetViewWidth - sizeChangeStep);
                layoutParmeters.Width = width;
                LayoutParameters = layoutParmeters;

                MainActivityBase.LauncherSettings.UpdateWidgetViewWidth(width);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Grows height by one step; only the minimum bound is applied.
        /// </summary>
        public void OnPressUpArrow()
        {
            try
            {
                ViewGroup.LayoutParams layoutParmeters = LayoutParameters;
                var height = Math.Max(minWidgetsPickerViewSize, MainActivityBase.LauncherSettings.WidgetViewHeight + sizeChangeStep);
                layoutParmeters.Height = height;
                LayoutParameters = layoutParmeters;

                MainActivityBase.LauncherSettings.UpdateWidgetViewHeight(height);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Restores the device default width and height, skipping the minimum clamp, then saves
        /// both.
        /// </summary>
        public void OnResetSize()
        {
            try
            {
                ViewGroup.LayoutParams layoutParmeters = LayoutParameters;
                var height = MainActivityBase.DeviceConstants.DefaultWidgetViewHeight;
                layoutParmeters.Height = height;
                var width = MainActivityBase.DeviceConstants.DefaultWidgetViewWidth;
                layoutParmeters.Width = width;
                LayoutParameters = layoutParmeters;

                MainActivityBase.LauncherSettings.UpdateWidgetViewHeight(height);
                MainActivityBase.LauncherSettings.UpdateWidgetViewWidth(width);
            }
            catch
            {
            }
        }

        /// <summary>
        /// The listener is cleared before the SearchView is disposed, and handlers are removed
        /// before the buttons are disposed. The adapter is detached from the list before it is
        /// disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (IsDisposed)
            {
                return;
            }

            if (disposing)
            {
                Log.Debug(TAG, "Disposing");
                resizeControl?.Dispose();

                searchTextView?.SetOnQueryTextListener(null);
                searchTextView?.Dispose();
                BaseUtilities.RemoveButtonHandlers(resizeButton, OnResizeButtonClicked);
                closeButton.Click -= CloseButton_Click;
                closeButton?.Dispose();
                resizeButton?.Dispose();

                DisposeExistingWidgetListChildren();

                resultListView.Adapter = null;
                filteredAdapter?.Dispose();
                resultListView?.Dispose();

                Log.Debug(TAG, "Disposed");
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Only the ListView's direct children are released, not their descendants.
        /// </summary>
        private void DisposeExistingWidgetListChildren()
        {
            resultListView.DisposeAndRemoveChildren(recursive: false);
        }
    }
}
