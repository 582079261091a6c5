/*
 * Persists the launcher's state in the activity's private Android shared preferences and copies
 * part of it to and from backup files, either in a local folder or on OneDrive. App lists are
 * stored as string sets with one JSON entry per app, and settings objects as one JSON string per
 * key. The nested key helper reads the activity's agnostic settings on every access, so the keys
 * and file names in use can change at run time: foldable devices with front-screen independence
 * get per-size keys and, when folded, separate cover-screen backup files. Loaded launcher settings
 * are clamped or defaulted field by field before being returned. Backup and restore walk six items
 * in a fixed order, reporting progress to an optional callback and ending at 100.
 */
using Android.Content;
using Android.Graphics;
using Android.Util;
using Com.TalmeRex.Launcher.WinX.Api;
using Com.TalmeRex.Launcher.WinX.Data.App;
using Com.TalmeRex.Launcher.WinX.Data.Lists;
using Com.TalmeRex.Launcher.WinX.Data.Settings;
using Com.TalmeRex.Launcher.WinX.Utility;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;

namespace Com.TalmeRex.Launcher.WinX.Services
{
    /// <summary>
    /// Derived classes only supply the default settings objects; all reading, writing and
    /// sanitising is done here against one shared preferences instance.
    /// </summary>
    public abstract class LocalStorageServiceBase : IDisposable
    {
        /// <summary>
        /// Builds preference keys and backup file names from the activity's current agnostic
        /// settings, so the same property can return different strings before and after a
        /// fold-state or independence change.
        /// </summary>
        private class SettingKeys
        {
            private readonly MainActivityBase mainActivity;
            /// <summary>
            /// Read once in the constructor from an integer resource and appended to the
            /// device-dependent keys, so a different resource value on another screen configuration
            /// selects a different set of stored entries.
            /// </summary>
            private readonly int deviceSize;

            // Normal Settings
            private const string appCrashMessageKey = "AppCrashMessage";
            private const string launcherChangeQuestionAskedKey = "LauncherChangeQuestionAsked";
            private const string appsCustomMetadataKey = "appsCustomMetadata";
            private const string savedToLocalStorageKey = "SavedToLocalStorage";
            private const string desktopAppsKey = "desktopApps";
            /// <summary>
            /// The tiled apps are stored under "pinnedApps" and the pinned apps under
            /// "pinnedToTaskBarApps"; changing either string would leave existing stored lists
            /// unread.
            /// </summary>
            private const string tiledAppsKey = "pinnedApps";
            private const string pinnedAppsKey = "pinnedToTaskBarApps";
            private const string recentlyUsedAppsKey = "recentlyUsedApps";

            // Launcher Agnostic Settings
            private const string settingsKey = "settings";
            private const string agnosticSettingsKey = "agnosticSettings";
            private const string recycleBinDataKey = "recyclebinData";
            private const string notificationDataKey = "notificationData";
            private const string deviceIdentiferKey = "deviceId";
            private const string timeOfInstallInUtcKey = "timeOfInstall";
            private const string featureVersionKey = "featureVersionKey";
            private const string hiddenAppPackagesKey = "hiddenAppPackages";

            // Backup Files
            private const string launcherSettingsFileName = "D6ABF106.bk";
            /// <summary>
            /// These file names are written by backup and read back by restore, so both sides must
            /// keep the same strings or older backups will no longer be found.
            /// </summary>
            private const string tiledAppsFileName = "01288047.bk";
            private const string pinnedAppsFileName = "40E91F64.bk";
            private const string desktopAppsFileName = "7F8AD13D.bk";
            private const string hiddenAppsFileName = "84DAEB41.bk";
            private const string appsCustomMetadataFileName = "CB56C9B7.bk";
            /// <summary>
            /// The cover variants are chosen only while the front screen is independent and the
            /// device is closed, giving the folded screen its own launcher settings, tiles, pinned
            /// apps and desktop backups.
            /// </summary>
            private const string launcherSettingsFileName_cover = "D6ABF106_cover.bk";
            private const string tiledAppsFileName_cover = "01288047_cover.bk";
            private const string pinnedAppsFileName_cover = "40E91F64_cover.bk";
            private const string desktopAppsFileName_cover = "7F8AD13D_cover.bk";

            /// <summary>
            /// With independence on and a deviceSize resource of 3, for example, this yields
            /// "SavedToLocalStorage_3"; otherwise it is the plain key, so the two modes never
            /// overwrite each other's data.
            /// </summary>
            public string SavedToLocalStorageKey
            {
                get
                {
                    return IsIndependent() ? $"{savedToLocalStorageKey}_{this.deviceSize}" : savedToLocalStorageKey;
                }
            }
            public string DesktopAppsKey
            {
                get
                {
                    return IsIndependent() ? $"{desktopAppsKey}_{this.deviceSize}" : desktopAppsKey;
                }
            }
            public string TiledAppsKey
            {
                get
                {
                    return IsIndependent() ? $"{tiledAppsKey}_{this.deviceSize}" : tiledAppsKey;
                }
            }
            public string PinnedAppsKey
            {
                get
                {
                    return IsIndependent() ? $"{pinnedAppsKey}_{this.deviceSize}" : pinnedAppsKey;
                }
            }
            /// <summary>
            /// Launcher settings follow the same per-size rule, while the agnostic settings key
            /// below is shared by every mode.
            /// </summary>
            public string LauncherSettingsKey
            {
                get
                {
                    return IsIndependent() ? $"{settingsKey}_{this.deviceSize}" : settingsKey;
                }
            }
            public string AppCrashMessageKey
            {
                get => appCrashMessageKey;
            }
            public string LauncherChangeQuestionAskedKey
            {
                get => launcherChangeQuestionAskedKey;
            }
            public string AppsCustomMetadataKey
            {
                get => appsCustomMetadataKey;
            }
            public string RecentlyUsedAppsKey
            {
                get => recentlyUsedAppsKey;
            }
            public string AgnosticSettingsKey
            {
                get => agnosticSettingsKey;
            }
            public string RecycleBinDataKey
            {
                get => recycleBinDataKey;
            }
            public string NotificationDataKey
            {
                get => notificationDataKey;
            }
            public string DeviceIdentiferKey
            {
                get => deviceIdentiferKey;
            }
            public string TimeOfInstallInUtcKey
            {
                get => timeOfInstallInUtcKey;
            }
            public string FeatureVersionKey
            {
                get => featureVersionKey;
            }
            public string HiddenAppPackagesKey
            {
                get => hiddenAppPackagesKey;
            }
            /// <summary>
            /// Only four file names have cover variants; hidden apps and custom metadata use one
            /// file whatever the fold state.
            /// </summary>
            public string LauncherSettingsFileName
            {
                get => IsCoverScreen() ? launcherSettingsFileName_cover : launcherSettingsFileName;
            }

