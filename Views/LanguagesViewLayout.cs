/*
 * Shows the launcher's language page as a dynamic view. Initialize sets up a button that opens the
 * system locale settings and lists every supported language from a resource array as plain text
 * rows. The page does no population work, and Dispose detaches the button handler and disposes the
 * button.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.Provider;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Com.TalmeRex.Launcher.WinX.Utility;
using Com.TalmeRex.Launcher.WinX.Views.Controls;

namespace Com.TalmeRex.Launcher.WinX.Views
{
    public class LanguagesViewLayout : DynamicViewLayoutBase
    {
        private static readonly string TAG = Constants.LogTag + "_" + nameof(LanguagesViewLayout);

        public LanguagesViewLayout(Context context) : base(context) { }
        public LanguagesViewLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public LanguagesViewLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected LanguagesViewLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        /// <summary>
        /// The button is kept in a field so Dispose can remove the same handler delegate.
        /// </summary>
        private CompoundButtonControl changeLanguageSettings;

        protected override void Initialize()
        {
            Log.Info(TAG, "Inside Initialize");
            base.Initialize();

            this.changeLanguageSettings = this.FindViewById<CompoundButtonControl>(Resource.Id.controlId_Languages);
            if (!this.MainActivityBase.PermissionsManager.DoesLanguageSettingsIntentExistOnDevice())
            {
                // The button is hidden when the device has no language settings screen, but its
                // handler is still attached below.
                this.changeLanguageSettings.Visibility = ViewStates.Gone;
            }

            this.changeLanguageSettings.ConfigureAsyncButtonHandlers(this.OnButtonClick);

            LinearLayout linearLayout = this.FindViewById<LinearLayout>(Resource.Id.linearLayout_Languages);
            // OrderBy uses the default string comparer, which is culture-sensitive, so the list is
            // shown alphabetically in the current culture.
            var supportedLanguages = this.MainActivityBase.Resources.GetTextArray(Resource.Array.array_supportedLanguages).OrderBy(t => t);
            int textViewPadding = (int)this.Context.Resources.GetDimension(Resource.Dimension.settings_page_menu_padding_bottom);
            foreach (string language in supportedLanguages)
            {
                TextView textView = new TextView(this.MainActivityBase)
                {
                    Text = language,
                    TextAlignment = TextAlignment.ViewStart,
                    TextSize = this.MainActivityBase.DeviceConstants.TextSize
                };
                // Each row has no bottom padding, so the space between rows comes from the top
                // padding of the row below.
                textView.SetPaddingRelative(textViewPadding, textViewPadding, textViewPadding, 0);
                linearLayout.AddView(textView);
            }
        }

        private async void OnButtonClick(object sender, EventArgs e)
        {
            await BaseUtilities.ShowPressEffectAsync(sender as View);
            // Opens the system locale settings with request code 0 and passes
            // all_settings_lang_error as the error message resource.
            this.MainActivityBase.TryStartActivityForResult(new Intent(Settings.ActionLocaleSettings), 0, Resource.String.all_settings_lang_error, "Displaying languages setting", true);
        }

        protected override int RecurringIntervalInMilliSeconds => (int)TimeIntervalInMilliseconds.NoRecurring;

        protected override async Task OneTimePopulationWorkAsync()
        {
            Log.Info(TAG, $"Inside {nameof(this.OneTimePopulationWorkAsync)}");

            await Task.Delay(0);
        }

        /// <summary>
        /// The zero delay completes at once; returning false reports that no work was done.
        /// </summary>
        protected override async Task<bool> RecurringPopulationWorkAsync()
        {
            await Task.Delay(0);

            bool didPopulationWorkHappen = false;
            return didPopulationWorkHappen;
        }

        #region IDisposable Support
        protected override void Dispose(bool disposing)
        {
            // Repeated Dispose calls return here without removing the handler again.
            if (this.IsDisposed)
            {
                return;
            }

            if (disposing)
            {
                Log.Debug(TAG, "Disposing");

                // DISPOSE OF MANAGED RESOURCES
                this.changeLanguageSettings.RemoveButtonHandlers(this.OnButtonClick);

                // The handler is removed before the button is disposed.
                this.changeLanguageSettings?.Dispose();

                Log.Debug(TAG, "Disposed");
            }

            base.Dispose(disposing);
        }
        #endregion
    }
}
