/*
 * Turns a desktop item into an entry listed inside a folder, and when FolderView is set, inside an
 * open folder window. Its layout follows the folder style setting, and it uses a double-click
 * threshold before acting on a tap. Its long-click menu adds a move-out action and then starts a
 * drag. Drops and folder navigation are handed to the owning window. After a move-out or
 * add-to-desktop, that window's listing is reloaded.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Com.TalmeRex.Launcher.WinX.Api.Views.Interfaces;
using Com.TalmeRex.Launcher.WinX.Data.App;
using Com.TalmeRex.Launcher.WinX.FileExplorer;
using Com.TalmeRex.Launcher.WinX.Services;
using Com.TalmeRex.Launcher.WinX.Utility;
using Orientation = Android.Widget.Orientation;

namespace Com.TalmeRex.Launcher.WinX.Views.Controls
{
    public class FolderedAppControl : DesktopAppControlBase, IFolderedAppControl
    {
        public FolderView FolderView { get; set; }
        /// <summary>
        /// A control is treated as inside the file explorer exactly when a folder window has been
        /// assigned.
        /// </summary>
        private bool IsInsideFileExplorer { get => FolderView != null; }

        public override bool Checked
        {
            set
            {
                base.Checked = value;
                // Setting Checked also repaints the highlight, so selecting from code matches
                // selecting with the checkbox.
                UpdateHighlightColor(value);
            }
        }

        public FolderedAppControl(Context context) : base(context) { }
        public FolderedAppControl(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public FolderedAppControl(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected FolderedAppControl(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

        protected override void OnMenuItemClick(object sender, EventArgs e)
        {
            var id = ((PopupMenuItemControl)sender).ItemId;
            // The window is read into a local before the action runs, so the refresh below still
            // has it if the action disposes this control and Dispose nulls the property.
            var folderView = FolderView;

            if (id == Resource.Id.menuitem_moveout)
            {
                var appService = MainActivity.AppService;
                // Move-out is sent through MoveAppsToNewFolder for this item alone.
                appService.MoveAppsToNewFolder(new List<IAppUniqueInfo>() { this });
            }
            else
                base.OnMenuItemClick(sender, e);

            // An app moved out or added to the desktop leaves the folder: the open folder window
            // lists the folder's items again.
            if (id == Resource.Id.menuitem_moveout || id == Resource.Id.menuitem_pintodesktop)
                folderView?.UpdateWindowInputAsync(folderView.NavigationStep);
        }

        protected override void SetCustomConfiguration()
        {
            // Base setup runs first, and its orientation-based alignment is then overridden by the
            // folder style.
            base.SetCustomConfiguration();
            labelTextView.SetMaxWidth(int.MaxValue);
            
            if (MainActivity.LauncherSettings.IsFolderViewStyleGridBased)
            {
                SetTextViewGravity(Android.Content.Res.Orientation.Portrait);
                Orientation = Orientation.Vertical;
                // Small or any other grid style keeps the default size. MediumGrid doubles it and
                // LargeGrid quadruples it, so LargeGrid gives AppDefaultSize times 4.
                var multiplier = 1;

                switch (MainActivity.LauncherSettings.SelectedFolderAppsViewStyle)
                {
                    case FolderAppsViewStyle.MediumGrid:
                        multiplier = 2;
                        break;
                    case FolderAppsViewStyle.LargeGrid:
                        multiplier = 4;
                        break;
                    default:
                        break;
                }

                SetAppSize(MainActivity.DeviceConstants.AppDefaultSize * multiplier);
            }
            else
            {
                // List styles use the landscape rule: the label is start-aligned, or end-aligned
                // on a right-to-left device.
                SetTextViewGravity(Android.Content.Res.Orientation.Landscape);
            }

            var layoutParams = LayoutParameters;
            // Only existing layout params are changed: full width and content height.
            if (layoutParams != null)
            {
                layoutParams.Width = LayoutParams.MatchParent;
                layoutParams.Height = LayoutParams.WrapContent;
                LayoutParameters = layoutParams;
            }
        }

        protected override void OnCheckBoxCheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            base.OnCheckBoxCheckedChange(sender, e);
            // Only a folder window updates its ribbon for the selection.
            FolderView?.OnFileCheckedStateChanged(this);
        }

        public override bool OnLongClick(View v)
        {
            try
            {
                // The menu is anchored to this control rather than the view passed in.
                menu = new IconizedMenu(MainActivity, this);
                menu.SetMenuItemClickedEventHandler(OnMenuItemClick);
                menu.Inflate(Resource.Menu.app_menu_folderedapp, PackageName);

                // All these items start hidden, and each type block below shows the ones that fit
                // that type.
                menu.HideMenuItem(Resource.Id.menuitem_copytoclipboard);
                menu.HideMenuItem(Resource.Id.menuitem_paste);
                menu.HideMenuItem(Resource.Id.menuitem_removefromdesktop_standarddesktop);
                menu.HideMenuItem(Resource.Id.menuitem_rename_standardview);
                menu.HideMenuItem(Resource.Id.menuitem_show_properties);
                menu.HideMenuItem(Resource.Id.menuitem_showopeninexplorerview);
                menu.HideMenuItem(Resource.Id.menuitem_applysecurity);
                menu.HideMenuItem(Resource.Id.menuitem_removesecurity);
                menu.HideMenuItem(Resource.Id.menuitem_removetile);

                if (MainActivity.AppService.IsAppTiled(this))
                    menu.HideMenuItem(Resource.Id.menuitem_pintostartmenu);

                if (MainActivity.LauncherSettings.LockTiledApps)
                    menu.DisableMenuItem(Resource.Id.menuitem_pintostartmenu);

                // Exactly one of Pin to taskbar and Pinned to taskbar stays visible.
                if (MainActivity.AppService.IsAppPinned(this))
                    menu.HideMenuItem(Resource.Id.menuitem_pintotaskbar);
                else
                    menu.HideMenuItem(Resource.Id.menuitem_pinnedtotaskbar);


                if (AppType == AppType.Web)
                {
                    menu.HideMenuItem(Resource.Id.menuitem_pintostartmenu);
                    menu.HideMenuItem(Resource.Id.menuitem_pintotaskbar);
                    menu.HideMenuItem(Resource.Id.menuitem_pintodesktop);
                    menu.HideMenuItem(Resource.Id.menuitem_pinnedtotaskbar);
                    menu.UnhideMenuItem(Resource.Id.menuitem_removefromdesktop_standarddesktop);
                    menu.UnhideMenuItem(Resource.Id.menuitem_rename_standardview);
                    menu.UnhideMenuItem(Resource.Id.menuitem_copytoclipboard);
                }

                if (FileExplorerService.IsShortcut(AppType))
                {
                    menu.HideMenuItem(Resource.Id.menuitem_pintodesktop);
                    menu.HideMenuItem(Resource.Id.menuitem_pinnedtotaskbar);
                    menu.UnhideMenuItem(Resource.Id.menuitem_removetile);
                    menu.UnhideMenuItem(Resource.Id.menuitem_copytoclipboard);

                    if (AppType == AppType.Shortcut)
                    {
                        menu.UnhideMenuItem(Resource.Id.menuitem_rename_standardview);
                    }
                }

                if (AppType == AppType.File)
                {
                    menu.UnhideMenuItem(Resource.Id.menuitem_removetile);
                    menu.UnhideMenuItem(Resource.Id.menuitem_copytoclipboard);
                    menu.UnhideMenuItem(Resource.Id.menuitem_showopeninexplorerview);
                    menu.UnhideMenuItem(Resource.Id.menuitem_rename_standardview);
                }

                // Items with no parent folder cannot be moved out. Folders never offer move-out
                // either.
                if (string.IsNullOrEmpty(ParentId))
                    menu.HideMenuItem(Resource.Id.menuitem_moveout);

                if (AppType == AppType.Folder)
                {
                    menu.UnhideMenuItem(Resource.Id.menuitem_removefromdesktop_standarddesktop);
                    menu.UnhideMenuItem(Resource.Id.menuitem_rename_standardview);
                    menu.HideMenuItem(Resource.Id.menuitem_moveout);
                    menu.HideMenuItem(Resource.Id.menuitem_pintodesktop);
                    menu.HideMenuItem(Resource.Id.menuitem_pinnedtotaskbar);

                    if (!IsSecure)
                        menu.UnhideMenuItem(Resource.Id.menuitem_applysecurity);

                    if (IsSecure)
                        menu.UnhideMenuItem(Resource.Id.menuitem_removesecurity);

                    if (MainActivity.LauncherClipboardService.IsDataWorthyOfPastingInsideDesktopFolder())
                        menu.UnhideMenuItem(Resource.Id.menuitem_paste);
                }

                menu.Show();
                // Dragging starts after the menu has been shown, so one long-press both opens the
                // menu and begins a drag.
                SafelyStartDragAndDrop();
            }
            catch { }

            return true;
        }

        protected override DesktopAffiliation GetDesktopAffiliation()
        {
            // The owning window's shell decides the affiliation. Outside a window, the base value
            // None is used.
            return FolderView?.Shell.MyDesktopAffiliation ?? base.GetDesktopAffiliation();
        }

        public override bool OnDragEvent(DragEvent e)
        {
            if (e.Action == DragAction.Drop)
            {
                // The drag's local state is cast to a view to find where the drag started.
                var view = e.LocalState.JavaCast<View>();
                if (view != null)
                {
                    var sourceView = view as FolderedAppControl;

                    // Dropping an item onto an item with the same PackageName, including itself,
                    // is refused.
                    if (sourceView != null && sourceView.PackageName == PackageName) {
                        return false;                                                   // Decline the drop operation
                    }
                }

                // Every other drop is forwarded to the folder window, which decides where the item
                // goes; outside a folder window it is declined.
                return FolderView?.OnDragEvent(e) ?? false;
            }

            return base.OnDragEvent(e);
        }

        protected override void LaunchFolderView()
        {
            // Inside a window, a folder opens in place through that window. Elsewhere a new folder
            // window opens.
            if (IsInsideFileExplorer)
                FolderView.OnFolderClicked(this);
            else
                base.LaunchFolderView();
        }

        /// <summary>
        /// Time of the last single tap. DateTime.MinValue means no tap is pending.
        /// </summary>
        DateTime clickTime;

        public override void OnClick(View v)
        {
            // Null views are ignored entirely.
            if (v != null)
            {
                // With double-click disabled, every tap acts at once.
                if (!MainActivity.LauncherSettings.EnableDoubleClick)
                {
                    ExecuteOnDoubleClick(v);
                    return;
                }

                // A second tap within the 400 threshold of the first one acts. Resetting clickTime
                // means a third tap starts a new pair instead of acting again.
                if (BaseUtilities.IsTimeWithinThreshold(clickTime, 400))
                {
                    clickTime = DateTime.MinValue;
                    ExecuteOnDoubleClick(v);
                    return;
                }

                // The first tap only records its time and moves focus from the focused view to
                // this one.
                clickTime = DateTime.Now;

                BaseUtilities.OnFocusChange(BaseUtilities.InFocusView, new FocusChangeEventArgs(false), true);
                BaseUtilities.OnFocusChange(this, new FocusChangeEventArgs(true), true);
            }
        }

        private void ExecuteOnDoubleClick(View v)
        {
            // Calls DesktopAppControlBase.OnClick, which opens the item by its type.
            base.OnClick(v);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Releases the window reference, so later callers see IsInsideFileExplorer as
                // false.
                FolderView = null;
            }

            base.Dispose(disposing);
        }
    }
}
