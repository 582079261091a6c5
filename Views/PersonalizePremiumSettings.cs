using Com.TalmeRex.Launcher.WinX.Utility;
using Com.TalmeRex.Launcher.WinX.Views.Controls;

namespace Com.TalmeRex.Launcher.WinX.Views
{
    /// <summary>
    /// Premium settings: backing up to OneDrive is turned on only for a user who has paid (else
    /// the purchase is offered) and is signed in to OneDrive.
    /// </summary>
    public static class PersonalizePremiumSettings
    {
        private static readonly string TAG = "TalmeRexWinX_" + nameof(PersonalizePremiumSettings);

        public static void UpdateOneDriveForBackupAndRestore(MainActivityBase mainActivity, IconizedSwitch useOneDriveSwitch)
        {
            try
            {
                if (useOneDriveSwitch.Checked && !mainActivity.BillingService.DoesUserHaveActiveSubscription(true))
                {
                    useOneDriveSwitch.Checked = false;
                    return;
                }

                if (useOneDriveSwitch.Checked && !mainActivity.OneDriveService.IsUserSignedIn)
                {
                    useOneDriveSwitch.Checked = false;
                    BaseUtilities.ShowToast(mainActivity, Resource.String.genericErrorMessage);
                    return;
                }

                mainActivity.LauncherSettings.UpdateUseOneDriveForBackupSetting(useOneDriveSwitch.Checked);
            }
            catch (System.Exception exception)
            {
                Android.Util.Log.Error(TAG, $"UpdateOneDriveForBackupAndRestore. Exception: {exception}");
            }
        }
    }
}
