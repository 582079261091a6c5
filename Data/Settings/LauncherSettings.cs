/*
 * Keeps the launcher's preferences in one object whose properties map to JSON keys, and loads and
 * saves that object as a whole through a storage service. GetInstance asks the service for the
 * stored object and then attaches the service to it. The Set and Update methods change one value
 * and pass the entire object back to the service. Many of them then raise a change event that
 * views subscribe to. Some compare first and do nothing on an unchanged value, some always save,
 * and some save without raising any event. Computed properties such as IsDarkMode, the two style
 * flags and the tiled-app aliases are JsonIgnore, so only the stored values are written.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Com.TalmeRex.Launcher.WinX.Services;
using Com.TalmeRex.Launcher.WinX.Utility;
using Android.Content;
using Android.Graphics;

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
        private LocalStorageServiceBase localStorageService;

        /// <summary>
        /// Handlers return a Task, but the setters invoke events without awaiting, so a handler's
        /// asynchronous work may still be running when the setter returns.
        /// </summary>
        public delegate Task EventHandlerAsync(object sender, EventArgs e);

        /// <summary>
        /// EventHandler events run every subscribed handler synchronously inside the setter, before
        /// the setter returns. So a slow or throwing handler delays or interrupts the setter after
        /// the value has already been stored.
        /// </summary>
        public event EventHandler TransparencyChanged;
        public event EventHandler DesktopAppSizeChanged;
        /// <summary>
        /// Raised by SetThemeColor and by UpdateTakeWallpaperThemeSetting, so a handler cannot tell
        /// from the event alone whether the colour or the wallpaper-theme flag changed.
        /// </summary>
        public event EventHandler ThemeColorChanged;
        /// <summary>
        /// When several async handlers are attached, Invoke starts each one in turn. Each runs up
        /// to its first await before the next is called, and the setter returns once all have
        /// reached that point.
        /// </summary>
        public event EventHandlerAsync TilesColorChanged;
        /// <summary>
        /// Raised by five methods: the two wallpaper choices, SetDesktopColor,
        /// SetDefaultWallpaperIndex and UpdateStartSlideshowSetting. Handlers should re-read
        /// DesktopBackgroundType together with the index, colour and slideshow values.
        /// </summary>
        public event EventHandler DesktopBackgroundChanged;
        public event EventHandler HideDesktopTitleBarSettingChanged;
        public event EventHandler DarkAppLabelsSettingChanged;
        public event EventHandler CellsCountChanged;
        public event EventHandlerAsync PinnedAppsColumnsCountChanged;
        public event EventHandlerAsync PinnedAppsLabelHideSettingChanged;
        public event EventHandler TaskbarTransparencyChanged;
        public event EventHandler TaskbarThicknessChanged;
        /// <summary>
        /// Shared by six setters: start view width and height for both styles, plus both tile
        /// widths. A handler cannot tell which dimension changed and should re-read all of them.
        /// </summary>
        public event EventHandler StartViewSizeChanged;
        public event EventHandler CurrentTaskbarPositionChanged;
        public event EventHandler LauncherStyleChanged;
        public event EventHandler HideTaskBarSettingChanged;
        public event EventHandler ShowCellSignalButtonSettingChanged;
        public event EventHandler ShowBluetoothButtonSettingChanged;
        public event EventHandler AlignWin11AppTrayToStartSettingChanged;
        public event EventHandler HideContactsButtonSettingChanged;
        public event EventHandler LeaveSpaceForRoundedCornersSettingChanged;
        public event EventHandler HideCortanaButtonSettingChanged;
        public event EventHandler HideWifiButtonSettingChanged;
        public event EventHandler ShowRecentAppsOnTaskbarSettingChanged;
        public event EventHandler HideVolumeButtonSettingChanged;
        public event EventHandler HideBatteryButtonSettingChanged;
        public event EventHandler HideDateTimeButtonSettingChanged;
        public event EventHandler CollapseSystemTraySettingChanged;
        public event EventHandler ShowAndroidNavigationBarSettingChanged;
        public event EventHandler WindowsStartButtonIconChanged;
        public event EventHandler DesktopAppLabelSizeChanged;
        public event EventHandler HideDesktopAppsLabelSettingChanged;
        public event EventHandler HideDesktopFoldersLabelSettingChanged;
        public event EventHandler HidePageMarkerSettingChanged;
        public event EventHandler KeepLabelAlwaysBelowIconSettingChanged;
        public event EventHandler ScreenInitialMarginChanged;

        /// <summary>
        /// The JSON names are the stored keys; renaming one makes previously saved values load as
        /// defaults.
        /// </summary>
        [JsonProperty("transparency")]
        public int TransparencyPercentage { get; set; } = 0;

        [JsonProperty("wallPaperIndex")]
        public int WinXWallpaperIndex { get; set; } = 0;

        /// <summary>
        /// Null in a fresh object and in DefaultSettings. SetThemeColor stores whatever string it
        /// is given, with no format check here.
        /// </summary>
        [JsonProperty("themeColor")]
        public string ThemeColor { get; set; }

        /// <summary>
        /// Meaningful together with DesktopBackgroundType; SetDesktopColor sets both in one save,
        /// while switching to a wallpaper keeps the old colour stored.
        /// </summary>
        [JsonProperty("desktopColor")]
        public string DesktopColor { get; set; }

        /// <summary>
        /// Changed through SetTilesColor, which raises the async TilesColorChanged rather than a
        /// plain event.
        /// </summary>
        [JsonProperty("tilesColor")]
        public string TilesColor { get; set; }

        /// <summary>
        /// Kept as a plain position number; SetSearchEngine stores it and raises no event.
        /// </summary>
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

        /// <summary>
        /// DefaultSettings does not set the grid size, so a fresh object has 0 columns and 0 rows
        /// until something assigns them.
        /// </summary>
        [JsonProperty("cellsX")]
        public int CellsCountX { get; set; }

        /// <summary>
        /// Read and written under two names: TiledAppsColumnsCount maps to this same property, so
        /// both names always hold the same number.
        /// </summary>
        [JsonProperty("pinnedAppsColumnsCount")]
        public int PinnedAppsColumnsCount { get; set; }

        /// <summary>
        /// A plain new object holds 0, while DefaultSettings sets 5; code that builds settings with
        /// new rather than DefaultSettings gets the zero.
        /// </summary>
        [JsonProperty("recentviewAppsCount")]
        public int RecentViewAppsCount { get; set; }

        [JsonProperty("slideshowTimerHours")]
        public int SlideshowTimerHours { get; set; }

        [JsonProperty("cellsY")]
        public int CellsCountY { get; set; }

        [JsonProperty("appSize")]
        public int DesktopAppSize { get; set; }

        /// <summary>
        /// Assigning a property like this one directly does not save anything; the new value
        /// reaches storage only with the next SaveSettings call made by any setter.
        /// </summary>
        [JsonProperty("badgeColor")]
        public string BadgeColor { get; set; }

        /// <summary>
        /// The taskbar has its own transparency, apart from TransparencyPercentage, which the
        /// panels and windows use.
        /// </summary>
        [JsonProperty("taskbarTransparency")]
        public int TaskbarTransparencyPercentage { get; set; }

        /// <summary>
        /// 0 means unset; loading replaces it with the device's button size.
        /// </summary>
        [JsonProperty("taskbarThickness")]
        public int TaskbarThickness { get; set; }

        /// <summary>
        /// A plain new object holds the enum's zero value; DefaultSettings picks Bottom.
        /// UpdateCurrentTaskbarPosition is the compare-and-save way to change it.
        /// </summary>
        [JsonProperty("taskbarPosition")]
        public TaskbarPosition CurrentTaskbarPosition { get; set; }

        /// <summary>
        /// DefaultSettings picks Win10Modern. IsWindows11Mode, IsLegacyWindows10Mode and
        /// GetTileWidth all derive from this one value.
        /// </summary>
        [JsonProperty("launcherStyle")]
        public LauncherStyle LauncherStyle { get; set; }

        /// <summary>
        /// Recomputed on each read, so it flips as soon as LauncherStyle is assigned, including by
        /// direct assignment that neither saves nor notifies.
        /// </summary>
        [JsonIgnore]
        public bool IsWindows11Mode { get => LauncherStyle == LauncherStyle.Win11; }

        /// <summary>
        /// Both mode flags are false for any other style, such as Win10Modern.
        /// </summary>
        [JsonIgnore]
        public bool IsLegacyWindows10Mode { get => LauncherStyle == LauncherStyle.Win10Legacy; }

        /// <summary>
        /// System follows the device's night mode, read at the time of the call.
        /// </summary>
        [JsonProperty("colorScheme")]
        public ColorScheme SelectedColorScheme { get; set; } = ColorScheme.System;

        /// <summary>
        /// An explicit Light or Dark choice wins. Only with System does the current UI mode of the
        /// main activity decide, and that is read anew on every access.
        /// </summary>
        [JsonIgnore]
        public bool IsDarkMode
        {
            get
            {
                // Returns at once for an explicit choice, so the device setting is ignored; any
                // non-System value other than Dark counts as light.
                if (SelectedColorScheme != ColorScheme.System)
                {
                    return SelectedColorScheme == ColorScheme.Dark;
                }

                // Both null-conditional steps let this run before the main activity exists;
                // configuration is then null and the property reports light.
                var configuration = MainActivityBase.MainActivityInstance?.Resources?.Configuration;
                // NightMask keeps only the night bits of UiMode, so other flags in the same field
                // do not disturb the comparison with NightYes.
                return configuration != null && (configuration.UiMode & Android.Content.Res.UiMode.NightMask) == Android.Content.Res.UiMode.NightYes;
            }
        }

        /// <summary>
        /// Stored choice only; it takes effect through IsSuperDarkModeActive, which also requires
        /// IsDarkMode.
        /// </summary>
        [JsonProperty("superDarkMode")]
        public bool SuperDarkMode { get; set; }

        /// <summary>
        /// Example: SuperDarkMode true with the System scheme on a device in day mode gives
        /// IsDarkMode false, so this returns false.
        /// </summary>
        [JsonIgnore]
        public bool IsSuperDarkModeActive { get => IsDarkMode && SuperDarkMode; }

        /// <summary>
        /// Written through UpdateColorSchemeChangedBeforeRestartSetting, which compares first and
        /// raises no event.
        /// </summary>
        [JsonProperty("colorSchemeChangedBeforeRestart")]
        public bool ColorSchemeChangedBeforeRestart { get; set; }

        /// <summary>
        /// Written through UpdateTakeWallpaperThemeSetting, which raises ThemeColorChanged rather
        /// than an event of its own.
        /// </summary>
        [JsonProperty("takeWallpaperTheme")]
        public bool TakeWallpaperTheme { get; set; }

        [JsonProperty("themeColorToChange")]
        public bool ThemeColorToChange { get; set; }

        [JsonProperty("hideTaskBar")]
        public bool HideTaskBar { get; set; }

        [JsonProperty("showCellSignalButton")]
        public bool ShowCellSignalButton { get; set; }

        [JsonProperty("showBluetoothButton")]
        public bool ShowBluetoothButton { get; set; }

        [JsonProperty("alignWin11AppTrayToStart")]
        public bool AlignWin11AppTrayToStart { get; set; }

        [JsonProperty("hideContactsButton")]
        public bool HideContactsButton { get; set; }

        [JsonProperty("leaveSpaceForRoundedCorners")]
        public bool LeaveSpaceForRoundedCorners { get; set; }

        [JsonProperty("hideCortanaButton")]
        public bool HideCortanaButton { get; set; }

        [JsonProperty("hideWifiButton")]
        public bool HideWifiButton { get; set; }

        [JsonProperty("showRecentAppsOnTaskbar")]
        public bool ShowRecentAppsOnTaskbar { get; set; }

        [JsonProperty("hideVolumeButton")]
        public bool HideVolumeButton { get; set; }

        [JsonProperty("hideBatteryButton")]
        public bool HideBatteryButton { get; set; }

        [JsonProperty("hideDateTimeButton")]
        public bool HideDateTimeButton { get; set; }

        [JsonProperty("collapseSystemTray")]
        public bool CollapseSystemTray { get; set; }

        /// <summary>
        /// Null means the start button shows its font icon.
        /// </summary>
        [JsonProperty("windowsStartButtonIcon")]
        [JsonConverter(typeof(BitmapJsonConverter))]
        public Bitmap WindowsStartButtonIcon { get; set; }

        /// <summary>
        /// The folder bitmaps, like the start button icon, pass through BitmapJsonConverter
        /// whenever the whole object is serialized, so each save converts them again.
        /// </summary>
        [JsonProperty("folderFullIcon")]
        [JsonConverter(typeof(BitmapJsonConverter))]
        public Bitmap FolderFullIcon { get; set; }

        [JsonProperty("lockedFolderFullIcon")]
        [JsonConverter(typeof(BitmapJsonConverter))]
        public Bitmap LockedFolderFullIcon { get; set; }

        /// <summary>
        /// A plain new object has gestures off, while DefaultSettings turns them on;
        /// SelectedGestures is kept whatever this flag is.
        /// </summary>
        [JsonProperty("enableGestures")]
        public bool EnableGestures { get; set; }

        [JsonProperty("lockDeviceOnDoubleTap")]
        public bool LockDeviceOnDoubleTap { get; set; }

        /// <summary>
        /// Indexed by GestureMotion; null until loaded, when the four swipe defaults are set.
        /// </summary>
        [JsonProperty("selectedGestures")]
        public List<GestureAction> SelectedGestures { get; set; }

        [JsonProperty("useOneDriveForBackup")]
        public bool UseOneDriveForBackup { get; set; }

        [JsonProperty("freezeAppLayout")]
        public bool FreezeAppLayout { get; set; }

        [JsonProperty("keepQueryText")]
        public bool KeepQueryText { get; set; }

        [JsonProperty("hideSuggestions")]
        public bool HideSuggestions { get; set; }

        [JsonProperty("hideSearchHistory")]
        public bool HideSearchHistory { get; set; }

        [JsonProperty("closeStartPanelOnAppOpen")]
        public bool CloseStartPanelOnAppOpen { get; set; }

        [JsonProperty("hideUserProfile")]
        public bool HideUserProfile { get; set; }

        [JsonProperty("hideAppSearchView")]
        public bool HideAppSearchView { get; set; }

        [JsonProperty("makeAppIndexFontSmall")]
        public bool MakeAppIndexFontSmall { get; set; }

        [JsonProperty("hideAppIndex")]
        public bool HideAppIndex { get; set; }

        [JsonProperty("hideWin11RecentApps")]
        public bool HideWin11RecentApps { get; set; }

        /// <summary>
        /// The lock of the start tiles: the same value as LockPinnedApps (key "lockPinnedApps").
        /// </summary>
        [JsonIgnore]
        public bool LockTiledApps { get => LockPinnedApps; set => LockPinnedApps = value; }

        /// <summary>
        /// Same value as PinnedAppsColumnsCount (key "pinnedAppsColumnsCount"), which
        /// SetPinnedAppsColumnsCount writes.
        /// </summary>
        [JsonIgnore]
        public int TiledAppsColumnsCount { get => PinnedAppsColumnsCount; set => PinnedAppsColumnsCount = value; }

        [JsonProperty("startPanelAppSize")]
        public int StartPanelAppSize { get; set; }

        [JsonProperty("startPanelAppLabelSize")]
        public int StartPanelAppLabelSize { get; set; }

        [JsonProperty("desktopAppLabelSize")]
        public int DesktopAppLabelSize { get; set; }

        [JsonProperty("hideDesktopAppsLabel")]
        public bool HideDesktopAppsLabel { get; set; }

        [JsonProperty("hideDesktopFoldersLabel")]
        public bool HideDesktopFoldersLabel { get; set; }

        [JsonProperty("hidePageMarker")]
        public bool HidePageMarker { get; set; }

        [JsonProperty("keepLabelAlwaysBelowIcon")]
        public bool KeepLabelAlwaysBelowIcon { get; set; }

        [JsonProperty("screenInitialMargin")]
        public int ScreenInitialMargin { get; set; }

        [JsonProperty("enableDoubleClick")]
        public bool EnableDoubleClick { get; set; }

        /// <summary>
        /// Read through IsFolderViewStyleGridBased by code that only needs to know grid against
        /// non-grid.
        /// </summary>
        [JsonProperty("folderAppsViewStyle")]
        public FolderAppsViewStyle SelectedFolderAppsViewStyle { get; set; }

        [JsonIgnore]
        public bool IsFolderViewStyleGridBased
        {
            // True only for the three grid sizes; any other value of the enum gives false.
            get => SelectedFolderAppsViewStyle == FolderAppsViewStyle.SmallGrid || SelectedFolderAppsViewStyle == FolderAppsViewStyle.MediumGrid || SelectedFolderAppsViewStyle == FolderAppsViewStyle.LargeGrid;
        }

        [JsonProperty("defaultDesktop")]
        public int DefaultDesktop { get; set; }

        /// <summary>
        /// Pages shown side by side; the desktop width is divided by it, so it must be at least 1.
        /// </summary>
        [JsonProperty("desktopCountsOnTheScreen")]
        public int DesktopCountsOnTheScreen { get; set; } = 1;

        [JsonProperty("splitDesktopView")]
        public bool SplitDesktopView { get; set; }

        [JsonProperty("useDesktopAffinityForNativeWindows")]
        public bool UseDesktopAffinityForNativeWindows { get; set; }

        [JsonProperty("hingeWidth")]
        public int HingeWidth { get; set; }

        [JsonProperty("closeWindowsOnHomeButtonPress")]
        public bool CloseWindowsOnHomeButtonPress { get; set; }

        [JsonProperty("leaveWindowsMinimizedOnHomeButtonPress")]
        public bool LeaveWindowsMinimizedOnHomeButtonPress { get; set; }

        [JsonProperty("useSystemViewerForMediaFiles")]
        public bool UseSystemViewerForMediaFiles { get; set; }

        /// <summary>
        /// Saved place of each window type; a type not in it opens full screen.
        /// </summary>
        [JsonProperty("windowViewLocations")]
        public Dictionary<string, WindowViewLocation> WindowViewLocations { get; set; }

        [JsonProperty("hasUserPaid")]
        public bool HasUserPaid { get; set; }

        /// <summary>
        /// Null until created; UpdateLiveWallperSettingsMaintainAspectRatio creates it on demand,
        /// and other readers must handle null.
        /// </summary>
        [JsonProperty("liveWallpaperSettings")]
        public LiveWallperSettings LiveWallperSettings { get; set; }

        /// <summary>
        /// A HashSet, so a calendar id can be held once; null until assigned, and no method in this
        /// class writes it.
        /// </summary>
        [JsonProperty("selectedCalendars")]
        public HashSet<long> SelectedCalendars { get; set; }

        // Sizes of the panels. 0 means unset; loading replaces it with the device default.
        [JsonProperty("calendarWidth")]
        public int CalendarWidth { get; set; }

        [JsonProperty("calendarHeight")]
        public int CalendarHeight { get; set; }

        [JsonProperty("calendarAgendaViewSize")]
        public int CalendarAgendaViewSize { get; set; }

        [JsonProperty("searchViewWidth")]
        public int SearchViewWidth { get; set; }

        [JsonProperty("searchViewHeight")]
        public int SearchViewHeight { get; set; }

        [JsonProperty("widgetViewWidth")]
        public int WidgetViewWidth { get; set; }

        [JsonProperty("widgetViewHeight")]
        public int WidgetViewHeight { get; set; }

        [JsonProperty("contactsViewWidth")]
        public int ContactsViewWidth { get; set; }

        [JsonProperty("contactsViewHeight")]
        public int ContactsViewHeight { get; set; }

        [JsonProperty("notificationHeight")]
        public int NotificationHeight { get; set; }

        /// <summary>
        /// The Win10-style start view size; the Win11 style keeps its own pair below, so switching
        /// style keeps both sizes stored.
        /// </summary>
        [JsonProperty("startViewWidth")]
        public int StartViewWidth { get; set; }

        [JsonProperty("startViewHeight")]
        public int StartViewHeight { get; set; }

        [JsonProperty("startViewWin11Width")]
        public int StartViewWin11Width { get; set; }

        [JsonProperty("startViewWin11Height")]
        public int StartViewWin11Height { get; set; }

        /// <summary>
        /// The tile width for non-Win11 styles; GetTileWidth picks between this and TileWin11Width
        /// by the current style.
        /// </summary>
        [JsonProperty("tileWidth")]
        public int TileWidth { get; set; }

        [JsonProperty("tileWin11Width")]
        public int TileWin11Width { get; set; }

        [JsonProperty("showAppIconPreview")]
        public bool ShowAppIconPreview { get; set; }

        /// <summary>
        /// The icon pack whose icons every app shows; null for none.
        /// </summary>
        [JsonProperty("iconPackPackageNameInUse")]
        public string IconPackPackageNameInUse { get; set; }

        [JsonProperty("changeBingWallpaperDaily")]
        public bool ChangeBingWallpaperDaily { get; set; }

        /// <summary>
        /// An unset DateTime holds DateTime.MinValue, so a fresh object compares as earlier than
        /// any real time.
        /// </summary>
        [JsonProperty("bingWallpaperToChangeAtDateTimeUtc")]
        public DateTime BingWallpaperToChangeAtDateTimeUtc { get; set; }

        [JsonProperty("winXWallpaperLastRefreshDateTimeInUtc")]
        public DateTime WinXWallpaperLastRefreshDateTimeInUtc { get; set; }

        [JsonProperty("debugWallpaperIssue")]
        public bool DebugWallpaperIssue { get; set; }

        /// <summary>
        /// Returns a new object on every access, so callers can modify it freely. Its storage
        /// service is unset, so calling a setter on it before GetInstance assigns one would fail.
        /// </summary>
        [JsonIgnore]
        public static LauncherSettings DefaultSettings { get => new LauncherSettings() { TransparencyPercentage = 0, DesktopBackgroundType = DesktopBackgroundType.WinXWallpaper, RecentViewAppsCount = 5,
            DesktopCountsOnTheScreen = 1, LauncherStyle = LauncherStyle.Win10Modern, CurrentTaskbarPosition = TaskbarPosition.Bottom, EnableGestures = true }; }

        /// <summary>
        /// The only path that attaches the storage service; settings built any other way cannot
        /// save.
        /// </summary>
        public static LauncherSettings GetInstance(LocalStorageServiceBase localStorageService)
        {
            // Loading, including any defaults filled in, is left to the service; this method only
            // attaches the service to whatever object comes back.
            var instance = localStorageService.LoadLauncherSettings();
            instance.localStorageService = localStorageService;
            return instance;
        }

        /// <summary>
        /// Accepts any int and always saves and raises TransparencyChanged, even when the value
        /// equals the current one.
        /// </summary>
        public void SetTransparency(int transparencyPercentage)
        {
            TransparencyPercentage = transparencyPercentage;
            localStorageService.SaveSettings(this);
            TransparencyChanged?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Always saves and notifies; DesktopAppSize has no initializer, so before the first call
        /// or a load it is 0.
        /// </summary>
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
            // Example: turning the slideshow on when it is already on does nothing, so no
            // background redraw is requested.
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

        /// <summary>
        /// Internal like the other pinned-apps setters, so only code in the same assembly can
        /// change it; its event is the async kind.
        /// </summary>
        internal void UpdateHidePinningAppsLabelSetting(bool newSetting)
        {
            if (HidePinnedAppsLabel != newSetting)
            {
                HidePinnedAppsLabel = newSetting;
                localStorageService.SaveSettings(this);
                PinnedAppsLabelHideSettingChanged?.Invoke(this, new EventArgs());
            }
        }

        /// <summary>
        /// Leaves WinXWallpaperIndex and DesktopColor untouched, so switching back to a type shows
        /// the choice made earlier for it.
        /// </summary>
        internal void SetBackgroundAsWinXWallpaper()
        {
            DesktopBackgroundType = DesktopBackgroundType.WinXWallpaper;
            localStorageService.SaveSettings(this);
            DesktopBackgroundChanged?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// No comparison: picking the system wallpaper again still saves and raises
        /// DesktopBackgroundChanged.
        /// </summary>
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
        public void SetDesktopColor(string color)
        {
            // Both assignments happen before the single save, so storage holds the Color type and
            // the colour from the same write.
            DesktopBackgroundType = DesktopBackgroundType.Color;
            DesktopColor = color;
            localStorageService.SaveSettings(this);
            DesktopBackgroundChanged?.Invoke(this, new EventArgs());
        }

        public void SetThemeColor(string color)
        {
            // Leaves TakeWallpaperTheme as it is; this method only replaces the colour string.
            ThemeColor = color;
            localStorageService.SaveSettings(this);
            ThemeColorChanged?.Invoke(this, new EventArgs());
        }

        public void SetTilesColor(string color)
        {
            // Always saves and raises the async TilesColorChanged, even when the colour is
            // unchanged.
            TilesColor = color;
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
            // Example: going from 4 by 5 to 5 by 6 with both setters gives two saves. Handlers of
            // the first event see 5 columns and still 5 rows.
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
            // No event; DefaultSettings starts this at 5, and the new count is picked up only when
            // readers next read the property.
            RecentViewAppsCount = value;
            localStorageService.SaveSettings(this);
        }

        internal void SetPinnedAppsColumnsCount(int value)
        {
            // Also changes TiledAppsColumnsCount, which is the same property, and raises the async
            // PinnedAppsColumnsCountChanged.
            PinnedAppsColumnsCount = value;
            localStorageService.SaveSettings(this);
            PinnedAppsColumnsCountChanged?.Invoke(this, new EventArgs());
        }

        internal void SetSlideshowTimerHours(int value)
        {
            // No event, so code that already read the hours keeps its old value until it reads the
            // property again.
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

        public void UpdateHideTaskBarSetting(bool newSetting)
        {
            // The same compare, save, notify pattern as the other Update methods; hiding an
            // already hidden taskbar does nothing.
            if (HideTaskBar != newSetting)
            {
                HideTaskBar = newSetting;
                localStorageService.SaveSettings(this);
                HideTaskBarSettingChanged?.Invoke(this, new EventArgs());
            }
        }

        public void UpdateShowCellSignalButtonSetting(bool newSetting)
        {
            if (ShowCellSignalButton != newSetting)
            {
                ShowCellSignalButton = newSetting;
                localStorageService.SaveSettings(this);
                ShowCellSignalButtonSettingChanged?.Invoke(this, new EventArgs());
            }
        }

        public void UpdateShowBluetoothButtonSetting(bool newSetting)
        {
            if (ShowBluetoothButton != newSetting)
            {
                ShowBluetoothButton = newSetting;
                localStorageService.SaveSettings(this);
                ShowBluetoothButtonSettingChanged?.Invoke(this, new EventArgs());
            }
        }

        /// <summary>
        /// Stored whatever the current style is, so the flag is kept while a non-Win11 style is
        /// active.
        /// </summary>
        public void UpdateAlignWin11AppTrayToStartSetting(bool newSetting)
        {
            if (AlignWin11AppTrayToStart != newSetting)
            {
                AlignWin11AppTrayToStart = newSetting;
                localStorageService.SaveSettings(this);
                AlignWin11AppTrayToStartSettingChanged?.Invoke(this, new EventArgs());
            }
        }

        public void UpdateHideContactsButtonSetting(bool newSetting)
        {
            if (HideContactsButton != newSetting)
            {
                HideContactsButton = newSetting;
                localStorageService.SaveSettings(this);
                HideContactsButtonSettingChanged?.Invoke(this, new EventArgs());
            }
        }

        public void UpdateLeaveSpaceForRoundedCornersSetting(bool newSetting)
        {
            if (LeaveSpaceForRoundedCorners != newSetting)
            {
                LeaveSpaceForRoundedCorners = newSetting;
                localStorageService.SaveSettings(this);
                LeaveSpaceForRoundedCornersSettingChanged?.Invoke(this, new EventArgs());
            }
        }

        public void UpdateHideCortanaButtonSetting(bool newSetting)
        {
            if (HideCortanaButton != newSetting)
            {
                HideCortanaButton = newSetting;
                localStorageService.SaveSettings(this);
                HideCortanaButtonSettingChanged?.Invoke(this, new EventArgs());
            }
        }

        public void UpdateHideWifiButtonSetting(bool newSetting)
        {
            if (HideWifiButton != newSetting)
            {
                HideWifiButton = newSetting;
                localStorageService.SaveSettings(this);
                HideWifiButtonSettingChanged?.Invoke(this, new EventArgs());
            }
        }

        public void UpdateShowRecentAppsOnTaskbarSetting(bool newSetting)
        {
            if (ShowRecentAppsOnTaskbar != newSetting)
            {
                ShowRecentAppsOnTaskbar = newSetting;
                localStorageService.SaveSettings(this);
                ShowRecentAppsOnTaskbarSettingChanged?.Invoke(this, new EventArgs());
            }
        }

        public void UpdateHideVolumeButtonSetting(bool newSetting)
        {
            if (HideVolumeButton != newSetting)
            {
                HideVolumeButton = newSetting;
                localStorageService.SaveSettings(this);
                HideVolumeButtonSettingChanged?.Invoke(this, new EventArgs());
            }
        }

        public void UpdateHideBatteryButtonSetting(bool newSetting)
        {
            if (HideBatteryButton != newSetting)
            {
                HideBatteryButton = newSetting;
                localStorageService.SaveSettings(this);
                HideBatteryButtonSettingChanged?.Invoke(this, new EventArgs());
            }
        }

        public void UpdateHideDateTimeButtonSetting(bool newSetting)
        {
            if (HideDateTimeButton != newSetting)
            {
                HideDateTimeButton = newSetting;
                localStorageService.SaveSettings(this);
                HideDateTimeButtonSettingChanged?.Invoke(this, new EventArgs());
            }
        }

        public void UpdateCollpaseSystemTraySetting(bool newSetting)
        {
            if (CollapseSystemTray != newSetting)
            {
                CollapseSystemTray = newSetting;
                localStorageService.SaveSettings(this);
                CollapseSystemTraySettingChanged?.Invoke(this, new EventArgs());
            }
        }

        public void UpdateCurrentTaskbarPosition(TaskbarPosition newSetting)
        {
            // Example: Bottom to Bottom does nothing, while Bottom to any other position saves
            // once and raises CurrentTaskbarPositionChanged once.
            if (CurrentTaskbarPosition != newSetting)
            {
                CurrentTaskbarPosition = newSetting;
                localStorageService.SaveSettings(this);
                CurrentTaskbarPositionChanged?.Invoke(this, new EventArgs());
            }
        }

        public void UpdateLauncherStyleSetting(LauncherStyle newSetting)
        {
            // Switching style changes IsWindows11Mode, IsLegacyWindows10Mode and GetTileWidth at
            // once. Only LauncherStyleChanged is raised, not StartViewSizeChanged, even though the
            // tile width in use may change.
            if (LauncherStyle != newSetting)
            {
                LauncherStyle = newSetting;
                localStorageService.SaveSettings(this);
                LauncherStyleChanged?.Invoke(this, new EventArgs());
            }
        }

        public void UpdateEnableGesturesSetting(bool newSetting)
        {
            // This method and each compare-and-save method below it, up to
            // UpdateColorSchemeChangedBeforeRestartSetting, raise no event; views that cache these
            // flags must read them again.
            if (EnableGestures != newSetting)
            {
                EnableGestures = newSetting;
                localStorageService.SaveSettings(this);
            }
        }

        public void UpdateLockDeviceOnDoubleTapSetting(bool newSetting)
        {
            if (LockDeviceOnDoubleTap != newSetting)
            {
                LockDeviceOnDoubleTap = newSetting;
                localStorageService.SaveSettings(this);
            }
        }

        public void UpdateUseOneDriveForBackupSetting(bool newSetting)
        {
            if (UseOneDriveForBackup != newSetting)
            {
                UseOneDriveForBackup = newSetting;
                localStorageService.SaveSettings(this);
            }
        }

        public void UpdateFreezeLayoutSetting(bool newSetting)
        {
            if (FreezeAppLayout != newSetting)
            {
                FreezeAppLayout = newSetting;
                localStorageService.SaveSettings(this);
            }
        }

        public void UpdateKeepQueryTextSetting(bool newSetting)
        {
            if (KeepQueryText != newSetting)
            {
                KeepQueryText = newSetting;
                localStorageService.SaveSettings(this);
            }
        }

        public void UpdateHideSuggestionsSetting(bool newSetting)
        {
            if (HideSuggestions != newSetting)
            {
                HideSuggestions = newSetting;
                localStorageService.SaveSettings(this);
            }
        }

        public void UpdateHideSearchHistorySetting(bool newSetting)
        {
            if (HideSearchHistory != newSetting)
            {
                HideSearchHistory = newSetting;
                localStorageService.SaveSettings(this);
            }
        }

        public void UpdateCloseStartPanelOnAppOpenSetting(bool newSetting)
        {
            if (CloseStartPanelOnAppOpen != newSetting)
            {
                CloseStartPanelOnAppOpen = newSetting;
                localStorageService.SaveSettings(this);
            }
        }

        public void UpdateHideUserProfileSetting(bool newSetting)
        {
            if (HideUserProfile != newSetting)
            {
                HideUserProfile = newSetting;
                localStorageService.SaveSettings(this);
            }
        }

        public void UpdateHideAppSearchViewSetting(bool newSetting)
        {
            if (HideAppSearchView != newSetting)
            {
                HideAppSearchView = newSetting;
                localStorageService.SaveSettings(this);
            }
        }

        public void UpdateMakeAppIndexFontSmallSetting(bool newSetting)
        {
            if (MakeAppIndexFontSmall != newSetting)
            {
                MakeAppIndexFontSmall = newSetting;
                localStorageService.SaveSettings(this);
            }
        }

        public void UpdateHideAppIndexSetting(bool newSetting)
        {
            if (HideAppIndex != newSetting)
            {
                HideAppIndex = newSetting;
                localStorageService.SaveSettings(this);
            }
        }

        public void UpdateHideWin11RecentAppsSetting(bool newSetting)
        {
            if (HideWin11RecentApps != newSetting)
            {
                HideWin11RecentApps = newSetting;
                localStorageService.SaveSettings(this);
            }
        }

        public void UpdateShowAppIconPreviewSetting(bool newSetting)
        {
            if (ShowAppIconPreview != newSetting)
            {
                ShowAppIconPreview = newSetting;
                localStorageService.SaveSettings(this);
            }
        }

        public void UpdateIconPackPackageNameInUseSetting(string newSetting)
        {
            // String != compares contents, so an equal string does nothing; passing null when a
            // pack is set clears it and saves.
            if (IconPackPackageNameInUse != newSetting)
            {
                IconPackPackageNameInUse = newSetting;
                localStorageService.SaveSettings(this);
            }
        }

        public void UpdateHasUserPaidSetting(bool newSetting)
        {
            if (HasUserPaid != newSetting)
            {
                HasUserPaid = newSetting;
                localStorageService.SaveSettings(this);
            }
        }

        public void UpdateColorSchemeChangedBeforeRestartSetting(bool newSetting)
        {
            if (ColorSchemeChangedBeforeRestart != newSetting)
            {
                ColorSchemeChangedBeforeRestart = newSetting;
                localStorageService.SaveSettings(this);
            }
        }

        /// <summary>
        /// Same value as LockPinnedApps, so it saves through UpdateLockPinningAppsSetting.
        /// </summary>
        public void UpdateLockTiledAppsSetting(bool newSetting)
        {
            UpdateLockPinningAppsSetting(newSetting);
        }

        public void SetTaskbarTransparency(int value)
        {
            // Always saves and notifies; TransparencyPercentage is not touched, so the two
            // transparencies stay independent.
            TaskbarTransparencyPercentage = value;
            localStorageService.SaveSettings(this);
            TaskbarTransparencyChanged?.Invoke(this, new EventArgs());
        }

        public void SetTaskBarThickness(int value)
        {
            // Stores the value as given, 0 included; nothing in this method substitutes a device
            // size.
            TaskbarThickness = value;
            localStorageService.SaveSettings(this);
            TaskbarThicknessChanged?.Invoke(this, new EventArgs());
        }

        public void SetStartPanelAppSize(int value)
        {
            // Start panel app and label sizes save without an event, unlike the start view and
            // tile sizes, which raise StartViewSizeChanged.
            StartPanelAppSize = value;
            localStorageService.SaveSettings(this);
        }

        public void SetStartPanelAppLabelSize(int value)
        {
            StartPanelAppLabelSize = value;
            localStorageService.SaveSettings(this);
        }

        public void SetStartViewWidth(int value)
        {
            StartViewWidth = value;
            localStorageService.SaveSettings(this);
            StartViewSizeChanged?.Invoke(this, new EventArgs());
        }

        public void SetStartViewHeight(int value)
        {
            StartViewHeight = value;
            localStorageService.SaveSettings(this);
            StartViewSizeChanged?.Invoke(this, new EventArgs());
        }

        public void SetStartViewWin11Width(int value)
        {
            // The Win11 dimensions are kept apart from StartViewWidth and StartViewHeight, and
            // setting them while another style is active still raises StartViewSizeChanged.
            StartViewWin11Width = value;
            localStorageService.SaveSettings(this);
            StartViewSizeChanged?.Invoke(this, new EventArgs());
        }

        public void SetStartViewWin11Height(int value)
        {
            StartViewWin11Height = value;
            localStorageService.SaveSettings(this);
            StartViewSizeChanged?.Invoke(this, new EventArgs());
        }

        public void SetTileWidth(int value)
        {
            // GetTileWidth returns this width only while IsWindows11Mode is false.
            TileWidth = value;
            localStorageService.SaveSettings(this);
            StartViewSizeChanged?.Invoke(this, new EventArgs());
        }

        public void SetTileWin11Width(int value)
        {
            TileWin11Width = value;
            localStorageService.SaveSettings(this);
            StartViewSizeChanged?.Invoke(this, new EventArgs());
        }

        public void UpdateWidgetViewWidth(int value)
        {
            // Despite the Update prefix, the widget size methods do not compare first: they always
            // save and raise no event.
            WidgetViewWidth = value;
            localStorageService.SaveSettings(this);
        }

        public void UpdateWidgetViewHeight(int value)
        {
            WidgetViewHeight = value;
            localStorageService.SaveSettings(this);
        }

        /// <summary>
        /// The tile width of the start panel in the current launcher style.
        /// </summary>
        public int GetTileWidth()
        {
            // Example: with the Win11 style, TileWin11Width 0 and TileWidth 120, this returns 0,
            // because the other width is never used as a fallback.
            return IsWindows11Mode ? TileWin11Width : TileWidth;
        }

        /// <summary>
        /// Sets the action of one swipe; the list grows with NoAction entries when the motion lies
        /// past its end.
        /// </summary>
        public void UpdateSelectedGestures(GestureMotion gestureMotion, GestureAction gestureAction)
        {
            if (SelectedGestures == null)
            {
                // Created lazily, so a first call on settings loaded without gestures still works.
                SelectedGestures = new List<GestureAction>();
            }

            // Example: an empty list and a motion whose value is 2 add NoAction at 0, 1 and 2,
            // then slot 2 is overwritten. A negative motion value skips the loop, and the indexer
            // then throws ArgumentOutOfRangeException.
            while (SelectedGestures.Count <= (int)gestureMotion)
            {
                SelectedGestures.Add(GestureAction.NoAction);
            }

            // Always saves, even when the action is unchanged, and raises no event, so gesture
            // handlers read the list when they need it.
            SelectedGestures[(int)gestureMotion] = gestureAction;
            localStorageService.SaveSettings(this);
        }

        /// <summary>
        /// Always saves and raises ThemeColorChanged, also when the value is unchanged: the
        /// desktop calls it with true to let the theme follow the wallpaper again.
        /// </summary>
        public void UpdateTakeWallpaperThemeSetting(bool newSetting)
        {
            TakeWallpaperTheme = newSetting;
            localStorageService.SaveSettings(this);
            ThemeColorChanged?.Invoke(this, new EventArgs());
        }

        public void UpdateLiveWallperSettingsMaintainAspectRatio(bool newSetting)
        {
            if (LiveWallperSettings == null)
            {
                // Created on demand; the new object's other values are whatever its constructor
                // leaves.
                LiveWallperSettings = new LiveWallperSettings();
            }

            // The freshly created object is compared too: if its KeepAspect already equals
            // newSetting, nothing is saved and the new object stays only in memory until the next
            // save.
            if (LiveWallperSettings.KeepAspect != newSetting)
            {
                LiveWallperSettings.KeepAspect = newSetting;
                localStorageService.SaveSettings(this);
            }
        }

        /// <summary>
        /// Returns a copy of the saved place of the window type, or full screen when none is
        /// saved, so the caller may change it freely.
        /// </summary>
        public WindowViewLocation GetWindowViewLocation(string windowType)
        {
            // Each check covers one way of having no entry: a null key, no dictionary, a missing
            // key, or a null stored value. All of them fall through to full screen.
            if (windowType != null && WindowViewLocations != null && WindowViewLocations.TryGetValue(windowType, out WindowViewLocation location) && location != null)
            {
                // Copies Location, X, Y, Width and Height into a new object, so changes made by
                // the caller do not reach the stored entry until it is passed to
                // UpdateWindowViewLocation.
                return new WindowViewLocation() { Location = location.Location, X = location.X, Y = location.Y, Width = location.Width, Height = location.Height };
            }

            // Only Location is set; X, Y, Width and Height keep their type's defaults.
            return new WindowViewLocation() { Location = WindowLocation.FullScreen };
        }

        public void UpdateWindowViewLocation(string windowType, WindowViewLocation windowViewLocation)
        {
            if (WindowViewLocations == null)
            {
                // Created lazily, so the first saved place works on settings that were loaded
                // without any.
                WindowViewLocations = new Dictionary<string, WindowViewLocation>();
            }

            // The indexer adds or replaces the key's entry and keeps the caller's object by
            // reference, so later changes to that object alter the in-memory entry without a save.
            // A null windowType makes the indexer throw ArgumentNullException before anything is
            // saved.
            WindowViewLocations[windowType] = windowViewLocation;
            localStorageService.SaveSettings(this);
        }
    }
}
