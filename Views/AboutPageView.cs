/*
 * Shows the launcher's about page inside a dynamic view. Initialize looks up the page's controls,
 * fills in the version and device text, and attaches an async click handler to each button. Every
 * handler first plays a press effect on the tapped view, then opens a browser link, the system
 * share sheet or a help window. WinXSettingsChanged restyles padding, taskbar margins and rounded
 * panels from the current launcher settings and theme. Dispose removes the handlers attached
 * during initialization before it disposes the controls.
 */
using System;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;
using Android.Provider;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Com.TalmeRex.Launcher.WinX.Utility;
using Com.TalmeRex.Launcher.WinX.Views.Controls;

namespace Com.TalmeRex.Launcher.WinX.Views
{
    public class AboutPageView : DynamicViewLayoutBase
    {
        private static readonly string TAG = Constants.LogTag + "_" + nameof(AboutPageView);
        /// <summary>
        /// The controls found in Initialize are kept in fields so Dispose can remove the same
        /// handler delegates and then dispose the controls.
        /// </summary>
        private KeyboardSettingControl reviewButton;
        private KeyboardSettingControl shareLauncherButton;
        private KeyboardSettingControl helpButton;
        private KeyboardSettingControl redditButton;
        /// <summary>
        /// No click handler is attached to this control; its Description only displays the SDK
        /// level and the stored device identifier.
        /// </summary>
        private KeyboardSettingControl deviceIdentifierTextView;
        private KeyboardSettingControl facebookButton;

        public AboutPageView(Context context) : base(context) { }
        public AboutPageView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public AboutPageView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected AboutPageView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        /// <summary>
        /// NoRecurring matches RecurringPopulationWorkAsync, which never reports any work.
        /// </summary>
        protected override int RecurringIntervalInMilliSeconds => (int)TimeIntervalInMilliseconds.NoRecurring;

        protected override void Initialize()
        {
            Log.Info(TAG, "Inside Initialize");
            base.Initialize();

            // Initialization is split into separate try blocks, and each block reports its
            // exception under its own tag, such as AboutPage.Initialize-1, so a failure in one
            // section does not stop the later sections from running.
            try
            {
                this.reviewButton = this.FindViewById<KeyboardSettingControl>(Resource.Id.controlId_AboutSettings_Review);
                // The review entry is drawn in the hyperlink color because tapping it opens a page
                // in the browser.
                this.reviewButton.TextColor = this.MainActivityBase.DeviceConstants.HyperLinkColor;

                this.reviewButton.ConfigureAsyncButtonHandlers(this.OnReviewButtonClick);
            }
            catch (Exception ex)
            {
                BaseUtilities.SendEmailForBenignException(this.MainActivityBase, ex, "AboutPage.Initialize-1");
            }

            try
            {
                string launcherCodeVersion = BaseUtilities.GetLauncherCodeVersion(this.MainActivityBase);
                string deviceSize = this.MainActivityBase.DeviceConstants.DeviceSize;
                string deviceLanguageTag = this.MainActivityBase.CurrentCulture.Name;
                // The inner string joins version, device size and culture name, for example "1.2",
                // "Large" and "en-US" give "1.2:Large (en-US)", which then fills the
                // all_about_version format resource.
                string aboutLauncherText = string.Format(this.MainActivityBase.GetString(Resource.String.all_about_version), string.Format("{0}:{1} ({2})", launcherCodeVersion, deviceSize, deviceLanguageTag));
                this.FindViewById<TextView>(Resource.Id.label_about_version).Text = aboutLauncherText;
            }
            catch (Exception ex)
            {
                BaseUtilities.SendEmailForBenignException(this.MainActivityBase, ex, "AboutPage.Initialize-2");
            }

            try
            {
                string deviceIdentifer = this.MainActivityBase.LocalStorageService.GetDeviceIdentifer();
                this.deviceIdentifierTextView = this.FindViewById<KeyboardSettingControl>(Resource.Id.text_about_device_info);
                // The SDK level is cast to its integer value before the device identifier is
                // appended, for example level 30 and identifier "abc" produce "30-abc".
                this.deviceIdentifierTextView.Description = string.Format(
                    this.MainActivityBase.GetString(Resource.String.all_about_device_identifier),
                    string.Format("{0}-{1}", (int)Android.OS.Build.VERSION.SdkInt, deviceIdentifer));
            }
            catch (Exception ex)
            {
                BaseUtilities.SendEmailForBenignException(this.MainActivityBase, ex, "AboutPage.Initialize-3");
            }

            try
            {
                this.shareLauncherButton = this.FindViewById<KeyboardSettingControl>(Resource.Id.controlId_AboutSettings_ShareLauncher);
                this.shareLauncherButton.ConfigureAsyncButtonHandlers(this.OnShareButtonClick);

                this.helpButton = this.FindViewById<KeyboardSettingControl>(Resource.Id.controlId_AboutSettings_Help);
                // OnHelpButtonClickAsync is static, so it is passed without this.
                this.helpButton.ConfigureAsyncButtonHandlers(OnHelpButtonClickAsync);
            }
            catch (Exception ex)
            {
                BaseUtilities.SendEmailForBenignException(this.MainActivityBase, ex, "AboutPage.Initialize-4");
            }

            // InitializeExternalLinks runs outside any try block, so an exception thrown there
            // leaves Initialize instead of being reported.
            this.InitializeExternalLinks();
        }