            public string TiledAppsFileName
            {
                get => IsCoverScreen() ? tiledAppsFileName_cover : tiledAppsFileName;
            }

            public string PinnedAppsFileName
            {
                get => IsCoverScreen() ? pinnedAppsFileName_cover : pinnedAppsFileName;
            }

            public string DesktopAppsFileName
            {
                get => IsCoverScreen() ? desktopAppsFileName_cover : desktopAppsFileName;
            }

            /// <summary>
            /// The hidden apps key and the metadata key carry no size suffix either, so these two
            /// items are shared between independent screens.
            /// </summary>
            public string HiddenAppsFileName
            {
                get => hiddenAppsFileName;
            }
            public string AppsCustomMetadataFileName
            {
                get => appsCustomMetadataFileName;
            }

            /// <summary>
            /// Caches deviceSize at construction, but the agnostic settings are read from the
            /// activity on every call.
            /// </summary>
            public SettingKeys(MainActivityBase mainActivity)
            {
                this.mainActivity = mainActivity;
                this.deviceSize = mainActivity.Resources.GetInteger(Resource.Integer.deviceSize);
            }

            /// <summary>
            /// Both flags must be true; a foldable device with independence turned off uses the
            /// plain keys.
            /// </summary>
            private bool IsIndependent()
            {
                LauncherAgnosticSettings agnosticSettings = mainActivity.LauncherAgnosticSettings;
                return agnosticSettings.IsFoldingDevice && agnosticSettings.EnableFrontScreenIndependence;
            }

            /// <summary>
            /// Requires IsIndependent as well, so a closed fold status alone never switches to the
            /// cover file names.
            /// </summary>
            private bool IsCoverScreen()
            {
                LauncherAgnosticSettings agnosticSettings = mainActivity.LauncherAgnosticSettings;
                return IsIndependent() && agnosticSettings.DeviceFoldStatusSetting == DeviceFoldStatus.Closed;
            }
        }

        /// <summary>
        /// Static log tag used only by the error log in the metadata save path.
        /// </summary>
        private static readonly string TAG = $"TalmeRexWinX_{nameof(LocalStorageServiceBase)}";
        /// <summary>
        /// Obtained once from the activity and used by every read and write in this class.
        /// </summary>
        private readonly ISharedPreferences sharedPreferences;
        private readonly SettingKeys settingKeys;
        private bool disposedValue;
        /// <summary>
        /// Set only by LoadLauncherAgnosticSettings when no agnostic settings were stored; derived
        /// classes can read it afterwards.
        /// </summary>
        protected bool newInstall;

        private MainActivityBase MainActivity { get; set; }
        public abstract LauncherAgnosticSettings DefaultLauncherAgnosticSettings { get; }
        public abstract LauncherSettings DefaultLauncherSettings { get; }

        /// <summary>
        /// The key helper is built here, so the activity's resources must already be available when
        /// this constructor runs.
        /// </summary>
        public LocalStorageServiceBase(MainActivityBase activity)
        {
            this.MainActivity = activity;
            // GetPreferences returns the preferences file private to this activity, so the data is
            // tied to that activity's name.
            sharedPreferences = this.MainActivity.GetPreferences(FileCreationMode.Private);
            settingKeys = new SettingKeys(this.MainActivity);
        }

        /// <summary>
        /// Stores the text form of true rather than a preference boolean; GetBool parses it back.
        /// </summary>
        private void SetBoolAsTrue(string key)
        {
            this.PutString(key, true.ToString());
        }

        /// <summary>
        /// Removes the key and applies that removal, then writes the new value and commits it
        /// synchronously, so the new value is on disk when this method returns.
        /// </summary>
        private void PutString(string key, string value)
        {
            ISharedPreferencesEditor editor = this.sharedPreferences.Edit();
            editor.Remove(key);
            editor.Apply();
            editor.PutString(key, value);
            editor.Commit();
        }

        /// <summary>
        /// Removes eight entries using the keys for the current fold and independence state only;
        /// agnostic settings, recycle-bin and notification data, the device id, the install time
        /// and recently used apps are kept.
        /// </summary>
        public void ResetSettings()
        {
            ISharedPreferencesEditor editor = this.sharedPreferences.Edit();
            editor.Remove(settingKeys.DesktopAppsKey);
            editor.Remove(settingKeys.LauncherSettingsKey);
            editor.Remove(settingKeys.PinnedAppsKey);
            editor.Remove(settingKeys.AppsCustomMetadataKey);
            editor.Remove(settingKeys.TiledAppsKey);
            editor.Remove(settingKeys.HiddenAppPackagesKey);
            // Removing this flag makes the app and desktop loaders return null afterwards, as if
            // nothing had ever been saved.
            editor.Remove(settingKeys.SavedToLocalStorageKey);
            editor.Remove(settingKeys.FeatureVersionKey);
            // Apply writes asynchronously, but the in-memory preferences already reflect the
            // removals before the launcher restarts.
            editor.Apply();
            this.MainActivity.RestartLauncher();
        }

