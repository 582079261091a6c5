/*
 * Search settings panel for the launcher. DrawViews inflates the layout into this view and sets
 * vertical orientation. InitializeView then finds each switch and button, seeds the switches from
 * MainActivity.LauncherSettings, and attaches handlers. Each switch handler writes its new state
 * back through an Update…Setting call; the buttons clear search history or forward a resize
 * request to the search view. Closing the view disposes it, which detaches every handler and
 * disposes the controls.
 */
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Com.TalmeRex.Launcher.WinX.Utility;
using Com.TalmeRex.Launcher.WinX.Views.Controls;

namespace Com.TalmeRex.Launcher.WinX.Views
{
    public class PersonalizeSearchSettings : PersonalizeSettingsBase
    {
        private static readonly string TAG = "TalmeRexWinX_" + typeof(PersonalizeSearchSettings).Name;

        private IconizedSwitch keepQueryTextSwitch;
        private IconizedSwitch showSuggestionsSwitch;
        private IconizedSwitch showSearchHistorySwitch;
        private IconizedButton resizeSearchButton;
        private IconizedButton clearSearchHistoryButton;      

        public PersonalizeSearchSettings(Context context) : base(context)
        {
        }
        public PersonalizeSearchSettings(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
        public PersonalizeSearchSettings(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }
        protected PersonalizeSearchSettings(nint javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }
        protected override void DrawViews(Context context)
        {
            base.DrawViews(context);

            var inflater = (LayoutInflater)context.GetSystemService(Context.LayoutInflaterService);
            // Passing this as the root attaches the inflated children to this view, so
            // FindViewById in InitializeView can find them afterwards.
            inflater.Inflate(Resource.Layout.personalizeSearchSettingsLayout, this);

            // Asks the parent to give this panel its full width and height.
            LayoutParameters = new LinearLayout.LayoutParams(LayoutParams.MatchParent, LayoutParams.MatchParent);
            Orientation = Android.Widget.Orientation.Vertical;
        }
        protected override void InitializeView()
        {
            Log.Info(TAG, $"Inside {nameof(InitializeView)}");

            keepQueryTextSwitch = FindViewById<IconizedSwitch>(Resource.Id.keepQueryTextSwitch);
            // Checked is set before the handler is subscribed, so seeding the initial value does
            // not fire the handler and write the same setting straight back.
            keepQueryTextSwitch.Checked = MainActivity.LauncherSettings.KeepQueryText;
            keepQueryTextSwitch.CheckedChange += KeepQueryTextSwitch_CheckedChange;

            showSuggestionsSwitch = FindViewById<IconizedSwitch>(Resource.Id.showSuggestions);
            // The switch shows the inverse of the stored flag: HideSuggestions true leaves the
            // switch off, and the handler inverts it again when saving.
            showSuggestionsSwitch.Checked = !MainActivity.LauncherSettings.HideSuggestions;
            showSuggestionsSwitch.CheckedChange += ShowSuggestionsSwitch_CheckedChange;

            showSearchHistorySwitch = FindViewById<IconizedSwitch>(Resource.Id.showSearchHistory);
            showSearchHistorySwitch.Checked = !MainActivity.LauncherSettings.HideSearchHistory;
            showSearchHistorySwitch.CheckedChange += ShowSearchHistorySwitch_CheckedChange;

            resizeSearchButton = FindViewById<IconizedButton>(Resource.Id.resizeSearchButton);
            resizeSearchButton.Click += ResizeSearchButton_Click;

            clearSearchHistoryButton = FindViewById<IconizedButton>(Resource.Id.clearSearchHistoryButton);
            clearSearchHistoryButton.Click += ClearSearchHistoryButton_Click;
        }

        private void ClearSearchHistoryButton_Click(object sender, EventArgs e)
        {
            // After clearing, a toast confirms the action to the user.
            MainActivity.LauncherAgnosticSettings.ClearSearchHistory(null);
            BaseUtilities.ShowToast(MainActivity, Resource.String.searchHistoryCleared);
        }

        /// <summary>
        /// Gets the view with id cortanaView from UpdateDynamicViewsVisibility, casts it to
        /// SearchViewLayout, and passes this click's sender and arguments to its
        /// OnResizeButtonClicked. The out value is discarded.
        /// </summary>
        private void ResizeSearchButton_Click(object sender, EventArgs e)
        {
            ((SearchViewLayout)BaseUtilities.UpdateDynamicViewsVisibility(MainActivity, Resource.Id.cortanaView, out _, true)).OnResizeButtonClicked(sender, e);
        }
        private void ShowSearchHistorySwitch_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            // Switch on means history is shown, so the stored hide value is the negation; turning
            // the switch off saves HideSearchHistory as true.
            MainActivity.LauncherSettings.UpdateHideSearchHistorySetting(!showSearchHistorySwitch.Checked);
        }
        private void ShowSuggestionsSwitch_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            MainActivity.LauncherSettings.UpdateHideSuggestionsSetting(!showSuggestionsSwitch.Checked);
        }
        private void KeepQueryTextSwitch_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            // Unlike the other two switches, this one maps directly to its setting without
            // inversion.
            MainActivity.LauncherSettings.UpdateKeepQueryTextSetting(keepQueryTextSwitch.Checked);
        }


        public override void OnViewClosed()
        {
            // Closing disposes the panel, so a closed instance is not reused.
            Dispose();
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Log.Debug(TAG, $"Disposing");

                // This step expects InitializeView to have run, because these fields are
                // dereferenced here without the null checks used for the Dispose calls below.
                keepQueryTextSwitch.CheckedChange -= KeepQueryTextSwitch_CheckedChange;
                showSuggestionsSwitch.CheckedChange -= ShowSuggestionsSwitch_CheckedChange;
                resizeSearchButton.Click -= ResizeSearchButton_Click;
                showSearchHistorySwitch.CheckedChange -= ShowSearchHistorySwitch_CheckedChange;
                clearSearchHistoryButton.Click -= ClearSearchHistoryButton_Click;

                keepQueryTextSwitch?.Dispose();
                showSuggestionsSwitch?.Dispose();
                resizeSearchButton?.Dispose();
                showSearchHistorySwitch?.Dispose();
                clearSearchHistoryButton?.Dispose();

                Log.Debug(TAG, $"Disposed");
            }

            // The base call runs whether or not disposing is true, so the base class always
            // releases its own state.
            base.Dispose(disposing);
        }
    }
}
