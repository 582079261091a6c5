using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Com.TalmeRex.Launcher.WinX.Api;
using Com.TalmeRex.Launcher.WinX.Api.Views.Interfaces;
using Com.TalmeRex.Launcher.WinX.Data.App;
using Com.TalmeRex.Launcher.WinX.FileExplorer;
using Com.TalmeRex.Launcher.WinX.Utility;
using Com.TalmeRex.Launcher.WinX.Views.Controls;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Com.TalmeRex.Launcher.WinX.Services
{
    /// <summary>
    /// The apps of the launcher: the installed apps (from LauncherApps), and the desktop items,
    /// start tiles, taskbar pins, recently used apps, hidden apps and custom labels and icons,
    /// all kept through LocalStorageServiceBase. Views change them through this service and
    /// follow its events. One instance is cached per screen size and outlives the activity, so
    /// the activity it works with is taken again in RegisterOrUnRegisterEvents(true).
    /// </summary>
    public abstract class AppServiceBase : IDisposable
    {
        #region Fields

        private static readonly string TAG = "TalmeRexWinX_" + typeof(AppServiceBase).Name;

        /// <summary>
        /// The key of the "This PC" desktop shortcut, which opens the ThisPC folder window.
        /// </summary>
        protected const string ThisPCShortcutPackageName = "{F67CAE96-D637-4048-819C-34C51DED1E9F}";

        /// <summary>
        /// Separates the package and the id of an app shortcut kept as a desktop item.
        /// </summary>
        private const string ShortcutSeparator = "||||";

        /// <summary>
        /// The recently used list keeps this many apps at most; the views show fewer.
        /// </summary>
        private const int MaxRecentlyUsedApps = 20;

        /// <summary>
        /// Files with these extensions get a small picture of themselves as their icon.
        /// </summary>
        private static readonly HashSet<string> ImageFileExtensions = new HashSet<string>() { ".png", ".jpg", ".jpeg", ".bmp", ".gif", ".webp" };

        private readonly object syncObject = new object();
        protected MainActivityBase mainActivity;
        protected List<DesktopApp> desktopApps = new List<DesktopApp>();
        private List<App> tiledApps = new List<App>();
        private List<App> pinnedApps = new List<App>();
        private List<App> recentlyUsedApps = new List<App>();
        private List<App> installedApps = new List<App>();
        private readonly List<App> freshlyInstalledApps = new List<App>();
        private HashSet<string> hiddenAppPackages = new HashSet<string>();
        private AppsCustomMetadata appsCustomMetadata = AppsCustomMetadata.Default;
        private bool eventsRegistered;
        private bool disposedValue;

        #endregion Fields

        #region Events

        public delegate Task AppListEventHandlerAsync(object sender, AppListEventArgs e);
        public delegate Task AppUniqueInfoEventHandlerAsync(object sender, AppUniqueInfoEventArgs e);
        public delegate Task AppUniqueInfoListEventHandlerAsync(object sender, AppUniqueInfoListEventArgs e);

        /// <summary>
        /// Apps to place on the desktop; the desktop picks their cells and saves them back through
        /// AddDesktopAppsToLocalStorage. Raised on the UI thread.
        /// </summary>
        public event AppListEventHandlerAsync DesktopAppsAddedAsync;

        /// <summary>
        /// A stored desktop item changed (label, icon); the desktop reloads its control.
        /// </summary>
        public event AppUniqueInfoEventHandlerAsync DesktopAppChangedAsync;

        /// <summary>
        /// Desktop items removed from storage; the desktop removes their controls.
        /// </summary>
        public event AppUniqueInfoListEventHandlerAsync DesktopAppsRemovedAsync;

        public event EventHandler<AppUniqueInfoEventArgs> RequestToHighlightDesktopApp;

        /// <summary>
        /// Raised on a background thread after a package was removed.
        /// </summary>
        public event EventHandler<AppPackageEventArgs> AppUninstalledBackgroundThread;

        /// <summary>
        /// Raised on a background thread after a hidden app was shown again.
        /// </summary>
        public event EventHandler AppUnhiddenOnBackgroundThread;

        public event EventHandler<FolderSecurityEventArgs> FolderSecurityChanged;

        /// <summary>
        /// Apps newly pinned to the taskbar.
        /// </summary>
        public event EventHandler<AppListEventArgs> AppsPinned;

        /// <summary>
        /// The taskbar pins changed (unpin, move, drop, install or uninstall).
        /// </summary>
        public event EventHandler PinnedAppsChanged;

        /// <summary>
        /// The start tiles changed.
        /// </summary>
        public event EventHandler TiledAppsChanged;

        public event EventHandler RecentlyUsedAppsChanged;

        /// <summary>
        /// The list of installed apps changed (install, uninstall, hide, unhide, rename).
        /// </summary>
        public event EventHandler AppsRemovedOrAdded;

        #endregion Events

        #region Properties

        /// <summary>
        /// Help and welcome videos by position; the subclass adds its own before the base runs.
        /// </summary>
        public Dictionary<int, DesktopApp> WelcomeVideoApps { get; } = new Dictionary<int, DesktopApp>();

        /// <summary>
        /// Release videos, newest first.
        /// </summary>
        public List<DesktopApp> VersionReleaseVideoApps { get; } = new List<DesktopApp>();

        private LocalStorageServiceBase LocalStorage => mainActivity?.LocalStorageService;

        private LauncherApps LauncherApps => (LauncherApps)mainActivity.GetSystemService(Context.LauncherAppsService);

        #endregion Properties

        #region Constructor and load pipeline

        /// <summary>
        /// Loads everything at once, on the thread that builds the service (MainActivity does it
        /// on its background start thread): custom metadata, hidden apps, installed apps, then the
        /// desktop, tiles and pins through the overridable processing steps, then the videos.
        /// </summary>
        protected AppServiceBase()
        {
            mainActivity = MainActivityBase.MainActivityInstance;
            try
            {
                var storage = LocalStorage;
                appsCustomMetadata = storage.GetAppsCustomMetadataFromStorage() ?? AppsCustomMetadata.Default;
                hiddenAppPackages = storage.GetHiddenAppsFromStorage();
                LoadApps();

                AnyOtherProcessing();
                DesktopAppsProcessing(storage.LoadDesktopAppsFromStorage());
                TiledAppsProcessing(storage.LoadTiledAppsFromStorage()?.ToList());
                PinnedAppsProcessing(storage.LoadPinnedAppsFromStorage()?.ToList());

                var recent = storage.LoadRecentlyUsedAppsFromStorage();
                lock (syncObject)
                {
                    recentlyUsedApps = recent == null ? new List<App>() : recent.Where(t => t != null).OrderBy(t => t.SortRank).ToList();
                }

                RefreshStoredAppsFromInstalledApps();
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"AppServiceBase. Exception: {exception}");
            }

            try
            {
                InitializeYoutubeVideos();
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"InitializeYoutubeVideos. Exception: {exception}");
            }
        }

        /// <summary>
        /// Hook for one-time steps that run before the layouts are loaded.
        /// </summary>
        protected virtual void AnyOtherProcessing()
        {
        }

        /// <summary>
        /// Takes the stored desktop items. Nothing stored (a new install or a reset) gives the
        /// default desktop: the This PC shortcut and the recycle bin.
        /// </summary>
        protected virtual void DesktopAppsProcessing(List<DesktopApp> initialDesktopApps)
        {
            lock (syncObject)
            {
                if (initialDesktopApps != null)
                {
                    desktopApps = initialDesktopApps.Where(t => t != null).ToList();
                    return;
                }

                desktopApps = new List<DesktopApp>();
                try
                {
                    desktopApps.Add(new DesktopApp()
                    {
                        PackageName = ThisPCShortcutPackageName,
                        Label = mainActivity.FileExplorerService?.ThisPCFolderName,
                        AppType = AppType.Shortcut,
                        GridX = 0,
                        GridY = 0,
                        SpanX = 1,
                        SpanY = 1,
                    });

                    string recycleBinFolderPath = mainActivity.MemoryService?.RecycleBinFolderPath;
                    if (!string.IsNullOrEmpty(recycleBinFolderPath))
                    {
                        desktopApps.Add(new DesktopApp()
                        {
                            PackageName = recycleBinFolderPath,
                            Name = StorageMediaType.Local.ToString(),
                            Label = mainActivity.GetString(Resource.String.recycleBin_label),
                            AppType = AppType.SystemFolderShortcut,
                            GridX = 0,
                            GridY = 1,
                            SpanX = 1,
                            SpanY = 1,
                        });
                    }
                }
                catch (Exception exception)
                {
                    Log.Error(TAG, $"DesktopAppsProcessing. Exception: {exception}");
                }
            }
        }

        /// <summary>
        /// Takes the stored start tiles in their saved order.
        /// </summary>
        protected virtual void TiledAppsProcessing(List<App> tiledpApps)
        {
            lock (syncObject)
            {
                tiledApps = tiledpApps == null ? new List<App>() : tiledpApps.Where(t => t != null).OrderBy(t => t.SortRank).ToList();
            }
        }

        /// <summary>
        /// Takes the stored taskbar pins in their saved order.
        /// </summary>
        protected virtual void PinnedAppsProcessing(List<App> pinnedApps)
        {
            lock (syncObject)
            {
                this.pinnedApps = pinnedApps == null ? new List<App>() : pinnedApps.Where(t => t != null).OrderBy(t => t.SortRank).ToList();
            }
        }

        /// <summary>
        /// Adds the shared help video (position 4, drag and drop and gestures) unless the subclass
        /// gave one. It links to a video search for its title.
        /// </summary>
        protected virtual void InitializeYoutubeVideos()
        {
            if (!WelcomeVideoApps.ContainsKey(4))
            {
                string label = mainActivity.GetString(Resource.String.helpPage_gestures_video);
                WelcomeVideoApps.Add(4, new DesktopApp()
                {
                    PackageName = "https://www.youtube.com/results?search_query=" + Uri.EscapeDataString(label),
                    Label = label,
                    AppType = AppType.Web,
                });
            }
        }

        #endregion Constructor and load pipeline

        #region Lookups

        /// <summary>
        /// The first item of the same package whose name matches too, unless the searched name is
        /// empty, in which case any item of that package matches. Null when nothing matches.
        /// </summary>
        public static T FindUniqueItem<T>(IEnumerable<T> items, IAppUniqueInfo appUniqueInfo) where T : IAppUniqueInfo
        {
            if (items == null || appUniqueInfo == null)
            {
                return default;
            }

            foreach (T item in items)
            {
                if (item != null && IsSameApp(item, appUniqueInfo))
                {
                    return item;
                }
            }

            return default;
        }

        private static bool IsSameApp(IAppUniqueInfo item, IAppUniqueInfo appUniqueInfo)
        {
            return item.PackageName == appUniqueInfo.PackageName &&
                (string.IsNullOrEmpty(appUniqueInfo.Name) || item.Name == appUniqueInfo.Name);
        }

        public List<DesktopApp> GetDesktopApps()
        {
            lock (syncObject)
            {
                return new List<DesktopApp>(desktopApps);
            }
        }

        public List<App> GetTiledApps()
        {
            lock (syncObject)
            {
                return new List<App>(tiledApps);
            }
        }

        public List<App> GetPinnedApps()
        {
            lock (syncObject)
            {
                return new List<App>(pinnedApps);
            }
        }

        public List<App> GetRecentlyUsedApps()
        {
            lock (syncObject)
            {
                return new List<App>(recentlyUsedApps);
            }
        }

        /// <summary>
        /// Apps installed since the launcher started and not yet seen in the start list.
        /// </summary>
        public List<App> GetFreshlyInstalledApps()
        {
            lock (syncObject)
            {
                return freshlyInstalledApps.Where(t => !hiddenAppPackages.Contains(t.PackageName)).ToList();
            }
        }

        public void ClearFreshlyInstalledApps()
        {
            lock (syncObject)
            {
                freshlyInstalledApps.Clear();
            }
        }

        /// <summary>
        /// The installed launchable apps that are not hidden, sorted by label.
        /// </summary>
        public List<App> GetAllInstalledApps()
        {
            lock (syncObject)
            {
                return installedApps.Where(t => !hiddenAppPackages.Contains(t.PackageName)).ToList();
            }
        }

        /// <summary>
        /// The installed launchable apps that are hidden, sorted by label.
        /// </summary>
        public List<App> GetHiddenApps()
        {
            lock (syncObject)
            {
                return installedApps.Where(t => hiddenAppPackages.Contains(t.PackageName)).ToList();
            }
        }

        /// <summary>
        /// Packages of the apps kept inside a secure (locked) desktop folder.
        /// </summary>
        public List<string> GetSecuredAppPackages()
        {
            lock (syncObject)
            {
                var secureFolders = new HashSet<string>(desktopApps.Where(t => t.IsSecure && FileExplorerService.IsFolder(t.AppType)).Select(t => t.PackageName));
                return desktopApps.Where(t => !string.IsNullOrEmpty(t.ParentId) && secureFolders.Contains(t.ParentId))
                    .Select(t => t.PackageName).Distinct().ToList();
            }
        }

        /// <summary>
        /// The installed apps that are not in a secure folder.
        /// </summary>
        public List<App> GetUnsecuredInstalledApps()
        {
            var securedPackages = GetSecuredAppPackages();
            return GetAllInstalledApps().Where(t => !securedPackages.Contains(t.PackageName)).ToList();
        }

        public List<App> GetUnsecuredPinnedApps()
        {
            var securedPackages = GetSecuredAppPackages();
            return GetPinnedApps().Where(t => !securedPackages.Contains(t.PackageName)).ToList();
        }

        public List<App> GetUnsecuredRecentlyUsedApps()
        {
            var securedPackages = GetSecuredAppPackages();
            return GetRecentlyUsedApps().Where(t => !securedPackages.Contains(t.PackageName)).ToList();
        }

        public AppsCustomMetadata GetAppsCustomMetadata()
        {
            return appsCustomMetadata;
        }

        /// <summary>
        /// True when the item is on the desktop itself, not inside a folder.
        /// </summary>
        public bool IsAppOnDesktop(IAppUniqueInfo appUniqueInfo)
        {
            lock (syncObject)
            {
                return desktopApps.Any(t => string.IsNullOrEmpty(t.ParentId) && appUniqueInfo != null && IsSameApp(t, appUniqueInfo));
            }
        }

        /// <summary>
        /// True when the app is a start tile.
        /// </summary>
        public bool IsAppTiled(IAppUniqueInfo appUniqueInfo)
        {
            lock (syncObject)
            {
                return FindUniqueItem(tiledApps, appUniqueInfo) != null;
            }
        }

        /// <summary>
        /// True when the app is pinned to the taskbar.
        /// </summary>
        public bool IsAppPinned(IAppUniqueInfo appUniqueInfo)
        {
            lock (syncObject)
            {
                return FindUniqueItem(pinnedApps, appUniqueInfo) != null;
            }
        }

        public bool IsCurrentAppHidden(string packageName)
        {
            lock (syncObject)
            {
                return packageName != null && hiddenAppPackages.Contains(packageName);
            }
        }

        #endregion Lookups

        #region Storage

        protected void SaveDesktopAppsToStorage()
        {
            try
            {
                LocalStorage?.SaveDesktopAppsToStorage(GetDesktopApps());
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"SaveDesktopAppsToStorage. Exception: {exception}");
            }
        }

        protected void SaveTiledAppsToStorage()
        {
            LocalStorage?.SaveTiledAppsToStorage(GetTiledApps());
        }

        protected void SavePinnedAppsToStorage()
        {
            LocalStorage?.SavePinnedAppsToStorage(GetPinnedApps());
        }

        private void SaveRecentlyUsedAppsToStorage()
        {
            LocalStorage?.SaveRecentlyUsedAppsToStorage(GetRecentlyUsedApps());
        }

        private void SaveAppsCustomMetadataToStorage()
        {
            LocalStorage?.SaveAppsCustomMetadataToStorage(appsCustomMetadata);
        }

        /// <summary>
        /// Adds the desktop items, or replaces the stored item of the same app, and saves.
        /// </summary>
        public void AddDesktopAppsToLocalStorage(List<DesktopApp> desktopAppsToAdd)
        {
            if (desktopAppsToAdd == null)
            {
                return;
            }

            lock (syncObject)
            {
                foreach (var desktopApp in desktopAppsToAdd.Where(t => t != null))
                {
                    int index = desktopApps.FindIndex(t => t.PackageName == desktopApp.PackageName && t.Name == desktopApp.Name);
                    if (index >= 0)
                    {
                        desktopApps[index] = desktopApp;
                    }
                    else
                    {
                        desktopApps.Add(desktopApp);
                    }
                }
            }

            SaveDesktopAppsToStorage();
        }

        /// <summary>
        /// Saves where a desktop item is (cell, span, page, folder), its label and lock state.
        /// </summary>
        public void UpdateDesktopAppLocationToLocalStorage(string label, IAppUniqueInfo appUniqueInfo, int gridX, int gridY, int spanX, int spanY,
            int desktopId, string parentId, bool isSecure)
        {
            UpdateDesktopApp(label, appUniqueInfo, parentId, isSecure, desktopApp =>
            {
                desktopApp.GridX = gridX;
                desktopApp.GridY = gridY;
                desktopApp.SpanX = spanX;
                desktopApp.SpanY = spanY;
                desktopApp.DesktopId = desktopId;
            });
        }

        /// <summary>
        /// Saves the label, folder and lock state of a desktop item, keeping its cell.
        /// </summary>
        public void UpdateAppLocationToLocalStorage(string label, IAppUniqueInfo appUniqueInfo, string parentId, bool isSecure)
        {
            UpdateDesktopApp(label, appUniqueInfo, parentId, isSecure, null);
        }

        private void UpdateDesktopApp(string label, IAppUniqueInfo appUniqueInfo, string parentId, bool isSecure, Action<DesktopApp> updateLocation)
        {
            if (appUniqueInfo == null)
            {
                return;
            }

            bool securityChanged = false;
            DesktopApp desktopApp;
            lock (syncObject)
            {
                // Only stored desktop items are updated; items of other views (files of a folder
                // window) are not desktop items.
                desktopApp = FindUniqueItem(desktopApps, appUniqueInfo);
                if (desktopApp == null)
                {
                    return;
                }

                securityChanged = desktopApp.IsSecure != isSecure;
                desktopApp.Label = label;
                desktopApp.ParentId = parentId;
                desktopApp.IsSecure = isSecure;
                updateLocation?.Invoke(desktopApp);
            }

            SaveDesktopAppsToStorage();

            if (securityChanged && FileExplorerService.IsFolder(desktopApp.AppType))
            {
                FolderSecurityChanged?.Invoke(this, new FolderSecurityEventArgs(desktopApp.PackageName, isSecure));
                // The apps of a locked folder leave the taskbar, tiles and app list.
                PinnedAppsChanged?.Invoke(this, EventArgs.Empty);
                TiledAppsChanged?.Invoke(this, EventArgs.Empty);
                AppsRemovedOrAdded?.Invoke(this, EventArgs.Empty);
            }
        }

        #endregion Storage

        #region Desktop

        /// <summary>
        /// Removes the items (and the items inside a removed folder) from the stored desktop and
        /// tells the desktop to remove their controls.
        /// </summary>
        public void RemoveAppsFromDesktopView(IEnumerable<IAppUniqueInfo> appUniqueInfoList)
        {
            try
            {
                // The list may be a query over the caller's views, so it is read once here.
                var appsToRemove = appUniqueInfoList?.Where(t => t != null).ToList() ?? new List<IAppUniqueInfo>();
                var removedApps = new List<IAppUniqueInfo>();
                lock (syncObject)
                {
                    foreach (var appUniqueInfo in appsToRemove)
                    {
                        var matching = desktopApps.Where(t => IsSameApp(t, appUniqueInfo)).ToList();
                        foreach (var desktopApp in matching)
                        {
                            RemoveDesktopAppWithChildren(desktopApp, removedApps);
                        }
                    }
                }

                SaveDesktopAppsToStorage();

                var removed = appsToRemove.Concat(removedApps.Where(t => !appsToRemove.Any(y => IsSameApp(t, y)))).ToList();
                RaiseAsync(DesktopAppsRemovedAsync, handler => handler(this, new AppUniqueInfoListEventArgs(removed)));
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"RemoveAppsFromDesktopView. Exception: {exception}");
            }
        }

        private void RemoveDesktopAppWithChildren(DesktopApp desktopApp, List<IAppUniqueInfo> removedApps)
        {
            if (!desktopApps.Remove(desktopApp))
            {
                return;
            }

            removedApps.Add(desktopApp);
            if (FileExplorerService.IsFolder(desktopApp.AppType))
            {
                foreach (var child in desktopApps.Where(t => t.ParentId == desktopApp.PackageName).ToList())
                {
                    RemoveDesktopAppWithChildren(child, removedApps);
                }
            }
        }

        /// <summary>
        /// Puts the apps on the desktop (the desktop picks free cells).
        /// </summary>
        public void AddAppsToDesktopView(List<IAppUniqueInfo> appUniqueInfoList)
        {
            var apps = appUniqueInfoList?.Select(ResolveApp).Where(t => t != null).ToList();
            if (apps == null || apps.Count == 0)
            {
                return;
            }

            AddToDesktop(apps, null);
        }

        /// <summary>
        /// Puts a widget that was bound to the given id on the desktop.
        /// </summary>
        public void AddAppWidgetToDesktopView(int widgetId)
        {
            try
            {
                var host = mainActivity.AppWidgetHost;
                string label = null;
                try
                {
                    label = host.GetAppWidgetInfo(widgetId)?.LoadLabel(mainActivity.PackageManager);
                }
                catch (Exception exception)
                {
                    Log.Error(TAG, $"AddAppWidgetToDesktopView. Label. Exception: {exception}");
                }

                var widget = new App()
                {
                    PackageName = host.GetWidgetPackageName(widgetId),
                    Label = label,
                    AppType = AppType.Widget,
                };
                AddToDesktop(new List<App>() { widget }, null);
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"AddAppWidgetToDesktopView. Exception: {exception}");
            }
        }

        /// <summary>
        /// Hands the apps to the desktop on the UI thread. Before the desktop exists (for example
        /// a pinned shortcut accepted during start), they are stored on the first page; the
        /// desktop moves them to a free cell when it loads them.
        /// </summary>
        private void AddToDesktop(List<App> apps, string parentId)
        {
            if (DesktopAppsAddedAsync != null)
            {
                RunOnUiThread(() => RaiseAsync(DesktopAppsAddedAsync, handler => handler(this, new AppListEventArgs(apps, parentId))));
                return;
            }

            AddDesktopAppsToLocalStorage(apps.Select(t => new DesktopApp()
            {
                PackageName = t.PackageName,
                Name = t.Name,
                Label = t.Label,
                AppType = t.AppType,
                ShortcutBitmap = t.ShortcutBitmap,
                IconResource = t.IconResource,
                LauncherActivityInfo = t.LauncherActivityInfo,
                ParentId = parentId,
                SpanX = 1,
                SpanY = 1,
            }).ToList());
        }

        /// <summary>
        /// Asks the desktop to show and shake the item.
        /// </summary>
        public void HighlightDesktopApp(IAppUniqueInfo appUniqueInfo)
        {
            if (appUniqueInfo == null)
            {
                return;
            }

            RequestToHighlightDesktopApp?.Invoke(this, new AppUniqueInfoEventArgs(new AppUniqueInfo(appUniqueInfo.PackageName, appUniqueInfo.Name)));
        }

        /// <summary>
        /// Makes a new empty folder on the desktop.
        /// </summary>
        public void CreateNewFolder()
        {
            try
            {
                var folder = new App()
                {
                    PackageName = Guid.NewGuid().ToString(),
                    Label = mainActivity.GetString(Resource.String.newFolder_defaultLabel),
                    AppType = AppType.Folder,
                };
                AddToDesktop(new List<App>() { folder }, null);
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"CreateNewFolder. Exception: {exception}");
            }
        }

        /// <summary>
        /// Moves the items into the folder with the given id, or out of their folder onto the
        /// desktop when no folder is given.
        /// </summary>
        public void MoveAppsToNewFolder(List<IAppUniqueInfo> appUniqueInfoList, string parentId = null)
        {
            try
            {
                var movedApps = new List<App>();
                var oldParents = new HashSet<string>();
                lock (syncObject)
                {
                    foreach (var appUniqueInfo in appUniqueInfoList ?? new List<IAppUniqueInfo>())
                    {
                        var desktopApp = FindUniqueItem(desktopApps, appUniqueInfo);
                        if (desktopApp == null || desktopApp.ParentId == parentId || desktopApp.PackageName == parentId)
                        {
                            continue;
                        }

                        if (!string.IsNullOrEmpty(desktopApp.ParentId))
                        {
                            oldParents.Add(desktopApp.ParentId);
                        }

                        desktopApp.ParentId = parentId;
                        movedApps.Add(desktopApp);
                    }
                }

                if (movedApps.Count == 0)
                {
                    return;
                }

                SaveDesktopAppsToStorage();

                if (string.IsNullOrEmpty(parentId))
                {
                    // Out of the folder: the desktop gives them a cell.
                    AddToDesktop(movedApps, null);
                }
                else
                {
                    // Into a folder: their desktop controls go.
                    RunOnUiThread(() => RaiseAsync(DesktopAppsRemovedAsync, handler => handler(this,
                        new AppUniqueInfoListEventArgs(movedApps.Select(t => (IAppUniqueInfo)new AppUniqueInfo(t.PackageName, t.Name)).ToList()))));
                    oldParents.Add(parentId);
                }

                foreach (var folder in oldParents)
                {
                    RaiseDesktopAppChanged(new AppUniqueInfo(folder, null));
                }
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"MoveAppsToNewFolder. Exception: {exception}");
            }
        }

        /// <summary>
        /// Puts a shortcut to the file or folder of a file explorer item on the desktop.
        /// </summary>
        public void CreateDesktopShortcut(IFileExplorerAppControl fileExplorerAppControl)
        {
            if (fileExplorerAppControl == null)
            {
                return;
            }

            var shortcut = new App()
            {
                PackageName = fileExplorerAppControl.PackageName,
                Name = fileExplorerAppControl.StorageMediaType.ToString(),
                Label = (fileExplorerAppControl as AppControlBase)?.Label ?? System.IO.Path.GetFileName(fileExplorerAppControl.PackageName),
                AppType = FileExplorerService.IsFolder(fileExplorerAppControl.AppType) ? AppType.SystemFolderShortcut : AppType.NetworkLocationShortcut,
            };
            AddToDesktop(new List<App>() { shortcut }, null);
        }

        /// <summary>
        /// Asks the user for a shortcut (the system shortcut picker); the result comes back in
        /// OnActivityResult.
        /// </summary>
        public void AddShortcut()
        {
            var pickIntent = new Intent(Intent.ActionPickActivity);
            pickIntent.PutExtra(Intent.ExtraIntent, new Intent(Intent.ActionCreateShortcut));
            mainActivity.TryStartActivityForResult(pickIntent, ActivityRequestCodes.PICK_SHORTCUT, Resource.String.toast_message_unable_to_add_shortcut, "AppServiceBase.AddShortcut");
        }

        private void MainActivity_ActivityResultCalled(object sender, ActivityResultEventArgs e)
        {
            try
            {
                if (e.ResultCode != Android.App.Result.Ok || e.Data == null)
                {
                    return;
                }

                if (e.RequestCode == ActivityRequestCodes.PICK_SHORTCUT)
                {
                    // The picked app makes the shortcut.
                    mainActivity.TryStartActivityForResult(e.Data, ActivityRequestCodes.CREATE_SHORTCUT, Resource.String.toast_message_unable_to_add_shortcut, "AppServiceBase.CreateShortcut");
                }
                else if (e.RequestCode == ActivityRequestCodes.CREATE_SHORTCUT)
                {
                    AddCreatedShortcut(e.Data);
                }
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"MainActivity_ActivityResultCalled. Exception: {exception}");
            }
        }

        /// <summary>
        /// A created shortcut is kept as its intent URI, which the desktop parses when tapped.
        /// </summary>
        private void AddCreatedShortcut(Intent data)
        {
#pragma warning disable CS0618 // The legacy shortcut extras are what ACTION_CREATE_SHORTCUT returns.
            var shortcutIntent = data.GetParcelableExtra(Intent.ExtraShortcutIntent) as Intent;
            string label = data.GetStringExtra(Intent.ExtraShortcutName);
            var bitmap = data.GetParcelableExtra(Intent.ExtraShortcutIcon) as Bitmap;
#pragma warning restore CS0618
            if (shortcutIntent == null)
            {
                BaseUtilities.ShowToast(mainActivity, Resource.String.toast_message_unable_to_add_shortcut);
                return;
            }

            var shortcut = new App()
            {
                PackageName = shortcutIntent.ToUri(IntentUriType.None),
                Label = label,
                AppType = AppType.Shortcut,
                ShortcutBitmap = bitmap,
            };
            AddToDesktop(new List<App>() { shortcut }, null);
        }

        /// <summary>
        /// Handles "add to home screen" from another app (CONFIRM_PIN_SHORTCUT): accepts the
        /// request and puts the shortcut on the desktop.
        /// </summary>
        public void ProcessShortcutPinning(Intent intent)
        {
            try
            {
                if (intent == null || intent.Action != LauncherApps.ActionConfirmPinShortcut)
                {
                    return;
                }

                var request = LauncherApps.GetPinItemRequest(intent);
                if (request == null || !request.IsValid || request.RequestType != PinItemRequestType.Shortcut)
                {
                    return;
                }

                var shortcutInfo = request.ShortcutInfo;
                Bitmap bitmap = null;
                try
                {
                    var drawable = LauncherApps.GetShortcutIconDrawable(shortcutInfo, (int)mainActivity.Resources.DisplayMetrics.DensityDpi);
                    bitmap = drawable == null ? null : NotificationItemControl.DrawableToBitmap(mainActivity, drawable);
                }
                catch (Exception exception)
                {
                    Log.Error(TAG, $"ProcessShortcutPinning. Icon. Exception: {exception}");
                }

                if (!request.Accept())
                {
                    return;
                }

                var shortcut = new App()
                {
                    PackageName = shortcutInfo.Package + ShortcutSeparator + shortcutInfo.Id,
                    Label = shortcutInfo.ShortLabel ?? shortcutInfo.LongLabel,
                    AppType = AppType.Shortcut,
                    ShortcutBitmap = bitmap,
                };
                AddToDesktop(new List<App>() { shortcut }, null);
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"ProcessShortcutPinning. Exception: {exception}");
            }
        }

        private void RaiseDesktopAppChanged(IAppUniqueInfo appUniqueInfo)
        {
            RunOnUiThread(() => RaiseAsync(DesktopAppChangedAsync, handler => handler(this, new AppUniqueInfoEventArgs(appUniqueInfo))));
        }

        #endregion Desktop

        #region Taskbar and tiles

        /// <summary>
        /// Pins the apps to the taskbar, or to the start tiles when pinToTaskbar is false. Apps in
        /// a secure folder are not pinned.
        /// </summary>
        public void PinApps(List<IAppUniqueInfo> appUniqueInfoList, bool pinToTaskbar = true)
        {
            try
            {
                var securedPackages = GetSecuredAppPackages();
                var newApps = new List<App>();
                foreach (var appUniqueInfo in appUniqueInfoList ?? new List<IAppUniqueInfo>())
                {
                    if (appUniqueInfo == null)
                    {
                        continue;
                    }

                    if (securedPackages.Contains(appUniqueInfo.PackageName))
                    {
                        BaseUtilities.ShowToast(mainActivity, Resource.String.AppInfo_SecuredAppPinError);
                        continue;
                    }

                    var app = ResolveApp(appUniqueInfo);
                    lock (syncObject)
                    {
                        var list = pinToTaskbar ? pinnedApps : tiledApps;
                        if (app != null && FindUniqueItem(list, app) == null)
                        {
                            list.Add(app);
                            newApps.Add(app);
                        }
                    }
                }

                if (newApps.Count == 0)
                {
                    return;
                }

                if (pinToTaskbar)
                {
                    SavePinnedAppsToStorage();
                    AppsPinned?.Invoke(this, new AppListEventArgs(newApps));
                }
                else
                {
                    SaveTiledAppsToStorage();
                    TiledAppsChanged?.Invoke(this, EventArgs.Empty);
                }
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"PinApps. Exception: {exception}");
            }
        }

        /// <summary>
        /// Unpins the apps from the start tiles, or from the taskbar when fromTaskbar is true.
        /// </summary>
        public void UnpinApps(List<IAppUniqueInfo> appUniqueInfoList, bool fromTaskbar = false)
        {
            int removed = 0;
            lock (syncObject)
            {
                var list = fromTaskbar ? pinnedApps : tiledApps;
                foreach (var appUniqueInfo in appUniqueInfoList ?? new List<IAppUniqueInfo>())
                {
                    if (appUniqueInfo != null)
                    {
                        removed += list.RemoveAll(t => t.PackageName == appUniqueInfo.PackageName && t.Name == appUniqueInfo.Name);
                    }
                }
            }

            if (removed > 0)
            {
                SaveAndRaiseListChanged(fromTaskbar);
            }
        }

        /// <summary>
        /// Moves a start tile, or a taskbar pin when inTaskbar is true, one place up.
        /// </summary>
        public void MovePinnedAppUp(IAppUniqueInfo appUniqueInfo, bool inTaskbar = false)
        {
            lock (syncObject)
            {
                var list = inTaskbar ? pinnedApps : tiledApps;
                var app = FindUniqueItem(list, appUniqueInfo);
                int index = app == null ? -1 : list.IndexOf(app);
                if (index <= 0)
                {
                    return;
                }

                list.RemoveAt(index);
                list.Insert(index - 1, app);
            }

            SaveAndRaiseListChanged(inTaskbar);
        }

        /// <summary>
        /// An app control dropped on the taskbar (or tiles) area: it is pinned at the end, or moved
        /// to the end when it is already pinned.
        /// </summary>
        public bool HandleViewDropForPinnedAppsContainer(DragEvent e, bool isTaskbar)
        {
            return HandleDrop(e, null, isTaskbar);
        }

        /// <summary>
        /// An app control dropped on a pinned app: it takes that app's place.
        /// </summary>
        public bool HandleViewDropForPinnedAppControl(DragEvent e, IAppUniqueInfo targetAppUniqueInfo, bool isTaskbar = false)
        {
            return HandleDrop(e, targetAppUniqueInfo, isTaskbar);
        }

        private bool HandleDrop(DragEvent e, IAppUniqueInfo target, bool isTaskbar)
        {
            try
            {
                var droppedView = e?.LocalState?.JavaCast<View>() as IAppControlBase;
                if (droppedView == null || string.IsNullOrEmpty(droppedView.PackageName))
                {
                    return false;
                }

                if (target != null && IsSameApp(target, droppedView) && target.Name == droppedView.Name)
                {
                    return true;
                }

                if (GetSecuredAppPackages().Contains(droppedView.PackageName))
                {
                    BaseUtilities.ShowToast(mainActivity, Resource.String.AppInfo_SecuredAppPinError);
                    return true;
                }

                bool isNewPin;
                lock (syncObject)
                {
                    var list = isTaskbar ? pinnedApps : tiledApps;
                    var app = list.FirstOrDefault(t => t.PackageName == droppedView.PackageName && t.Name == droppedView.Name);
                    isNewPin = app == null;
                    if (isNewPin)
                    {
                        app = ResolveApp(droppedView);
                        if (app == null)
                        {
                            return false;
                        }
                    }
                    else
                    {
                        list.Remove(app);
                    }

                    var targetApp = target == null ? null : list.FirstOrDefault(t => t.PackageName == target.PackageName && t.Name == target.Name);
                    int index = targetApp == null ? list.Count : list.IndexOf(targetApp);
                    list.Insert(index, app);
                }

                SaveAndRaiseListChanged(isTaskbar);
                return true;
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"HandleDrop. Exception: {exception}");
                return false;
            }
        }

        private void SaveAndRaiseListChanged(bool taskbar)
        {
            if (taskbar)
            {
                SavePinnedAppsToStorage();
                PinnedAppsChanged?.Invoke(this, EventArgs.Empty);
            }
            else
            {
                SaveTiledAppsToStorage();
                TiledAppsChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public void RemoveRecentApp(IAppUniqueInfo appUniqueInfo)
        {
            int removed;
            lock (syncObject)
            {
                removed = recentlyUsedApps.RemoveAll(t => appUniqueInfo != null && t.PackageName == appUniqueInfo.PackageName && t.Name == appUniqueInfo.Name);
            }

            if (removed > 0)
            {
                SaveRecentlyUsedAppsToStorage();
                RecentlyUsedAppsChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        private void AddRecentlyUsedApp(App app)
        {
            lock (syncObject)
            {
                recentlyUsedApps.RemoveAll(t => t.PackageName == app.PackageName && t.Name == app.Name);
                recentlyUsedApps.Insert(0, CopyApp(app));
                if (recentlyUsedApps.Count > MaxRecentlyUsedApps)
                {
                    recentlyUsedApps.RemoveRange(MaxRecentlyUsedApps, recentlyUsedApps.Count - MaxRecentlyUsedApps);
                }
            }

            SaveRecentlyUsedAppsToStorage();
            RecentlyUsedAppsChanged?.Invoke(this, EventArgs.Empty);
        }

        #endregion Taskbar and tiles

        #region Hidden apps and labels

        public void HideApp(string packageName)
        {
            if (string.IsNullOrEmpty(packageName))
            {
                return;
            }

            lock (syncObject)
            {
                if (!hiddenAppPackages.Add(packageName))
                {
                    return;
                }
            }

            LocalStorage?.SaveHiddenAppsToStorage(new HashSet<string>(hiddenAppPackages));
            AppsRemovedOrAdded?.Invoke(this, EventArgs.Empty);
        }

        public void UnhideApp(string packageName)
        {
            lock (syncObject)
            {
                if (packageName == null || !hiddenAppPackages.Remove(packageName))
                {
                    return;
                }
            }

            LocalStorage?.SaveHiddenAppsToStorage(new HashSet<string>(hiddenAppPackages));
            AppsRemovedOrAdded?.Invoke(this, EventArgs.Empty);
            Task.Run(() => AppUnhiddenOnBackgroundThread?.Invoke(this, EventArgs.Empty));
        }

        /// <summary>
        /// Renames an app everywhere it shows (app list, tiles, pins, recent and its desktop
        /// icons). An empty label or the system label removes the custom one.
        /// </summary>
        public void UpdateLabelOfCustomMetadata(IAppUniqueInfo appUniqueInfo, string newLabel)
        {
            if (appUniqueInfo == null)
            {
                return;
            }

            try
            {
                var key = new AppUniqueInfo(appUniqueInfo.PackageName, appUniqueInfo.Name);
                App installedApp;
                lock (syncObject)
                {
                    installedApp = FindUniqueItem(installedApps, key);
                }

                var launcherActivityInfo = installedApp?.LauncherActivityInfo;
                string systemLabel = launcherActivityInfo?.Label ?? installedApp?.Label;
                if (string.IsNullOrEmpty(newLabel))
                {
                    appsCustomMetadata.RemoveLabel(key);
                    newLabel = systemLabel;
                }
                else if (launcherActivityInfo != null || appsCustomMetadata.GetAppCustomMetadata(key) == null)
                {
                    appsCustomMetadata.AddLabel(key, launcherActivityInfo, newLabel);
                }
                else
                {
                    appsCustomMetadata.GetAppCustomMetadata(key).Label = newLabel;
                }

                SaveAppsCustomMetadataToStorage();

                List<DesktopApp> renamedDesktopApps;
                lock (syncObject)
                {
                    foreach (var app in installedApps.Concat(tiledApps).Concat(pinnedApps).Concat(recentlyUsedApps)
                        .Where(t => IsSameApp(t, key) && t.Name == key.Name))
                    {
                        app.Label = newLabel;
                    }

                    renamedDesktopApps = desktopApps.Where(t => t.AppType == AppType.App && IsSameApp(t, key) && t.Name == key.Name).ToList();
                    renamedDesktopApps.ForEach(t => t.Label = newLabel);
                }

                SaveTiledAppsToStorage();
                SavePinnedAppsToStorage();
                SaveRecentlyUsedAppsToStorage();
                if (renamedDesktopApps.Count > 0)
                {
                    SaveDesktopAppsToStorage();
                    RaiseDesktopAppChanged(key);
                }

                AppsRemovedOrAdded?.Invoke(this, EventArgs.Empty);
                TiledAppsChanged?.Invoke(this, EventArgs.Empty);
                PinnedAppsChanged?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"UpdateLabelOfCustomMetadata. Exception: {exception}");
            }
        }

        /// <summary>
        /// Keeps an icon chosen for an app (from an icon pack, or a picked image with a null pack
        /// name) and shows it wherever the app shows.
        /// </summary>
        public void UpdateIconOfCustomMetadata(IAppUniqueInfo appUniqueInfo, LauncherActivityInfo launcherActivityInfo, string iconPackPackageName, Bitmap bitmap)
        {
            if (appUniqueInfo == null)
            {
                return;
            }

            var key = new AppUniqueInfo(appUniqueInfo.PackageName, appUniqueInfo.Name);
            if (bitmap == null && string.IsNullOrEmpty(iconPackPackageName))
            {
                appsCustomMetadata.RemoveIconPack(key);
            }
            else
            {
                appsCustomMetadata.AddIconPack(key, launcherActivityInfo, iconPackPackageName, bitmap);
            }

            SaveAppsCustomMetadataToStorage();
            RaiseDesktopAppChanged(key);
            AppsRemovedOrAdded?.Invoke(this, EventArgs.Empty);
            TiledAppsChanged?.Invoke(this, EventArgs.Empty);
            PinnedAppsChanged?.Invoke(this, EventArgs.Empty);
        }

        #endregion Hidden apps and labels

        #region Launch, uninstall, details

        /// <summary>
        /// Starts the app's activity through LauncherApps (or the package's launch intent when no
        /// activity name is known) and puts it first among the recently used apps. Web entries
        /// open in the browser, app shortcuts ("package||||id") start the shortcut.
        /// </summary>
        public void LaunchApp(string name, string packageName)
        {
            try
            {
                if (string.IsNullOrEmpty(packageName))
                {
                    return;
                }

                if (packageName.Contains(ShortcutSeparator))
                {
                    var parts = packageName.Split(ShortcutSeparator);
                    LaunchShortcut(parts[0], parts[1]);
                    return;
                }

                if (packageName.Contains("://"))
                {
                    var viewIntent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(packageName));
                    viewIntent.AddFlags(ActivityFlags.NewTask);
                    mainActivity.TryStartActivity(viewIntent, Resource.String.error_cantopen_app, $"AppServiceBase.LaunchApp. Uri: {packageName}", false);
                    return;
                }

                App app;
                lock (syncObject)
                {
                    app = FindUniqueItem(installedApps, new AppUniqueInfo(packageName, name));
                }

                bool started = false;
                if (app != null && !string.IsNullOrEmpty(app.Name))
                {
                    try
                    {
                        LauncherApps.StartMainActivity(new ComponentName(app.PackageName, app.Name), Android.OS.Process.MyUserHandle(), null, null);
                        started = true;
                    }
                    catch (Exception exception)
                    {
                        Log.Error(TAG, $"LaunchApp. StartMainActivity. Exception: {exception}");
                    }
                }

                if (!started)
                {
                    var launchIntent = mainActivity.PackageManager.GetLaunchIntentForPackage(packageName);
                    if (launchIntent == null)
                    {
                        BaseUtilities.ShowToast(mainActivity, Resource.String.error_cantopen_app);
                        return;
                    }

                    launchIntent.AddFlags(ActivityFlags.NewTask);
                    started = mainActivity.TryStartActivity(launchIntent, Resource.String.error_cantopen_app, $"AppServiceBase.LaunchApp. Package: {packageName}", false);
                }

                if (started && app != null)
                {
                    AddRecentlyUsedApp(app);
                }
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"LaunchApp. Exception: {exception}");
                BaseUtilities.ShowToast(mainActivity, Resource.String.error_cantopen_app);
            }
        }

        /// <summary>
        /// Starts an app shortcut (a pinned one or one from the app's menu).
        /// </summary>
        public void LaunchShortcut(string packageName, string shortcutId)
        {
            try
            {
                LauncherApps.StartShortcut(packageName, shortcutId, null, null, Android.OS.Process.MyUserHandle());
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"LaunchShortcut. Exception: {exception}");
                BaseUtilities.ShowToast(mainActivity, Resource.String.error_cantopen_app);
            }
        }

        /// <summary>
        /// Asks the system to uninstall the package.
        /// </summary>
        public void UninstallApp(string packageName)
        {
            var intent = new Intent(Intent.ActionDelete, Android.Net.Uri.Parse("package:" + packageName));
            intent.AddFlags(ActivityFlags.NewTask);
            mainActivity.TryStartActivity(intent, Resource.String.error_cantopen_app, $"AppServiceBase.UninstallApp. Package: {packageName}", false);
        }

        /// <summary>
        /// Opens the system's app info screen of the package.
        /// </summary>
        public void DisplayAppDetails(string packageName)
        {
            var intent = new Intent(Android.Provider.Settings.ActionApplicationDetailsSettings, Android.Net.Uri.Parse("package:" + packageName));
            intent.AddFlags(ActivityFlags.NewTask);
            mainActivity.TryStartActivity(intent, Resource.String.error_cantopen_app, $"AppServiceBase.DisplayAppDetails. Package: {packageName}", false);
        }

        #endregion Launch, uninstall, details

        #region Icons and metadata

        /// <summary>
        /// The icon of an app: its custom icon, then its icon resource, then the icon pack's icon,
        /// then the system icon. Shortcuts of apps get their shortcut icon. Null for other items
        /// (files and folders get their look from GetFileMetadataAsync).
        /// </summary>
        public Task<Drawable> LoadIcon(App app)
        {
            if (app == null)
            {
                return Task.FromResult<Drawable>(null);
            }

            return Task.Run(() =>
            {
                try
                {
                    var customBitmap = appsCustomMetadata.GetDrawable(app);
                    if (customBitmap != null)
                    {
                        return BaseUtilities.ConvertBitmapToDrawable(mainActivity, customBitmap);
                    }

                    if (app.IconResource > 0)
                    {
                        return mainActivity.GetDrawable(app.IconResource);
                    }

                    int density = (int)mainActivity.Resources.DisplayMetrics.DensityDpi;
                    if (app.AppType == AppType.App)
                    {
                        var launcherActivityInfo = app.LauncherActivityInfo;
                        if (launcherActivityInfo == null)
                        {
                            lock (syncObject)
                            {
                                launcherActivityInfo = FindUniqueItem(installedApps, app)?.LauncherActivityInfo;
                            }
                        }

                        var iconPackService = mainActivity.IconPackService;
                        if (iconPackService != null && !string.IsNullOrEmpty(iconPackService.IconPackPackageNameInUse))
                        {
                            var iconPackBitmap = iconPackService.FetchBitmapFromIconPack(iconPackService.IconPackPackageNameInUse, app, launcherActivityInfo);
                            if (iconPackBitmap != null)
                            {
                                return BaseUtilities.ConvertBitmapToDrawable(mainActivity, iconPackBitmap);
                            }
                        }

                        return launcherActivityInfo?.GetIcon(density);
                    }

                    if (app.AppType == AppType.Shortcut && app.ShortcutBitmap == null && app.PackageName != null && app.PackageName.Contains(ShortcutSeparator))
                    {
                        var parts = app.PackageName.Split(ShortcutSeparator);
                        var query = new LauncherApps.ShortcutQuery();
                        query.SetQueryFlags(LauncherAppsShortcutQueryFlags.MatchDynamic | LauncherAppsShortcutQueryFlags.MatchManifest | LauncherAppsShortcutQueryFlags.MatchPinned);
                        query.SetPackage(parts[0]);
                        query.SetShortcutIds(new List<string>() { parts[1] });
                        var shortcutInfo = LauncherApps.GetShortcuts(query, Android.OS.Process.MyUserHandle())?.FirstOrDefault();
                        if (shortcutInfo != null)
                        {
                            return LauncherApps.GetShortcutIconDrawable(shortcutInfo, density);
                        }
                    }
                }
                catch (Exception exception)
                {
                    Log.Error(TAG, $"LoadIcon. Exception: {exception}");
                }

                return null;
            });
        }

        /// <summary>
        /// What a file or folder item shows: a folder's child count, or a small picture of an
        /// image file. Null for items that are not files or folders on the device.
        /// </summary>
        public Task<FileMetadata> GetFileMetadataAsync(App app)
        {
            return Task.Run(() =>
            {
                try
                {
                    string path = app?.PackageName;
                    if (string.IsNullOrEmpty(path) || !System.IO.Path.IsPathRooted(path))
                    {
                        return null;
                    }

                    if (Directory.Exists(path))
                    {
                        return new FileMetadata()
                        {
                            IsFolder = true,
                            ChildCount = Directory.EnumerateFileSystemEntries(path).Count(),
                        };
                    }

                    if (File.Exists(path))
                    {
                        Bitmap bitmap = null;
                        if (ImageFileExtensions.Contains(System.IO.Path.GetExtension(path).ToLowerInvariant()))
                        {
                            var options = new BitmapFactory.Options() { InSampleSize = 8 };
                            bitmap = BitmapFactory.DecodeFile(path, options);
                        }

                        return new FileMetadata()
                        {
                            IsFolder = false,
                            Bitmap = bitmap,
                        };
                    }
                }
                catch (Exception exception)
                {
                    Log.Error(TAG, $"GetFileMetadataAsync. Exception: {exception}");
                }

                return null;
            });
        }

        #endregion Icons and metadata

        #region Installed apps

        /// <summary>
        /// Reads the launchable apps of this user from LauncherApps, with their custom labels.
        /// </summary>
        public void LoadApps()
        {
            try
            {
                var activityList = LauncherApps.GetActivityList(null, Android.OS.Process.MyUserHandle());
                var apps = new List<App>();
                foreach (var launcherActivityInfo in activityList ?? new List<LauncherActivityInfo>())
                {
                    var componentName = launcherActivityInfo.ComponentName;
                    var app = new App()
                    {
                        PackageName = componentName.PackageName,
                        Name = componentName.ClassName,
                        AppType = AppType.App,
                        LauncherActivityInfo = launcherActivityInfo,
                    };
                    app.Label = appsCustomMetadata.GetLabel(app, launcherActivityInfo.Label);
                    appsCustomMetadata.SetLauncherActivityInfo(new AppUniqueInfo(app.PackageName, app.Name), launcherActivityInfo);
                    apps.Add(app);
                }

                apps.Sort((a, b) => string.Compare(a.Label, b.Label, StringComparison.CurrentCultureIgnoreCase));
                lock (syncObject)
                {
                    installedApps = apps;
                }

                RefreshStoredAppsFromInstalledApps();
                AppsRemovedOrAdded?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"LoadApps. Exception: {exception}");
            }
        }

        /// <summary>
        /// Gives the stored apps (tiles, pins, recent, desktop) the activity info of the installed
        /// app; the tiles, pins and recent apps also take its current label.
        /// </summary>
        private void RefreshStoredAppsFromInstalledApps()
        {
            lock (syncObject)
            {
                foreach (var app in tiledApps.Concat(pinnedApps).Concat(recentlyUsedApps).Where(t => t.AppType == AppType.App))
                {
                    var installedApp = FindUniqueItem(installedApps, app);
                    if (installedApp != null)
                    {
                        app.LauncherActivityInfo = installedApp.LauncherActivityInfo;
                        app.Label = installedApp.Label;
                    }
                }

                foreach (var desktopApp in desktopApps.Where(t => t.AppType == AppType.App))
                {
                    desktopApp.LauncherActivityInfo = FindUniqueItem(installedApps, desktopApp)?.LauncherActivityInfo;
                }
            }
        }

        /// <summary>
        /// A package was installed (after LoadApps has read it): its apps are new in the start
        /// list, and its pins and desktop icons reload.
        /// </summary>
        public void AppInstalled(string packageName)
        {
            try
            {
                lock (syncObject)
                {
                    foreach (var app in installedApps.Where(t => t.PackageName == packageName))
                    {
                        if (FindUniqueItem(freshlyInstalledApps, app) == null)
                        {
                            freshlyInstalledApps.Add(app);
                        }
                    }
                }

                AppsRemovedOrAdded?.Invoke(this, EventArgs.Empty);
                PinnedAppsChanged?.Invoke(this, EventArgs.Empty);
                TiledAppsChanged?.Invoke(this, EventArgs.Empty);

                List<DesktopApp> desktopAppsOfPackage;
                lock (syncObject)
                {
                    desktopAppsOfPackage = desktopApps.Where(t => t.PackageName == packageName).ToList();
                }

                desktopAppsOfPackage.ForEach(t => RaiseDesktopAppChanged(new AppUniqueInfo(t.PackageName, t.Name)));
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"AppInstalled. Exception: {exception}");
            }
        }

        /// <summary>
        /// A package was removed (after LoadApps has read the rest): it leaves the tiles, pins,
        /// recent apps and the desktop, and the views are told.
        /// </summary>
        public void AppUnstalled(string packageName)
        {
            try
            {
                if (string.IsNullOrEmpty(packageName))
                {
                    return;
                }

                bool stillInstalled;
                int tilesRemoved, pinsRemoved, recentRemoved;
                List<IAppUniqueInfo> desktopAppsRemoved;
                lock (syncObject)
                {
                    stillInstalled = installedApps.Any(t => t.PackageName == packageName);
                    if (stillInstalled)
                    {
                        return;
                    }

                    tilesRemoved = tiledApps.RemoveAll(t => t.AppType == AppType.App && t.PackageName == packageName);
                    pinsRemoved = pinnedApps.RemoveAll(t => t.AppType == AppType.App && t.PackageName == packageName);
                    recentRemoved = recentlyUsedApps.RemoveAll(t => t.PackageName == packageName);
                    freshlyInstalledApps.RemoveAll(t => t.PackageName == packageName);
                    desktopAppsRemoved = desktopApps.Where(t => IsItemOfPackage(t, packageName))
                        .Select(t => (IAppUniqueInfo)new AppUniqueInfo(t.PackageName, t.Name)).ToList();
                }

                if (tilesRemoved > 0)
                {
                    SaveAndRaiseListChanged(false);
                }

                if (pinsRemoved > 0)
                {
                    SaveAndRaiseListChanged(true);
                }

                if (recentRemoved > 0)
                {
                    SaveRecentlyUsedAppsToStorage();
                    RecentlyUsedAppsChanged?.Invoke(this, EventArgs.Empty);
                }

                if (desktopAppsRemoved.Count > 0)
                {
                    RemoveAppsFromDesktopView(desktopAppsRemoved);
                }

                AppsRemovedOrAdded?.Invoke(this, EventArgs.Empty);
                Task.Run(() => AppUninstalledBackgroundThread?.Invoke(this, new AppPackageEventArgs(packageName)));
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"AppUnstalled. Exception: {exception}");
            }
        }

        /// <summary>
        /// The desktop items that belong to a package: its apps, its shortcuts ("package||||id")
        /// and its widgets ("id#package").
        /// </summary>
        private static bool IsItemOfPackage(DesktopApp desktopApp, string packageName)
        {
            switch (desktopApp.AppType)
            {
                case AppType.App:
                    return desktopApp.PackageName == packageName;
                case AppType.Shortcut:
                    return desktopApp.PackageName != null && desktopApp.PackageName.StartsWith(packageName + ShortcutSeparator, StringComparison.Ordinal);
                case AppType.Widget:
                    return desktopApp.PackageName != null && desktopApp.PackageName.EndsWith("#" + packageName, StringComparison.Ordinal);
                default:
                    return false;
            }
        }

        #endregion Installed apps

        #region Helpers

        /// <summary>
        /// A new App for an item, from the installed apps, else the stored lists, else the
        /// control that shows it.
        /// </summary>
        private App ResolveApp(IAppUniqueInfo appUniqueInfo)
        {
            if (appUniqueInfo == null)
            {
                return null;
            }

            var key = new AppUniqueInfo(appUniqueInfo.PackageName, appUniqueInfo.Name);
            App found;
            lock (syncObject)
            {
                found = FindUniqueItem(installedApps, key) ?? FindUniqueItem(tiledApps, key) ?? FindUniqueItem(pinnedApps, key) ??
                    FindUniqueItem(recentlyUsedApps, key) ?? FindUniqueItem(desktopApps, key);
            }

            if (found != null)
            {
                return CopyApp(found);
            }

            if (appUniqueInfo is App app)
            {
                return CopyApp(app);
            }

            if (appUniqueInfo is AppControlBase control)
            {
                return new App()
                {
                    PackageName = control.PackageName,
                    Name = control.Name,
                    Label = control.Label,
                    AppType = control.AppType,
                    IsSecure = control.IsSecure,
                    IconResource = control.IconResource,
                    ShortcutBitmap = control.ShortcutBitmap,
                    LauncherActivityInfo = control.LauncherActivityInfo,
                    HasDynamicIcon = control.HasDynamicIcon,
                };
            }

            return null;
        }

        private static App CopyApp(App app)
        {
            return new App()
            {
                PackageName = app.PackageName,
                Name = app.Name,
                Label = app.Label,
                AppType = app.AppType,
                IsSecure = app.IsSecure,
                IconResource = app.IconResource,
                ShortcutBitmap = app.ShortcutBitmap,
                LauncherActivityInfo = app.LauncherActivityInfo,
                HasDynamicIcon = app.HasDynamicIcon,
            };
        }

        private void RunOnUiThread(Action action)
        {
            try
            {
                if (mainActivity != null)
                {
                    mainActivity.RunOnUiThread(action);
                }
                else
                {
                    action();
                }
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"RunOnUiThread. Exception: {exception}");
            }
        }

        /// <summary>
        /// Calls every subscriber of an async event and waits for all of them.
        /// </summary>
        private async void RaiseAsync<THandler>(THandler handler, Func<THandler, Task> call) where THandler : Delegate
        {
            if (handler == null)
            {
                return;
            }

            try
            {
                await Task.WhenAll(handler.GetInvocationList().Cast<THandler>().Select(call));
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"RaiseAsync. Exception: {exception}");
            }
        }

        #endregion Helpers

        #region Registration and Dispose

        /// <summary>
        /// Binds the service to the current activity (the cached service outlives the activity that
        /// built it) for activity results, or lets it go.
        /// </summary>
        public void RegisterOrUnRegisterEvents(bool register)
        {
            try
            {
                if (register)
                {
                    if (eventsRegistered && mainActivity != null)
                    {
                        mainActivity.ActivityResultCalled -= MainActivity_ActivityResultCalled;
                    }

                    mainActivity = MainActivityBase.MainActivityInstance ?? mainActivity;
                    mainActivity.ActivityResultCalled += MainActivity_ActivityResultCalled;

                    eventsRegistered = true;
                }
                else if (eventsRegistered)
                {
                    if (mainActivity != null)
                    {
                        mainActivity.ActivityResultCalled -= MainActivity_ActivityResultCalled;
                    }

                    eventsRegistered = false;
                }
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"RegisterOrUnRegisterEvents. Exception: {exception}");
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    RegisterOrUnRegisterEvents(false);
                    DesktopAppsAddedAsync = null;
                    DesktopAppChangedAsync = null;
                    DesktopAppsRemovedAsync = null;
                    RequestToHighlightDesktopApp = null;
                    AppUninstalledBackgroundThread = null;
                    AppUnhiddenOnBackgroundThread = null;
                    FolderSecurityChanged = null;
                    AppsPinned = null;
                    PinnedAppsChanged = null;
                    TiledAppsChanged = null;
                    RecentlyUsedAppsChanged = null;
                    AppsRemovedOrAdded = null;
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

        #endregion Registration and Dispose
    }
}