        /// <summary>
        /// Reads six backup files in a fixed order, writes each one that parses into preferences
        /// through the matching save method, and restarts the launcher if at least one item was
        /// restored.
        /// </summary>
        public async Task RestoreSettingsAsync(string directoryPath, Action<int> restoreProgressHander)
        {
            // If the path selected does not exists, return
            if (!this.MainActivity.LauncherSettings.UseOneDriveForBackup)
            {
                // The local-folder branch runs only after the storage permission check passes;
                // when it fails the method returns without reading anything or reporting progress.
                if (!this.MainActivity.PermissionsManager.CheckWriteStoragePermission(113))
                {
                    // Continue only when the user gives read permission.
                    return;
                }

                Java.IO.File file = new Java.IO.File(directoryPath);
                if (!file.Exists())
                {
                    // The missing folder is reported to the user as a breadcrumb path rather than
                    // the raw directory path.
                    var faultyPath = this.MainActivity.FileExplorerService.GetBreadCrumbPathForSystemFolder(StorageMediaType.Files, directoryPath);
                    string msg = string.Format(this.MainActivity.GetString(Resource.String.personalize_launcherRestoreDirectoryNotFoundFormat), faultyPath);
                    BaseUtilities.ShowToast(MainActivity, msg);
                    return;
                }
            }
            else
            {
                bool? onedriveFolderExists = await this.MainActivity.OneDriveService.ExistsAsync(directoryPath);
                // A null result from the existence check is turned into a cancellation that leaves
                // this method before the try block, so no progress is reported and the launcher
                // does not restart.
                if (!onedriveFolderExists.HasValue)
                {
                    throw new OperationCanceledException();
                }

                if (onedriveFolderExists == false)
                {
                    var faultyPath = this.MainActivity.FileExplorerService.GetBreadCrumbPathForSystemFolder(StorageMediaType.OneDrive, directoryPath);
                    string msg = string.Format(this.MainActivity.GetString(Resource.String.personalize_launcherRestoreDirectoryNotFoundFormat), faultyPath);
                    BaseUtilities.ShowToast(MainActivity, msg);
                    return;
                }
            }

            // Stays false when every item fails or when an exception ends the sequence early; only
            // then is the restart skipped.
            bool toRestart = false;
            try
            {
                int i = 1;
                // Eight steps for seven progress calls: the callback receives 12, 25, 37, 50, 62,
                // 75 and 87 from integer division, then 100 from the finally block.
                int totalSteps = 8;
                restoreProgressHander?.Invoke((i++ * 100) / totalSteps);

                // Deserialize Launcher Settings
                bool success1 = await DeserializeObjectsAsync<LauncherSettings>(directoryPath, settingKeys.LauncherSettingsFileName, BackupType.LauncherSettings);
                restoreProgressHander?.Invoke((i++ * 100) / totalSteps);

                // Deserialize Tiled Apps
                bool success2 = await DeserializeObjectsAsync<List<App>>(directoryPath, settingKeys.TiledAppsFileName, BackupType.TiledApps);
                restoreProgressHander?.Invoke((i++ * 100) / totalSteps);

                // Deserialize Start Panel Apps
                bool success3 = await DeserializeObjectsAsync<List<App>>(directoryPath, settingKeys.PinnedAppsFileName, BackupType.PinnedApps);
                restoreProgressHander?.Invoke((i++ * 100) / totalSteps);

                // Deserialize Desktop Apps
                bool success4 = await DeserializeObjectsAsync<List<DesktopApp>>(directoryPath, settingKeys.DesktopAppsFileName, BackupType.DesktopApps);
                restoreProgressHander?.Invoke((i++ * 100) / totalSteps);

                // Deserialize Hidden Apps
                bool success5 = await DeserializeObjectsAsync<HashSet<string>>(directoryPath, settingKeys.HiddenAppsFileName, BackupType.HiddenApps);
                restoreProgressHander?.Invoke((i++ * 100) / totalSteps);

                // Deserialize Apps Custom Tile
                bool success6 = await DeserializeObjectsAsync<AppsCustomMetadata>(directoryPath, settingKeys.AppsCustomMetadataFileName, BackupType.AppsMetadata);
                restoreProgressHander?.Invoke((i++ * 100) / totalSteps);

                // One success is enough to restart, so a partial restore still reloads the
                // launcher with the items that did succeed.
                if (success1 || success2 || success3 || success4 || success5 || success6)
                {
                    toRestart = true;
                }
            }
            catch
            {
                // Ignore
            }
            finally
            {
                // Runs on success and on failure, so a progress display always reaches 100 before
                // a possible restart.
                restoreProgressHander?.Invoke(100);
            }

            if (toRestart)
            {
                this.MainActivity.RestartLauncher();
            }
        }

        /// <summary>
        /// Returns true only when the file had content, the JSON parsed as T and the matching save
        /// call returned without throwing; empty content, an unknown backup type or a thrown
        /// exception give false.
        /// </summary>
        private async Task<bool> DeserializeObjectsAsync<T>(string dirPath, string fileName, BackupType backupType)
        {
            // The combined path is used only for OneDrive; the local reader takes the folder and
            // file name separately.
            string filePath = Path.Combine(dirPath, fileName);
            string readObject;
            if (!this.MainActivity.LauncherSettings.UseOneDriveForBackup)
            {
                readObject = FileUtilities.ReadFromFile(MainActivity, dirPath, fileName);
            }
            else
            {
                // Exceptions from either reader are not caught in this method and pass to the
                // caller.
                readObject = await this.MainActivity.OneDriveService.ReadFileAsync(filePath);
            }

            if (!string.IsNullOrEmpty(readObject))
            {
                try
                {
                    // The switch uses backupType, not T, to choose the target, so each call must
                    // pair the type argument with its backup type or the as cast yields null.
                    T deserializedObject = JsonConvert.DeserializeObject<T>(readObject);
                    switch (backupType)
                    {
                        case BackupType.LauncherSettings:
                            LauncherSettings launcherSettings = deserializedObject as LauncherSettings;
                            SaveSettings(launcherSettings);
                            return true;
                        case BackupType.TiledApps:
                            List<App> tiledApps = deserializedObject as List<App>;
                            // SaveAppsToStorage swallows its own exceptions, so a tiled or pinned
                            // app list that fails to save still returns true here.
                            this.SaveTiledAppsToStorage(tiledApps);
                            return true;
                        case BackupType.PinnedApps:
                            List<App> pinnedApps = deserializedObject as List<App>;
                            this.SavePinnedAppsToStorage(pinnedApps);
                            return true;
                        case BackupType.DesktopApps:
                            List<DesktopApp> desktopApps = deserializedObject as List<DesktopApp>;
                            this.SaveDesktopAppsToStorage(desktopApps);
                            return true;
                        case BackupType.HiddenApps:
                            HashSet<string> hiddenApps = deserializedObject as HashSet<string>;
                            this.SaveHiddenAppsToStorage(hiddenApps);
                            return true;
                        case BackupType.AppsMetadata:
                            AppsCustomMetadata appsMetadata = deserializedObject as AppsCustomMetadata;
                            this.SaveAppsCustomMetadataToStorage(appsMetadata);
                            return true;
                    }
                }
                catch
                {
                    // Benign failure. No need to inform the developer.
                }
            }

            return false;
        }

        /// <summary>
        /// Returns true only when the upload reports Succeeded or the local write reports success;
        /// the "replace" argument is passed to the upload for a file that already exists.
        /// </summary>
        private async Task<bool> WriteSettingsAsync(string directory, string fileName, string content)
        {
            if (this.MainActivity.LauncherSettings.UseOneDriveForBackup)
            {
                return await this.MainActivity.OneDriveService.UploadToFileAsync(directory, fileName, content, "replace") == FileActionState.Succeeded;
            }

            return await FileUtilities.WriteToFileAsync(this.MainActivity, directory, fileName, content);
        }