        private void InitializeExternalLinks()
        {
            this.redditButton = this.FindViewById<KeyboardSettingControl>(Resource.Id.controlId_AboutSettings_Reddit);
            this.facebookButton = this.FindViewById<KeyboardSettingControl>(Resource.Id.controlId_AboutSettings_Facebook);

            this.redditButton.TextColor = this.MainActivityBase.DeviceConstants.HyperLinkColor;
            this.facebookButton.TextColor = this.MainActivityBase.DeviceConstants.HyperLinkColor;

            this.redditButton.ConfigureAsyncButtonHandlers(this.OnRedditButtonClick);
            this.facebookButton.ConfigureAsyncButtonHandlers(this.OnFacebookButtonClick);
        }

        /// <summary>
        /// Each link handler waits for the press effect to finish before it opens the browser, so
        /// the feedback plays before the app switches away.
        /// </summary>
        private async void OnRedditButtonClick(object sender, EventArgs e)
        {
            await BaseUtilities.ShowPressEffectAsync(sender as View);

            await BaseUtilities.OpenBrowserAsync(this.MainActivityBase, @"https://forum.example/r/launcher/", false);
        }

        private async void OnFacebookButtonClick(object sender, EventArgs e)
        {
            await BaseUtilities.ShowPressEffectAsync(sender as View);

            await BaseUtilities.OpenBrowserAsync(this.MainActivityBase, @"https://social.example/groups/launcher", false);
        }

        /// <summary>
        /// The method is static and reads the activity from MainActivityBase.MainActivityInstance,
        /// so it works without a page instance and also accepts a null sender, in which case the
        /// press effect is skipped.
        /// </summary>
        public static async void OnHelpButtonClickAsync(object sender, EventArgs e)
        {
            // Any exception from the press effect, the visibility update or the window creation is
            // discarded by the empty catch.
            try
            {
                if (sender != null)
                {
                    await BaseUtilities.ShowPressEffectAsync(sender as View);
                }

                MainActivityBase activity = MainActivityBase.MainActivityInstance;
                BaseUtilities.UpdateDynamicViewsVisibility(activity, null, out _, false);
                // HelpPageWindow is passed both as the window type and as its key, with a default
                // DesktopAffiliation.
                await activity.WindowsManagerBase.CreateNewWindowAsync(Services.WindowsManagerBase.HelpPageWindow, Services.WindowsManagerBase.HelpPageWindow, default(DesktopAffiliation), null);
            }
            catch
            {
            }
        }

        private async void OnShareButtonClick(object sender, EventArgs e)
        {
            await BaseUtilities.ShowPressEffectAsync(sender as View);

            // The shared text is the localized share string, followed by a newline and then the
            // store link.
            string textToShare = this.MainActivityBase.GetString(Resource.String.str_sideload_share_text) + Environment.NewLine + "https://play.google.com/store/apps/details?id=com.TalmeRex.Launcher.WinX";

            string title = this.MainActivityBase.GetString(Resource.String.str_share_title);

            var request = new Xamarin.Essentials.ShareTextRequest
            {
                Text = textToShare,
                Title = title
            };

            // Xamarin.Essentials opens the platform share sheet with this text and title.
            await Xamarin.Essentials.Share.RequestAsync(request);
        }

        private async void OnReviewButtonClick(object sender, EventArgs e)
        {
            await BaseUtilities.ShowPressEffectAsync(sender as View);

            await BaseUtilities.OpenBrowserAsync(this.MainActivityBase, @"https://play.google.com/store/apps/details?id=com.TalmeRex.Launcher.WinX", false);
        }

