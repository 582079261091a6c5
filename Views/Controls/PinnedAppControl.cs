/*
 * Shows an app button on the taskbar: its size follows the taskbar thickness, it has no label, and
 * long-press opens a context menu before starting a drag. Menu actions go to MainActivity's
 * AppService; drops onto the button go to AppService.HandleViewDropForPinnedAppControl.
 */
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Com.TalmeRex.Launcher.WinX.Api.Views.Interfaces;
using Com.TalmeRex.Launcher.WinX.Data.App;
using Com.TalmeRex.Launcher.WinX.FileExplorer;
using Com.TalmeRex.Launcher.WinX.Utility;
using System;
using System.Collections.Generic;
using DragEvent = Android.Views.DragEvent;

namespace Com.TalmeRex.Launcher.WinX.Views.Controls
{
    public class PinnedAppControl : DesktopAppControlBase, IPinnedAppControl
    {
        public PinnedAppControl(MainActivity context) : base(context)
        {
        }

        public PinnedAppControl(MainActivity context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public PinnedAppControl(MainActivity context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        protected PinnedAppControl(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// Runs during base setup. It hides the label, sizes the control to the taskbar, and
        /// registers this control as its own click and long-click listener. RequestLayout makes the
        /// new sizes take effect.
        /// </summary>
        protected override void SetCustomConfiguration()
        {
            this.labelTextView.Visibility = ViewStates.Gone;
            this.SetPinnedAppSize();
            this.RequestLayout();

            this.SetOnLongClickListener(this);
            this.SetOnClickListener(this);
        }

        /// <summary>
        /// Makes the button a square cell as thick as the taskbar and scales the icon by the same
        /// factor. For example, a thickness of 72 with ButtonSize 48 and PinnedAppSize 32 gives
        /// 72/48 × 32 = 48. Both casts expect LinearLayout.LayoutParams to be set already, by a
        /// LinearLayout parent or an earlier assignment.
        /// </summary>
        public void SetPinnedAppSize()
        {
            int taskbarHeight = this.MainActivity.LauncherSettings.TaskbarThickness;
            // Float division keeps the ratio exact: integer division of, for example, 40 by 48
            // would give 0 and an icon of size 0. Only the final product is truncated to int.
            int pinnedAppIconSize = (int)(((float)taskbarHeight / (float)this.MainActivity.DeviceConstants.ButtonSize) * this.MainActivity.DeviceConstants.PinnedAppSize);

            var layoutParams = (LinearLayout.LayoutParams)this.LayoutParameters;
            layoutParams.Width = taskbarHeight;
            layoutParams.Height = taskbarHeight;
            layoutParams.SetMargins(0, 0, 0, 0);
            this.LayoutParameters = layoutParams;

            this.SetAppSize(pinnedAppIconSize);

            layoutParams = (LinearLayout.LayoutParams)this.AppControlLayout.LayoutParameters;
            layoutParams.SetMargins(0, 0, 0, 0);
            this.AppControlLayout.LayoutParameters = layoutParams;
        }

        public override bool OnLongClick(View v)
        {
            this.menu = new IconizedMenu(this.MainActivity, this);
            // The handler is attached before inflation, so it covers every item; ids not matched
            // here go to the base menu handling.
            this.menu.SetMenuItemClickedEventHandler((sender, e) => {
                int itemId = ((PopupMenuItemControl)sender).ItemId;
                switch (itemId)
                {
                    case Resource.Id.pinned_menu_move_up:
                        this.MainActivity.AppService.MovePinnedAppUp(this, true);
                        break;
                    case Resource.Id.pinned_menu_unpin:
                        this.MainActivity.AppService.UnpinApps(new List<IAppUniqueInfo>(new[] { this }), true);
                        break;
                    case Resource.Id.pinned_menu_tile_to_home:
                        this.MainActivity.AppService.PinApps(new List<IAppUniqueInfo>(new[] { this }), false);
                        break;
                    case Resource.Id.pinned_menu_remove_recent:
                        this.MainActivity.AppService.RemoveRecentApp(this);
                        break;
                    case Resource.Id.pinned_menu_properties:
                        this.MainActivity.AppService.DisplayAppDetails(this.PackageName);
                        break;
                    default:
                        base.OnMenuItemClick(sender, e);
                        break;
                }
            });

            try
            {
                this.menu.Inflate(Resource.Menu.pinned_app_control_menu, this.PackageName);

                // Properties opens the system app-info screen: it shows for apps only.
                if (this.AppType != AppType.App)
                {
                    this.menu.HideMenuItem(Resource.Id.pinned_menu_open_location);
                    this.menu.HideMenuItem(Resource.Id.pinned_menu_properties);
                }

                // Remove-recent starts hidden and is shown only for recently used apps. Those
                // cannot be moved up or unpinned, because they are not pinned entries.
                this.menu.HideMenuItem(Resource.Id.pinned_menu_remove_recent);
                if (this.IsRecentlyUsedApp)
                {
                    this.menu.UnhideMenuItem(Resource.Id.pinned_menu_remove_recent);
                    this.menu.HideMenuItem(Resource.Id.pinned_menu_move_up);
                    this.menu.HideMenuItem(Resource.Id.pinned_menu_unpin);
                }

                if (this.MainActivity.AppService.IsAppTiled(this))
                {
                    this.menu.HideMenuItem(Resource.Id.pinned_menu_tile_to_home);
                }

                // With LockTiledApps on, the tile item stays visible but disabled unless it was
                // already hidden because the app is tiled.
                if (this.MainActivity.LauncherSettings.LockTiledApps)
                {
                    this.menu.DisableMenuItem(Resource.Id.pinned_menu_tile_to_home);
                }

                // These items are hidden for every pinned button, whatever the checks above
                // decided.
                this.menu.HideMenuItem(Resource.Id.pinned_menu_open_location);
                this.menu.HideMenuItem(Resource.Id.pinned_menu_create_desktop_shortcut);
                this.menu.HideMenuItem(Resource.Id.file_explorer_pinned_menu_highlight_desktop_app);
                this.menu.Show();

                this.SafelyStartDragAndDrop();
            }
            catch (Exception)
            { }

            return true;
        }

        /// <summary>
        /// Only the Drop action is handled here, and its result comes from AppService. Every other
        /// drag action goes to the base.
        /// </summary>
        public override bool OnDragEvent(DragEvent e)
        {
            if (e.Action == DragAction.Drop)
            {
                return this.MainActivity.AppService.HandleViewDropForPinnedAppControl(e, this, true);
            }

            return base.OnDragEvent(e);
        }
    }
}