        /// <summary>
        /// Writes the same six items in the same order and with the same file names that restore
        /// reads, then shows one of three toasts depending on how many writes succeeded.
        /// </summary>
        public async Task BackupSettingsAsync(string directoryPath, Action<int> backupProgressHander)
        {
            try
            {
                // Write Launcher Settings
                int i = 1;
                int totalSteps = 8;
                // Progress values are the same as in restore: 12 up to 87 in seven steps, then 100
                // in the finally block.
                backupProgressHander?.Invoke((i++ * 100) / totalSteps);

                // The settings and the three app lists come from the live objects held by the
                // activity, while hidden apps and custom metadata are read back from preferences.
                string launcherSettings = JsonConvert.SerializeObject(this.MainActivity.LauncherSettings);
                bool success = await WriteSettingsAsync(directoryPath, settingKeys.LauncherSettingsFileName, launcherSettings);
                backupProgressHander?.Invoke((i++ * 100) / totalSteps);

                // Write Tiled Apps
                string tiledApps = JsonConvert.SerializeObject(this.MainActivity.AppService.GetTiledApps());
                bool success2 = await WriteSettingsAsync(directoryPath, settingKeys.TiledAppsFileName, tiledApps);
                backupProgressHander?.Invoke((i++ * 100) / totalSteps);

                // Write Pinned Apps
                string pinnedApps = JsonConvert.SerializeObject(this.MainActivity.AppService.GetPinnedApps());
                bool success3 = await WriteSettingsAsync(directoryPath, settingKeys.PinnedAppsFileName, pinnedApps);
                backupProgressHander?.Invoke((i++ * 100) / totalSteps);

                // Write Desktop Apps
                string desktopApps = JsonConvert.SerializeObject(this.MainActivity.AppService.GetDesktopApps());
                bool success4 = await WriteSettingsAsync(directoryPath, settingKeys.DesktopAppsFileName, desktopApps);
                backupProgressHander?.Invoke((i++ * 100) / totalSteps);

                // Write Hidden Apps
                string hiddenApps = JsonConvert.SerializeObject(GetHiddenAppsFromStorage());
                bool success5 = await WriteSettingsAsync(directoryPath, settingKeys.HiddenAppsFileName, hiddenApps);
                backupProgressHander?.Invoke((i++ * 100) / totalSteps);

                // Write Tile Customizations
                string appsMetadata = JsonConvert.SerializeObject(GetAppsCustomMetadataFromStorage());
                bool success6 = await WriteSettingsAsync(directoryPath, settingKeys.AppsCustomMetadataFileName, appsMetadata);
                backupProgressHander?.Invoke((i++ * 100) / totalSteps);

                // The breadcrumb is computed for whichever medium was written, so the toast shows
                // the folder in the form the user picked it.
                StorageMediaType mediaType = this.MainActivity.LauncherSettings.UseOneDriveForBackup ? StorageMediaType.OneDrive : StorageMediaType.Files;
                var directoryBreadCrumb = this.MainActivity.FileExplorerService.GetBreadCrumbPathForSystemFolder(mediaType, directoryPath);
                // Raised after all writes, so anything listening sees the folder once every file
                // is in place.
                this.MainActivity.FileExplorerService.InvokeConventionalFolderUpdated();

                // All six must succeed for the full-success message; any one success gives the
                // partial message and none gives the generic failure.
                if (success && success2 && success3 && success4 && success5 && success6)
                {
                    string msg = string.Format(this.MainActivity.GetString(Resource.String.personalize_launcherBackUpPathMessageFormat), directoryBreadCrumb);
                    BaseUtilities.ShowToast(this.MainActivity, msg);
                }
                else if (success || success2 || success3 || success4 || success5 || success6)
                {
                    string msg = string.Format(this.MainActivity.GetString(Resource.String.personalize_launcherBackUpPartiallyMessageFormat), directoryBreadCrumb);
                    BaseUtilities.ShowToast(this.MainActivity, msg);
                }
                else
                {
                    BaseUtilities.ShowToast(this.MainActivity, Resource.String.errorMessage_actionFailed);
                }
            }
            finally
            {
                backupProgressHander?.Invoke(100);
            }
        }

        /// <summary>
        /// Same remove, apply, put and commit sequence as PutString, used for the app lists and
        /// hidden packages.
        /// </summary>
        private void PutStringSet(string key, ICollection<string> value)
        {
            ISharedPreferencesEditor editor = this.sharedPreferences.Edit();
            editor.Remove(key);
            editor.Apply();
            editor.PutStringSet(key, value);
            editor.Commit();
        }

        /// <summary>
        /// A missing key reads as an empty string, which fails to parse and gives false, so unset
        /// flags act as false.
        /// </summary>
        private bool GetBool(string key)
        {
            bool r;
            if (bool.TryParse(this.GetString(key), out r))
            {
                return r;
            }

            return false;
        }

        /// <summary>
        /// A missing or non-numeric value gives 0.
        /// </summary>
        private int GetInt(string key)
        {
            int r;
            if (Int32.TryParse(this.GetString(key), out r))
            {
                return r;
            }

            return 0;
        }

        /// <summary>
        /// Writes with the invariant culture so the stored digits do not depend on the device
        /// locale.
        /// </summary>
        private void PutInt(string key, int value)
        {
            this.PutString(key, value.ToString(CultureInfo.InvariantCulture));
        }

        private string GetString(string key)
        {
            // Returns an empty string, never null, for a missing key.
            return this.sharedPreferences.GetString(key, string.Empty);
        }

        private ICollection<string> GetStringSet(string key)
        {
            // Returns null for a missing key; callers check for it before using the result.
            return this.sharedPreferences.GetStringSet(key, null);
        }

        internal void SaveTiledAppsToStorage(List<App> apps)
        {
            this.SaveAppsToStorage(apps, settingKeys.TiledAppsKey);
        }

        internal void SavePinnedAppsToStorage(List<App> apps)
        {
            this.SaveAppsToStorage(apps, settingKeys.PinnedAppsKey);
        }

        /// <summary>
        /// Recently used apps use an unsuffixed key, but saving them still sets the shared saved
        /// flag under the current key.
        /// </summary>
        internal void SaveRecentlyUsedAppsToStorage(List<App> apps)
        {
            this.SaveAppsToStorage(apps, settingKeys.RecentlyUsedAppsKey);
        }

        /// <summary>
        /// Stores each app as its own JSON string in a string set; Android string sets do not keep
        /// order, so the position is written into SortRank before serializing.
        /// </summary>
        private void SaveAppsToStorage(List<App> apps, string appKey)
        {
            try
            {
                // The flag is set before the list is touched, so a null list, which throws inside
                // this try and is swallowed, still leaves the flag set.
                this.SetBoolAsTrue(settingKeys.SavedToLocalStorageKey);
                var stringList  = new List<string>();
                // Null entries are skipped without using a rank, so [A, null, B] gives A rank 0
                // and B rank 1 and the ranks stay contiguous.
                int sortRank = 0;
                foreach (App app in apps)
                {
                    if (app != null)
                    {
                        // This changes SortRank on the caller's App objects, not only in the
                        // stored copy.
                        app.SortRank = sortRank++;
                        // Because each JSON string includes its distinct SortRank, two otherwise
                        // equal apps still produce different set members and neither is lost.
                        stringList.Add(JsonConvert.SerializeObject(app));
                    }
                }

                // The whole set replaces the old one under the key, so apps missing from the list
                // are dropped from storage.
                this.PutStringSet(appKey, stringList);
            }
            catch
            {
                // Ignore
            }
        }

