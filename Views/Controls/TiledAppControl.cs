/*
 * Implements a pinned app tile in a grid. The tile sizes itself from the launcher settings and
 * paints a rounded, themed background. A long press opens an IconizedMenu built from the tile menu
 * resource and the app's own shortcuts. Before the menu is shown, rows that do not fit the app's
 * pinned state, desktop state, label setting or item type are hidden or dimmed, and then a drag
 * begins. Menu choices are routed to the app service or the settings. A drop onto the tile is
 * handed to the app service, and every other drag event goes to the base class.
 */
using Android.Util;
using Android.Graphics;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using System;
using System.Collections.Generic;
using Android.Text;
using Com.TalmeRex.Launcher.WinX.Api.Views.Interfaces;
using Com.TalmeRex.Launcher.WinX.Data.App;
using Com.TalmeRex.Launcher.WinX.Utility;

namespace Com.TalmeRex.Launcher.WinX.Views.Controls
{
    public class TiledAppControl : DesktopAppControlBase, ITiledAppControl
    {
        public TiledAppControl(MainActivityBase context)
            : base(context) { }

        public TiledAppControl(MainActivityBase context, IAttributeSet attrs)
            : base(context, attrs) { }

        public TiledAppControl(MainActivityBase context, IAttributeSet attrs, int defStyleAttr)
            : base(context, attrs, defStyleAttr) { }

        protected TiledAppControl(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer) { }

        #region Public Static Method(s)

        public static Point GetSizeOfTile(MainActivityBase mainActivity)
        {
            var launcherSettings = mainActivity.LauncherSettings;
            int tileWidth = launcherSettings.GetTileWidth();
            // Hidden labels give a square tile. With labels shown, the height is at least the
            // device tile height. For example, a width of 100 with a tile height of 120 gives
            // 100×120, and a width of 150 gives 150×150.
            int tileHeight = launcherSettings.HidePinnedAppsLabel
                ? tileWidth
                : Math.Max(tileWidth, mainActivity.DeviceConstants.TileControlTileHeight);
            return new Point(tileWidth, tileHeight);
        }
        #endregion

        #region Overrides

        protected override void SetCustomConfiguration()
        {
            var hideCaption = MainActivity.LauncherSettings.HidePinnedAppsLabel;
            Orientation = Orientation.Vertical;
            SetBackgroundResource(Resource.Drawable.startview_tile);

            SetTileBackgroundColor();

            var tinyMargin = MainActivity.DeviceConstants.TinyMargin;

            if (hideCaption)
            {
                labelTextView.Visibility = ViewStates.Gone;
            }
            else
            {
                labelTextView.SetHorizontallyScrolling(true);
                // With labels shown, the label gets small side padding and is kept to one line,
                // truncated with an ellipsis.
                labelTextView.SetPaddingRelative(tinyMargin, 0, tinyMargin, 0);
                labelTextView.Ellipsize = TextUtils.TruncateAt.End;
            }

            var size = GetSizeOfTile(MainActivity);
            var layoutParams = new GridLayout.LayoutParams(new ViewGroup.LayoutParams(size.X, size.Y));
            // Windows 11 mode packs tiles with no margin between them, and other modes leave a
            // small gap on every side.
            var margin = MainActivity.LauncherSettings.IsWindows11Mode ? 0 : MainActivity.DeviceConstants.TinyMargin;
            layoutParams.SetMargins(margin, margin, margin, margin);

            LayoutParameters = layoutParams;
            SetGravity(GravityFlags.Center);

            RequestLayout();

            SetOnLongClickListener(this);

            SetOnClickListener(this);

            // Label and icon sizes come from the start panel settings, not from the tile size.
            SetAppLabelSize(MainActivity.LauncherSettings.StartPanelAppLabelSize);
            SetAppSize(MainActivity.LauncherSettings.StartPanelAppSize);
        }

        public override bool ShowPressEffect => false;

        public void SetTileBackgroundColor(Color? tileColor = null)
        {
            // Uses the theme tile colour when no colour is given. In Windows 11 mode the tile is
            // always transparent, even when a colour is passed.
            tileColor ??= ThemeUtilities.TileColor; 

            if (MainActivity.LauncherSettings.IsWindows11Mode)
            {
                tileColor = Color.Transparent;
            }

            var backgroundRadius = MainActivity.LauncherSettings.IsLegacyWindows10Mode 
                ? 0 
                : MainActivity.DeviceConstants.NarrowRadius;

            BaseUtilities.SetRoundedViewColorAndRadius(
                this,
                tileColor,
                backgroundRadius);
        }

