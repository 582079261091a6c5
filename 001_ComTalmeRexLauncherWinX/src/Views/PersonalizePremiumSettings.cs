using Com.TalmeRex.Launcher.WinX.Utility;
using Com.TalmeRex.Launcher.WinX.Views.Controls;

namespace Com.TalmeRex.Launcher.WinX.Views
{
    /// <summary>
    /// Settings that need an outside account: backing up to OneDrive is kept on only while a user
    /// is signed in to OneDrive.
    /// </summary>
    public static class PersonalizePremiumSettings
    {
        private static readonly string TAG = "TalmeRexWinX_" + nameof(PersonalizePremiumSettings);

        public static void UpdateOneDriveForBackupAndRestore(MainActivityBase mainActivity, IconizedSwitch useOneDriveSwitch)
        {
            try
            {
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