        public IEnumerable<App> LoadTiledAppsFromStorage()
        {
            return this.LoadAppsFromStorage(settingKeys.TiledAppsKey);
        }

        public IEnumerable<App> LoadPinnedAppsFromStorage()
        {
            return this.LoadAppsFromStorage(settingKeys.PinnedAppsKey);
        }

        public IEnumerable<App> LoadRecentlyUsedAppsFromStorage()
        {
            return this.LoadAppsFromStorage(settingKeys.RecentlyUsedAppsKey);
        }

        /// <summary>
        /// Whether suggestions to change home-launcher for better experience has been given to the user.
        /// </summary>
        public bool AskedQuestionAboutLauncherChange
        {
            // Reads the stored text flag; it is true only after the setter has been given true at
            // least once.
            get
            {
                return this.GetBool(settingKeys.LauncherChangeQuestionAskedKey);
            }

            set
            {
                // Assigning false does nothing, so once stored the flag stays true; ResetSettings
                // does not remove this key.
                if (value)
                {
                    // Setting False is not required.
                    this.SetBoolAsTrue(settingKeys.LauncherChangeQuestionAskedKey);
                }
            }
        }

        /// <summary>
        /// Returns (and creates) a unique short ID for the current device.
        /// </summary>
        public string GetDeviceIdentifer()
        {
            // An empty string means no id has been stored yet.
            string id = this.GetString(settingKeys.DeviceIdentiferKey);
            if (string.IsNullOrEmpty(id))
            {
                // A GUID in its default text form starts with a group of eight hex digits, so the
                // id is that first group, generated once and then reused.
                id = Guid.NewGuid().ToString().Split("-")[0];
                this.PutString(settingKeys.DeviceIdentiferKey, id);
            }

            return id;
        }

        /// <summary>
        /// Gets the date when the launcher was first installed (running it in Utc).
        /// </summary>
        /// <returns>The Date (UTC) of install.</returns>
        public DateTime GetDateOfInstallInUtc()
        {
            try
            {
                // AssumeUniversal with AdjustToUniversal makes the parsed value come back with a
                // UTC kind, matching the UtcNow value that was stored.
                if(!DateTime.TryParse(this.GetString(settingKeys.TimeOfInstallInUtcKey), CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out DateTime dateOfInstall))
                {
                    DateTime utcTime = DateTime.UtcNow;
                    // The invariant-culture text form keeps whole seconds only, so the first call
                    // returns the exact current time and later calls return that time truncated to
                    // the second.
                    this.PutString(settingKeys.TimeOfInstallInUtcKey, utcTime.ToString(CultureInfo.InvariantCulture));
                    return utcTime;
                }

                return dateOfInstall;
            }
            catch
            {
                // Ignore
            }

            // Reached only when the try throws; this fallback time is not stored, so the next call
            // tries again.
            return DateTime.UtcNow;
        }

        /// <summary>
        /// Reads 0 when nothing is stored; ResetSettings removes this key, which brings it back to
        /// 0.
        /// </summary>
        public int FeatureVersion
        {
            get
            {
                return this.GetInt(settingKeys.FeatureVersionKey);
            }

            set
            {
                this.PutInt(settingKeys.FeatureVersionKey, value);
            }
        }

        public string AppCrashMessageFromLastRun
        {
            // Returns an empty string when no message has been stored.
            get
            {
                return this.GetString(settingKeys.AppCrashMessageKey);
            }

            set
            {
                // Null is ignored, so assigning an empty string is the way to replace a stored
                // message with nothing.
                if (value != null)
                {
                    this.PutString(settingKeys.AppCrashMessageKey, value);
                }
            }
        }

        /// <summary>
        /// Returns null when nothing was ever saved or the key is missing, and otherwise a list in
        /// whatever order the set enumerates; the caller must reorder by SortRank.
        /// </summary>
        private IEnumerable<App> LoadAppsFromStorage(string appKey)
        {
            // This flag is shared by tiled, pinned, recently used and desktop data, so after any
            // one of them is saved the others return an empty-or-null list instead of null from
            // this check.
            if (!this.GetBool(settingKeys.SavedToLocalStorageKey))
            {
                return null;
            }

            ICollection<string> stringList = this.GetStringSet(appKey);
            List<App> appsList = null;
            if (stringList != null)
            {
                appsList = new List<App>();
                foreach (string appString in stringList)
                {
                    try
                    {
                        App app = JsonConvert.DeserializeObject<App>(appString);
                        appsList.Add(app);
                    }
                    catch (Exception ex)
                    {
                        // A bad entry is reported and skipped, so one corrupt app never hides the
                        // rest of the list.
                        BaseUtilities.SendEmailForBenignException(this.MainActivity, ex, "Loading Apps=" + appKey);
                    }
                }
            }

            return appsList;
        }

        /// <summary>
        /// Failures are only logged, so a caller cannot tell whether the metadata was saved.
        /// </summary>
        internal void SaveAppsCustomMetadataToStorage(AppsCustomMetadata appsCustomMetadata)
        {
            try
            {
                string appsCustomMetadataString = JsonConvert.SerializeObject(appsCustomMetadata);
                this.PutString(settingKeys.AppsCustomMetadataKey, appsCustomMetadataString);
            }
            catch (Exception ex)
            {
                // Ignore. 
                Log.Error(TAG, $"SaveAppsCustomMetadataToStorage. Exception: {ex}");
            }
        }

        /// <summary>
        /// Returns the default metadata when nothing is stored or the JSON is malformed; only
        /// JsonReaderException is caught, so other deserialization exceptions reach the caller.
        /// </summary>
        internal AppsCustomMetadata GetAppsCustomMetadataFromStorage()
        {
            string appsCustomMetadataString = this.GetString(settingKeys.AppsCustomMetadataKey);
            AppsCustomMetadata appsMetadata;
            try
            {
                appsMetadata = JsonConvert.DeserializeObject<AppsCustomMetadata>(appsCustomMetadataString);
                if (appsMetadata == null)
                {
                    appsMetadata = AppsCustomMetadata.Default;
                }
            }
            catch (JsonReaderException)
            {
                appsMetadata = AppsCustomMetadata.Default;
            }

            return appsMetadata;
        }