        protected override void OnMenuItemClick(object sender, EventArgs e)
        {
            // The cast holds, because IconizedMenu raises this handler only for static rows, which
            // are PopupMenuItemControl instances.
            switch (((PopupMenuItemControl)sender).ItemId)
            {
                case Resource.Id.popupMenuItem_unpinFromStart:
                    var unpinAppInfo = new List<IAppUniqueInfo> { this };
                    MainActivity.AppService.UnpinApps(unpinAppInfo);
                    break;
                
                case Resource.Id.popupMenuItem_moveUp:
                    MainActivity.AppService.MovePinnedAppUp(this);
                    break;

                // Shown until the app is pinned to the taskbar / until labels are hidden.
                case Resource.Id.popupMenuItem_pinToStart:
                    MainActivity.AppService.PinApps(new List<IAppUniqueInfo> { this });
                    break;

                case Resource.Id.popupMenuItem_hideAppLabel:
                    MainActivity.LauncherSettings.UpdateHidePinningAppsLabelSetting(true);
                    break;

                // Shown while the app is on the desktop.
                case Resource.Id.popupMenuItem_removeShortcutFromDesktop:
                    MainActivity.AppService.RemoveAppsFromDesktopView(new List<IAppUniqueInfo> { this });
                    break;

                // Shown for items that are no app or shortcut (a folder, a file).
                case Resource.Id.popupMenuItem_addShortcutToDesktop:
                    MainActivity.AppService.AddAppsToDesktopView(new List<IAppUniqueInfo> { this });
                    break;

                // A folder opens in its folder window; a file opens the folder that holds it.
                case Resource.Id.popupMenuItem_fileLocation:
                    if (AppType == AppType.Folder)
                        OpenFolder();
                    else
                        OpenInFileExplorer();
                    break;

                default:
                    // Any other item is handled by the base class.
                    base.OnMenuItemClick(sender, e);
                    break;
            }
        }

        public override bool OnLongClick(View v)
        {
            try
            {
                // Recently used apps keep the base class's long-press behaviour instead of this
                // menu.
                if (this.IsRecentlyUsedApp)
                {
                    return base.OnLongClick(v);
                }

                // A new menu is built on each long press. Passing PackageName adds the app's
                // launcher shortcuts as the top group.
                menu = new IconizedMenu(MainActivity, this);
                menu.SetMenuItemClickedEventHandler(OnMenuItemClick);
                menu.Inflate(Resource.Menu.tile_app_control, PackageName);

                if (MainActivity.LauncherSettings.LockTiledApps)
                {
                    // Locked tiles still show Unpin, but dimmed.
                    menu.DisableMenuItem(Resource.Id.popupMenuItem_unpinFromStart);
                }

                if (MainActivity.AppService.IsAppPinned(this))
                {
                    menu.HideMenuItem(Resource.Id.popupMenuItem_pinToStart);
                }

                if (MainActivity.AppService.IsAppOnDesktop(this))
                {
                    menu.HideMenuItem(Resource.Id.popupMenuItem_addShortcutToDesktop);
                }
                else
                {
                    menu.HideMenuItem(Resource.Id.popupMenuItem_removeShortcutFromDesktop);
                }

                if (MainActivity.LauncherSettings.HidePinnedAppsLabel)
                {
                    menu.HideMenuItem(Resource.Id.popupMenuItem_hideAppLabel);
                }

                // Plain apps and shortcuts hide the desktop-shortcut and file-location items; no
                // tile shows the uninstall, info and store items.
                if (AppType == AppType.App || FileExplorer.FileExplorerService.IsShortcut(AppType))
                {
                    // The add-to-desktop row may already be hidden by the desktop check above.
                    // Hiding it twice has no further effect.
                    menu.HideMenuItem(Resource.Id.popupMenuItem_addShortcutToDesktop);
                    menu.HideMenuItem(Resource.Id.popupMenuItem_fileLocation);
                }
                menu.HideMenuItem(Resource.Id.popupMenuItem_uninstallApp);
                menu.HideMenuItem(Resource.Id.popupMenuItem_appInfo);
                menu.HideMenuItem(Resource.Id.popupMenuItem_writeReview);
                menu.HideMenuItem(Resource.Id.popupMenuItem_rateThisApp);
                // Show dismisses the menu itself if every static row ended up hidden.
                menu.Show();
                // The drag starts right after the menu opens, so a long press both shows the menu
                // and lets the tile be dragged.
                SafelyStartDragAndDrop();
            }
            catch
            {
                // not important
            }

            // The long press is always reported as handled, even when building the menu threw and
            // the exception was swallowed.
            return true;
        }

        public override bool OnDragEvent(DragEvent e)
        {
            if (e.Action == DragAction.Drop)
            {
                // Only the drop itself is handed to the app service, and its result decides
                // whether the drop counts as handled.
                return MainActivity.AppService.HandleViewDropForPinnedAppControl(e, this);
            }

            return base.OnDragEvent(e);
        }
        #endregion
    }
}
