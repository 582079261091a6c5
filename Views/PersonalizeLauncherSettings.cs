/*
 * Builds the launcher maintenance page. It has backup, restore and reset buttons with async
 * handlers, plus switches for OneDrive backup, device admin and freezing the app layout. Backup
 * and restore disable both buttons while they run and check isDisposed after each await, so no
 * view is touched once the page is closed. Each reports percentage progress to its own progress
 * bar. Restore and reset run only after a confirmation dialog, and both flag the app and icon pack
 * services for disposal before restart. Dispose is guarded by isDisposed and detaches handlers
 * before disposing the controls.
 */
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.ViewPager.Widget;
using AndroidX.ViewPager2.Widget;
using Com.TalmeRex.Launcher.WinX.Api;
using Com.TalmeRex.Launcher.WinX.Utility;
using Com.TalmeRex.Launcher.WinX.Views.Controls;
using System;
using System.Threading.Tasks;

namespace Com.TalmeRex.Launcher.WinX.Views
{
    public class PersonalizeLauncherSettings : PersonalizeSettingsBase
    {
        #region TAG

        static readonly string TAG = "TalmeRexWinX_" + nameof(PersonalizeLauncherSettings);

        #endregion

        #region Globals

        /// <summary>
        /// Updated only through BackupProgressHander and RestoreProgressHander.
        /// </summary>
        ProgressBar? backupProgressBar;
        ProgressBar? restoreProgressBar;
        IconizedButton? backupLauncherSettingsButton;
        IconizedButton? restoreLauncherSettingsButton;
        IconizedButton? resetLauncherSettingsButton;
        IconizedSwitch? makeMeAdminSwitch;
        IconizedSwitch? useOneDriveForBackupAndRestoreSwitch;
        IconizedSwitch? freezeLayoutSwitch;

        #endregion

        #region Constructors

        public PersonalizeLauncherSettings(Context context) : base(context) { }

