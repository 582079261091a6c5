/*
 * Provides the panel inside an icon change dialog where the user picks a new icon for one app,
 * either from an image or from an installed icon pack. After construction, Initialize must be
 * called: it reads the app's saved custom pack name and bitmap, wires the views, builds one radio
 * button per installed pack and starts a preview fetch. Each pack click updates
 * PickedIconPackPackageName and starts a new BackgroundWorker, whose result is shown as a
 * PreviewAppControl or as a "no icon" text. Buttons stay disabled while a fetch runs, and OK is
 * enabled only when IsNewIconPackPicked holds. OnDismiss disposes the control, and isDisposed
 * makes a fetch that finishes late do nothing.
 */
using Android.Content;
using Android.Widget;
using Com.TalmeRex.Launcher.WinX.Utility;
using Com.TalmeRex.Launcher.WinX.Data.App;
using System.Collections.Generic;
using Android.Graphics.Drawables;
using Android.Content.PM;
using Android.Util;
using Android.Views;
using Android.Content.Res;
using System.ComponentModel;
using Android.Graphics;
using Android.Runtime;
using System;

using Com.TalmeRex.Launcher.WinX.Services;

namespace Com.TalmeRex.Launcher.WinX.Views.Controls
{
    public class IconChangeControl : LinearLayout
    {
        /// <summary>
        /// Set only in Initialize, and read by almost every other method, so those methods must not
        /// run before Initialize.
        /// </summary>
        protected MainActivityBase mainActivity;

        IAppUniqueInfo appUniqueInfo;
        LauncherActivityInfo launcherActivityInfo;
        IconChangeDialog iconChangeDialog;
        /// <summary>
        /// Starts as the saved pack, or the pack in use when none is saved, then follows the last
        /// clicked pack button; each fetch receives this value as its argument.
        /// </summary>
        public string PickedIconPackPackageName { get; private set; }
        /// <summary>
        /// Both values come from the app's saved custom metadata and are null when the app has
        /// none.
        /// </summary>
        string initialIconPackPackageName;
        Bitmap initialIconPackBitmap;

        /// <summary>
        /// Set from background results; it is cleared, and recycled unless it is the saved icon,
        /// when the user picks a pack that is neither in use nor the saved one.
        /// </summary>
        public Bitmap IconBitmapForAppUsingNewIconPack { get; private set; }

        /// <summary>
        /// True when the icon-pack option is checked and the picked pack is neither the pack in
        /// use nor the saved one.
        /// </summary>
        public bool IsNewIconPackPicked => iconPackIconChangeRadioButton.Checked && PickedIconPackPackageName != mainActivity.IconPackService.IconPackPackageNameInUse && PickedIconPackPackageName != initialIconPackPackageName;

        RadioGroup iconPacksRadioGroup;
        TextView warningTextView;
        LinearLayout previewIconContainer;

        RadioGroup iconChangeOptionsRadioGroup;
        LinearLayout iconPackIconChangeConfigContainer;

        ProgressBar iconPackListLoadingProgress;
        IconizedSwitch showAppIconPreviewSwitch;

        /// <summary>
        /// Filled by LoadInstalledIconPacks on each refresh; the radio buttons are built in this
        /// list's order.
        /// </summary>
        IList<IconPackApp> iconPackApps;
        /// <summary>
        /// Holds the button whose Tag matched PickedIconPackPackageName when the list was built; it
        /// is checked once building is done.
        /// </summary>
        RadioButton selectedRadioButton;

        RadioButton manualIconChangeRadioButton;
        RadioButton iconPackIconChangeRadioButton;

        IconizedButton selectAppIconFromImage;
        IconizedButton iconPackSettingsButton;
        IconizedButton appsCustomizationSettingsButton;

