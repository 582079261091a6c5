/*
 * Shows one folder of the device's storage, or the items of a desktop folder, inside a launcher
 * window, and runs file actions on them from item menus and a ribbon. InitializeWindowAsync stores
 * the shell and window id, subscribes to the file explorer service's ConventionalFolderUpdated
 * event and navigates. Navigate sets NavigationStep and CurrentDirectory, then rebuilds the
 * breadcrumb, the window logo and the item list. Delete, restore, new folder and drop change the
 * disk and then raise ConventionalFolderUpdated, whose handler rebuilds the list of every
 * subscribed window showing a disk folder. The ribbon's button visibility is recomputed after each
 * rebuild, each check change and each clipboard save. Dispose undoes every subscription so the
 * long-lived service stops holding the window.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Com.TalmeRex.Launcher.WinX.Api.Views.Interfaces;
using Com.TalmeRex.Launcher.WinX.Data.App;
using Com.TalmeRex.Launcher.WinX.Utility;
using Com.TalmeRex.Launcher.WinX.Views.Controls;

namespace Com.TalmeRex.Launcher.WinX.FileExplorer
{
    /// <summary>
    /// The file explorer window: a breadcrumb over the items of one folder of the device's storage
    /// (read through System.IO) or of a desktop folder. Folders open in the same window; the
    /// items' menus ask it which actions apply and run the selection actions (clipboard, recycle
    /// bin). A ribbon above the items offers the actions that apply to the checked items and the
    /// folder on screen.
    /// </summary>
    public class FolderView : LinearLayout, IWindow, IFolderView
    {
        /// <summary>
        /// Log tag shared by every Log.Error and Log.Info call in this class.
        /// </summary>
        private static readonly string TAG = "TalmeRexWinX_" + typeof(FolderView).Name;

        private BreadCrumbControl breadCrumbControl;
        private LinearLayout itemsLayout;
        private LinearLayout ribbon;
        /// <summary>
        /// Filled and cleared together with folderApps, one entry each per shown item in display
        /// order; it holds FileExplorerAppControl items for disk folders and FolderedAppControl
        /// items for desktop folders, so the selection code filters with OfType.
        /// </summary>
        private readonly List<FolderedAppControl> itemControls = new List<FolderedAppControl>();
        private readonly List<DesktopApp> folderApps = new List<DesktopApp>();

        #region Constructors

        /// <summary>
        /// Each public constructor builds the breadcrumb, ribbon and list at once, so they exist
        /// before InitializeWindowAsync navigates.
        /// </summary>
        public FolderView(Context context) : base(context) { DrawViews(context); }
        public FolderView(Context context, IAttributeSet attrs) : base(context, attrs) { DrawViews(context); }
        public FolderView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { DrawViews(context); }
        /// <summary>
        /// Wraps an existing Java peer without calling DrawViews, so the view fields stay null
        /// here; the null checks on ribbon, itemsLayout and breadCrumbControl elsewhere keep such
        /// an instance from failing.
        /// </summary>
        protected FolderView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Every service this window uses (memory, file explorer, clipboard, apps, wallpaper) is
        /// reached through this shared activity instance.
        /// </summary>
        public MainActivityBase MainActivity => MainActivityBase.MainActivityInstance;

        public IWindowView Shell { get; private set; }

        public string WindowViewId { get; private set; }

        /// <summary>
        /// The last step given to Navigate; NavigateToDirectory copies its StorageMediaType, and
        /// its BreadCrumbPath is shown when the step names no disk folder.
        /// </summary>
        public NavigationStep NavigationStep { get; private set; }

        /// <summary>
        /// True while the window shows the recycle bin folder of the memory service.
        /// </summary>
        public bool IsRecycleBinFolder => CurrentDirectory != null && IsSameDirectory(CurrentDirectory, MainActivity.MemoryService.RecycleBinFolderPath);

        /// <summary>
        /// The folder on disk that is shown, or null when the step names no folder of the storage.
        /// </summary>
        private string CurrentDirectory { get; set; }

        /// <summary>
        /// The device's storage folder, as the memory service names it.
        /// </summary>
        private string StorageRoot => MainActivity.MemoryService.StorageRootPath;

        #endregion Properties

        /// <summary>
        /// The same package, media name and label always give the same id, so opening the same
        /// folder again finds its window.
        /// </summary>
        public static string GetWindowViewId(string packageName, string name, string label)
        {
            // For example ("Docs", "Local", "My Docs") gives "Docs|Local|My Docs";
            // PopulateDesktopFolderItems takes the part before the first '|' back out as the
            // folder's package name.
            return $"{packageName}|{name}|{label}";
        }

        /// <summary>
        /// Stacks, top to bottom, the breadcrumb, the ribbon and a scrolling list of items.
        /// </summary>
        private void DrawViews(Context context)
        {
            Orientation = Orientation.Vertical;
            breadCrumbControl = new BreadCrumbControl(context);
            // Removed again in Dispose.
            breadCrumbControl.BreadcrumbClickedAsync += BreadCrumbControl_BreadcrumbClickedAsync;
            AddView(breadCrumbControl, new LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent));

            ribbon = new LinearLayout(context) { Orientation = Orientation.Horizontal };
            // One button per RibbonButtons entry, in that order; the view Id is set to the
            // resource id so UpdateRibbonButtonsVisibility and RibbonButton_Click can tell the
            // buttons apart.
            foreach (var (id, title) in RibbonButtons)
            {
                var button = new IconizedButton(context) { Id = id, ButtonText = context.GetString(title) };
                button.Click += RibbonButton_Click;
                ribbon.AddView(button);
            }

            AddView(ribbon, new LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent));

            // Only the items scroll; the breadcrumb and ribbon stay fixed above them.
            var scrollView = new ScrollView(context);
            itemsLayout = new LinearLayout(context) { Orientation = Orientation.Vertical };
            scrollView.AddView(itemsLayout, new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent));
            AddView(scrollView, new LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent));
        }

        #region IWindow

        /// <summary>
        /// Shell and WindowViewId are set before the first navigation because Navigate sets the
        /// logo through Shell and PopulateDesktopFolderItems reads WindowViewId.
        /// </summary>
        public async Task InitializeWindowAsync(IWindowView shell, string windowId, object input)
        {
            Shell = shell;
            WindowViewId = windowId;
            MainActivity.FileExplorerService.ConventionalFolderUpdated += FileExplorerService_ConventionalFolderUpdated;
            await UpdateWindowInputAsync(input);
        }

        /// <summary>
        /// Input that is not a NavigationStep is ignored and the window keeps what it shows; any
        /// failure is logged and the returned task is always already complete.
        /// </summary>
        public Task UpdateWindowInputAsync(object input)
        {
            try
            {
                if (input is NavigationStep navigationStep)
                {
                    Navigate(navigationStep);
                }
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"UpdateWindowInputAsync. Exception: {exception}");
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Disposing the view runs Dispose(true), which detaches the event handlers and the item
        /// controls.
        /// </summary>
        public void OnViewClosed()
        {
            Dispose();
        }

        /// <summary>
        /// Back goes up one folder while the window is below the storage root.
        /// </summary>
        public Task<bool> TryToActOnBackbuttonPressAsync()
        {
            try
            {
                // For root /storage/emulated/0 and current /storage/emulated/0/DCIM/Camera, back
                // opens /storage/emulated/0/DCIM and reports true; at the root, outside it or in a
                // desktop folder it reports false, meaning the press was not used.
                if (CurrentDirectory != null && IsBelowStorageRoot(CurrentDirectory))
                {
                    NavigateToDirectory(Path.GetDirectoryName(CurrentDirectory));
                    return Task.FromResult(true);
                }
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"TryToActOnBackbuttonPressAsync. Exception: {exception}");
            }

            return Task.FromResult(false);
        }

        public void OnMoveBackOrMinimizeShell()
        {
        }

        #endregion IWindow

        #region Navigation

        /// <summary>
        /// Empty or null on either side gives false; GetFullPath resolves relative parts and the
        /// trimmed slash makes "/a/b/" equal "/a/b"; the comparison is case-sensitive.
        /// </summary>
        private static bool IsSameDirectory(string first, string second)
        {
            return !string.IsNullOrEmpty(first) && !string.IsNullOrEmpty(second)
                && string.Equals(Path.GetFullPath(first).TrimEnd('/'), Path.GetFullPath(second).TrimEnd('/'), StringComparison.Ordinal);
        }

        /// <summary>
        /// True for a folder inside the storage root (not the root itself).
        /// </summary>
        private bool IsBelowStorageRoot(string directory)
        {
            // The added "/" keeps root /storage/emulated/0 from matching /storage/emulated/01, and
            // makes the root itself false, since "/storage/emulated/0" does not start with
            // "/storage/emulated/0/".
            var root = Path.GetFullPath(StorageRoot).TrimEnd('/') + "/";
            return Path.GetFullPath(directory).TrimEnd('/').StartsWith(root, StringComparison.Ordinal);
        }

        /// <summary>
        /// This PC (or an empty step) shows the storage root; a folder path shows that folder;
        /// anything else is a desktop folder, which shows its desktop items.
        /// </summary>
        private void Navigate(NavigationStep navigationStep)
        {
            // Stored first because GetBreadCrumbPath and PopulateDesktopFolderItems read it during
            // this call.
            NavigationStep = navigationStep;
            string folder = navigationStep.PackageName;
            // An empty PackageName and the This PC name both resolve to the storage root.
            if (string.IsNullOrEmpty(folder) || folder == MainActivity.FileExplorerService.ThisPCFolderName)
            {
                folder = StorageRoot;
            }

            // A name that is not an existing directory (a desktop folder, or a folder deleted
            // meanwhile) leaves CurrentDirectory null, which switches the window to desktop folder
            // mode.
            CurrentDirectory = Directory.Exists(folder) ? folder : null;
            // The breadcrumb is initialized before its CurrentFolderName is read for the window
            // logo.
            breadCrumbControl.Initialize(GetBreadCrumbPath());
            Shell?.SetWindowLogo(string.Empty, breadCrumbControl.CurrentFolderName);
            PopulateItems();
        }

        /// <summary>
        /// Files changed on the storage (rename, paste, zip): the folder is shown again.
        /// </summary>
        private void FileExplorerService_ConventionalFolderUpdated(object sender, EventArgs e)
        {
            // The event comes from the shared service, so actions in any window refresh every
            // window showing a disk folder; desktop folders are not refreshed here.
            try
            {
                if (itemsLayout != null && CurrentDirectory != null)
                {
                    PopulateItems();
                }
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"FileExplorerService_ConventionalFolderUpdated. Exception: {exception}");
            }
        }

        private void NavigateToDirectory(string directory)
        {
            // The new step keeps the current media type (Local before any step) and the window's
            // own id, so moving between folders stays in the same window.
            var storageMediaType = NavigationStep?.StorageMediaType ?? StorageMediaType.Local;
            Navigate(new NavigationStep(storageMediaType, WindowViewId, string.Empty, directory));
        }

        /// <summary>
        /// The folder's path below the storage root; other folders keep the path they came with.
        /// </summary>
        private string GetBreadCrumbPath()
        {
            // Examples with root /storage/emulated/0: .../DCIM/Camera gives "DCIM/Camera", the
            // root gives "" (This PC), /mnt/usb gives "usb", and a desktop folder gives its step's
            // BreadCrumbPath.
            if (CurrentDirectory == null)
            {
                return NavigationStep?.BreadCrumbPath ?? string.Empty;
            }

            // Checked before the root test so the bin shows as its label wherever its folder lies.
            if (IsRecycleBinFolder)
            {
                return MainActivity.GetString(Resource.String.recycleBin_label);
            }

            if (!IsBelowStorageRoot(CurrentDirectory))
            {
                // The root shows as This PC; a folder outside the storage by its name.
                return IsSameDirectory(CurrentDirectory, StorageRoot) ? string.Empty : Path.GetFileName(CurrentDirectory.TrimEnd('/'));
            }

            // Backslashes become '/' so the breadcrumb always gets '/'-separated names.
            return Path.GetRelativePath(StorageRoot, CurrentDirectory).Replace('\\', '/');
        }

        private Task BreadCrumbControl_BreadcrumbClickedAsync(object sender, BreadcrumbClickedEventArgs e)
        {
            try
            {
                // Without a disk folder nothing happens; in the bin or outside the storage a
                // segment click is ignored, but a click with no segment index still falls through
                // and opens the root.
                if (CurrentDirectory == null || ((IsRecycleBinFolder || !IsBelowStorageRoot(CurrentDirectory)) && e.SegmentIndex.HasValue))
                {
                    return Task.CompletedTask;
                }

                // Segment i is the folder i+1 levels below the root.
                var segments = breadCrumbControl.Segments ?? new string[0];
                // For segments { "DCIM", "Camera" }, index 0 gives depth 1 and root/DCIM, index 1
                // gives root/DCIM/Camera, and no index gives depth 0, the root itself.
                int depth = e.SegmentIndex.HasValue ? e.SegmentIndex.Value + 1 : 0;
                string directory = StorageRoot;
                // Bounded by the segment count, so an index past the end stops at the deepest
                // known folder.
                for (int i = 0; i < depth && i < segments.Length; i++)
                {
                    directory = Path.Combine(directory, segments[i]);
                }

                NavigateToDirectory(directory);
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"BreadCrumbControl_BreadcrumbClickedAsync. Exception: {exception}");
            }

            return Task.CompletedTask;
        }

        private void PopulateItems()
        {
            // Old controls are disposed first; if listing the folder then throws, the caller's
            // catch logs it and the list stays empty.
            ClearItems();
            if (CurrentDirectory == null)
            {
                // Desktop folders still need the ribbon updated, so it runs before the early
                // return.
                PopulateDesktopFolderItems();
                UpdateRibbonButtonsVisibility();
                return;
            }

            var directoryInfo = new DirectoryInfo(CurrentDirectory);
            // Folders come first, then files, each group sorted case-insensitively, so folders "b"
            // and "A" show as "A", "b".
            var entries = directoryInfo.GetDirectories().Cast<FileSystemInfo>().OrderBy(d => d.Name, StringComparer.OrdinalIgnoreCase)
                .Concat(directoryInfo.GetFiles().OrderBy(f => f.Name, StringComparer.OrdinalIgnoreCase));

            foreach (var entry in entries)
            {
                // PackageName holds the full path, which the actions later use as the item's
                // location; Name holds the media type "Local", and folders get size 0.
                var app = new FileExplorerApp
                {
                    PackageName = entry.FullName,
                    Label = entry.Name,
                    Name = StorageMediaType.Local.ToString(),
                    AppType = entry is DirectoryInfo ? AppType.Folder : AppType.File,
                    SizeInBytes = entry is FileInfo fileInfo ? fileInfo.Length : 0,
                    ModifiedDate = new DateTimeOffset(entry.LastWriteTimeUtc).ToUnixTimeMilliseconds(),
                };
                // Added to folderApps in the same order as the controls, for GetFolderApps.
                folderApps.Add(app);

                var control = new FileExplorerAppControl(MainActivity) { FolderView = this };
                control.Initialize(app);
                // Disk items get checkboxes so they can be checked for the ribbon; desktop folder
                // items get none.
                control.SetCheckBoxVisibility(true);
                itemsLayout.AddView(control);
                itemControls.Add(control);
            }

            UpdateRibbonButtonsVisibility();
        }

        /// <summary>
        /// A desktop folder shows the desktop items whose parent is the folder; the folder's
        /// package name is the first part of its window id (see GetWindowViewId).
        /// </summary>
        private void PopulateDesktopFolderItems()
        {
            // Only StandardView steps with a window id list desktop items; any other non-disk step
            // leaves the list empty.
            if (NavigationStep?.StorageMediaType != StorageMediaType.StandardView || string.IsNullOrEmpty(WindowViewId))
            {
                return;
            }

            // For id "Docs|Local|My Docs" the folder package name is "Docs", matched against each
            // desktop app's ParentId; matches are sorted by label, ignoring case.
            string folderPackageName = WindowViewId.Split('|')[0];
            foreach (var app in MainActivity.AppService.GetDesktopApps().Where(a => a.ParentId == folderPackageName).OrderBy(a => a.Label, StringComparer.OrdinalIgnoreCase))
            {
                folderApps.Add(app);
                var control = new FolderedAppControl(MainActivity) { FolderView = this };
                control.Initialize(app);
                itemsLayout.AddView(control);
                itemControls.Add(control);
            }
        }

        /// <summary>
        /// Detaches all views, disposes each control, then empties both lists so selection and
        /// GetFolderApps see no items from the previous folder.
        /// </summary>
        private void ClearItems()
        {
            itemsLayout.RemoveAllViews();
            foreach (var control in itemControls)
            {
                control.Dispose();
            }

            itemControls.Clear();
            folderApps.Clear();
        }

        /// <summary>
        /// A folder tapped inside the window opens in this window.
        /// </summary>
        public void OnFolderClicked(FolderedAppControl folderedAppControl)
        {
            try
            {
                // Only items whose PackageName is an existing directory open here; other folder
                // controls are left alone.
                if (Directory.Exists(folderedAppControl.PackageName))
                {
                    NavigateToDirectory(folderedAppControl.PackageName);
                }
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"OnFolderClicked. Exception: {exception}");
            }
        }

        /// <summary>
        /// The items of the shown folder, for the media viewer to swipe through.
        /// </summary>
        public List<DesktopApp> GetFolderApps()
        {
            // Returns a copy, so later rebuilds of this window do not change the list the caller
            // holds.
            return folderApps.ToList();
        }

        #endregion Navigation

        #region Selection and actions

        /// <summary>
        /// The checked items in display order, plus the item whose menu was opened when it is not
        /// already checked (added last); with null only the checked items return, and
        /// FirstOrDefault then gives the topmost checked one.
        /// </summary>
        private List<FileExplorerAppControl> GetSelectedControls(FileExplorerAppControl control)
        {
            var selected = itemControls.OfType<FileExplorerAppControl>().Where(c => c.Checked).ToList();
            if (control != null && !selected.Contains(control))
            {
                selected.Add(control);
            }

            return selected;
        }

        public void OnFileCheckedStateChanged(FolderedAppControl folderedAppControl)
        {
            // Logs the number of checked items, then recomputes the ribbon for the new selection.
            Log.Info(TAG, $"OnFileCheckedStateChanged. {itemControls.Count(c => c.Checked)} selected");
            UpdateRibbonButtonsVisibility();
        }

        /// <summary>
        /// These rules answer both the item menus and the ribbon; a null control counts as not
        /// local, so every item rule built on IsLocal returns false when nothing is selected.
        /// </summary>
        private bool IsLocal(FileExplorerAppControl control) => control != null && control.StorageMediaType == StorageMediaType.Local;

        private bool IsLocalFile(FileExplorerAppControl control) => IsLocal(control) && File.Exists(control.PackageName);

        /// <summary>
        /// Cut, copy and rename apply to local items outside the recycle bin; share additionally
        /// needs an existing file, so folders cannot be shared.
        /// </summary>
        public bool IsCutButtonVisible(FileExplorerAppControl control) => IsLocal(control) && !IsRecycleBinFolder;

        public bool IsCopyButtonVisible(FileExplorerAppControl control) => IsLocal(control) && !IsRecycleBinFolder;

        public bool IsRenameButtonVisible(FileExplorerAppControl control) => IsLocal(control) && !IsRecycleBinFolder;

        public bool IsShareButtonVisible(FileExplorerAppControl control) => IsLocalFile(control) && !IsRecycleBinFolder;

        public bool IsSignoutButtonVisible(FileExplorerAppControl control) => control != null && control.StorageMediaType == StorageMediaType.OneDrive;

        /// <summary>
        /// An image is recognized from the label's extension; the wallpaper rule has no recycle bin
        /// check.
        /// </summary>
        public bool IsSetAsWallpaperButtonVisible(FileExplorerAppControl control) => IsLocalFile(control) && MimeHelper.IsImageFile(control.Label);

        /// <summary>
        /// Takes a folder path: it needs an existing directory (a null path fails
        /// Directory.Exists), not the bin, and clipboard data fit for pasting.
        /// </summary>
        public bool IsPasteButtonVisible(string packageName) => Directory.Exists(packageName) && !IsRecycleBinFolder && MainActivity.LauncherClipboardService.IsDataWorthyOfPastingInsideDesktopFolder();

        /// <summary>
        /// Delete is offered in the recycle bin too, where DeleteSelectedItems removes items for
        /// good.
        /// </summary>
        public bool IsDeleteButtonVisible(FileExplorerAppControl control) => IsLocal(control);

        /// <summary>
        /// Restore and original location depend only on the window being the bin, not on the item;
        /// the ribbon adds its own null check.
        /// </summary>
        public bool IsRestoreBackButtonVisible(FileExplorerAppControl control) => IsRecycleBinFolder;

        public bool IsOriginalLocationButtonVisible(FileExplorerAppControl control) => IsRecycleBinFolder;

        /// <summary>
        /// Create here is the new folder button and needs a disk folder outside the bin; zip
        /// applies to any local item without a .zip extension, folders included, and unzip only to
        /// an existing .zip file; "A.ZIP" counts as .zip.
        /// </summary>
        public void UpdateCreateButtonsZipAndUnZipButtonVisibility(out bool isCreateButtonVisible, out bool isZipButtonVisible, out bool isUnZipButtonVisible, FileExplorerAppControl control)
        {
            isCreateButtonVisible = CurrentDirectory != null && !IsRecycleBinFolder;
            isZipButtonVisible = IsLocal(control) && !IsRecycleBinFolder && !string.Equals(Path.GetExtension(control.PackageName), ".zip", StringComparison.OrdinalIgnoreCase);
            isUnZipButtonVisible = IsLocalFile(control) && !IsRecycleBinFolder && string.Equals(Path.GetExtension(control.PackageName), ".zip", StringComparison.OrdinalIgnoreCase);
        }

        public void UpdateDesktopShortcutsButtonVisibility(out bool isCreateDesktopShortcutButtonVisible, out bool isHighlightDesktopShortcutButtonVisible, FileExplorerAppControl control)
        {
            // Create shortcut shows for local items outside the bin not yet on the desktop;
            // highlight shows for local items already there, in the bin as well.
            bool isOnDesktop = control != null && MainActivity.AppService.IsAppOnDesktop(control);
            isCreateDesktopShortcutButtonVisible = IsLocal(control) && !IsRecycleBinFolder && !isOnDesktop;
            isHighlightDesktopShortcutButtonVisible = IsLocal(control) && isOnDesktop;
        }

        public void SaveSelectedItemsToClipboard(ClipboardExpectedAction clipboardExpectedAction, FileExplorerAppControl control)
        {
            try
            {
                // Each selected item is copied into a new DesktopApp with only path, type, name
                // and label.
                var desktopApps = GetSelectedControls(control)
                    .Select(selected => new DesktopApp() { PackageName = selected.PackageName, AppType = selected.AppType, Name = selected.Name, Label = selected.Label })
                    .ToList();
                MainActivity.LauncherClipboardService.SaveToClipboard(desktopApps, clipboardExpectedAction);
                // The ribbon is recomputed because the clipboard content decides whether paste
                // shows.
                UpdateRibbonButtonsVisibility();
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"SaveSelectedItemsToClipboard. Exception: {exception}");
            }
        }

        /// <summary>
        /// The selected local items go to the recycle bin (the bin remembers where they came
        /// from); inside the recycle bin they are deleted for good.
        /// </summary>
        public void DeleteSelectedItems(FileExplorerAppControl control)
        {
            try
            {
                var recycleBin = MainActivity.RecycleBinMappingData;
                string recycleBinFolder = MainActivity.MemoryService.RecycleBinFolderPath;
                // Decided once before the loop: inside the bin delete removes for good, elsewhere
                // it moves to the bin.
                bool deleteForGood = IsRecycleBinFolder;
                // Items other than local ones are skipped.
                foreach (var selected in GetSelectedControls(control).Where(IsLocal))
                {
                    string path = selected.PackageName;
                    // Items already gone from disk are skipped.
                    if (!Directory.Exists(path) && !File.Exists(path))
                    {
                        continue;
                    }

                    if (deleteForGood)
                    {
                        // The mapping is removed too, so the bin keeps no entry for a path that no
                        // longer exists.
                        DeletePath(path);
                        recycleBin.RemoveMapping(path);
                        continue;
                    }

                    // Creates the bin folder if it is missing; it does nothing when it exists.
                    Directory.CreateDirectory(recycleBinFolder);
                    // Two deleted files named a.txt from different folders land as a.txt and a
                    // (2).txt, each mapped to its own original path.
                    string recycleBinPath = GetFreePath(recycleBinFolder, Path.GetFileName(path));
                    MovePath(path, recycleBinPath);
                    recycleBin.AddMapping(recycleBinPath, path);
                }

                // Raised once after the loop, so each window showing a disk folder rebuilds once.
                MainActivity.FileExplorerService.InvokeConventionalFolderUpdated();
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"DeleteSelectedItems. Exception: {exception}");
            }
        }

        /// <summary>
        /// Puts the selected recycle bin items back where they were deleted from.
        /// </summary>
        public void RestoreSelectedItems(FileExplorerAppControl control)
        {
            try
            {
                var recycleBin = MainActivity.RecycleBinMappingData;
                foreach (var selected in GetSelectedControls(control))
                {
                    // Items without a mapping are skipped.
                    string originalPath = recycleBin.GetOriginalPath(selected.PackageName);
                    if (string.IsNullOrEmpty(originalPath))
                    {
                        continue;
                    }

                    // The original parent folder is recreated if it was removed meanwhile.
                    Directory.CreateDirectory(Path.GetDirectoryName(originalPath));
                    // If the original name is taken by now, the item comes back as "name (2)" and
                    // so on.
                    MovePath(selected.PackageName, GetFreePath(Path.GetDirectoryName(originalPath), Path.GetFileName(originalPath)));
                    // The mapping is keyed by the item's path inside the bin.
                    recycleBin.RemoveMapping(selected.PackageName);
                }

                MainActivity.FileExplorerService.InvokeConventionalFolderUpdated();
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"RestoreSelectedItems. Exception: {exception}");
            }
        }

        /// <summary>
        /// Shows, in this window, the folder a recycle bin item was deleted from.
        /// </summary>
        public void DisplayOriginalLocation(FileExplorerAppControl control)
        {
            try
            {
                string originalPath = MainActivity.RecycleBinMappingData.GetOriginalPath(control?.PackageName);
                string folder = Path.GetDirectoryName(originalPath ?? string.Empty);
                // Navigates only when the original parent folder still exists; otherwise nothing
                // happens.
                if (!string.IsNullOrEmpty(folder) && Directory.Exists(folder))
                {
                    NavigateToDirectory(folder);
                }
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"DisplayOriginalLocation. Exception: {exception}");
            }
        }

        private static void DeletePath(string path)
        {
            if (Directory.Exists(path))
            {
                // Recursive, so a folder goes with all its contents.
                Directory.Delete(path, true);
            }
            else
            {
                File.Delete(path);
            }
        }

        private static void MovePath(string source, string target)
        {
            if (Directory.Exists(source))
            {
                // Directories and files need different move calls; a path that is neither reaches
                // File.Move.
                Directory.Move(source, target);
            }
            else
            {
                File.Move(source, target);
            }
        }

        /// <summary>
        /// name inside folder, or "name (2)", "name (3)"... when that is taken.
        /// </summary>
        private static string GetFreePath(string folder, string name)
        {
            string path = Path.Combine(folder, name);
            // Starts at 2 and checks folders and files alike: report.pdf taken gives report
            // (2).pdf, then report (3).pdf; "New folder" gives "New folder (2)".
            for (int i = 2; Directory.Exists(path) || File.Exists(path); i++)
            {
                path = Path.Combine(folder, $"{Path.GetFileNameWithoutExtension(name)} ({i}){Path.GetExtension(name)}");
            }

            return path;
        }

        #endregion Selection and actions

        #region Ribbon

        /// <summary>
        /// The ribbon's buttons in their order: new folder, then the menu's actions on the checked
        /// items and the paste into the folder on screen.
        /// </summary>
        private static readonly (int Id, int Title)[] RibbonButtons =
        {
            (Resource.Id.file_explorer_ribbon_new_folder, Resource.String.newFolder_defaultLabel),
            (Resource.Id.file_explorer_pinned_menu_cut, Resource.String.file_explorer_pinned_menu_cut),
            (Resource.Id.file_explorer_pinned_menu_copy, Resource.String.file_explorer_pinned_menu_copy),
            (Resource.Id.file_explorer_pinned_menu_paste, Resource.String.file_explorer_pinned_menu_paste),
            (Resource.Id.file_explorer_pinned_menu_delete, Resource.String.file_explorer_pinned_menu_delete),
            (Resource.Id.file_explorer_pinned_menu_rename, Resource.String.file_explorer_pinned_menu_rename),
            (Resource.Id.file_explorer_pinned_menu_share, Resource.String.file_explorer_pinned_menu_share),
            (Resource.Id.file_explorer_pinned_menu_create, Resource.String.file_explorer_pinned_menu_create),
            (Resource.Id.file_explorer_pinned_menu_unzip, Resource.String.file_explorer_pinned_menu_unzip),
            (Resource.Id.file_explorer_pinned_menu_restore, Resource.String.file_explorer_pinned_menu_restore),
            (Resource.Id.file_explorer_pinned_menu_original_location, Resource.String.file_explorer_pinned_menu_original_location),
            (Resource.Id.file_explorer_pinned_menu_create_desktop_shortcut, Resource.String.file_explorer_pinned_menu_create_desktop_shortcut),
            (Resource.Id.file_explorer_pinned_menu_set_as_wallpaper, Resource.String.file_explorer_pinned_menu_set_as_wallpaper),
        };

        /// <summary>
        /// Each button shows when the folder view's rules allow it for the first checked item (for
        /// paste and new folder: for the folder on screen).
        /// </summary>
        private void UpdateRibbonButtonsVisibility()
        {
            try
            {
                // The ribbon is null in a view built from a Java peer or already disposed.
                if (ribbon == null)
                {
                    return;
                }

                // With nothing checked the control is null, so every item rule is false and only
                // new folder and paste can show.
                var control = GetSelectedControls(null).FirstOrDefault();
                UpdateCreateButtonsZipAndUnZipButtonVisibility(out bool isCreateButtonVisible, out bool isZipButtonVisible, out bool isUnZipButtonVisible, control);
                // The highlight result is discarded; the ribbon has no highlight button.
                UpdateDesktopShortcutsButtonVisibility(out bool isCreateDesktopShortcutButtonVisible, out bool _, control);
                // Keys cover every id in RibbonButtons; the create id takes the zip flag, not the
                // new folder flag.
                var visible = new Dictionary<int, bool>
                {
                    [Resource.Id.file_explorer_ribbon_new_folder] = isCreateButtonVisible,
                    [Resource.Id.file_explorer_pinned_menu_cut] = IsCutButtonVisible(control),
                    [Resource.Id.file_explorer_pinned_menu_copy] = IsCopyButtonVisible(control),
                    [Resource.Id.file_explorer_pinned_menu_paste] = IsPasteButtonVisible(CurrentDirectory),
                    [Resource.Id.file_explorer_pinned_menu_delete] = IsDeleteButtonVisible(control),
                    [Resource.Id.file_explorer_pinned_menu_rename] = IsRenameButtonVisible(control),
                    [Resource.Id.file_explorer_pinned_menu_share] = IsShareButtonVisible(control),
                    [Resource.Id.file_explorer_pinned_menu_create] = isZipButtonVisible,
                    [Resource.Id.file_explorer_pinned_menu_unzip] = isUnZipButtonVisible,
                    [Resource.Id.file_explorer_pinned_menu_restore] = control != null && IsRestoreBackButtonVisible(control),
                    [Resource.Id.file_explorer_pinned_menu_original_location] = control != null && IsOriginalLocationButtonVisible(control),
                    [Resource.Id.file_explorer_pinned_menu_create_desktop_shortcut] = isCreateDesktopShortcutButtonVisible,
                    [Resource.Id.file_explorer_pinned_menu_set_as_wallpaper] = IsSetAsWallpaperButtonVisible(control),
                };

                // Looks up each button by its Id, so every id in RibbonButtons needs a key here;
                // hidden buttons are Gone and take no space.
                for (int i = 0; i < ribbon.ChildCount; i++)
                {
                    var button = ribbon.GetChildAt(i);
                    button.Visibility = visible[button.Id] ? ViewStates.Visible : ViewStates.Gone;
                }
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"UpdateRibbonButtonsVisibility. Exception: {exception}");
            }
        }

        /// <summary>
        /// Runs the button's action on the checked items (rename, original location and wallpaper
        /// on the first of them) or on the folder on screen.
        /// </summary>
        private async void RibbonButton_Click(object sender, EventArgs e)
        {
            // An async void click handler, so every failure has to be caught and logged inside it.
            try
            {
                // Null, so ribbon actions use only the checked items.
                var selected = GetSelectedControls(null);
                var control = selected.FirstOrDefault();
                switch (((View)sender).Id)
                {
                    case Resource.Id.file_explorer_ribbon_new_folder:
                        // The new folder takes the default label, with " (2)" and so on if taken.
                        Directory.CreateDirectory(GetFreePath(CurrentDirectory, MainActivity.GetString(Resource.String.newFolder_defaultLabel)));
                        MainActivity.FileExplorerService.InvokeConventionalFolderUpdated();
                        break;
                    case Resource.Id.file_explorer_pinned_menu_cut:
                        SaveSelectedItemsToClipboard(ClipboardExpectedAction.Cut, null);
                        break;
                    case Resource.Id.file_explorer_pinned_menu_copy:
                        SaveSelectedItemsToClipboard(ClipboardExpectedAction.Copy, null);
                        break;
                    case Resource.Id.file_explorer_pinned_menu_paste:
                        // Pastes the clipboard into the folder on screen, then recomputes the
                        // ribbon.
                        await MainActivity.LauncherClipboardService.ExecuteDesktopAppPasteAsync(CurrentDirectory, StorageMediaType.Local);
                        UpdateRibbonButtonsVisibility();
                        break;
                    case Resource.Id.file_explorer_pinned_menu_delete:
                        DeleteSelectedItems(null);
                        break;
                    case Resource.Id.file_explorer_pinned_menu_rename:
                        // Rename acts only on the first checked item.
                        control?.RenameFolderOrFile();
                        break;
                    case Resource.Id.file_explorer_pinned_menu_share:
                        // Each checked item is copied into an App for sharing.
                        await MainActivity.FileExplorerService.ShareAsync(selected.Select(c => new App { PackageName = c.PackageName, Name = c.Name, AppType = c.AppType, Label = c.Label }).ToList(), StorageMediaType.Local);
                        break;
                    case Resource.Id.file_explorer_pinned_menu_create:
                    case Resource.Id.file_explorer_pinned_menu_unzip:
                        // Zip and unzip share one loop; the button id chooses the direction.
                        bool zip = ((View)sender).Id == Resource.Id.file_explorer_pinned_menu_create;
                        foreach (var item in selected)
                        {
                            // Items are processed one after another, each awaited before the next.
                            await MainActivity.FileExplorerService.ZipOrUnzipFile(item, zip);
                        }
                        break;
                    case Resource.Id.file_explorer_pinned_menu_restore:
                        RestoreSelectedItems(null);
                        break;
                    case Resource.Id.file_explorer_pinned_menu_original_location:
                        DisplayOriginalLocation(control);
                        break;
                    case Resource.Id.file_explorer_pinned_menu_create_desktop_shortcut:
                        // Creates a shortcut for every checked item.
                        selected.ForEach(item => MainActivity.AppService.CreateDesktopShortcut(item));
                        break;
                    case Resource.Id.file_explorer_pinned_menu_set_as_wallpaper:
                        await MainActivity.WinXWallpaperService.SetWallpaperFromFileAsync(control.PackageName, control.Label, control.StorageMediaType);
                        break;
                }
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"RibbonButton_Click. Exception: {exception}");
            }
        }

        #endregion Ribbon

        /// <summary>
        /// An item dropped on a folder of the window is moved into the shown folder when it is a
        /// local file or folder of another place.
        /// </summary>
        public override bool OnDragEvent(DragEvent e)
        {
            try
            {
                // Only a drop matters here, and only while a disk folder is shown.
                if (e.Action == DragAction.Drop && CurrentDirectory != null)
                {
                    // LocalState is the view passed when the drag began; anything other than a
                    // FileExplorerAppControl becomes null.
                    var source = e.LocalState.JavaCast<View>() as FileExplorerAppControl;
                    // An item whose parent folder string already equals the shown folder is not
                    // moved.
                    if (source != null && IsLocal(source) && Path.GetDirectoryName(source.PackageName) != CurrentDirectory)
                    {
                        // Moved under a free name, so a clash gives "name (2)".
                        MovePath(source.PackageName, GetFreePath(CurrentDirectory, Path.GetFileName(source.PackageName)));
                        MainActivity.FileExplorerService.InvokeConventionalFolderUpdated();
                        return true;
                    }

                    // Refuses drops that are not local items from another folder.
                    return false;
                }
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"OnDragEvent. Exception: {exception}");
            }

            // True on Started is what Android needs to deliver later events, including the drop,
            // to this view.
            return e.Action == DragAction.Started;
        }

        protected override void Dispose(bool disposing)
        {
            // Detaches every handler so neither the breadcrumb, the ribbon buttons nor the
            // longer-lived file explorer service keep a reference to this window.
            if (disposing)
            {
                if (breadCrumbControl != null)
                {
                    breadCrumbControl.BreadcrumbClickedAsync -= BreadCrumbControl_BreadcrumbClickedAsync;
                    breadCrumbControl = null;
                }

                if (itemsLayout != null)
                {
                    // Disposes the item controls as well.
                    ClearItems();
                    itemsLayout = null;
                }

                if (ribbon != null)
                {
                    for (int i = 0; i < ribbon.ChildCount; i++)
                    {
                        ribbon.GetChildAt(i).Click -= RibbonButton_Click;
                    }

                    ribbon = null;
                }

                // Checked because the shared activity or its service may be gone by the time the
                // window closes.
                if (MainActivity?.FileExplorerService != null)
                {
                    MainActivity.FileExplorerService.ConventionalFolderUpdated -= FileExplorerService_ConventionalFolderUpdated;
                }

                Shell = null;
            }

            base.Dispose(disposing);
        }
    }
}