        /// <summary>
        /// Replaces the stored set with the given packages, using the same synchronous write path
        /// as the app lists.
        /// </summary>
        public void SaveHiddenAppsToStorage(HashSet<string> hiddenAppPackages)
        {
            this.PutStringSet(settingKeys.HiddenAppPackagesKey, hiddenAppPackages);
        }

        public HashSet<string> GetHiddenAppsFromStorage()
        {
            // Never returns null: a missing key gives an empty set, and a stored set is copied
            // into a new HashSet.
            ICollection<string> hiddenAppPackages = this.GetStringSet(settingKeys.HiddenAppPackagesKey);
            if (hiddenAppPackages != null)
            {
                return new HashSet<string>(hiddenAppPackages);
            }

            return new HashSet<string>();
        }

        /// <summary>
        /// Unlike the tiled and pinned lists, this path has no try and assigns no SortRank, so a
        /// null list or a null entry throws to the caller.
        /// </summary>
        public void SaveDesktopAppsToStorage(List<DesktopApp> desktopApps)
        {
            this.SetBoolAsTrue(settingKeys.SavedToLocalStorageKey);
            var desktopAppsSerialized = new List<string>();
            foreach (DesktopApp desktopApp in desktopApps)
            {
                desktopAppsSerialized.Add(JsonConvert.SerializeObject(desktopApp));
            }

            this.PutStringSet(settingKeys.DesktopAppsKey, desktopAppsSerialized);
        }

        /// <summary>
        /// Returns null when nothing was saved or the key is missing, and otherwise the desktop
        /// apps in set enumeration order.
        /// </summary>
        public List<DesktopApp> LoadDesktopAppsFromStorage()
        {
            if (!this.GetBool(settingKeys.SavedToLocalStorageKey))
            {
                return null;
            }

            ICollection<string> appStrings = this.GetStringSet(settingKeys.DesktopAppsKey);
            List<DesktopApp> desktopApps = null;
            if (appStrings != null)
            {
                desktopApps = new List<DesktopApp>();
                foreach (string appString in appStrings)
                {
                    try
                    {
                        DesktopApp app = JsonConvert.DeserializeObject<DesktopApp>(appString);
                        // A zero span is raised to 1 so each loaded desktop app covers at least
                        // one cell in each direction.
                        if (app.SpanX == 0)
                        {
                            app.SpanX = 1;
                        }

                        if (app.SpanY == 0)
                        {
                            app.SpanY = 1;
                        }

                        desktopApps.Add(app);
                    }
                    catch (Exception ex)
                    {
                        // The failing JSON string is sent with the report, and the entry is
                        // skipped so the remaining apps still load.
                        BaseUtilities.SendEmailForBenignException(this.MainActivity, ex, "Loading App=" + appString);
                    }
                }
            }

            return desktopApps;
        }

        /// <summary>
        /// Saves the settings.
        /// </summary>
        /// <param name="settings">Settings.</param>
        public void SaveSettings(LauncherSettings settings)
        {
            // Writes under the launcher settings key for the current mode, so a folded independent
            // screen saves to its own per-size entry.
            string json = JsonConvert.SerializeObject(settings);
            this.PutString(settingKeys.LauncherSettingsKey, json);
        }

        /// <summary>
        /// The agnostic settings are stored under one unsuffixed key shared by every screen mode.
        /// </summary>
        public void SaveSettings(LauncherAgnosticSettings settings)
        {
            string json = JsonConvert.SerializeObject(settings);
            this.PutString(settingKeys.AgnosticSettingsKey, json);
        }

        /// <summary>
        /// Any exception is swallowed, so a notification list that cannot be serialized leaves the
        /// previous stored value unchanged.
        /// </summary>
        public void SaveNotificationDataList(NotificationSerializableData notificationDataList)
        {
            try
            {
                string json = JsonConvert.SerializeObject(notificationDataList);
                this.PutString(settingKeys.NotificationDataKey, json);
            }
            catch
            {
                // Ignore
            }
        }

        public NotificationSerializableData LoadNotificationDataList()
        {
            // A missing key gives an empty string; a null result or malformed JSON falls back to
            // the default notification data.
            string notificationDataString = this.GetString(settingKeys.NotificationDataKey);
            NotificationSerializableData notificationData;
            try
            {
                notificationData = JsonConvert.DeserializeObject<NotificationSerializableData>(notificationDataString);
                if (notificationData == null)
                {
                    notificationData = NotificationSerializableData.Default;
                }
            }
            catch (JsonReaderException)
            {
                notificationData = NotificationSerializableData.Default;
            }

            return notificationData;
        }

        /// <summary>
        /// Unlike the notification save, serialization or write exceptions here are not caught.
        /// </summary>
        public void SaveRecycleBinMappingData(RecycleBinSerializableData mappingData)
        {
            string json = JsonConvert.SerializeObject(mappingData);
            this.PutString(settingKeys.RecycleBinDataKey, json);
        }

        public RecycleBinSerializableData LoadRecycleBinMappingData()
        {
            // Falls back to the default mapping data for a null result or malformed JSON; other
            // exceptions reach the caller.
            string recycleBinMappingString = this.GetString(settingKeys.RecycleBinDataKey);
            RecycleBinSerializableData recycleBinMappingData;
            try
            {
                recycleBinMappingData = JsonConvert.DeserializeObject<RecycleBinSerializableData>(recycleBinMappingString);
                if (recycleBinMappingData == null)
                {
                    recycleBinMappingData = RecycleBinSerializableData.DefaultData;
                }
            }
            catch (JsonReaderException)
            {
                recycleBinMappingData = RecycleBinSerializableData.DefaultData;
            }

            return recycleBinMappingData;
        }

        /// <summary>
        /// Also fills in the default user profile name whenever the loaded or default settings have
        /// none.
        /// </summary>
        public LauncherAgnosticSettings LoadLauncherAgnosticSettings()
        {
            string agnosticSettingsString = this.GetString(settingKeys.AgnosticSettingsKey);
            LauncherAgnosticSettings launcherAgnosticSettings;
            try
            {
                launcherAgnosticSettings = JsonConvert.DeserializeObject<LauncherAgnosticSettings>(agnosticSettingsString);
                if (launcherAgnosticSettings == null)
                {
                    // Only the null case marks a new install; malformed JSON also falls back to
                    // the defaults but leaves newInstall unchanged.
                    launcherAgnosticSettings = this.DefaultLauncherAgnosticSettings;
                    newInstall = true;
                }
            }
            catch (JsonReaderException)
            {
                launcherAgnosticSettings = this.DefaultLauncherAgnosticSettings;
            }

            // This runs after either branch, so the default settings object also receives the
            // resource string if its name is empty.
            if (string.IsNullOrEmpty(launcherAgnosticSettings.UserProfileName))
            {
                launcherAgnosticSettings.UserProfileName = this.MainActivity.GetString(Resource.String.personalize_userNameDefault);
            }

            return launcherAgnosticSettings;
        }

