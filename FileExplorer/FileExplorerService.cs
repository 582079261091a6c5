/*
 * Classifies item types and reads, writes, renames, zips, shares and opens files through the
 * MainActivityBase given at construction. Each method that takes a string location splits it one
 * way: "content:" URIs go through the content resolver, "file:" URIs become local paths in
 * ToLocalPath, and any other string is taken as a path. A successful write or zip, and every
 * rename attempt, ends in InvokeConventionalFolderUpdated, which raises ConventionalFolderUpdated
 * and asks the recycle bin record to recheck whether it holds anything. Failures are logged and
 * often reported with a toast instead of being thrown. Dispose clears the subscribers and the
 * activity reference.
 */
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Webkit;
using Com.TalmeRex.Launcher.WinX.Api.Views.Interfaces;
using Com.TalmeRex.Launcher.WinX.Data.App;
using Com.TalmeRex.Launcher.WinX.Utility;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;

namespace Com.TalmeRex.Launcher.WinX.FileExplorer
{
    /// <summary>
    /// File work over the device's storage (System.IO on the real paths): reading, writing,
    /// renaming, zipping, sharing and opening files, the names shown in breadcrumbs, and the rules
    /// that tell folders, shortcuts and media apart by item type.
    /// </summary>
    public class FileExplorerService : IDisposable
    {
        private static readonly string TAG = "TalmeRexWinX_" + typeof(FileExplorerService).Name;

        private MainActivityBase mainActivity;
        private bool disposedValue;

        /// <summary>
        /// Raised when files in a conventional (storage) folder changed, so open folders reload.
        /// </summary>
        public event EventHandler ConventionalFolderUpdated;

        public FileExplorerService(MainActivityBase mainActivity)
        {
            this.mainActivity = mainActivity;
        }

        /// <summary>
        /// The name of the root of the file explorer.
        /// </summary>
        public string ThisPCFolderName => mainActivity.GetString(Resource.String.thisPC_folderName);

        #region Item types

        public static bool IsFolder(AppType appType)
        {
            // Four folder types; the FileExplorerApp overload below builds on this.
            return appType == AppType.Folder || appType == AppType.SystemFolder || appType == AppType.RecycleBinFolder || appType == AppType.AppsFolder;
        }

        /// <summary>
        /// A file explorer item is a folder by its type or, for storage items, by the path.
        /// </summary>
        public static bool IsFolder(FileExplorerApp fileExplorerApp)
        {
            if (fileExplorerApp == null)
            {
                return false;
            }

            // For storage items PackageName holds the path. A folder type answers without touching
            // the disk, and any other type falls back to Directory.Exists.
            return IsFolder(fileExplorerApp.AppType) ||
                (!string.IsNullOrEmpty(fileExplorerApp.PackageName) && Directory.Exists(fileExplorerApp.PackageName));
        }

        public static bool IsShortcut(AppType appType)
        {
            return appType == AppType.Shortcut || appType == AppType.SystemFileShortcut || appType == AppType.SystemFolderShortcut ||
                appType == AppType.NetworkLocationShortcut || appType == AppType.WebShortcut;
        }

        public static bool IsMediaRelatedFoldersOrFiles(StorageMediaType storageMediaType)
        {
            return storageMediaType == StorageMediaType.Images || storageMediaType == StorageMediaType.Videos ||
                storageMediaType == StorageMediaType.Audio || storageMediaType == StorageMediaType.Media;
        }

        #endregion Item types

        #region Reading and writing

        /// <summary>
        /// A stream over a file: a media-store (content) item through the content resolver, a
        /// storage file directly. Null when it cannot be read.
        /// </summary>
        public static Task<Stream> LoadStreamAsync(MainActivityBase mainActivity, string fileUri, StorageMediaType storageMediaType)
        {
            // All work runs on a pool thread, and every failure becomes null, so callers only need
            // to check for null.
            return Task.Run(() =>
            {
                try
                {
                    if (string.IsNullOrEmpty(fileUri))
                    {
                        return null;
                    }

                    if (fileUri.StartsWith("content:", StringComparison.OrdinalIgnoreCase))
                    {
                        // The content stream is copied whole into memory so the resolver's stream
                        // can be closed before returning; the whole file is held in memory.
                        var memoryStream = new MemoryStream();
                        using (var stream = mainActivity.ContentResolver.OpenInputStream(Android.Net.Uri.Parse(fileUri)))
                        {
                            stream.CopyTo(memoryStream);
                        }

                        // After the copy the position sits at the end; resetting it lets the
                        // reader start at the first byte.
                        memoryStream.Position = 0;
                        // The cast gives the lambda's return statements the common type Stream, so
                        // Task.Run yields Task<Stream>.
                        return (Stream)memoryStream;
                    }

                    string path = ToLocalPath(fileUri);
                    return File.Exists(path) ? File.OpenRead(path) : null;
                }
                catch (Exception exception)
                {
                    Log.Error(TAG, $"LoadStreamAsync. Exception: {exception}");
                    return null;
                }
            });
        }