        public IconChangeControl(Context context) : base(context) { DrawViews(); }
        public IconChangeControl(Context context, IAttributeSet attrs) : base(context, attrs) { DrawViews(); }
        public IconChangeControl(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { DrawViews(); }
        protected IconChangeControl(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        PreviewAppControl previewAppView;

        private void DrawViews()
        {
            // Inflating goes through the static MainActivityInstance because the mainActivity
            // field is still unset when the constructors run.
            var layoutInflaterService = (LayoutInflater)MainActivity.MainActivityInstance.GetSystemService(Context.LayoutInflaterService);
            layoutInflaterService.Inflate(Resource.Layout.icon_change_control, this);
        }

        public void Initialize(MainActivityBase mainActivity, IAppUniqueInfo appUniqueInfo, LauncherActivityInfo launcherActivityInfo, IconChangeDialog iconChangeDialog)
        {
            this.mainActivity = mainActivity;
            this.appUniqueInfo = appUniqueInfo;
            this.launcherActivityInfo = launcherActivityInfo;
            this.iconChangeDialog = iconChangeDialog;

            // When the app has no metadata, the null-conditional reads leave both initial values
            // null, so the pack in use becomes the starting pick.
            var appMetadata = this.mainActivity.AppService.GetAppsCustomMetadata().GetAppCustomMetadata(this.appUniqueInfo);
            this.initialIconPackPackageName = appMetadata?.IconPackPackageName;
            this.initialIconPackBitmap = appMetadata?.IconBitmap;

            iconPacksRadioGroup = FindViewById<RadioGroup>(Resource.Id.iconPacksRadioGroup);
            warningTextView = FindViewById<TextView>(Resource.Id.warningTextView);
            previewIconContainer = FindViewById<LinearLayout>(Resource.Id.previewIconContainer);

            // Legacy Windows 10 mode uses a radius of 0, which gives the preview box square
            // corners.
            int radius = this.mainActivity.LauncherSettings.IsLegacyWindows10Mode ? 0 : this.mainActivity.DeviceConstants.NarrowRadius;
            BaseUtilities.SetRoundedViewColorAndRadius(previewIconContainer, ThemeUtilities.WindowColorGradient2, radius, ThemeUtilities.OutlineColor1);

            iconChangeOptionsRadioGroup = FindViewById<RadioGroup>(Resource.Id.iconChangeOptionsRadioGroup);
            selectAppIconFromImage = FindViewById<IconizedButton>(Resource.Id.selectAppIconFromImage);
            iconPackSettingsButton = FindViewById<IconizedButton>(Resource.Id.iconPackSettingsButton);
            iconPackSettingsButton.Click += IconPackSettingsButton_Click;

            
            // When the icon pack service is not operational, the option group is hidden, the pack
            // settings button is shown and OK is disabled, so the dialog offers nothing to
            // confirm.
            if (this.mainActivity.IconPackService.IsOperational)
            {
                warningTextView.Text = this.mainActivity.GetString(Resource.String.icon_change_warning);
                iconPackSettingsButton.Visibility = ViewStates.Gone;
                iconChangeOptionsRadioGroup.Visibility = ViewStates.Visible;
            }
            else
            {
                warningTextView.Text = this.mainActivity.GetString(Resource.String.icon_change_warning_manual_select);
                iconPackSettingsButton.Visibility = ViewStates.Visible;
                iconChangeOptionsRadioGroup.Visibility = ViewStates.Gone;
                this.iconChangeDialog.DisableOKButton();
            }


            // Runs before any fetch, because ChangeActiveStateOfButtons uses the two option radio
            // buttons that this call looks up.
            InitializeTopRadioButtons();

            iconPackListLoadingProgress = FindViewById<ProgressBar>(Resource.Id.iconPackListLoadingProgress);
            showAppIconPreviewSwitch = FindViewById<IconizedSwitch>(Resource.Id.showAppIconPreviewSwitch);
            // Checked is set before the handler is attached, so loading the setting starts no
            // preview fetch before the pack list exists.
            showAppIconPreviewSwitch.Checked = this.mainActivity.LauncherSettings.ShowAppIconPreview;
            showAppIconPreviewSwitch.CheckedChange += ShowAppIconPreviewSwitch_CheckedChange;

            appsCustomizationSettingsButton = FindViewById<IconizedButton>(Resource.Id.appsCustomizationSettingsButton);
            appsCustomizationSettingsButton.Click += AppsCustomizationSettingsButton_Click;

            // The pack list is built before the first fetch, so PickedIconPackPackageName is
            // already set and there are pack buttons to disable while loading.
            RefreshIconPacksRadioButtonsView();
            RegisterOrUnRegisterEvents(true);
            FetchBitmapDetailsInBackground();
        }

        private void ShowAppIconPreviewSwitch_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            // The setting is saved first because FetchBitmapDetailsInBackground reads it and does
            // nothing while it is off.
            mainActivity.LauncherSettings.UpdateShowAppIconPreviewSetting(showAppIconPreviewSwitch.Checked);
            if (!showAppIconPreviewSwitch.Checked)
            {
                previewIconContainer.Visibility = ViewStates.Gone; return;
            }
            FetchBitmapDetailsInBackground();
        }

        private void AppsCustomizationSettingsButton_Click(object sender, System.EventArgs e)
        {
            // The dialog is dismissed before the personalize window opens; the two settings
            // buttons differ only in the final argument they pass.
            iconChangeDialog.Dismiss();
            mainActivity.WindowsManagerBase.CreateNewWindowAsync(WindowsManagerBase.PersonalizeWindow, WindowsManagerBase.PersonalizeWindow, DesktopAffiliation.Right, 8);
        }

        private void IconPackSettingsButton_Click(object sender, System.EventArgs e)
        {
            iconChangeDialog.Dismiss();
            mainActivity.WindowsManagerBase.CreateNewWindowAsync(WindowsManagerBase.PersonalizeWindow, WindowsManagerBase.PersonalizeWindow, DesktopAffiliation.Right, 17);
        }

        void InitializeTopRadioButtons()
        {
            manualIconChangeRadioButton = FindViewById<RadioButton>(Resource.Id.manualIconChangeRadioButton);
            iconPackIconChangeRadioButton = FindViewById<RadioButton>(Resource.Id.iconPackIconChangeRadioButton);


            manualIconChangeRadioButton.SetTextColor(ThemeUtilities.MyTextColor); 
            iconPackIconChangeRadioButton.SetTextColor(ThemeUtilities.MyTextColor);


            iconPackIconChangeConfigContainer = FindViewById<LinearLayout>(Resource.Id.iconPackIconChangeConfigContainer);


            // The icon-pack option is checked by default, and the handler is called once by hand
            // with null arguments to apply its visibility before any click handler is attached.
            iconPackIconChangeRadioButton.Checked = true;
            OnIconChangeRadioButtonClick(null, null);

            iconPackIconChangeRadioButton.Click += OnIconChangeRadioButtonClick;
            manualIconChangeRadioButton.Click += OnIconChangeRadioButtonClick;

            selectAppIconFromImage = FindViewById<IconizedButton>(Resource.Id.selectAppIconFromImage);
            selectAppIconFromImage.Click += SelectAppIconFromImage_Click;

        }


        private void SelectAppIconFromImage_Click(object sender, System.EventArgs e)
        {
            // Records on the icon pack service which app the image is for, then starts image
            // selection with the PICK_IMAGE_FOR_ICON request code.
            mainActivity.IconPackService.CurrentAppUniqueInfoForIconChange = appUniqueInfo;
            mainActivity.WinXWallpaperService.SelectImage(ActivityRequestCodes.PICK_IMAGE_FOR_ICON);
        }

        /// <summary>
        /// The two checks are independent; if neither option is checked, both containers keep their
        /// current visibility.
        /// </summary>
        void OnIconChangeRadioButtonClick(object sender, System.EventArgs e)
        {
            if (iconPackIconChangeRadioButton.Checked)
            {
                iconPackIconChangeConfigContainer.Visibility = ViewStates.Visible;
                selectAppIconFromImage.Visibility = ViewStates.Gone;
            }

            if (manualIconChangeRadioButton.Checked)
            {
                selectAppIconFromImage.Visibility = ViewStates.Visible;
                iconPackIconChangeConfigContainer.Visibility = ViewStates.Gone;
            }
        }

        /// <summary>
        /// Rebuilds the pack buttons from scratch. For example, with no saved pack and pack "a" in
        /// use, "a" is picked and checked. The button of the pack in use gets a highlight
        /// background even when another pack is picked, and if no installed pack matches the pick,
        /// no button from this pass is checked.
        /// </summary>
        void RefreshIconPacksRadioButtonsView()
        {
            iconPackApps = mainActivity.IconPackService.LoadInstalledIconPacks();
            iconPacksRadioGroup.RemoveAllViews();
            PickedIconPackPackageName = initialIconPackPackageName;

            if (string.IsNullOrEmpty(PickedIconPackPackageName))
            {
                PickedIconPackPackageName = mainActivity.IconPackService.IconPackPackageNameInUse;
            }


            RadioButton packInUseRadioButton = null;
            foreach (IconPackApp iconPackApp in iconPackApps)
            {
                var radioButton = CreateRadioButtonAndAddToRadioGroup(iconPackApp);

                if (iconPackApp.PackageName == PickedIconPackPackageName)
                {
                    selectedRadioButton = radioButton;
                }

                if (iconPackApp.PackageName == mainActivity.IconPackService.IconPackPackageNameInUse)
                {
                    packInUseRadioButton = radioButton;
                }
            }

            if (selectedRadioButton != null)
            {
                selectedRadioButton.Checked = true;
            }

            if (packInUseRadioButton != null)
            {
                packInUseRadioButton.SetBackgroundColor(ThemeUtilities.WindowColorGradient2);
            }
        }

        RadioButton CreateRadioButtonAndAddToRadioGroup(IconPackApp iconPackApp)
        {
            // Tag holds the package name; the click handler reads it back to know which pack was
            // chosen.
            var radioButton = new RadioButton(mainActivity) { Text = iconPackApp.Label, LayoutParameters = new LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent), Tag = iconPackApp.PackageName, TextAlignment = TextAlignment.ViewStart };
            radioButton.SetTextColor(ThemeUtilities.MyTextColor);

            Drawable icon = iconPackApp.Icon;

            if (icon != null)
            {
                var iconSize = mainActivity.DeviceConstants.AppSize;

                // The pack icon is bounded to an AppSize square so that every row shows an icon of
                // the same size.
                icon.SetBounds(0, 0, iconSize, iconSize);
                radioButton.SetCompoundDrawablesRelative(icon, null, null, null); // left and start icon
                radioButton.CompoundDrawablePadding = mainActivity.DeviceConstants.TinyMargin;
            }
            
            
            var padding = mainActivity.DeviceConstants.TinyMargin;
            radioButton.SetPaddingRelative(0, padding, 0, padding); // start, top, end, bottom
            
            radioButton.Click += IconPackRadioButton_Click;
            iconPacksRadioGroup.AddView(radioButton);

            return radioButton;
        }

