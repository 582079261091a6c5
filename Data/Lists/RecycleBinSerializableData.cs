using Android.Util;
using Com.TalmeRex.Launcher.WinX.Services;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Com.TalmeRex.Launcher.WinX.Data.Lists
{
    /// <summary>
    /// The recycle bin's record of where each deleted item came from (its path inside the recycle
    /// bin folder to its original path), kept through LocalStorageServiceBase, and whether the bin
    /// holds anything, which picks its icon.
    /// </summary>
    public class RecycleBinSerializableData
    {
        private static readonly string TAG = "TalmeRexWinX_" + typeof(RecycleBinSerializableData).Name;

        private readonly object syncObject = new object();
        private MainActivityBase mainActivity;
        private LocalStorageServiceBase localStorageService;
        private bool? lastFillState;

        /// <summary>
        /// Raised when the bin goes from empty to holding something, or back.
        /// </summary>
        public event EventHandler RecycleBinFillStateChanged;

        /// <summary>
        /// Path in the recycle bin folder to the original path of the item.
        /// </summary>
        [JsonProperty("recycleBinMappings")]
        public Dictionary<string, string> RecycleBinMappings { get; set; } = new Dictionary<string, string>();

        /// <summary>
        /// A new empty record on every read.
        /// </summary>
        [JsonIgnore]
        public static RecycleBinSerializableData DefaultData => new RecycleBinSerializableData();

        /// <summary>
        /// True when the recycle bin folder holds no item.
        /// </summary>
        private bool IsRecycleBinEmpty
        {
            get
            {
                try
                {
                    string folder = mainActivity?.MemoryService?.RecycleBinFolderPath;
                    if (!string.IsNullOrEmpty(folder) && Directory.Exists(folder))
                    {
                        return !Directory.EnumerateFileSystemEntries(folder).Any();
                    }
                }
                catch (Exception exception)
                {
                    Log.Error(TAG, $"IsRecycleBinEmpty. Exception: {exception}");
                }

                lock (syncObject)
                {
                    return RecycleBinMappings.Count == 0;
                }
            }
        }

        /// <summary>
        /// The icon of the recycle bin: full or empty.
        /// </summary>
        [JsonIgnore]
        public int RecycleBinIconResource => IsRecycleBinEmpty ? Resource.Drawable.recycle_bin_empty : Resource.Drawable.recycle_bin_full;

        /// <summary>
        /// The stored record for this activity.
        /// </summary>
        public static RecycleBinSerializableData GetInstance(MainActivityBase mainActivity, LocalStorageServiceBase localStorageService)
        {
            var recycleBinData = localStorageService.LoadRecycleBinMappingData() ?? DefaultData;
            recycleBinData.RecycleBinMappings ??= new Dictionary<string, string>();
            recycleBinData.mainActivity = mainActivity;
            recycleBinData.localStorageService = localStorageService;
            return recycleBinData;
        }

        /// <summary>
        /// Records that the item now at recycleBinPath came from originalPath.
        /// </summary>
        public void AddMapping(string recycleBinPath, string originalPath)
        {
            lock (syncObject)
            {
                RecycleBinMappings[recycleBinPath] = originalPath;
            }

            Save();
        }

        /// <summary>
        /// Where the item at recycleBinPath came from; null when it is not known.
        /// </summary>
        public string GetOriginalPath(string recycleBinPath)
        {
            lock (syncObject)
            {
                return recycleBinPath != null && RecycleBinMappings.TryGetValue(recycleBinPath, out string originalPath) ? originalPath : null;
            }
        }

        /// <summary>
        /// Forgets the item (restored or deleted for good).
        /// </summary>
        public void RemoveMapping(string recycleBinPath)
        {
            lock (syncObject)
            {
                if (recycleBinPath == null || !RecycleBinMappings.Remove(recycleBinPath))
                {
                    return;
                }
            }

            Save();
        }

        /// <summary>
        /// Tells the subscribers when the bin became empty or not empty since the last check.
        /// </summary>
        public void CheckRecycleBinFillState()
        {
            bool isEmpty = IsRecycleBinEmpty;
            if (lastFillState != isEmpty)
            {
                lastFillState = isEmpty;
                RecycleBinFillStateChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        private void Save()
        {
            try
            {
                localStorageService?.SaveRecycleBinMappingData(this);
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"Save. Exception: {exception}");
            }

            CheckRecycleBinFillState();
        }
    }
}