        /// <summary>
        /// The picture of a media-store item.
        /// </summary>
        public static async Task<Bitmap> GetBitmapFromMediaAsync(MainActivityBase mainActivity, StorageMediaType storageMediaType, string fileUri)
        {
            // The await inside the using block keeps the stream open until decoding ends, and the
            // stream is disposed afterwards.
            using (var stream = await LoadStreamAsync(mainActivity, fileUri, storageMediaType))
            {
                return stream == null ? null : await Task.Run(() => BitmapFactory.DecodeStream(stream));
            }
        }

        /// <summary>
        /// The picture in a storage file; with createThumbnail it is read at an eighth of its size.
        /// </summary>
        public static Task<Bitmap> GetBitmapFromFilesAsync(MainActivityBase mainActivity, string fileUri, bool createThumbnail)
        {
            return Task.Run(() =>
            {
                try
                {
                    string path = ToLocalPath(fileUri);
                    if (!File.Exists(path))
                    {
                        return null;
                    }

                    // InSampleSize 8 decodes each side at an eighth, for example a 4000x3000 photo
                    // as 500x375, one sixty-fourth of the pixels.
                    var options = new BitmapFactory.Options() { InSampleSize = createThumbnail ? 8 : 1 };
                    return BitmapFactory.DecodeFile(path, options);
                }
                catch (Exception exception)
                {
                    Log.Error(TAG, $"GetBitmapFromFilesAsync. Exception: {exception}");
                    return null;
                }
            });
        }

        /// <summary>
        /// Writes the text to the file, replacing what it held; false, with a toast, when it fails.
        /// </summary>
        public bool WriteToFile(string fileUri, string text)
        {
            try
            {
                // Mode "wt" opens for writing and truncates, so a shorter text leaves no tail of
                // the old content.
                if (fileUri != null && fileUri.StartsWith("content:", StringComparison.OrdinalIgnoreCase))
                {
                    using (var stream = mainActivity.ContentResolver.OpenOutputStream(Android.Net.Uri.Parse(fileUri), "wt"))
                    using (var writer = new StreamWriter(stream))
                    {
                        writer.Write(text ?? string.Empty);
                    }
                }
                else
                {
                    // A null text writes an empty file instead of failing.
                    File.WriteAllText(ToLocalPath(fileUri), text ?? string.Empty);
                }

                // Reached only when the write above did not throw.
                InvokeConventionalFolderUpdated();
                return true;
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"WriteToFile. Exception: {exception}");
                BaseUtilities.ShowToast(mainActivity, Resource.String.errorMessage_actionFailed);
                return false;
            }
        }

        private static string ToLocalPath(string fileUri)
        {
            if (fileUri != null && fileUri.StartsWith("file:", StringComparison.OrdinalIgnoreCase))
            {
                return new Uri(fileUri).LocalPath;
            }

            return fileUri;
        }

        #endregion Reading and writing

        #region File operations

