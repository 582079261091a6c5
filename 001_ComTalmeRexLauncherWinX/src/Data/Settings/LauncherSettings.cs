using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Com.TalmeRex.Launcher.WinX.Services;
using Com.TalmeRex.Launcher.WinX.Utility;
using Android.Content;

namespace Com.TalmeRex.Launcher.WinX.Data.Settings
{
    /// <summary>
    /// Persisted launcher preferences. Every setter writes the whole object through the storage
    /// service before raising its change event, so listeners always see values that are already
    /// saved.
    /// </summary>
    public class LauncherSettings
    {
        /// <summary>
        /// Excluded from JSON so the storage dependency is never written into the settings file; it
        /// is attached after loading instead.
        /// </summary>
        [JsonIgnore]
        private LocalStorageService localStorageService;

        /// <summary>
        /// Handlers return a Task, but the setters invoke events without awaiting, so a handler's
        /// asynchronous work may still be running when the setter returns.
        /// </summary>
        public delegate Task EventHandlerAsync(object sender, EventArgs e);

        public event EventHandlerAsync TransparencyChanged;
        public event EventHandlerAsync DesktopAppSizeChanged;
        public event EventHandlerAsync ThemeColorChanged;
        public event EventHandlerAsync TilesColorChanged;
        public event EventHandlerAsync DesktopBackgroundChanged;
        public event EventHandlerAsync HideDesktopTitleBarSettingChanged;
        public event EventHandlerAsync DarkAppLabelsSettingChanged;
        public event EventHandlerAsync CellsCountChanged;
        public event EventHandlerAsync PinnedAppsColumnsCountChanged;
        public event EventHandlerAsync PinnedAppsLabelHideSettingChanged;

        /// <summary>
        /// The JSON names are the stored keys; renaming one makes previously saved values load as
        /// defaults.
        /// </summary>
        [JsonProperty("transparency")]
        public int TransparencyPercentage { get; set; } = 0;

        [JsonProperty("wallPaperIndex")]
        public int WinXWallpaperIndex { get; set; } = 0;

        [JsonProperty("themeColor")]
        public int ThemeColor { get; set; } = 0;

        [JsonProperty("desktopColor")]
        public int DesktopColor { get; set; } = 0;

        [JsonProperty("tilesColor")]
        public int TilesColor { get; set; } = 0;

        [JsonProperty("searchEngine")]
        public int SearchEngine { get; set; } = 0;

        /// <summary>
        /// No initializer, so a fresh object gets the first enum member, WinXWallpaper.
        /// </summary>
        [JsonProperty("backgroundType")]
        public DesktopBackgroundType DesktopBackgroundType { get; set; }

        [JsonProperty("hideDesktopTitleBar")]
        public bool HideDesktopTitleBar { get; set; }

        /// <summary>
        /// Stored under the key "appLabelBorder" even though the property is named DarkAppLabels;
        /// keep the key to stay compatible with saved data.
        /// </summary>
        [JsonProperty("appLabelBorder")]
        public bool DarkAppLabels { get; set; }

        /// <summary>
        /// Null unless set or loaded; readers must handle a missing list.
        /// </summary>
        [JsonProperty("selectedQuickActions")]
        public List<int> SelectedQuickActions { get; set; }

        [JsonProperty("startSlideshow")]
        public bool StartSlideshow { get; set; }

        [JsonProperty("lockPinnedApps")]
        public bool LockPinnedApps { get; set; }

        [JsonProperty("hidePinnedAppsLabel")]
        public bool HidePinnedAppsLabel { get; set; }

        [JsonProperty("cellsX")]
        public int CellsCountX { get; set; }

        [JsonProperty("pinnedAppsColumnsCount")]
        public int PinnedAppsColumnsCount { get; set; }

        [JsonProperty("recentviewAppsCount")]
        public int RecentViewAppsCount { get; set; }

        [JsonProperty("slideshowTimerHours")]
        public int SlideshowTimerHours { get; set; }

        [JsonProperty("cellsY")]
        public int CellsCountY { get; set; }

        [JsonProperty("appSize")]
        public int DesktopAppSize { get; set; }

        /// <summary>
        /// Returns a new object on every access, so callers can modify it freely. Its storage
        /// service is unset, so calling a setter on it before GetInstance assigns one would fail.
        /// </summary>
        [JsonIgnore]
        public static LauncherSettings DefaultSettings { get => new LauncherSettings() { TransparencyPercentage = 0, DesktopBackgroundType = DesktopBackgroundType.WinXWallpaper, RecentViewAppsCount = 5 }; }

        /// <summary>
        /// The only path that attaches the storage service; settings built any other way cannot
        /// save.
        /// </summary>
        public static LauncherSettings GetInstance(LocalStorageService localStorageService)
        {
            var instance = localStorageService.LoadLauncherSettings();
            instance.localStorageService = localStorageService;
            return instance;
        }

        public void SetTransparency(int transparencyPercentage)
        {
            TransparencyPercentage = transparencyPercentage;
            localStorageService.SaveSettings(this);
            TransparencyChanged?.Invoke(this, new EventArgs());
        }