        /// <summary>
        /// Example: with pack "a" in use and pack "b" saved, clicking "c" drops the earlier preview
        /// and enables OK, while clicking "a" or "b" disables OK. The fetch that follows disables
        /// the buttons and afterwards works out the OK state again from IsNewIconPackPicked. While
        /// previews are off, no fetch runs, so the state set here remains.
        /// </summary>
        void IconPackRadioButton_Click(object sender, EventArgs e)
        {
            RadioButton radioButton = (RadioButton)sender;
            PickedIconPackPackageName = (string)radioButton.Tag;

            if (PickedIconPackPackageName != mainActivity.IconPackService.IconPackPackageNameInUse && PickedIconPackPackageName != initialIconPackPackageName)
            {
                // Recycling frees the native memory of the earlier preview bitmap, unless it is the
                // saved icon, which the app's metadata still holds; any view still showing it must
                // not draw afterwards.
                if (IconBitmapForAppUsingNewIconPack != initialIconPackBitmap) IconBitmapForAppUsingNewIconPack?.Recycle();
                IconBitmapForAppUsingNewIconPack = null;
                iconChangeDialog.EnableOKButton();
            }
            else
            {
                iconChangeDialog.DisableOKButton();
            }

            FetchBitmapDetailsInBackground();

        }