        /// <summary>
        /// Renames a storage file or folder in its folder. The open folders are shown again either
        /// way, so a rename that fails (the name is taken) shows the old name.
        /// </summary>
        public void RenameConventionalFileOrFolder(string path, string newName)
        {
            try
            {
                // An empty path, a blank name or a name with a character such as '/' is rejected
                // before the disk is touched; only the toast is shown.
                if (string.IsNullOrEmpty(path) || string.IsNullOrWhiteSpace(newName) || newName.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) >= 0)
                {
                    BaseUtilities.ShowToast(mainActivity, Resource.String.errorMessage_actionFailed);
                }
                else
                {
                    // TrimEnd lets a folder path with a trailing slash find its real parent:
                    // "/sdcard/Docs/" renamed to "Notes" gives "/sdcard/Notes".
                    string newPath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(path.TrimEnd('/')), newName);
                    // File.Move does not move folders, so folders take Directory.Move.
                    if (Directory.Exists(path))
                    {
                        Directory.Move(path, newPath);
                    }
                    else
                    {
                        File.Move(path, newPath);
                    }
                }
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"RenameConventionalFileOrFolder. Exception: {exception}");
                BaseUtilities.ShowToast(mainActivity, Resource.String.errorMessage_actionFailed);
            }

            // This call sits outside the try, so it runs after a success, a rejected name and an
            // exception alike.
            InvokeConventionalFolderUpdated();
        }

        /// <summary>
        /// Zips a file or folder into "name.zip" beside it, or unzips a zip file into a folder of
        /// its name beside it.
        /// </summary>
        public async Task<FileActionState> ZipOrUnzipFile(IAppUniqueInfo fileItem, bool zip)
        {
            // The path is read on the calling thread, before the work moves to the pool.
            string path = fileItem?.PackageName;
            var state = await Task.Run(() =>
            {
                try
                {
                    if (string.IsNullOrEmpty(path))
                    {
                        return FileActionState.Failed;
                    }

                    // The parent folder is found as in the rename, with a trailing slash trimmed
                    // first.
                    string folder = System.IO.Path.GetDirectoryName(path.TrimEnd('/'));
                    if (zip)
                    {
                        // For example "/sdcard/Docs" zips to "/sdcard/Docs.zip", or to
                        // "/sdcard/Docs (2).zip" when that name is taken.
                        string zipPath = GetFreePath(System.IO.Path.Combine(folder, System.IO.Path.GetFileName(path.TrimEnd('/')) + ".zip"));
                        if (Directory.Exists(path))
                        {
                            // The last argument, true, makes the folder itself the top entry, so
                            // unzipping gives back "Docs/..." rather than loose files.
                            ZipFile.CreateFromDirectory(path, zipPath, CompressionLevel.Optimal, true);
                        }
                        else
                        {
                            using (var archive = ZipFile.Open(zipPath, ZipArchiveMode.Create))
                            {
                                // A single file goes in as one entry under its own name, with no
                                // folder.
                                archive.CreateEntryFromFile(path, System.IO.Path.GetFileName(path));
                            }
                        }
                    }
                    else
                    {
                        // For example "/sdcard/a.zip" extracts into "/sdcard/a", or into
                        // "/sdcard/a (2)" when that is taken.
                        string targetFolder = GetFreePath(System.IO.Path.Combine(folder, System.IO.Path.GetFileNameWithoutExtension(path)));
                        ZipFile.ExtractToDirectory(path, targetFolder);
                    }

                    return FileActionState.Succeeded;
                }
                catch (Exception exception)
                {
                    Log.Error(TAG, $"ZipOrUnzipFile. Exception: {exception}");
                    return FileActionState.Failed;
                }
            });

            // The event or the toast runs on the calling thread, after the background work has
            // finished.
            if (state == FileActionState.Succeeded)
            {
                InvokeConventionalFolderUpdated();
            }
            else
            {
                BaseUtilities.ShowToast(mainActivity, Resource.String.errorMessage_actionFailed);
            }

            return state;
        }

        /// <summary>
        /// The path, or "name (2).ext", "name (3).ext"... when it is taken.
        /// </summary>
        private static string GetFreePath(string path)
        {
            if (!File.Exists(path) && !Directory.Exists(path))
            {
                return path;
            }

            string folder = System.IO.Path.GetDirectoryName(path);
            string name = System.IO.Path.GetFileNameWithoutExtension(path);
            string extension = System.IO.Path.GetExtension(path);
            // Numbering starts at 2, and the loop returns the first name that is neither a file
            // nor a folder: with "a.zip" and "a (2).zip" taken, "a (3).zip" is returned.
            for (int i = 2; ; i++)
            {
                string candidate = System.IO.Path.Combine(folder, $"{name} ({i}){extension}");
                if (!File.Exists(candidate) && !Directory.Exists(candidate))
                {
                    return candidate;
                }
            }
        }

        /// <summary>
        /// Shares apps (as their store links) or files (as streams) through the system share
        /// sheet.
        /// </summary>
        public Task ShareAsync(List<App> apps, StorageMediaType storageMediaType)
        {
            try
            {
                if (apps == null || apps.Count == 0)
                {
                    return Task.CompletedTask;
                }

                Intent shareIntent;
                // For Apk items PackageName is the package id, so each app goes as its label and a
                // store link in one text. For other items PackageName is a path or content URI.
                if (storageMediaType == StorageMediaType.Apk)
                {
                    string text = string.Join(System.Environment.NewLine, apps.Select(t =>
                        $"{t.Label}{System.Environment.NewLine}https://play.google.com/store/apps/details?id={t.PackageName}"));
                    shareIntent = new Intent(Intent.ActionSend);
                    shareIntent.SetType("text/plain");
                    shareIntent.PutExtra(Intent.ExtraText, text);
                }
                else
                {
                    var uris = apps.Select(t => t.PackageName.StartsWith("content:", StringComparison.OrdinalIgnoreCase)
                        ? Android.Net.Uri.Parse(t.PackageName)
                        : Android.Net.Uri.FromFile(new Java.IO.File(ToLocalPath(t.PackageName)))).ToList();
                    if (uris.Count == 1)
                    {
                        shareIntent = new Intent(Intent.ActionSend);
                        // The label is tried first for the extension, then the path.
                        shareIntent.SetType(GetMimeType(apps[0].Label ?? apps[0].PackageName));
                        shareIntent.PutExtra(Intent.ExtraStream, uris[0]);
                    }
                    else
                    {
                        shareIntent = new Intent(Intent.ActionSendMultiple);
                        shareIntent.SetType("*/*");
                        shareIntent.PutParcelableArrayListExtra(Intent.ExtraStream, uris.Cast<Android.OS.IParcelable>().ToList());
                    }

                    // Lets the receiving app read the shared URIs.
                    shareIntent.AddFlags(ActivityFlags.GrantReadUriPermission);
                }

                var chooser = Intent.CreateChooser(shareIntent, mainActivity.GetString(Resource.String.str_share_title));
                // The chooser is started with NewTask.
                chooser.AddFlags(ActivityFlags.NewTask);
                mainActivity.TryStartActivity(chooser, Resource.String.errorMessage_actionFailed, "FileExplorerService.ShareAsync", false);
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"ShareAsync. Exception: {exception}");
            }

            // All the work above is synchronous, so a completed task is returned on every path.
            return Task.CompletedTask;
        }

        /// <summary>
        /// Opens a file in the app the system picks for its type.
        /// </summary>
        public void OpenFile(string fileUri, string label)
        {
            try
            {
                // The same content or file split as in LoadStreamAsync; a null fileUri throws here
                // and ends in the catch below with a toast.
                var uri = fileUri.StartsWith("content:", StringComparison.OrdinalIgnoreCase)
                    ? Android.Net.Uri.Parse(fileUri)
                    : Android.Net.Uri.FromFile(new Java.IO.File(ToLocalPath(fileUri)));
                var intent = new Intent(Intent.ActionView);
                // The label is tried first for the extension, then the URI.
                intent.SetDataAndType(uri, GetMimeType(label ?? fileUri));
                intent.AddFlags(ActivityFlags.NewTask | ActivityFlags.GrantReadUriPermission);
                mainActivity.TryStartActivity(intent, Resource.String.error_cantopen_app, $"FileExplorerService.OpenFile. File: {fileUri}", false);
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"OpenFile. Exception: {exception}");
                BaseUtilities.ShowToast(mainActivity, Resource.String.error_cantopen_app);
            }
        }

        private static string GetMimeType(string fileName)
        {
            string extension = System.IO.Path.GetExtension(fileName ?? string.Empty).TrimStart('.').ToLowerInvariant();
            string mimeType = string.IsNullOrEmpty(extension) ? null : MimeTypeMap.Singleton?.GetMimeTypeFromExtension(extension);
            return mimeType ?? "*/*";
        }

        #endregion File operations

        #region Folders

        /// <summary>
        /// The path as the breadcrumb shows it: the storage's name, then the folders below the
        /// storage root, separated by "/".
        /// </summary>
        public string GetBreadCrumbPathForSystemFolder(StorageMediaType storageMediaType, string path)
        {
            // Backslashes become slashes first. OneDrive paths are kept whole, while other paths
            // lose the storage root prefix.
            string relativePath = (path ?? string.Empty).Replace('\\', '/');
            if (storageMediaType != StorageMediaType.OneDrive)
            {
                string root = mainActivity.MemoryService?.StorageRootPath;
                // For example, with root "/storage/emulated/0" and Images,
                // "/storage/emulated/0/Pictures/Trip" becomes "Images/Pictures/Trip".
                if (!string.IsNullOrEmpty(root) && relativePath.StartsWith(root, StringComparison.Ordinal))
                {
                    relativePath = relativePath.Substring(root.Length);
                }
            }

            relativePath = relativePath.Trim('/');
            // With None the name is empty, and the Trim below removes the leading slash, giving
            // "Pictures/Trip".
            string mediaName = storageMediaType == StorageMediaType.None ? string.Empty : storageMediaType.ToString();
            return string.IsNullOrEmpty(relativePath) ? mediaName : $"{mediaName}/{relativePath}".Trim('/');
        }

        /// <summary>
        /// Tells the open folders that storage files changed.
        /// </summary>
        public void InvokeConventionalFolderUpdated()
        {
            ConventionalFolderUpdated?.Invoke(this, EventArgs.Empty);
            // A storage change can fill or empty the recycle bin; the check raises its own event
            // only when that state changed.
            mainActivity?.RecycleBinMappingData?.CheckRecycleBinFillState();
        }

        #endregion Folders

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // Setting the event to null drops every subscriber, so none stays referenced
                    // through this service.
                    ConventionalFolderUpdated = null;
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
