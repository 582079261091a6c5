/*
 * Shows one file-explorer entry (a file, folder or storage root) and handles taps, long-press
 * menus and renaming for it. InitializeLight stores the media type as the control's Name, and the
 * StorageMediaType property parses it back, so the later handlers depend on InitializeLight
 * running first. In the Details view style, Inflater loads a layout with size and date fields;
 * InitializeLight and SetMetaData fill them. The long-press menu asks the owning FolderView which
 * actions apply, and Menu_MenuItemClicked sends the chosen one to the FolderView or to a
 * MainActivity service.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using System.ComponentModel;
using Com.TalmeRex.Launcher.WinX.Utility;
using Com.TalmeRex.Launcher.WinX.FileExplorer;
using Com.TalmeRex.Launcher.WinX.Data.App;
using Com.TalmeRex.Launcher.WinX.Api.Views.Interfaces;

namespace Com.TalmeRex.Launcher.WinX.Views.Controls
{
    public class FileExplorerAppControl : FolderedAppControl, IFileExplorerAppControl
    {
        /// <summary>
        /// Time of the last single tap while double-click mode is on; OnClick resets it to
        /// DateTime.MinValue after a completed double tap.
        /// </summary>
        private DateTime clickTime;

        public FileExplorerAppControl(Context context) : base(context) { }
        public FileExplorerAppControl(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public FileExplorerAppControl(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected FileExplorerAppControl(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }


        /// <summary>
        /// FindViewById returns null when the inflated layout has no itemSize view, which is why
        /// every caller checks for null.
        /// </summary>
        [Browsable(false)]
        protected TextView SizeTextView => FindViewById<TextView>(Resource.Id.itemSize);

        [Browsable(false)]
        protected TextView DateTextView => FindViewById<TextView>(Resource.Id.itemDate);

        #region Overriden Methods
        /// <summary>
        /// Fills name, package and (in Details style) size and date from a FileExplorerApp, then
        /// always defers to the base. A null app returns before the base runs; any exception in the
        /// local part is swallowed so the base still runs.
        /// </summary>
        public override void InitializeLight(App app, bool loadImage = true)
        {
            if (app == null)
            {
                return;
            }

            try
            {
                if (app is FileExplorerApp fileExplorerApp)
                {
                    // Name holds the enum's text, not a display label, because the
                    // StorageMediaType property below rebuilds the media type from it.
                    Name = fileExplorerApp.StorageMediaType.ToString();
                    PackageName = fileExplorerApp.PackageName;

                    if (this.MainActivity.LauncherSettings.SelectedFolderAppsViewStyle == FolderAppsViewStyle.Details)
                    {
                        // Folders get no byte size here; SetMetaData later writes their child
                        // count into the same view.
                        if (SizeTextView != null && !FileExplorerService.IsFolder(fileExplorerApp))
                        {
                            SizeTextView.Text = BaseUtilities.DisplayableBytes(fileExplorerApp.SizeInBytes);
                        }

                        if (DateTextView != null)
                        {
                            // The two placeholders are separated by a line break, so the date text
                            // is shown on two lines.
                            string format = "{0}\r\n{1}";
                            DateTextView.Text = BaseUtilities.DisplayableDateLocalTime(this.MainActivity, fileExplorerApp.ModifiedDate, format);
                        }
                    }
                }
            }
            catch { }

            base.InitializeLight(app, loadImage);
        }

        /// <summary>
        /// Derived from Name on every read, so it reflects the type set by InitializeLight; before
        /// that it depends on whatever Name holds.
        /// </summary>
        [Browsable(false)]
        public StorageMediaType StorageMediaType => BaseUtilities.GetStorageMediaType(Name);

        /// <summary>
        /// Chooses the layout once, at inflation, from the current view style. Any failure,
        /// including reading settings, falls back to the base layout, where the size and date views
        /// may be missing.
        /// </summary>
        protected override void Inflater(LayoutInflater inflater)
        {
            try
            {
                if (this.MainActivity.LauncherSettings.SelectedFolderAppsViewStyle == FolderAppsViewStyle.Details)
                {
                    inflater.Inflate(Resource.Layout.folder_app_control_details, this);
                }
                else
                {
                    base.Inflater(inflater);
                }
            }
            catch
            {
                base.Inflater(inflater);
            }
        }

        /// <summary>
        /// Applies metadata that arrives after initialization: the child count for folders, the
        /// thumbnail or icon, and whether details are shown. The base call sits inside the try, so
        /// an exception earlier skips it.
        /// </summary>
        public override void SetMetaData(FileMetadata metadata)
        {
            try
            {
                if (metadata == null)
                {
                    return;
                }

                // Child counts are shown only for real folders in Details style; media-related
                // storage types keep whatever the size field already shows.
                if (metadata.IsFolder && this.MainActivity.LauncherSettings.SelectedFolderAppsViewStyle == FolderAppsViewStyle.Details && !FileExplorerService.IsMediaRelatedFoldersOrFiles(StorageMediaType))
                {
                    if (SizeTextView != null)
                    {
                        SizeTextView.Text = string.Format(this.MainActivity.GetString(Resource.String.formated_number_of_child_items), metadata.ChildCount);
                    }
                }

                if (metadata.Bitmap != null)
                {
                    SetShortcutBitmap(metadata.Bitmap, true);
                }

                if (metadata.BitmapDrawable != null)
                {
                    SetIcon(metadata.BitmapDrawable);
                }

                // HideDetails hides size and date together, and a false value shows them again, so
                // a reused control does not keep stale visibility.
                if (SizeTextView != null)
                {
                    SizeTextView.Visibility = metadata.HideDetails ? ViewStates.Gone : ViewStates.Visible;
                }

                if (DateTextView != null)
                {
                    DateTextView.Visibility = metadata.HideDetails ? ViewStates.Gone : ViewStates.Visible;
                }

                base.SetMetaData(metadata);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Builds a fresh menu on each long press, hides every action the FolderView reports as
        /// unavailable for this item, shows the menu and then starts a drag. It returns true even
        /// when something throws, so the long press is always consumed.
        /// </summary>
        public override bool OnLongClick(View v)
        {
            try
            {
                menu = new IconizedMenu(this.MainActivity, this);
                menu.SetMenuItemClickedEventHandler(Menu_MenuItemClicked);
                menu.Inflate(Resource.Menu.pinned_app_control_file_explorer_menu);

                if (!this.FolderView.IsCutButtonVisible(this))
                {
                    menu.HideMenuItem(Resource.Id.file_explorer_pinned_menu_cut);
                }

                // Both calls return several flags at once through out parameters; only some of
                // them are used below.
                this.FolderView.UpdateCreateButtonsZipAndUnZipButtonVisibility(out bool isCreateButtonVisible, out bool isZipButtonVisible, out bool isUnZipButtonVisible, this);
                this.FolderView.UpdateDesktopShortcutsButtonVisibility(out bool isCreateDesktopShortcutButtonVisible, out bool isHighlightDesktopShortcutButtonVisible, this);
                // The create item zips the item (the handler calls ZipOrUnzipFile with true), so
                // its visibility follows the zip flag.
                if (!isZipButtonVisible)
                {
                    menu.HideMenuItem(Resource.Id.file_explorer_pinned_menu_create);
                }
                if (!isUnZipButtonVisible)
                {
                    menu.HideMenuItem(Resource.Id.file_explorer_pinned_menu_unzip);
                }
                if (!this.FolderView.IsCopyButtonVisible(this))
                {
                    menu.HideMenuItem(Resource.Id.file_explorer_pinned_menu_copy);
                }
                if (!this.FolderView.IsRenameButtonVisible(this))
                {
                    menu.HideMenuItem(Resource.Id.file_explorer_pinned_menu_rename);
                }
                if (!this.FolderView.IsShareButtonVisible(this))
                {
                    menu.HideMenuItem(Resource.Id.file_explorer_pinned_menu_share);
                }
                if (!this.FolderView.IsSignoutButtonVisible(this))
                {
                    menu.HideMenuItem(Resource.Id.file_explorer_pinned_menu_signout);
                }
                if (!this.FolderView.IsSetAsWallpaperButtonVisible(this))
                {
                    menu.HideMenuItem(Resource.Id.file_explorer_pinned_menu_set_as_wallpaper);
                }
                // Paste visibility is looked up by this item's PackageName rather than by the
                // control.
                if (!this.FolderView.IsPasteButtonVisible(this.PackageName))
                {
                    menu.HideMenuItem(Resource.Id.file_explorer_pinned_menu_paste);
                }
                if (!this.FolderView.IsDeleteButtonVisible(this))
                {
                    menu.HideMenuItem(Resource.Id.file_explorer_pinned_menu_delete);
                }
                if (!this.FolderView.IsRestoreBackButtonVisible(this))
                {
                    menu.HideMenuItem(Resource.Id.file_explorer_pinned_menu_restore);
                }
                if (!this.FolderView.IsOriginalLocationButtonVisible(this))
                {
                    menu.HideMenuItem(Resource.Id.file_explorer_pinned_menu_original_location);
                }
                if (!isCreateDesktopShortcutButtonVisible)
                {
                    menu.HideMenuItem(Resource.Id.file_explorer_pinned_menu_create_desktop_shortcut);
                }
                if (!isHighlightDesktopShortcutButtonVisible)
                {
                    menu.HideMenuItem(Resource.Id.file_explorer_pinned_menu_highlight_desktop_app);
                }
                menu.Show();

                this.SafelyStartDragAndDrop();
            }
            catch { }

            return true;
        }

        /// <summary>
        /// Renames through the back end that matches the media type: desktop items use the base
        /// rename, local items the file service, OneDrive items the OneDrive service. Any other
        /// type is left unchanged.
        /// </summary>
        protected override void OnRenameControl(string newFileName)
        {
            if (this.StorageMediaType == StorageMediaType.Desktop)
            {
                base.OnRenameControl(newFileName);
            }
            else if (this.StorageMediaType == StorageMediaType.Local)
            {
                this.MainActivity.FileExplorerService.RenameConventionalFileOrFolder(this.PackageName, newFileName);
            }
            else if (this.StorageMediaType == StorageMediaType.OneDrive)
            {
                this.MainActivity.OneDriveService.RenameFileOrFolderAsync(this.PackageName, newFileName);
            }
        }

        /// <summary>
        /// The conventional folder is refreshed only when the paste reports Succeeded, so a failed
        /// or partial paste leaves the listing as it was.
        /// </summary>
        private async Task ExecuteDesktopAppPasteAsync(string packageName, StorageMediaType storageMediaType)
        {
            FileActionState fileActionState = await this.MainActivity.LauncherClipboardService.ExecuteDesktopAppPasteAsync(packageName, storageMediaType);
            if (fileActionState == FileActionState.Succeeded)
            {
                this.MainActivity.FileExplorerService.InvokeConventionalFolderUpdated();
            }
        }

        /// <summary>
        /// The sender is the PopupMenuItemControl that was tapped; its ItemId selects the action.
        /// Ids not listed fall through to default and do nothing.
        /// </summary>
        private void Menu_MenuItemClicked(object sender, EventArgs e)
        {
            try
            {
                int itemId = ((PopupMenuItemControl)sender).ItemId;
                switch (itemId)
                {
                    case Resource.Id.file_explorer_pinned_menu_cut:
                        this.FolderView.SaveSelectedItemsToClipboard(ClipboardExpectedAction.Cut, this);
                        break;
                    case Resource.Id.file_explorer_pinned_menu_copy:
                        this.FolderView.SaveSelectedItemsToClipboard(ClipboardExpectedAction.Copy, this);
                        break;
                    case Resource.Id.file_explorer_pinned_menu_paste:
                        ExecuteDesktopAppPasteAsync(this.PackageName, this.StorageMediaType);
                        break;
                    case Resource.Id.file_explorer_pinned_menu_create:
                        this.MainActivity.FileExplorerService.ZipOrUnzipFile(this, true);
                        break;
                    case Resource.Id.file_explorer_pinned_menu_share:
                        // Sharing takes a list, so this single item is wrapped in a one-element
                        // list of App.
                        this.MainActivity.FileExplorerService.ShareAsync(new List<App>(new[] { this.ConvertToApp() }), this.StorageMediaType);
                        break;
                    case Resource.Id.file_explorer_pinned_menu_signout:
                        this.MainActivity.OneDriveService.SignOutUserAsync();
                        break;
                    case Resource.Id.file_explorer_pinned_menu_set_as_wallpaper:
                        this.MainActivity.WinXWallpaperService.SetWallpaperFromFileAsync(this.PackageName, this.Label, this.StorageMediaType);
                        break;
                    case Resource.Id.file_explorer_pinned_menu_unzip:
                        this.MainActivity.FileExplorerService.ZipOrUnzipFile(this, false);
                        break;
                    case Resource.Id.file_explorer_pinned_menu_rename:
                        this.RenameFolderOrFile();
                        break;
                    case Resource.Id.file_explorer_pinned_menu_delete:
                        this.FolderView.DeleteSelectedItems(this);
                        break;
                    case Resource.Id.file_explorer_pinned_menu_restore:
                        this.FolderView.RestoreSelectedItems(this);
                        break;
                    case Resource.Id.file_explorer_pinned_menu_original_location:
                        this.FolderView.DisplayOriginalLocation(this);
                        break;
                    case Resource.Id.file_explorer_pinned_menu_create_desktop_shortcut:
                        this.MainActivity.AppService.CreateDesktopShortcut(this);
                        break;
                    case Resource.Id.file_explorer_pinned_menu_highlight_desktop_app:
                        this.MainActivity.AppService.HighlightDesktopApp(this);
                        break;
                    default:
                        break;
                }
            }
            catch { }
        }

        /// <summary>
        /// With double-click off, every tap opens the item. With it on, the first tap only records
        /// the time and moves focus here. A second tap within BaseUtilities' threshold opens it and
        /// resets the timer, so a third tap starts a new pair instead of opening again.
        /// </summary>
        public override void OnClick(View v)
        {
            try
            {
                if (v != null)
                {
                    if (!this.MainActivity.LauncherSettings.EnableDoubleClick)
                    {
                        this.ExecuteOnDoubleClick(v);
                    }
                    else
                    {
                        if (BaseUtilities.IsTimeWithinThreshold(clickTime))
                        {
                            clickTime = DateTime.MinValue;
                            this.ExecuteOnDoubleClick(v);
                        }
                        else
                        {
                            clickTime = DateTime.Now;

                            // Focus is cleared from the currently focused view before it is given
                            // to this control. This order leaves this control focused even when it
                            // was already the focused view.
                            BaseUtilities.OnFocusChange(BaseUtilities.InFocusView, new View.FocusChangeEventArgs(false), true);
                            BaseUtilities.OnFocusChange(this, new View.FocusChangeEventArgs(true), true);
                        }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Performs the open action. Items inside the recycle bin are never opened; the user gets a
        /// toast instead.
        /// </summary>
        private void ExecuteOnDoubleClick(View v)
        {
            if (this.FolderView != null && this.FolderView.IsRecycleBinFolder)
            {
                BaseUtilities.ShowToast(this.MainActivity, Resource.String.dialogText_CannotOpenRecycleBinItems);
                return;
            }

            // Folders and windows open as folders and files open by storage type; any other app
            // type falls back to the base click behaviour.
            switch (this.AppType)
            {
                case AppType.Folder:
                case AppType.Window:
                    this.OpenFolder();
                    break;

                case AppType.File:
                    {
                        // OneDrive files skip the media viewer and are opened through the OneDrive
                        // service.
                        if (StorageMediaType == StorageMediaType.OneDrive)
                        {
                            this.MainActivity.OneDriveService.OpenFileAsync(this.PackageName, this.Label);
                        }
                        else
                        {
                            // If the item here is a media file then display it witht the Media Viewer or continue with conventional app launch
                            if (this.FolderView == null || !this.TryLaunchingMediaViewer(this.FolderView.GetFolderApps(), this.PackageName, this.Label, this.StorageMediaType))
                            {
                                this.MainActivity.FileExplorerService.OpenFile(this.PackageName, this.Label);
                            }
                        }
                    }
                    break;
                default:
                    base.OnClick(v);
                    break;
            }
        }

        #region Dispose
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
        #endregion
        #endregion
    }
}