        public void SetDesktopAppSize(int desktopAppSize)
        {
            DesktopAppSize = desktopAppSize;
            localStorageService.SaveSettings(this);
            DesktopAppSizeChanged?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// The setters that compare first skip the save and the event when the value is unchanged;
        /// the Set methods below always save and notify.
        /// </summary>
        public void UpdateHideDesktopTitleBarSetting(bool newSetting)
        {
            if (HideDesktopTitleBar != newSetting)
            {
                HideDesktopTitleBar = newSetting;
                localStorageService.SaveSettings(this);
                HideDesktopTitleBarSettingChanged?.Invoke(this, new EventArgs());
            }
        }

        /// <summary>
        /// Raises DesktopBackgroundChanged, because the slideshow changes what the background
        /// shows.
        /// </summary>
        public void UpdateStartSlideshowSetting(bool newSetting)
        {
            if (StartSlideshow != newSetting)
            {
                StartSlideshow = newSetting;
                localStorageService.SaveSettings(this);
                DesktopBackgroundChanged?.Invoke(this, new EventArgs());
            }
        }

        public void UpdateDarkAppLabelsSetting(bool newSetting)
        {
            if (DarkAppLabels != newSetting)
            {
                DarkAppLabels = newSetting;
                localStorageService.SaveSettings(this);
                DarkAppLabelsSettingChanged?.Invoke(this, new EventArgs());
            }
        }

        /// <summary>
        /// Only saves; no event exists for this setting, so views read it when they need it.
        /// </summary>
        public void UpdateLockPinningAppsSetting(bool newSetting)
        {
            if (LockPinnedApps != newSetting)
            {
                LockPinnedApps = newSetting;
                localStorageService.SaveSettings(this);
            }
        }

        internal void UpdateHidePinningAppsLabelSetting(bool newSetting)
        {
            if (HidePinnedAppsLabel != newSetting)
            {
                HidePinnedAppsLabel = newSetting;
                localStorageService.SaveSettings(this);
                PinnedAppsLabelHideSettingChanged?.Invoke(this, new EventArgs());
            }
        }

        internal void SetBackgroundAsWinXWallpaper()
        {
            DesktopBackgroundType = DesktopBackgroundType.WinXWallpaper;
            localStorageService.SaveSettings(this);
            DesktopBackgroundChanged?.Invoke(this, new EventArgs());
        }

        public void SetBackgroundAsSystemWallpaper()
        {
            DesktopBackgroundType = DesktopBackgroundType.SystemWallpaper;
            localStorageService.SaveSettings(this);
            DesktopBackgroundChanged?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Choosing a colour also switches the background type to Color, so one event covers both
        /// changes.
        /// </summary>
        public void SetDesktopColor(int colorPosition)
        {
            DesktopBackgroundType = DesktopBackgroundType.Color;
            DesktopColor = colorPosition;
            localStorageService.SaveSettings(this);
            DesktopBackgroundChanged?.Invoke(this, new EventArgs());
        }

        public void SetThemeColor(int colorPosition)
        {
            ThemeColor = colorPosition;
            localStorageService.SaveSettings(this);
            ThemeColorChanged?.Invoke(this, new EventArgs());
        }

        public void SetTilesColor(int colorPosition)
        {
            TilesColor = colorPosition;
            localStorageService.SaveSettings(this);
            TilesColorChanged?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Only sets the index; the background type is left as it is, so the new wallpaper is shown
        /// only when the type is WinXWallpaper.
        /// </summary>
        public void SetDefaultWallpaperIndex(int wallPaperPosition)
        {
            WinXWallpaperIndex = wallPaperPosition;
            localStorageService.SaveSettings(this);
            DesktopBackgroundChanged?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// No event is raised; consumers read SearchEngine when they need it.
        /// </summary>
        public void SetSearchEngine(int searchEnginePosition)
        {
            SearchEngine = searchEnginePosition;
            localStorageService.SaveSettings(this);
        }

        /// <summary>
        /// X and Y share one CellsCountChanged event, so changing both raises it twice.
        /// </summary>
        public void SetGridCellsCountX(int gridCellsX)
        {
            CellsCountX = gridCellsX;
            localStorageService.SaveSettings(this);
            CellsCountChanged?.Invoke(this, new EventArgs());
        }

        public void SetGridCellsCountY(int gridCellsY)
        {
            CellsCountY = gridCellsY;
            localStorageService.SaveSettings(this);
            CellsCountChanged?.Invoke(this, new EventArgs());
        }

        internal void SetRecentViewAppsCount(int value)
        {
            RecentViewAppsCount = value;
            localStorageService.SaveSettings(this);
        }

        internal void SetPinnedAppsColumnsCount(int value)
        {
            PinnedAppsColumnsCount = value;
            localStorageService.SaveSettings(this);
            PinnedAppsColumnsCountChanged?.Invoke(this, new EventArgs());
        }

        internal void SetSlideshowTimerHours(int value)
        {
            SlideshowTimerHours = value;
            localStorageService.SaveSettings(this);
        }

        /// <summary>
        /// Stores the caller's list reference; later changes to that list are not saved until
        /// another save happens.
        /// </summary>
        internal void SetSelectedQuickActions(List<int> value)
        {
            SelectedQuickActions = value;
            localStorageService.SaveSettings(this);
        }
    }
}