        public PersonalizeLauncherSettings(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public PersonalizeLauncherSettings(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

        protected PersonalizeLauncherSettings(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        #endregion

        protected override void DrawViews(Context context)
        {
            base.DrawViews(context);
            // Attaching the layout to this view lets the FindViewById calls in InitializeView find
            // its controls.
            LayoutInflater.From(context).Inflate(Resource.Layout.personalize_launcher, this);
            LayoutParameters = new LayoutParams(LayoutParams.MatchParent, LayoutParams.MatchParent);
            Orientation = Android.Widget.Orientation.Vertical;
        }

        protected override void InitializeView()
        {
            Log.Info(TAG, "Inside InitializeView");
            backupLauncherSettingsButton = FindViewById<IconizedButton>(Resource.Id.backupLauncherSettingsButton);
            // Each button's handler registered here is removed in Dispose with
            // RemoveButtonHandlers using the same method.
            backupLauncherSettingsButton!.ConfigureAsyncButtonHandlers(OnBackupButtonClickedAsync);
            restoreLauncherSettingsButton = FindViewById<IconizedButton>(Resource.Id.restoreLauncherSettingsButton);
            restoreLauncherSettingsButton!.ConfigureAsyncButtonHandlers(OnRestoreButtonClickedAsync);
            resetLauncherSettingsButton = FindViewById<IconizedButton>(Resource.Id.resetLauncherSettingsButton);
            resetLauncherSettingsButton!.ConfigureAsyncButtonHandlers(OnResetButtonClickedAsync);
            useOneDriveForBackupAndRestoreSwitch = FindViewById<IconizedSwitch>(Resource.Id.useOneDriveForBackupAndRestoreSwitch);
            backupProgressBar = FindViewById<ProgressBar>(Resource.Id.backupProgressBar);
            restoreProgressBar = FindViewById<ProgressBar>(Resource.Id.restoreProgressBar);
            // Checked is set before subscribing, so loading the stored value does not trigger the
            // handler.
            useOneDriveForBackupAndRestoreSwitch!.Checked = LauncherSettings.UseOneDriveForBackup;
            useOneDriveForBackupAndRestoreSwitch!.CheckedChange += UseOneDriveForBackupAndRestoreSwitch_CheckedChange;

            makeMeAdminSwitch = FindViewById<IconizedSwitch>(Resource.Id.makeMeAdminSwitch);
            // The initial state comes from the live device admin status, not from a stored
            // setting.
            makeMeAdminSwitch.Checked = MainActivity.DeviceAdminService.IsAdminActive();
            makeMeAdminSwitch.CheckedChange += MakeMeAdminSwitch_CheckedChange;

            freezeLayoutSwitch = FindViewById<IconizedSwitch>(Resource.Id.freezeLayoutSwitch);
            freezeLayoutSwitch.Checked = MainActivity.LauncherSettings.FreezeAppLayout;
            freezeLayoutSwitch.CheckedChange += FreezeLayoutSwitch_CheckedChange;
        }

        private void FreezeLayoutSwitch_CheckedChange(object? sender, CompoundButton.CheckedChangeEventArgs e)
        {
            LauncherSettings.UpdateFreezeLayoutSetting(freezeLayoutSwitch!.Checked);
        }

        private void MakeMeAdminSwitch_CheckedChange(object? sender, CompoundButton.CheckedChangeEventArgs e)
        {
            // If enabling fails, the switch is set back to false, which fires CheckedChange again
            // with IsChecked false; that second call takes the else branch and calls
            // DisableActiveAdmin.
            if (e.IsChecked)
            {
                var result = MainActivity.DeviceAdminService.EnableActiveAdmin();
                if (!result)
                {
                    makeMeAdminSwitch!.Checked = false;
                }
            }
            else
            {
                MainActivity.DeviceAdminService.DisableActiveAdmin();
            }
        }

        private void UseOneDriveForBackupAndRestoreSwitch_CheckedChange(object? sender, CompoundButton.CheckedChangeEventArgs e)
        {
            // The update is delegated to PersonalizePremiumSettings, which receives both the
            // activity and the switch itself.
            PersonalizePremiumSettings.UpdateOneDriveForBackupAndRestore(MainActivity, useOneDriveForBackupAndRestoreSwitch);
        }

        private async void OnBackupButtonClickedAsync(object? sender, EventArgs e)
        {
            await BaseUtilities.ShowPressEffectAsync(sender as View);

            var hasPermission = MainActivity.PermissionsManager.CheckWriteStoragePermission(113);
            if (!hasPermission)
            {
                // if we don't have appropriate permission then return.
                // if we have appropriate permissions (system settings or all files management)
                // then proceed
                return;
            }

            try
            {
                // Both buttons are disabled so a backup and a restore cannot run at once; the
                // finally block turns them back on.
                backupLauncherSettingsButton!.Enabled = false;
                restoreLauncherSettingsButton!.Enabled = false;
                var backupPath = string.Empty;
                // The page can be closed while an await is pending, so isDisposed is checked
                // before each step. Backup requests its path with true, and restore requests it
                // with false.
                if (!isDisposed)
                {
                    backupPath = await MainActivity.MemoryService.GetLauncherBackupPathAsync(true);
                }
                if (!isDisposed)
                {
                    await MainActivity.LocalStorageService.BackupSettingsAsync(backupPath, BackupProgressHander);
                }
            }
            catch
            {
                // Any exception from either step ends up here and is shown as a toast; nothing is
                // rethrown.
                BaseUtilities.ShowToast(MainActivity, 2131886810);
            }
            finally
            {
                // Once the page is disposed, its buttons are disposed too, so they are left
                // untouched.
                if (!isDisposed)
                {
                    backupLauncherSettingsButton!.Enabled = true;
                    restoreLauncherSettingsButton!.Enabled = true;
                }
            }
        }

        /// <summary>
        /// Forwards the reported percentage to the backup bar; RestoreProgressHander does the same
        /// for the restore bar.
        /// </summary>
        private void BackupProgressHander(int progressPercentage)
        {
            BaseUtilities.UpdateProgressBarProgress(progressPercentage, backupProgressBar);
        }

        private void RestoreProgressHander(int progressPercentage)
        {
            BaseUtilities.UpdateProgressBarProgress(progressPercentage, restoreProgressBar);
        }

        private async void OnRestoreButtonClickedAsync(object? sender, EventArgs e)
        {
            await BaseUtilities.ShowPressEffectAsync(sender as View);
            // Restore starts only when the positive button is chosen. Errors from it are handled
            // by the try/catch inside RestoreSettingsAsync.
            BaseUtilities.ShowDialogForConfirmation(MainActivity,
                 positiveClickFunction: () => { RestoreSettingsAsync(); },
                 null,
                 titleId: Resource.String.dialogBoxButtonRestore,
                 2131886878);
        }

        /// <summary>
        /// Mirrors the backup flow, with the button order swapped and a different path argument and
        /// error toast.
        /// </summary>
        async Task RestoreSettingsAsync()
        {
            try
            {
                restoreLauncherSettingsButton!.Enabled = false;
                backupLauncherSettingsButton!.Enabled = false;
                var restorePath = string.Empty;
                if (!isDisposed)
                {
                    restorePath = await MainActivity.MemoryService.GetLauncherBackupPathAsync(false);
                }
                if (!isDisposed)
                {
                    // when settings restored service needs to be disposed
                    MainActivity.AppServiceNeedsDisposingBeforeRestart = true;
                    // Both flags are set before the restore call, so they stay set even if the
                    // restore throws.
                    MainActivity.IconPackServiceNeedsDisposingBeforeRestart = true;
                    await MainActivity.LocalStorageService.RestoreSettingsAsync(restorePath, RestoreProgressHander);
                }
            }
            catch
            {
                BaseUtilities.ShowToast(MainActivity, 2131886660);
            }
            finally
            {
                if (!isDisposed)
                {
                    restoreLauncherSettingsButton!.Enabled = true;
                    backupLauncherSettingsButton!.Enabled = true;
                }
            }
        }

        private async void OnResetButtonClickedAsync(object? sender, EventArgs e)
        {
            await Task.Delay(0);
            BaseUtilities.ShowDialogForConfirmation(MainActivity,
                 positiveClickFunction: () =>
                 {
                     // when settings are being reset we need to dispose the services
                     MainActivity.AppServiceNeedsDisposingBeforeRestart = true;
                     MainActivity.IconPackServiceNeedsDisposingBeforeRestart = true;
                     // The reset runs inside the dialog callback, only after both restart flags
                     // are set.
                     MainActivity.LocalStorageService.ResetSettings();
                 },
                 null,
                 titleId: Resource.String.dialogBoxButtonReset,
                 2131886879);
        }

        #region Life Cycle Methods

        /// <summary>
        /// Dispose() runs the Dispose(bool) override below with disposing set to true.
        /// </summary>
        public override void OnViewClosed()
        {
            base.Dispose();
        }

        protected override void Dispose(bool disposing)
        {
            // Makes repeated calls do nothing once the page has been disposed.
            if (isDisposed)
            {
                return;
            }

            if (disposing)
            {
                Log.Debug(TAG, "Disposing");
                // Handlers are removed first so that no click or switch event reaches a control
                // while it is being disposed.
                backupLauncherSettingsButton!.RemoveButtonHandlers(OnBackupButtonClickedAsync);
                restoreLauncherSettingsButton!.RemoveButtonHandlers(OnRestoreButtonClickedAsync);
                resetLauncherSettingsButton!.RemoveButtonHandlers(OnResetButtonClickedAsync);
                useOneDriveForBackupAndRestoreSwitch!.CheckedChange -= UseOneDriveForBackupAndRestoreSwitch_CheckedChange;
                makeMeAdminSwitch!.CheckedChange -= MakeMeAdminSwitch_CheckedChange;
                freezeLayoutSwitch!.CheckedChange -= FreezeLayoutSwitch_CheckedChange;
                backupLauncherSettingsButton?.Dispose();
                restoreLauncherSettingsButton?.Dispose();
                resetLauncherSettingsButton?.Dispose();
                makeMeAdminSwitch?.Dispose();
                useOneDriveForBackupAndRestoreSwitch?.Dispose();
                freezeLayoutSwitch?.Dispose();

                // The null-conditional call means a missing control is skipped rather than
                // throwing.
                FindViewById<Controls.KeyboardSettingControl>(2131362187)?.Dispose();
                Log.Debug(TAG, "Disposed");
            }
            // The base class is disposed whether or not managed cleanup ran.
            base.Dispose(disposing);
        }

        #endregion
    }
}