        /// <summary>
        /// Loads the settings for the current mode, falls back to the defaults, then repairs each
        /// field that is out of range or unset so callers can use the values directly.
        /// </summary>
        public LauncherSettings LoadLauncherSettings()
        {
            string launcherSettingsString = this.GetString(settingKeys.LauncherSettingsKey);
            LauncherSettings launcherSettings;
            try
            {
                launcherSettings = JsonConvert.DeserializeObject<LauncherSettings>(launcherSettingsString);
                if (launcherSettings == null)
                {
                    launcherSettings = this.DefaultLauncherSettings;
                }
            }
            catch (JsonReaderException)
            {
                launcherSettings = this.DefaultLauncherSettings;
            }

            // Both grid bounds come from resources, so the accepted range can differ between
            // device configurations.
            int cellMinValue = this.MainActivity.Resources.GetInteger(Resource.Integer.personalize_gridMinCells);
            int cellMaxValue = this.MainActivity.Resources.GetInteger(Resource.Integer.personalize_gridMaxCells);
            // Out-of-range values are replaced rather than clamped: with a minimum of 4 and a
            // maximum of 8, a stored 12 becomes 5 for X and a stored 2 becomes 6 for Y.
            if (launcherSettings.CellsCountX < cellMinValue || launcherSettings.CellsCountX > cellMaxValue)
            {
                launcherSettings.CellsCountX = cellMinValue + 1;
            }

            if (launcherSettings.CellsCountY < cellMinValue || launcherSettings.CellsCountY > cellMaxValue)
            {
                launcherSettings.CellsCountY = cellMinValue + 2;
            }

            // Sanitize Calendar Size
            if (launcherSettings.CalendarWidth <= 0)
            {
                launcherSettings.CalendarWidth = this.MainActivity.DeviceConstants.DefaultCalendarWidth;
            }

            if (launcherSettings.CalendarHeight <= 0)
            {
                launcherSettings.CalendarHeight = this.MainActivity.DeviceConstants.DefaultCalendarHeight;
            }

            // Sanitize Search View Size
            if (launcherSettings.SearchViewHeight <= 0)
            {
                launcherSettings.SearchViewHeight = this.MainActivity.DeviceConstants.DefaultSearchViewHeight;
            }

            if (launcherSettings.SearchViewWidth <= 0)
            {
                launcherSettings.SearchViewWidth = this.MainActivity.DeviceConstants.DefaultSearchViewWidth;
            }

            // Sanitize Widget View Size
            if (launcherSettings.WidgetViewHeight <= 0)
            {
                launcherSettings.WidgetViewHeight = this.MainActivity.DeviceConstants.DefaultWidgetViewHeight;
            }

            if (launcherSettings.WidgetViewWidth <= 0)
            {
                launcherSettings.WidgetViewWidth = this.MainActivity.DeviceConstants.DefaultWidgetViewWidth;
            }

            // Sanitize Contacts view Size
            if (launcherSettings.ContactsViewHeight <= 0)
            {
                launcherSettings.ContactsViewHeight = this.MainActivity.DeviceConstants.DefaultContactsViewHeight;
            }

            if (launcherSettings.ContactsViewWidth <= 0)
            {
                launcherSettings.ContactsViewWidth = this.MainActivity.DeviceConstants.DefaultContactsViewWidth;
            }

            // Sanitize Notification size
            if (launcherSettings.NotificationHeight <= 0)
            {
                launcherSettings.NotificationHeight = this.MainActivity.DeviceConstants.DefaultNotificationHeight;
            }

            // Sanitize Taskbar thickness
            if (launcherSettings.TaskbarThickness == 0)
            {
                // The taskbar thickness defaults to the device's button size.
                launcherSettings.TaskbarThickness = this.MainActivity.DeviceConstants.ButtonSize;
            }
            if (launcherSettings.StartViewHeight == 0)
            {
                launcherSettings.StartViewHeight = this.MainActivity.DeviceConstants.StartViewDefaultHeight;
            }

            if (launcherSettings.StartViewWidth == 0)
            {
                launcherSettings.StartViewWidth = this.MainActivity.DeviceConstants.StartViewDefaultWidth;
            }

            if (launcherSettings.StartViewWin11Height == 0)
            {
                launcherSettings.StartViewWin11Height = this.MainActivity.DeviceConstants.StartViewWin11DefaultHeight;
            }

            if (launcherSettings.StartViewWin11Width == 0)
            {
                launcherSettings.StartViewWin11Width = this.MainActivity.DeviceConstants.StartViewWin11DefaultWidth;
            }

            if (launcherSettings.ScreenInitialMargin == 0)
            {
                launcherSettings.ScreenInitialMargin = this.MainActivity.DeviceConstants.DefaultDesktopPadding;
            }

            if (launcherSettings.TileWidth == 0)
            {
                launcherSettings.TileWidth = this.MainActivity.DeviceConstants.TileControlTileWidth;
            }

            // The Win11 tile width shares its default with the other tile width.
            if (launcherSettings.TileWin11Width == 0)
            {
                launcherSettings.TileWin11Width = this.MainActivity.DeviceConstants.TileControlTileWidth;
            }

            // Only the upper bound is enforced; low values are kept as they are.
            if (launcherSettings.TransparencyPercentage > this.MainActivity.DeviceConstants.MaxTransparencyPercentage)
            {
                launcherSettings.TransparencyPercentage = this.MainActivity.DeviceConstants.MaxTransparencyPercentage;
            }

            if (launcherSettings.CalendarAgendaViewSize == 0)
            {
                launcherSettings.CalendarAgendaViewSize = this.MainActivity.DeviceConstants.DefaultCalendarAgendaViewSize;
            }

            // Zero means unset and takes the default; any other value is clamped into the
            // min-to-max range, so a size below the minimum becomes the minimum.
            if (launcherSettings.DesktopAppSize == 0)
            {
                launcherSettings.DesktopAppSize = this.MainActivity.DeviceConstants.AppDefaultSize;
            }
            else if (launcherSettings.DesktopAppSize < this.MainActivity.DeviceConstants.AppMinSize)
            {
                launcherSettings.DesktopAppSize = this.MainActivity.DeviceConstants.AppMinSize;
            }
            else if (launcherSettings.DesktopAppSize > this.MainActivity.DeviceConstants.AppMaxSize)
            {
                launcherSettings.DesktopAppSize = this.MainActivity.DeviceConstants.AppMaxSize;
            }

            if (launcherSettings.StartPanelAppSize == 0)
            {
                launcherSettings.StartPanelAppSize = this.MainActivity.DeviceConstants.AppDefaultSize;
            }
            else if (launcherSettings.StartPanelAppSize < this.MainActivity.DeviceConstants.AppMinSize)
            {
                launcherSettings.StartPanelAppSize = this.MainActivity.DeviceConstants.AppMinSize;
            }
            else if (launcherSettings.StartPanelAppSize > this.MainActivity.DeviceConstants.AppMaxSize)
            {
                launcherSettings.StartPanelAppSize = this.MainActivity.DeviceConstants.AppMaxSize;
            }

            // Label sizes follow the same zero-default-then-clamp rule using the label bounds.
            if (launcherSettings.DesktopAppLabelSize == 0)
            {
                launcherSettings.DesktopAppLabelSize = this.MainActivity.DeviceConstants.AppLabelDefaultSize;
            }
            else if (launcherSettings.DesktopAppLabelSize < this.MainActivity.DeviceConstants.AppLabelMinSize)
            {
                launcherSettings.DesktopAppLabelSize = this.MainActivity.DeviceConstants.AppLabelMinSize;
            }
            else if (launcherSettings.DesktopAppLabelSize > this.MainActivity.DeviceConstants.AppLabelMaxSize)
            {
                launcherSettings.DesktopAppLabelSize = this.MainActivity.DeviceConstants.AppLabelMaxSize;
            }

            if (launcherSettings.StartPanelAppLabelSize == 0)
            {
                launcherSettings.StartPanelAppLabelSize = this.MainActivity.DeviceConstants.AppLabelDefaultSize;
            }
            else if (launcherSettings.StartPanelAppLabelSize < this.MainActivity.DeviceConstants.AppLabelMinSize)
            {
                launcherSettings.StartPanelAppLabelSize = this.MainActivity.DeviceConstants.AppLabelMinSize;
            }
            else if (launcherSettings.StartPanelAppLabelSize > this.MainActivity.DeviceConstants.AppLabelMaxSize)
            {
                launcherSettings.StartPanelAppLabelSize = this.MainActivity.DeviceConstants.AppLabelMaxSize;
            }

            // Here an out-of-range value is reset to the default, not clamped to the nearest
            // bound.
            if (launcherSettings.TiledAppsColumnsCount < this.MainActivity.DeviceConstants.PinnedAppsColumnsCountMin ||
                launcherSettings.TiledAppsColumnsCount > this.MainActivity.DeviceConstants.PinnedAppsColumnsCountMax)
            {
                launcherSettings.TiledAppsColumnsCount = this.MainActivity.DeviceConstants.PinnedAppsColumnsCountDefault;
            }

            // The index must point into the wallpaper list; anything outside it becomes 0, the
            // first wallpaper.
            if (launcherSettings.WinXWallpaperIndex >= PersonalizeSettingsData.WallPaperDrawables.Count || launcherSettings.WinXWallpaperIndex < 0)
            {
                launcherSettings.WinXWallpaperIndex = 0;
            }

            // Only 1 through 23 hours are kept; 0 or 24, for example, both become 1.
            if (launcherSettings.SlideshowTimerHours >= 24 || launcherSettings.SlideshowTimerHours < 1)
            {
                launcherSettings.SlideshowTimerHours = 1;
            }

            // The default quick actions are applied only when the list is null; an empty list is
            // kept as it is.
            if (launcherSettings.SelectedQuickActions == null)
            {
                launcherSettings.SelectedQuickActions = new List<int>()
                {
                    (int)QuickActionType.Search,
                    (int)QuickActionType.Power_Solid,
                    (int)QuickActionType.AndroidSettings_Solid,
                    (int)QuickActionType.LockScreen_Solid,
                    (int)QuickActionType.Wifi_Solid,
                    (int)QuickActionType.Sound_Solid,
                    (int)QuickActionType.Flashlight_Solid,
                    (int)QuickActionType.ScreenOrientation_Solid,
                    (int)QuickActionType.Notifications_Solid,
                    (int)QuickActionType.WinXSettingsPanel_Solid,
                    (int)QuickActionType.ScreensaverActivation_Solid,
                };
            }

            // As with the quick actions, only a null gesture list is replaced.
            if (launcherSettings.SelectedGestures == null)
            {
                launcherSettings.SelectedGestures = new List<GestureAction>()
                {
                    GestureAction.ShowStartPanel,
                    GestureAction.ShowQuickAction,
                    GestureAction.ShowSearchView,
                    GestureAction.ShowAndroidStatusBar,
                };
            }

            if (launcherSettings.LiveWallperSettings == null)
            {
                launcherSettings.LiveWallperSettings = new LiveWallperSettings();
            }

            if (launcherSettings.SelectedCalendars == null)
            {
                launcherSettings.SelectedCalendars = new HashSet<long>();
            }

            // ParseColor is used only to check the format; its result is discarded and a valid
            // color string is kept unchanged.
            try
            {
               Color.ParseColor(launcherSettings.ThemeColor);
            }
            catch
            {
                // When parsing throws, the value is read as a palette index: "3" picks
                // ThemeColors[3], while a non-numeric value leaves the index at 0 and picks the
                // first entry.
                int.TryParse(launcherSettings.ThemeColor, out int themeColorIndex);
                launcherSettings.ThemeColor = PersonalizeSettingsData.ThemeColors[themeColorIndex];
            }

            try
            {
                Color.ParseColor(launcherSettings.TilesColor);
            }
            catch
            {
                int.TryParse(launcherSettings.TilesColor, out int tileColorIndex);
                // The tile, badge and desktop colors use the same index fallback, each with its
                // own palette.
                launcherSettings.TilesColor = PersonalizeSettingsData.TileColors[tileColorIndex];
            }

            try
            {
                Color.ParseColor(launcherSettings.BadgeColor);
            }
            catch
            {
                int.TryParse(launcherSettings.BadgeColor, out int badgeColorIndex);
                launcherSettings.BadgeColor = PersonalizeSettingsData.BadgeColors[badgeColorIndex];
            }

            try
            {
                Color.ParseColor(launcherSettings.DesktopColor);
            }
            catch
            {
                int.TryParse(launcherSettings.DesktopColor, out int desktopColorIndex);
                launcherSettings.DesktopColor = PersonalizeSettingsData.DesktopColors[desktopColorIndex];
            }

            return launcherSettings;
        }
        /// <summary>
        /// Runs its body only once; a managed dispose clears only the activity reference, leaving
        /// the preferences and the key helper as they are.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if(!this.disposedValue)
            {
                if (disposing)
                {
                    this.MainActivity = null;
                }

                this.disposedValue = true;
            }
        }

        /// <summary>
        /// Suppresses finalization even though no finalizer is declared here, so the call has
        /// effect only if a derived class adds one.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
