using Android.Graphics;
using Com.TalmeRex.Launcher.WinX.Services;
using Com.TalmeRex.Launcher.WinX.Utility;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Com.TalmeRex.Launcher.WinX.Data.Settings
{
    /// <summary>
    /// Settings shared by every screen of the device, saved under one key whatever the fold state:
    /// the user profile, the search history and the folding-device state that decides which
    /// per-screen keys LocalStorageServiceBase uses. Every setter saves the whole object.
    /// </summary>
    public class LauncherAgnosticSettings
    {
        /// <summary>
        /// Excluded from JSON; attached by GetInstance after loading.
        /// </summary>
        [JsonIgnore]
        private LocalStorageServiceBase localStorageService;

        /// <summary>
        /// Empty names are filled from the localized default on every load.
        /// </summary>
        [JsonProperty("userProfileName")]
        public string UserProfileName { get; set; }

        /// <summary>
        /// Null means the default profile picture.
        /// </summary>
        [JsonProperty("userProfileIcon")]
        [JsonConverter(typeof(BitmapJsonConverter))]
        public Bitmap UserProfileIcon { get; set; }

        /// <summary>
        /// Past search queries, newest first.
        /// </summary>
        [JsonProperty("searchHistory")]
        public List<string> SearchHistory { get; set; } = new List<string>();

        [JsonProperty("isFoldingDevice")]
        public bool IsFoldingDevice { get; set; }

        /// <summary>
        /// When on (and the device folds), each screen size keeps its own layout and settings.
        /// </summary>
        [JsonProperty("enableFrontScreenIndependence")]
        public bool EnableFrontScreenIndependence { get; set; }

        [JsonProperty("deviceFoldStatus")]
        public DeviceFoldStatus DeviceFoldStatusSetting { get; set; } = DeviceFoldStatus.FullOpen;

        /// <summary>
        /// The only path that attaches the storage service; settings built any other way cannot
        /// save.
        /// </summary>
        public static LauncherAgnosticSettings GetInstance(LocalStorageServiceBase localStorageService)
        {
            var instance = localStorageService.LoadLauncherAgnosticSettings();
            instance.localStorageService = localStorageService;
            return instance;
        }

        public void UpdateUserProfileNameSetting(string userProfileName)
        {
            if (UserProfileName != userProfileName)
            {
                UserProfileName = userProfileName;
                localStorageService.SaveSettings(this);
            }
        }

        /// <summary>
        /// Null goes back to the default picture.
        /// </summary>
        public void SetUserProfileIcon(Bitmap userProfileIcon)
        {
            UserProfileIcon = userProfileIcon;
            localStorageService.SaveSettings(this);
        }

        /// <summary>
        /// Puts the query first in the history; an equal older query is dropped.
        /// </summary>
        public void AddToSearchHistory(string query)
        {
            SearchHistory ??= new List<string>();
            SearchHistory.Remove(query);
            SearchHistory.Insert(0, query);
            localStorageService.SaveSettings(this);
        }

        /// <summary>
        /// Removes one query from the history, or all of them when the query is null.
        /// </summary>
        public void ClearSearchHistory(string query)
        {
            if (query == null || SearchHistory == null)
            {
                SearchHistory = new List<string>();
            }
            else
            {
                SearchHistory.Remove(query);
            }

            localStorageService.SaveSettings(this);
        }
    }
}