        /// <summary>
        /// A new BackgroundWorker is made on each call, so overlapping fetches may finish in either
        /// order. The package name is passed as the argument, so the work uses the pick made at the
        /// time of the call.
        /// </summary>
        public void FetchBitmapDetailsInBackground()
        {
            if (mainActivity.LauncherSettings.ShowAppIconPreview)
            {
                iconPackListLoadingProgress.Visibility = ViewStates.Visible;
                previewIconContainer.Visibility = ViewStates.Gone;
                previewIconContainer.RemoveAllViews(); // clear all views inside the icon change preview container
                var backgroundWorker = new BackgroundWorker(); backgroundWorker.DoWork += BackgroundWorker_DoWork; backgroundWorker.RunWorkerCompleted += BackgroundWorker_RunWorkerCompleted;

                ChangeActiveStateOfButtons(false);
                backgroundWorker.RunWorkerAsync(PickedIconPackPackageName);
            }
        }

        /// <summary>
        /// When the saved pack is requested and a saved bitmap exists, that bitmap is returned
        /// without asking the pack. In every other case the pack is asked, and the result may be
        /// null.
        /// </summary>
        void BackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            var packageName = (string)e.Argument;
            if (packageName == initialIconPackPackageName && initialIconPackBitmap != null)
            {
                e.Result = initialIconPackBitmap;

            }
            else
            {
                e.Result = mainActivity.IconPackService.FetchBitmapFromIconPack(packageName, appUniqueInfo, launcherActivityInfo);
            }
        }

        void BackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                if (isDisposed) { return; } // the control was disposed while it was running in the background

                // Reading e.Result throws when e.Error is set, so after an error the toast is
                // followed by the catch, and finally still shows the container and enables the
                // buttons again.
                iconPackListLoadingProgress.Visibility = ViewStates.Gone; 
                
                if (e.Cancelled || e.Error != null)
                {
                    BaseUtilities.ShowToast(mainActivity, Resource.String.process_failed);
                }


