/*
 * Keeps a list of desktop items together with the cut or copy they were taken for, both guarded by
 * one lock so that they always change together. SaveToClipboard replaces the contents.
 * ExecuteDesktopAppPasteAsync snapshots them and picks a paste helper by the target's
 * StorageMediaType. Desktop and desktop-folder pastes go through the app service on the calling
 * thread, while storage pastes run file-system copies or moves on the thread pool and then notify
 * the file explorer. After the paste, a successful cut empties the clipboard, a failure shows a
 * toast, and the optional callback receives the outcome. Dispose empties the list and drops the
 * activity.
 */
using Android.Util;
using Com.TalmeRex.Launcher.WinX.Api.Views.Interfaces;
using Com.TalmeRex.Launcher.WinX.Data.App;
using Com.TalmeRex.Launcher.WinX.FileExplorer;
using Com.TalmeRex.Launcher.WinX.Utility;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Com.TalmeRex.Launcher.WinX.Services
{
    /// <summary>
    /// The launcher's own clipboard of desktop items and files, with the cut or copy that the
    /// paste carries out: on the desktop, into a desktop folder, or into a storage folder.
    /// </summary>
    public class LauncherClipboardService : IDisposable
    {
        private static readonly string TAG = "TalmeRexWinX_" + typeof(LauncherClipboardService).Name;

        /// <summary>
        /// Guards clipboardItems and ExpectedAction so a reader never sees items from one save with
        /// the action from another.
        /// </summary>
        private readonly object syncObject = new object();
        private readonly List<DesktopApp> clipboardItems = new List<DesktopApp>();
        private MainActivityBase mainActivity;
        private bool disposedValue;

        public LauncherClipboardService(MainActivityBase mainActivity)
        {
            this.mainActivity = mainActivity;
        }

        /// <summary>
        /// What the next paste does with the items.
        /// </summary>
        private ClipboardExpectedAction ExpectedAction { get; set; } = ClipboardExpectedAction.None;

        /// <summary>
        /// Puts the item on the clipboard, replacing what it held; null empties it.
        /// </summary>
        public void SaveToClipboard(DesktopApp desktopApp, ClipboardExpectedAction expectedAction)
        {
            // A null item turns into an empty list, which the other overload stores with the
            // action None.
            SaveToClipboard(desktopApp == null ? new List<DesktopApp>() : new List<DesktopApp> { desktopApp }, expectedAction);
        }

        /// <summary>
        /// Puts the items on the clipboard, replacing what it held.
        /// </summary>
        public void SaveToClipboard(List<DesktopApp> desktopApps, ClipboardExpectedAction expectedAction)
        {
            lock (syncObject)
            {
                clipboardItems.Clear();
                // desktopApps itself must not be null; null entries inside it are dropped.
                clipboardItems.AddRange(desktopApps.Where(t => t != null));

                // An empty result forces None: SaveToClipboard(new List<DesktopApp> { null }, Cut)
                // leaves no items and the action None.
                ExpectedAction = clipboardItems.Count == 0 ? ClipboardExpectedAction.None : expectedAction;
            }
        }

        /// <summary>
        /// True when the clipboard holds something a paste can place.
        /// </summary>
        public bool IsDataWorthyOfPastingInsideDesktopFolder()
        {
            lock (syncObject)
            {
                return ExpectedAction != ClipboardExpectedAction.None && clipboardItems.Count > 0;
            }
        }

        /// <summary>
        /// Pastes the clipboard: onto the desktop (VirtualDevice), into the desktop folder with
        /// the given id (StandardView), or into the storage folder at the given path. A cut is
        /// done once; a copy can be pasted again.
        /// </summary>
        public async Task<FileActionState> ExecuteDesktopAppPasteAsync(string targetPackageName, StorageMediaType targetStorageMediaType,
            bool isTargetSecure = false, bool clearClipboardAfterPaste = false, Action<FileActionState> pasteCompleted = null)
        {
            // NoOp is what an empty clipboard yields; it shows no toast, and the callback still
            // receives it.
            FileActionState state = FileActionState.NoOp;
            try
            {
                List<DesktopApp> items;
                ClipboardExpectedAction action;
                lock (syncObject)
                {
                    // A snapshot taken under the lock, so the paste works on stable data even if
                    // another thread replaces the clipboard meanwhile.
                    items = new List<DesktopApp>(clipboardItems);
                    action = ExpectedAction;
                }

                if (items.Count == 0 || action == ClipboardExpectedAction.None)
                {
                    return state;
                }

                var appService = mainActivity.AppService;
                switch (targetStorageMediaType)
                {
                    // Both desktop types paste onto the desktop; targetPackageName is not used for
                    // them.
                    case StorageMediaType.VirtualDevice:
                    case StorageMediaType.Desktop:
                        state = PasteOnDesktop(appService, items, action);
                        break;
                    // For these types, targetPackageName is the id of the desktop folder.
                    case StorageMediaType.StandardView:
                    case StorageMediaType.FolderAppControl:
                        state = PasteInDesktopFolder(appService, items, action, targetPackageName);
                        break;
                    default:
                        // Any other type is taken as a storage folder path; the file work runs on
                        // the thread pool, and only a success notifies the file explorer.
                        state = await Task.Run(() => PasteInStorageFolder(items, action, targetPackageName));
                        if (state == FileActionState.Succeeded)
                        {
                            mainActivity.FileExplorerService?.InvokeConventionalFolderUpdated();
                        }
                        break;
                }

                // A successful cut empties the clipboard, so a second paste finds nothing; a copy
                // stays unless the caller asks otherwise. Failed and NoOp pastes keep the
                // clipboard.
                if (state == FileActionState.Succeeded && (action == ClipboardExpectedAction.Cut || clearClipboardAfterPaste))
                {
                    SaveToClipboard(new List<DesktopApp>(), ClipboardExpectedAction.None);
                }
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"ExecuteDesktopAppPasteAsync. Exception: {exception}");
                state = FileActionState.Failed;
            }

            // The toast covers both a helper's Failed result and an exception caught above; NoOp
            // stays silent.
            if (state == FileActionState.Failed)
            {
                BaseUtilities.ShowToast(mainActivity, Resource.String.errorMessage_actionFailed);
            }

            // Runs after the toast for every outcome, including Failed.
            pasteCompleted?.Invoke(state);
            return state;
        }

        /// <summary>
        /// Desktop items cut from a folder come out of it; anything else (copies, files) gets a
        /// desktop item of its own (a file or folder of the storage gets a shortcut), unless it is
        /// on the desktop already.
        /// </summary>
        private FileActionState PasteOnDesktop(AppServiceBase appService, List<DesktopApp> items, ClipboardExpectedAction action)
        {
            var onDesktop = appService.GetDesktopApps();
            // Only for a cut: items that FindUniqueItem finds among the stored desktop apps are
            // passed to MoveAppsToNewFolder with a null folder id.
            var toMoveOut = items.Where(t => action == ClipboardExpectedAction.Cut && AppServiceBase.FindUniqueItem(onDesktop, t) != null).ToList();
            if (toMoveOut.Count > 0)
            {
                appService.MoveAppsToNewFolder(toMoveOut.Cast<IAppUniqueInfo>().ToList(), null);
            }

            // Everything else is converted with ToDesktopItem, and only conversions not found on
            // the desktop are added. With three items, one already there, two are added and the
            // toast is shown once.
            var toAdd = items.Except(toMoveOut).Select(ToDesktopItem).Cast<IAppUniqueInfo>().ToList();
            var newItems = toAdd.Where(t => AppServiceBase.FindUniqueItem(onDesktop, t) == null).ToList();
            if (newItems.Count < toAdd.Count)
            {
                BaseUtilities.ShowToast(mainActivity, Resource.String.app_exists_on_desktop_already_toast_message);
            }

            if (newItems.Count > 0)
            {
                AddToDesktop(appService, newItems.Cast<DesktopApp>().ToList());
            }

            // Succeeded even when nothing was added, so a cut clipboard is still emptied.
            return FileActionState.Succeeded;
        }

        private FileActionState PasteInDesktopFolder(AppServiceBase appService, List<DesktopApp> items, ClipboardExpectedAction action, string folderId)
        {
            // Without a folder id there is nowhere to put the items; Failed leads to the error
            // toast.
            if (string.IsNullOrEmpty(folderId))
            {
                return FileActionState.Failed;
            }

            var onDesktop = appService.GetDesktopApps();
            // Items already stored as desktop apps, leaving out the target folder itself so that a
            // folder is never pasted into itself.
            var stored = items.Where(t => AppServiceBase.FindUniqueItem(onDesktop, t) != null && t.PackageName != folderId).ToList();
            if (action == ClipboardExpectedAction.Cut && stored.Count > 0)
            {
                appService.MoveAppsToNewFolder(stored.Cast<IAppUniqueInfo>().ToList(), folderId);
            }
            else if (stored.Count > 0)
            {
                // A copy of a desktop item has its key: saving it would move the item.
                BaseUtilities.ShowToast(mainActivity, Resource.String.app_exists_on_desktop_already_toast_message);
            }

            // Items that are not stored get new desktop items; the folder itself is again left
            // out, and each copy gets the folder as its ParentId before saving.
            var copies = items.Except(stored)
                .Select(ToDesktopItem)
                .Where(t => t.PackageName != folderId)
                .ToList();
            foreach (var copy in copies)
            {
                copy.ParentId = folderId;
            }

            if (copies.Count > 0)
            {
                appService.AddDesktopAppsToLocalStorage(copies);
            }

            // Succeeded even if only the toast was shown.
            return FileActionState.Succeeded;
        }

        /// <summary>
        /// Copies or moves storage files and folders into the folder at targetFolder.
        /// </summary>
        private FileActionState PasteInStorageFolder(List<DesktopApp> items, ClipboardExpectedAction action, string targetFolder)
        {
            // The target must be an existing directory; otherwise the paste is Failed.
            if (string.IsNullOrEmpty(targetFolder) || !Directory.Exists(targetFolder))
            {
                return FileActionState.Failed;
            }

            bool any = false;
            foreach (var item in items)
            {
                // For storage items PackageName holds the path; entries that name no existing file
                // or folder are skipped silently.
                string source = item.PackageName;
                if (string.IsNullOrEmpty(source) || (!File.Exists(source) && !Directory.Exists(source)))
                {
                    continue;
                }

                // The trailing '/' is trimmed so that "/a/b/" yields the name "b" and not an empty
                // one. GetFreePath avoids overwriting: pasting "/x/photo.jpg" into "/y" when
                // "/y/photo.jpg" exists gives "/y/photo (2).jpg".
                string target = GetFreePath(Path.Combine(targetFolder, Path.GetFileName(source.TrimEnd('/'))));
                if (Directory.Exists(source))
                {
                    // Copying source "/a/b" into folder "/a/b/c" gives target "/a/b/c/b", which
                    // starts with "/a/b/" and is skipped. The added slash keeps "/a/bc" from
                    // counting as inside "/a/b".
                    if (target.StartsWith(source.TrimEnd('/') + "/", StringComparison.Ordinal))
                    {
                        // A folder cannot go inside itself.
                        continue;
                    }

                    if (action == ClipboardExpectedAction.Cut)
                    {
                        Directory.Move(source, target);
                    }
                    else
                    {
                        CopyFolder(source, target);
                    }
                }
                else if (action == ClipboardExpectedAction.Cut)
                {
                    File.Move(source, target);
                }
                else
                {
                    File.Copy(source, target);
                }

                // An exception part-way through escapes to ExecuteDesktopAppPasteAsync as Failed;
                // items already moved or copied stay where they are.
                any = true;
            }

            // When every item was skipped, the result is NoOp: no toast, and a cut clipboard is
            // kept.
            return any ? FileActionState.Succeeded : FileActionState.NoOp;
        }

        /// <summary>
        /// Recursive copy that keeps the names: files first, then each subfolder; empty folders are
        /// created too.
        /// </summary>
        private static void CopyFolder(string source, string target)
        {
            Directory.CreateDirectory(target);
            foreach (var file in Directory.GetFiles(source))
            {
                File.Copy(file, Path.Combine(target, Path.GetFileName(file)));
            }

            foreach (var folder in Directory.GetDirectories(source))
            {
                CopyFolder(folder, Path.Combine(target, Path.GetFileName(folder)));
            }
        }

        /// <summary>
        /// Returns the path when it is free, otherwise the first free "name (i).ext" counting from
        /// 2. Only the last extension is split off, so "archive.tar.gz" becomes "archive.tar
        /// (2).gz", and a folder "docs" becomes "docs (2)". The loop has no upper bound.
        /// </summary>
        private static string GetFreePath(string path)
        {
            if (!File.Exists(path) && !Directory.Exists(path))
            {
                return path;
            }

            string folder = Path.GetDirectoryName(path);
            string name = Path.GetFileNameWithoutExtension(path);
            string extension = Path.GetExtension(path);
            for (int i = 2; ; i++)
            {
                string candidate = Path.Combine(folder, $"{name} ({i}){extension}");
                if (!File.Exists(candidate) && !Directory.Exists(candidate))
                {
                    return candidate;
                }
            }
        }

        /// <summary>
        /// A desktop item for a clipboard item: storage files and folders become shortcuts to
        /// them, other items are copied as they are.
        /// </summary>
        private static DesktopApp ToDesktopItem(DesktopApp item)
        {
            // Only a rooted path that currently exists counts as a storage item; anything else
            // keeps its AppType.
            bool isStorageItem = !string.IsNullOrEmpty(item.PackageName) && Path.IsPathRooted(item.PackageName) &&
                (File.Exists(item.PackageName) || Directory.Exists(item.PackageName));
            var appType = item.AppType;
            // Storage items that are not already shortcuts become folder shortcuts for directories
            // and network-location shortcuts for files.
            if (isStorageItem && !FileExplorerService.IsShortcut(appType))
            {
                appType = Directory.Exists(item.PackageName) ? AppType.SystemFolderShortcut : AppType.NetworkLocationShortcut;
            }

            // A new object, so the ParentId that PasteInDesktopFolder sets goes on the conversion
            // and not on the clipboard entry. A storage item without a Name gets "Local", a
            // missing Label falls back to the file name ("/x/a.txt" gives "a.txt"), and the size
            // is always 1 by 1.
            return new DesktopApp()
            {
                PackageName = item.PackageName,
                Name = isStorageItem && string.IsNullOrEmpty(item.Name) ? StorageMediaType.Local.ToString() : item.Name,
                Label = item.Label ?? Path.GetFileName(item.PackageName ?? string.Empty),
                AppType = appType,
                IconResource = item.IconResource,
                ShortcutBitmap = item.ShortcutBitmap,
                SpanX = 1,
                SpanY = 1,
            };
        }

        private static void AddToDesktop(AppServiceBase appService, List<DesktopApp> desktopApps)
        {
            appService.AddAppsToDesktopView(desktopApps.Cast<IAppUniqueInfo>().ToList());
        }

        /// <summary>
        /// Empties the list under the lock but leaves ExpectedAction as it was; a second call does
        /// nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    lock (syncObject)
                    {
                        clipboardItems.Clear();
                    }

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
