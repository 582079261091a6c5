/*
 * A dialog fragment that asks for a search keyword and a match-case choice. Both start from the
 * constructor's values and are passed to the confirmation callback when OK is pressed or the query
 * is submitted. OnCreateView inflates the layout, wires the listeners and colors the window from
 * the theme and launcher settings. OnDismiss unhooks and disposes the views before the base
 * dismiss runs. The parameterless and JNI constructors leave the callback null and the keyword and
 * match-case at their defaults, so a dialog built that way confirms to nobody.
 */
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using Com.TalmeRex.Launcher.WinX.Utility;
using Com.TalmeRex.Launcher.WinX.Views.Controls;
using System;

using AndroidX.Fragment.App;
using static Android.Widget.SearchView;
using Java.Lang;
using Android.Runtime;
using Android.Content;

namespace Com.TalmeRex.Launcher.WinX.Views.Popups
{
    public class SearchDialog : LauncherDialogBase, IOnQueryTextListener
    {
        private ScrollView searchDialogView;
        private IconizedButton cancelButton;
        private SearchView editTextSearch;
        private IconizedButton okButton;
        private IconizedSwitch matchCaseSearchSwitch;
        /// <summary>
        /// Readonly and set only by the three-argument constructor.
        /// </summary>
        private readonly string searchKeyword;
        private readonly bool matchCase;
        private Action<string, bool> confirmationCallback;

        public SearchDialog() : base()
        {
        }

        protected SearchDialog(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public SearchDialog(string oldSearchKeyword, bool matchCase, Action<string, bool> confirmationCallback)
        {
            this.confirmationCallback = confirmationCallback;
            this.searchKeyword = oldSearchKeyword;
            this.matchCase = matchCase;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            try
            {
                LayoutInflater layoutInflater = (LayoutInflater)MainActivity.GetSystemService(Context.LayoutInflaterService);
                searchDialogView = (ScrollView)layoutInflater.Inflate(Resource.Layout.dialog_search, container, false);

                TextView windowTitle = searchDialogView.FindViewById<TextView>(Resource.Id.dialogSearch_Title);
                TextView windowSubTitle = searchDialogView.FindViewById<TextView>(Resource.Id.dialogSearch_SubTitle);
                cancelButton = searchDialogView.FindViewById<IconizedButton>(Resource.Id.dialogSearch_CancelButton);
                editTextSearch = searchDialogView.FindViewById<SearchView>(Resource.Id.dialogSearch_EditSearch);
                okButton = searchDialogView.FindViewById<IconizedButton>(Resource.Id.dialogSearch_OkButton);
                matchCaseSearchSwitch = searchDialogView.FindViewById<IconizedSwitch>(Resource.Id.dialogSearch_MatchCaseSearch);
                // The switch starts from the match-case value given at construction.
                matchCaseSearchSwitch.Checked = matchCase;

                editTextSearch.SetOnQueryTextListener(this);
                // Passing false sets the initial text without triggering a submit.
                editTextSearch.SetQuery(searchKeyword, false);
                cancelButton.Click += CancelButton_Click;
                okButton.Click += OkButton_Click;

                var launcherSettings = MainActivity.LauncherSettings;
                var searchWindow = searchDialogView.FindViewById<RelativeLayout>(Resource.Id.dialogSearch_MainWindow);
                // Legacy Windows 10 mode draws square corners by using a radius of 0 for both
                // layers.
                var wideRadius = launcherSettings.IsLegacyWindows10Mode ? 0 : MainActivity.DeviceConstants.WideRadius;
                var narrowRadius = launcherSettings.IsLegacyWindows10Mode ? 0 : MainActivity.DeviceConstants.NarrowRadius;
                searchWindow.SetRoundedViewColorAndRadius(ThemeUtilities.WindowColor, wideRadius, ThemeUtilities.OutlineColor1);
                var searchWindowContent = searchDialogView.FindViewById<LinearLayout>(Resource.Id.dialogSearch_MainWindowContent);
                // The inner content loses its border only in plain dark mode; light mode and
                // super-dark mode keep the outline.
                Color? contentBorder = ((!launcherSettings.IsSuperDarkModeActive && launcherSettings.IsDarkMode)) ? null : (Color?)ThemeUtilities.OutlineColor1;
                searchWindowContent.SetRoundedViewColorAndRadius(ThemeUtilities.WindowContentColor, narrowRadius, contentBorder);

                return searchDialogView;
            }
            catch
            {
                // Any failure while building yields no view rather than an exception.
                return null;
            }
        }

        private void OkButton_Click(object sender, System.EventArgs e)
        {
            // The callback receives the current query and switch state; Dismiss then leads to
            // OnDismiss, which releases the views.
            confirmationCallback?.Invoke(editTextSearch.Query, matchCaseSearchSwitch.Checked);
            Dismiss();
        }

        private void CancelButton_Click(object sender, System.EventArgs e)
        {
            Dismiss();
        }

        private void EditTextSearch_QueryTextChange(object sender, QueryTextChangeEventArgs e)
        {
            okButton.Enabled = !string.IsNullOrEmpty(editTextSearch.Query);
        }

        bool IOnQueryTextListener.OnQueryTextChange(string newText)
        {
            // OK is enabled only while the query is non-empty; the view's Query is read rather
            // than newText.
            okButton.Enabled = !string.IsNullOrEmpty(editTextSearch.Query);
            // Returning true marks the change as handled by this listener.
            return true;
        }

        bool IOnQueryTextListener.OnQueryTextSubmit(string query)
        {
            // Submitting from the keyboard takes the same path as OK, with null sender and
            // arguments.
            this.OkButton_Click(null, null);
            return true;
        }

        /// <summary>
        /// Cleanup lives in OnDismiss, so views are released on every dismiss path; the base then
        /// removes the fragment.
        /// </summary>
        public override void OnDismiss(IDialogInterface dialog)
        {
            try
            {
                // The query listener is cleared first so the view cannot call back into this
                // dialog after its buttons are disposed.
                editTextSearch?.SetOnQueryTextListener(null);
            }
            catch { /* ignore */ }

            if (cancelButton != null)
            {
                cancelButton.Click -= CancelButton_Click;
                cancelButton.Dispose();
                cancelButton = null;
            }

            if (okButton != null)
            {
                okButton.Click -= OkButton_Click;
                okButton.Dispose();
                okButton = null;
            }

            matchCaseSearchSwitch?.Dispose();
            editTextSearch?.Dispose();
            // Dropping the callback stops a dismissed dialog from keeping its caller reachable.
            confirmationCallback = null;
            searchDialogView?.Dispose();
            searchDialogView = null;

            base.OnDismiss(dialog);
        }

    }
}