                if (e.Result != null)
                {
                    SetIconBitmapAndSetPreviewFromNewBitmap((Bitmap)e.Result);
                }
                else
                {
                    // A null result, meaning the pack has no icon for this app, shows a centered
                    // text with control-margin padding in place of a preview.
                    TextView textView = new TextView(mainActivity) { Text = mainActivity.GetString(Resource.String.winX_no_icon) }; var controlMargin = mainActivity.DeviceConstants.ControlMargin; 
                    textView.SetPaddingRelative(controlMargin, controlMargin, controlMargin, controlMargin);
                    textView.Gravity = GravityFlags.Center;
                    previewIconContainer.AddView(textView);
                }
            }
            catch { } // maybe this page does not exist anymore?
            finally
            {
                // Buttons are enabled again on every outcome, OK only when a new pack is picked.
                if (!isDisposed)
                {
                    previewIconContainer.Visibility = ViewStates.Visible; ChangeActiveStateOfButtons(true); // action completed
                }
            }
        }

        /// <summary>
        /// Replaces the preview with a new PreviewAppControl built from a temporary App with EXE
        /// type and the launcher label, with its checkbox hidden. The previous preview control is
        /// disposed first.
        /// </summary>
        void SetIconBitmapAndSetPreviewFromNewBitmap(Bitmap bitmap)
        {
            previewIconContainer.RemoveAllViews(); IconBitmapForAppUsingNewIconPack = bitmap;
            previewAppView?.Dispose(); previewAppView = new PreviewAppControl(mainActivity);
            App app = new Data.App.App() { PackageName = appUniqueInfo.PackageName, Name = appUniqueInfo.Name, AppType = AppType.EXE, Label = launcherActivityInfo.Label };
            previewAppView.Initialize(app, IconBitmapForAppUsingNewIconPack, false); previewIconContainer.AddView(previewAppView);
        }

        void ChangeActiveStateOfButtons(bool enabled)
        {
            // i counts down from ChildCount to 1, so radioChildCount - i runs upward; with 3
            // children the indexes are 0, 1 and 2.
            for (int i = iconPacksRadioGroup.ChildCount, radioChildCount = i; i > 0; i--)
                iconPacksRadioGroup.GetChildAt(radioChildCount - i).Enabled = enabled; // Using radioChildCount we make sure the buttons will be enabled or disabled in right order
            manualIconChangeRadioButton.Enabled = enabled; iconPackIconChangeRadioButton.Enabled = enabled;
            // OK is disabled while a fetch runs and is enabled again only if the pick is new.
            if (enabled && IsNewIconPackPicked) { iconChangeDialog.EnableOKButton(); } else { iconChangeDialog.DisableOKButton(); }
        }

        void RegisterOrUnRegisterEvents(bool register) { }

        public void OnDismiss()
        {
            // Disposing here sets isDisposed, which makes any fetch still running return early
            // when it completes.
            Dispose();
        }

        void RemoveIconPackRadioButtonsEventHandlers()
        {
            for (int i = iconPacksRadioGroup.ChildCount, radioChildCount = i; i > 0; i--)
            {
                iconPacksRadioGroup.GetChildAt(radioChildCount - i).Click -= IconPackRadioButton_Click;
            }
        }

        bool isDisposed = false;
        /// <summary>
        /// isDisposed makes repeated calls do nothing. All handlers attached in this class,
        /// including those on each pack button, are detached before the child views are disposed,
        /// and the base is disposed last.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (isDisposed) return;
            if (disposing)
            {
                RegisterOrUnRegisterEvents(false);

                iconChangeDialog = null;
                iconPackSettingsButton.Click -= IconPackSettingsButton_Click;
                showAppIconPreviewSwitch.CheckedChange -= ShowAppIconPreviewSwitch_CheckedChange;
                appsCustomizationSettingsButton.Click -= AppsCustomizationSettingsButton_Click;
                iconPackIconChangeRadioButton.Click -= OnIconChangeRadioButtonClick;
                manualIconChangeRadioButton.Click -= OnIconChangeRadioButtonClick;
                selectAppIconFromImage.Click -= SelectAppIconFromImage_Click;
                RemoveIconPackRadioButtonsEventHandlers();

                iconPackSettingsButton?.Dispose();
                showAppIconPreviewSwitch?.Dispose();
                appsCustomizationSettingsButton?.Dispose();
                selectAppIconFromImage?.Dispose();
                previewAppView?.Dispose();
                previewIconContainer?.Dispose();
            }
            isDisposed = true;

            base.Dispose(disposing);
        }

    }
}
