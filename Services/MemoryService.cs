using Android.Util;
using System;
using System.IO;
using System.Threading.Tasks;

namespace Com.TalmeRex.Launcher.WinX.Services
{
    /// <summary>
    /// Where the launcher keeps its files on the device's storage: the recycle bin folder and the
    /// backup folder.
    /// </summary>
    public class MemoryService : IDisposable
    {
        private static readonly string TAG = "TalmeRexWinX_" + typeof(MemoryService).Name;

        /// <summary>
        /// The backup folder's name, in the storage root (or the cloud drive's root).
        /// </summary>
        private const string BackupFolderName = "WinXLauncherBackup";
        private const string RecycleBinFolderName = "RecycleBin";

        private MainActivityBase mainActivity;
        private bool disposedValue;

        public MemoryService(MainActivityBase mainActivity)
        {
            this.mainActivity = mainActivity;
            RecycleBinFolderPath = GetRecycleBinFolderPath();
        }

        /// <summary>
        /// The launcher's recycle bin: a folder in its own external files folder. Deleted items
        /// are moved here and can be restored.
        /// </summary>
        public string RecycleBinFolderPath { get; private set; }

        /// <summary>
        /// The root of the device's shared storage.
        /// </summary>
        public string StorageRootPath
        {
            get
            {
#pragma warning disable CS0618 // The launcher works with the whole shared storage.
                return Android.OS.Environment.ExternalStorageDirectory?.AbsolutePath;
#pragma warning restore CS0618
            }
        }

        private string GetRecycleBinFolderPath()
        {
            try
            {
                string filesFolder = mainActivity.GetExternalFilesDir(null)?.AbsolutePath ?? mainActivity.FilesDir.AbsolutePath;
                string path = Path.Combine(filesFolder, RecycleBinFolderName);
                Directory.CreateDirectory(path);
                return path;
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"GetRecycleBinFolderPath. Exception: {exception}");
                return null;
            }
        }

        /// <summary>
        /// The folder that backups go to and restores come from: in the cloud drive when backups
        /// use it, else in the storage root. A backup creates the local folder.
        /// </summary>
        public Task<string> GetLauncherBackupPathAsync(bool isBackup)
        {
            return Task.Run(() =>
            {
                if (mainActivity.LauncherSettings.UseOneDriveForBackup)
                {
                    return "/" + BackupFolderName;
                }

                string path = Path.Combine(StorageRootPath ?? mainActivity.FilesDir.AbsolutePath, BackupFolderName);
                if (isBackup)
                {
                    try
                    {
                        Directory.CreateDirectory(path);
                    }
                    catch (Exception exception)
                    {
                        Log.Error(TAG, $"GetLauncherBackupPathAsync. Exception: {exception}");
                    }
                }

                return path;
            });
        }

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
    }
}
