using Android.Util;
using Com.TalmeRex.Launcher.WinX.Utility;
using System;
using System.Threading.Tasks;

namespace Com.TalmeRex.Launcher.WinX.Services
{
    /// <summary>
    /// The user's OneDrive, for backups and the file explorer. OneDrive sign-in is not available
    /// here, so every call answers as for a user who is not signed in: checks give no answer
    /// (null), reads give nothing, writes fail, and opening or renaming a file tells the user the
    /// action failed.
    /// </summary>
    public class OneDriveService : IDisposable
    {
        #region Variables
        private static readonly string TAG = "TalmeRexWinX_" + typeof(OneDriveService).Name;
        private MainActivityBase mainActivity;
        private bool disposedValue;
        #endregion

        #region Getters / Setters
        /// <summary>
        /// False: no OneDrive account is signed in.
        /// </summary>
        public bool IsUserSignedIn { get; private set; }
        #endregion

        #region Constructors
        public OneDriveService(MainActivityBase mainActivity)
        {
            this.mainActivity = mainActivity;
            IsUserSignedIn = false;
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Whether the folder or file exists on OneDrive; null when that cannot be checked, which
        /// is always the case without a signed-in user.
        /// </summary>
        public async Task<bool?> ExistsAsync(string path)
        {
            await Task.Delay(0);
            if (!IsUserSignedIn)
            {
                Log.Warn(TAG, $"ExistsAsync. Not signed in, cannot check '{path}'.");
                return null;
            }
            return null;
        }

        /// <summary>
        /// Content of a OneDrive file as text; null without a signed-in user.
        /// </summary>
        public async Task<string> ReadFileAsync(string filePath)
        {
            await Task.Delay(0);
            if (!IsUserSignedIn)
            {
                Log.Warn(TAG, $"ReadFileAsync. Not signed in, cannot read '{filePath}'.");
            }
            return null;
        }

        /// <summary>
        /// Writes content to directory/fileName. conflictBehavior is OneDrive's
        /// "@microsoft.graph.conflictBehavior" ("replace", "rename" or "fail"). Without a
        /// signed-in user nothing is written and Failed is returned.
        /// </summary>
        public async Task<FileActionState> UploadToFileAsync(string directory, string fileName, string content, string conflictBehavior)
        {
            await Task.Delay(0);
            if (!IsUserSignedIn)
            {
                Log.Warn(TAG, $"UploadToFileAsync. Not signed in, cannot write '{directory}/{fileName}' ({conflictBehavior}).");
            }
            return FileActionState.Failed;
        }

        /// <summary>
        /// Downloads the file and opens it with the app the system offers. Without a signed-in
        /// user the action fails with a message.
        /// </summary>
        public async Task OpenFileAsync(string filePath, string fileName)
        {
            await Task.Delay(0);
            Log.Warn(TAG, $"OpenFileAsync. Not signed in, cannot open '{fileName}' ({filePath}).");
            ShowActionFailed();
        }

        /// <summary>
        /// Renames the item at path. Without a signed-in user the action fails with a message.
        /// </summary>
        public async Task<FileActionState> RenameFileOrFolderAsync(string path, string newName)
        {
            await Task.Delay(0);
            Log.Warn(TAG, $"RenameFileOrFolderAsync. Not signed in, cannot rename '{path}' to '{newName}'.");
            ShowActionFailed();
            return FileActionState.Failed;
        }

        /// <summary>
        /// Signs the user out. Nobody is signed in, so there is nothing to do.
        /// </summary>
        public async Task SignOutUserAsync()
        {
            await Task.Delay(0);
            IsUserSignedIn = false;
        }
        #endregion

        #region Private methods
        private void ShowActionFailed()
        {
            try
            {
                mainActivity?.RunOnUiThread(() => BaseUtilities.ShowToast(mainActivity, Resource.String.errorMessage_actionFailed));
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"ShowActionFailed. Exception: {exception}");
            }
        }
        #endregion

        #region Dispose
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    mainActivity = null;
                }
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