        protected override async Task OneTimePopulationWorkAsync()
        {
            Log.Info(TAG, $"Inside {nameof(this.OneTimePopulationWorkAsync)}");

            // The zero delay completes at once, so the one-time work does nothing beyond logging.
            await Task.Delay(0);
        }

        protected override async Task<bool> RecurringPopulationWorkAsync()
        {
            await Task.Delay(0);

            bool didPopulationWorkHappen = false;
            // Returning false tells the base class that no population work took place.
            return didPopulationWorkHappen;
        }

        protected override void WinXSettingsChanged(object sender = null, EventArgs e = null)
        {
            bool isLegacyWindows10Mode = this.MainActivityBase.LauncherSettings.IsLegacyWindows10Mode;
            // Legacy Windows 10 mode removes the padding; otherwise SideMargin is applied equally
            // on all four sides.
            int padding = isLegacyWindows10Mode ? 0 : this.MainActivityBase.DeviceConstants.SideMargin;
            this.SetPaddingRelative(padding, padding, padding, padding);

            // The cast throws InvalidCastException unless the view's layout parameters are
            // RelativeLayout parameters.
            RelativeLayout.LayoutParams layoutParameters = (RelativeLayout.LayoutParams)this.LayoutParameters;
            // The taskbar's thickness is reserved on whichever edge holds the taskbar. The
            // opposite margin is cleared.
            if (this.MainActivityBase.LauncherSettings.CurrentTaskbarPosition == TaskbarPosition.Bottom) // Taskbar at bottom
            {
                layoutParameters.BottomMargin = this.MainActivityBase.LauncherSettings.TaskbarThickness;
                layoutParameters.TopMargin = 0;
            }
            else // Taskbar at top
            {
                layoutParameters.TopMargin = this.MainActivityBase.LauncherSettings.TaskbarThickness;
                layoutParameters.BottomMargin = 0;
            }

            // Theme Parameters
            int radius = isLegacyWindows10Mode ? 0 : this.MainActivityBase.DeviceConstants.WideRadius;
            // The color is shared by both panels; the radius set above is 0 in legacy mode and
            // WideRadius otherwise, and it is applied together with the theme outline color.
            Color dynamicViewColor = ThemeUtilities.ThemeColorWithTransparency;

            ViewGroup bottomSection = this.FindViewById<LinearLayout>(Resource.Id.dynamicView_bottomSection);
            bottomSection.SetRoundedViewColorAndRadius(dynamicViewColor, radius, ThemeUtilities.DynamicViewOutlineColor);

            ViewGroup mainSettingsViewGroup = this.FindViewById<LinearLayout>(Resource.Id.dynamicView_barTop);
            mainSettingsViewGroup.SetRoundedViewColorAndRadius(dynamicViewColor, radius, ThemeUtilities.DynamicViewOutlineColor);
        }

        #region IDisposable Support
        protected override void Dispose(bool disposing)
        {
            // The IsDisposed check makes repeated Dispose calls return early, so handlers are not
            // removed twice.
            if (this.IsDisposed)
            {
                return;
            }

            if (disposing)
            {
                Log.Debug(TAG, "Disposing");

                // DISPOSE OF MANAGED RESOURCES
                this.reviewButton.RemoveButtonHandlers(this.OnReviewButtonClick);
                // All five button handlers are removed before any control is disposed, so no click
                // can reach a disposed page.
                this.shareLauncherButton.RemoveButtonHandlers(this.OnShareButtonClick);
                this.helpButton.RemoveButtonHandlers(OnHelpButtonClickAsync);
                this.redditButton.RemoveButtonHandlers(this.OnRedditButtonClick);
                this.facebookButton.RemoveButtonHandlers(this.OnFacebookButtonClick);

                this.reviewButton?.Dispose();
                this.shareLauncherButton?.Dispose();
                this.helpButton?.Dispose();
                this.redditButton?.Dispose();
                this.facebookButton?.Dispose();
                this.deviceIdentifierTextView?.Dispose();
                // The Donate and ContributeAsTranslator controls are not kept in fields, so they
                // are looked up again here and disposed only when found.
                this.FindViewById<KeyboardSettingControl>(Resource.Id.controlId_AboutSettings_Donate)?.Dispose();
                this.FindViewById<KeyboardSettingControl>(Resource.Id.controlId_AboutSettings_ContributeAsTranslator)?.Dispose();

                Log.Debug(TAG, "Disposed");
            }

            // The base Dispose runs on both the disposing and the finalizer path.
            base.Dispose(disposing);
        }
        #endregion
    }
}
