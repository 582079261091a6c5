/*
 * Turns an app, file, folder, shortcut or web link item into a desktop icon view that reacts to
 * clicks, long-clicks and its selection checkbox. A click is routed by AppType: apps and files go
 * to the base control, shortcuts and web links open through launcher services, and folders open a
 * folder window, behind a fingerprint dialog when IsSecure is set. A long-click builds a context
 * menu whose items are hidden or shown by type, pin state and settings. OnMenuItemClick then
 * carries out the chosen item, and changes to IsSecure or the label are saved with Label, ParentId
 * and IsSecure together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Widget;
using Com.TalmeRex.Launcher.WinX.Api.Views.Interfaces;
using Com.TalmeRex.Launcher.WinX.Data.App;
using Com.TalmeRex.Launcher.WinX.FileExplorer;
using Com.TalmeRex.Launcher.WinX.Services;
using Com.TalmeRex.Launcher.WinX.Utility;
using Xamarin.Essentials;
using Activity = Android.App.Activity;
using DragEvent = Android.Views.DragEvent;
using DragShadowBuilder = Android.Views.View.DragShadowBuilder;
using View = Android.Views.View;

namespace Com.TalmeRex.Launcher.WinX.Views.Controls
{
    public abstract class DesktopAppControlBase : AppControlBase, IDesktopAppControlBase
    {
        /// <summary>
        /// Log tag for the error handlers in OpenInFileExplorer, OnClick and OnClickShortCut.
        /// </summary>
        private static readonly string TAG = $"TalmeRexWinX_{typeof(DesktopAppControlBase).Name}";

        /// <summary>
        /// Static, so one value is shared by every desktop item. OnLongClick sets it to true for
        /// items that are not recently used apps, and nothing in this class sets it back.
        /// </summary>
        public static bool CanAppBeMovedWithTouch { get; set; }

        /// <summary>
        /// Copied from a DesktopApp in Initialize and InitializeLight, and passed on to storage by
        /// PersistToLocalStorage.
        /// </summary>
        public string ParentId { get; set; }

        public DesktopAppControlBase(Context context) : base(context) { }
        public DesktopAppControlBase(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public DesktopAppControlBase(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected DesktopAppControlBase(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

        /// <summary>
        /// Registers this control as its own click and long-click listener, so taps reach OnClick
        /// and OnLongClick below. Label alignment follows the screen orientation at the moment this
        /// runs.
        /// </summary>
        protected override void SetCustomConfiguration()
        {
            SetGravity(GravityFlags.Start);
            var orientation = BaseUtilities.GetCurrentScreenOrientation(Context);

            SetTextViewGravity(orientation);
            SetOnLongClickListener(this);
            SetOnClickListener(this);
        }

        /// <summary>
        /// Landscape gives start alignment, or end when the device is right-to-left. Every other
        /// orientation centres the label, so a portrait screen shows a centred label under the
        /// icon. Any exception is swallowed and leaves the previous gravity in place.
        /// </summary>
        protected void SetTextViewGravity(Android.Content.Res.Orientation orientation)
        {
            try
            {
                var end = MainActivity.DeviceConstants.IsRtl ? GravityFlags.End : GravityFlags.Start;
                var gravity = orientation == Android.Content.Res.Orientation.Landscape ? end : GravityFlags.Center;
                labelTextView.Gravity = gravity;
            }
            catch { }
        }

        public void SetCheckBoxVisibility(bool visible)
        {
            // Removing the handler before adding it keeps exactly one subscription, however many
            // times visibility is toggled.
            CheckBox.Visibility = visible ? ViewStates.Visible : ViewStates.Gone;
            CheckBox.CheckedChange -= OnCheckBoxCheckedChange;
            CheckBox.CheckedChange += OnCheckBoxCheckedChange;
        }

        /// <summary>
        /// Repaints the highlight first and then raises CheckBoxCheckedStateChanged. Overrides call
        /// this base version so that both steps still happen.
        /// </summary>
        protected virtual void OnCheckBoxCheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            UpdateHighlightColor(e.IsChecked);
            CheckBoxCheckedStateChanged?.Invoke(sender, e);
        }

        public event EventHandler<CompoundButton.CheckedChangeEventArgs> CheckBoxCheckedStateChanged;

        public void ChangeLabelColor(bool darkColor)
        {
            labelTextView.SetTextColor(darkColor ? Color.Black : Color.White);
        }

        public void UpdateHighlightColor(bool checkedState)
        {
            // A checked item gets the theme's window colour. An unchecked one returns to the
            // accent background drawable.
            if (checkedState)
                this.SetBackgroundColor(ThemeUtilities.WindowColorGradient1);
            else
                this.SetBackgroundResource(Resource.Drawable.common_accent_background);
        }

        public void UpdateLabelVisibility(bool isVisible)
        {
            labelTextView.Visibility = isVisible ? ViewStates.Visible : ViewStates.Gone;
        }

        public override void InitializeLight(App app, bool loadImage = true)
        {
            // Only DesktopApp carries a ParentId. Other App types leave the current value
            // untouched.
            if (app is DesktopApp desktopApp)
                ParentId = desktopApp.ParentId;

            base.InitializeLight(app, loadImage);
        }

        public override void Initialize(App app, bool loadImage = true)
        {
            if (app is DesktopApp desktopApp)
                ParentId = desktopApp.ParentId;

            base.Initialize(app, loadImage);
            // The icon refresh timer starts only when MainActivity is missing or its icon pack
            // service is not operational.
            if (HasDynamicIcon)
            {
                if (MainActivity == null || !MainActivity.IconPackService.IsOperational)
                {
                    // Any earlier timer is disposed first, so initializing the same control again
                    // never leaves two refresh loops running.
                    dynamicIconRefreshHandler?.Dispose();
                    void action() => RefreshIconCallback(app);
                    dynamicIconRefreshHandler = new WeakHandler(action);
                    dynamicIconRefreshHandler.PostDelayed(300000);
                }
            }
        }

        /// <summary>
        /// Set by Initialize and cleared by Dispose. RefreshIconCallback checks it for null to stop
        /// its loop.
        /// </summary>
        private WeakHandler dynamicIconRefreshHandler;

        /// <summary>
        /// Reloads the icon and posts itself again with the same delay, so it repeats until Dispose
        /// nulls the handler. Exceptions stop that round silently.
        /// </summary>
        private void RefreshIconCallback(App app)
        {
            try
            {
                if (dynamicIconRefreshHandler == null)
                    return;
                LoadImageAsync(app);
                dynamicIconRefreshHandler.PostDelayed(300000);
            }
            catch { }
        }

        protected override void OnMenuItemClick(object sender, EventArgs e)
        {
            var id = ((PopupMenuItemControl)sender).ItemId;

            switch (id)
            {
                // This removal asks for confirmation first. The remove-tile item below removes the
                // item straight away. Both go through RequestRemoveFromDesktop, so a secure folder
                // still needs the fingerprint dialog.
                case Resource.Id.menuitem_removefromdesktop_standarddesktop:
                    BaseUtilities.ShowDialogForConfirmation(MainActivity, RequestRemoveFromDesktop);
                    break;

                case Resource.Id.menuitem_removetile:
                    RequestRemoveFromDesktop();
                    break;

                case Resource.Id.menuitem_rename_standardview:
                    RenameFolderOrFile();
                    break;

                // Pin to Start / Pin to taskbar show until the app is tiled / pinned.
                case Resource.Id.menuitem_pintostartmenu:
                    MainActivity.AppService.PinApps(new List<IAppUniqueInfo> { this }, false);
                    break;

                case Resource.Id.menuitem_pintotaskbar:
                    MainActivity.AppService.PinApps(new List<IAppUniqueInfo> { this });
                    break;

                // Add to desktop puts the app of a folder on the desktop itself.
                case Resource.Id.menuitem_pintodesktop:
                    MainActivity.AppService.AddAppsToDesktopView(new List<IAppUniqueInfo> { this });
                    break;

                // Pinned to taskbar shows once the app is pinned; choosing it unpins the app.
                case Resource.Id.menuitem_pinnedtotaskbar:
                    MainActivity.AppService.UnpinApps(new List<IAppUniqueInfo> { this }, true);
                    break;

                case Resource.Id.menuitem_showopeninexplorerview:
                    OpenInFileExplorer();
                    break;

                case Resource.Id.menuitem_applysecurity:
                    AddFolderSecurity();
                    break;

                case Resource.Id.menuitem_removesecurity:
                    RemoveFolderSecurity();
                    break;

                case Resource.Id.menuitem_copytoclipboard:
                    // The clipboard entry holds only PackageName, AppType, Name and Label.
                    // ParentId and IsSecure are not copied.
                    var desktopApp = new DesktopApp() { PackageName = PackageName, AppType = AppType, Name = Name, Label = Label };
                    MainActivity.LauncherClipboardService.SaveToClipboard(desktopApp, ClipboardExpectedAction.Copy);
                    break;

                case Resource.Id.menuitem_paste:
                    // Pastes into this item, using its PackageName as the target. OnLongClick
                    // shows this item only for folders when the clipboard holds suitable data. The
                    // async call is not awaited.
                    MainActivity.LauncherClipboardService.ExecuteDesktopAppPasteAsync(PackageName, StorageMediaType.StandardView);
                    break;

                default:
                    base.OnMenuItemClick(sender, e);
                    break;
            }
        }

        /// <summary>
        /// A non-secure item is removed at once. A secure one is removed only after the fingerprint
        /// dialog calls back.
        /// </summary>
        protected void RequestRemoveFromDesktop()
        {
            if (!IsSecure)
                DeleteSecureFolderCallBack();
            else
                MainActivity.FingerPrintService.ShowSecurityDialog(DeleteSecureFolderCallBack);
        }

        private void DeleteSecureFolderCallBack()
        {
            var appService = MainActivity.AppService;
            appService.RemoveAppsFromDesktopView(new List<IAppUniqueInfo>() { this });
        }

        private void AddFolderSecurity()
        {
            MainActivity.FingerPrintService.ShowSecurityDialog(AddFolderSecurityCallBack);
        }

        /// <summary>
        /// The flag is changed only after the security dialog succeeds, and is then saved so it
        /// outlasts this view.
        /// </summary>
        private void AddFolderSecurityCallBack()
        {
            IsSecure = true;
            PersistToLocalStorage();
        }

        private void RemoveFolderSecurity()
        {
            MainActivity.FingerPrintService.ShowSecurityDialog(RemoveFolderFingerPrintSecurityCallBack);
        }

        private void RemoveFolderFingerPrintSecurityCallBack()
        {
            IsSecure = false;
            PersistToLocalStorage();
        }

        protected virtual void LaunchFolderView()
        {
            // The folder's Label serves as its path. The window id combines PackageName, the
            // StandardView media name and that path, so the same folder always gets the same id.
            var currentPath = Label;
            var breadCrumbPath = BaseUtilities.GetFolderAppBreadcrumbPath(MainActivity, currentPath, true);
            var storageMedia = StorageMediaType.StandardView;
            var windowId = FolderView.GetWindowViewId(PackageName, storageMedia.ToString(), currentPath);
            var navigationStep = new NavigationStep(storageMedia, windowId, breadCrumbPath, currentPath);
            MainActivity.WindowsManagerBase.CreateNewWindowAsync(WindowsManagerBase.FolderWindow, windowId, GetDesktopAffiliation(), navigationStep);
        }

        /// <summary>
        /// Opens a folder window on the folder of the storage that holds this file.
        /// </summary>
        protected void OpenInFileExplorer()
        {
            try
            {
                // PackageName is treated as a file path. For "/sdcard/Docs/a.pdf" the folder is
                // "/sdcard/Docs", and GetFileName then gives "Docs" as the last argument for the
                // window id.
                var folder = System.IO.Path.GetDirectoryName(PackageName);
                var storageMedia = StorageMediaType.Local;
                var breadCrumbPath = MainActivity.FileExplorerService.GetBreadCrumbPathForSystemFolder(storageMedia, folder);
                var windowId = FolderView.GetWindowViewId(folder, storageMedia.ToString(), System.IO.Path.GetFileName(folder));
                var navigationStep = new NavigationStep(storageMedia, windowId, breadCrumbPath, folder);
                MainActivity.WindowsManagerBase.CreateNewWindowAsync(WindowsManagerBase.FolderWindow, windowId, GetDesktopAffiliation(), navigationStep);
            }
            catch (Exception exception)
            {
                Android.Util.Log.Error(TAG, $"OpenInFileExplorer. Exception: {exception}");
            }
        }

        protected virtual void PersistToLocalStorage()
        {
            // Label, ParentId and IsSecure are always written together, so every caller saves the
            // full current state.
            MainActivity.AppService.UpdateAppLocationToLocalStorage(Label, this, ParentId, IsSecure);
        }

        protected override void OnRenameControl(string newLabel)
        {
            // Files are renamed by the base control. Every other type only saves its current
            // state.
            if (AppType == AppType.File)
            {
                base.OnRenameControl(newLabel);
            }
            else
            {
                PersistToLocalStorage();
            }
        }

        public override void OnClick(View v)
        {
            try
            {
                // With this setting on, the dynamic views are hidden before the item launches.
                if (MainActivity.LauncherSettings.CloseStartPanelOnAppOpen)
                    BaseUtilities.UpdateDynamicViewsVisibility(MainActivity, null, out bool _, false);

                PlaySoundEffect(SoundEffects.Click);

                if (ShowPressEffect)
                    BaseUtilities.ShowPressEffectAsync(this);

                // AppType values not listed here play the click sound and show the press effect
                // but open nothing.
                switch (AppType)
                {
                    case AppType.App:
                    case AppType.File:
                        base.OnClick(v);
                        break;
                    case AppType.Shortcut:
                    case AppType.WebShortcut:
                    case AppType.SystemFolderShortcut:
                    case AppType.NetworkLocationShortcut:
                        OnClickShortCut();
                        break;
                    case AppType.Folder:
                        OpenFolder();
                        break;
                    case AppType.Web:
                        OpenWebLink();
                        break;
                }
            }
            catch (Exception exception)
            {
                Android.Util.Log.Error(TAG, $"OnClick. Exception: {exception}");
            }
        }

        /// <summary>
        /// Overrides can return false to skip the press animation in OnClick.
        /// </summary>
        public virtual bool ShowPressEffect
        {
            get => true;
        }

        private void OnClickShortCut()
        {
            try
            {
                // One fixed identifier opens a folder window on ThisPCFolderName, with no storage
                // media and an empty window id.
                if (PackageName == "{F67CAE96-D637-4048-819C-34C51DED1E9F}")
                {
                    var navigationStep = new NavigationStep(StorageMediaType.None, string.Empty, string.Empty, MainActivity.FileExplorerService.ThisPCFolderName);
                    MainActivity.WindowsManagerBase.CreateNewWindowAsync(WindowsManagerBase.FolderWindow, string.Empty, GetDesktopAffiliation(), navigationStep);
                    return;
                }

                if (AppType == AppType.SystemFolderShortcut || AppType == AppType.WebShortcut)
                {
                    var fileExplorerMediaType = BaseUtilities.GetStorageMediaType(Name);

                    // A Name that maps to no storage media type opens nothing.
                    if (fileExplorerMediaType == StorageMediaType.None)
                        return;

                    var breadCrumbPath = MainActivity.FileExplorerService.GetBreadCrumbPathForSystemFolder(fileExplorerMediaType, PackageName);
                    var windowId = FolderView.GetWindowViewId(PackageName, Name, Label);
                    var navigationStep = new NavigationStep(fileExplorerMediaType, windowId, breadCrumbPath, PackageName);
                    MainActivity.WindowsManagerBase.CreateNewWindowAsync(WindowsManagerBase.FolderWindow, windowId, GetDesktopAffiliation(), navigationStep);
                    return;
                }

                if (AppType == AppType.NetworkLocationShortcut)
                {
                    var storageType = BaseUtilities.GetStorageMediaType(Name);

                    if (storageType == StorageMediaType.OneDrive)
                    {
                        MainActivity.OneDriveService.OpenFileAsync(PackageName, Label);
                        return;
                    }
                    // The viewer gets a one-item list, so it has no sibling files to page through.
                    // If the viewer declines, the file service opens the file instead.
                    var files = new List<DesktopApp>() { new DesktopApp() { PackageName = PackageName, Label = Label } };

                    if (!TryLaunchingMediaViewer(files, PackageName, Label, storageType))
                        MainActivity.FileExplorerService.OpenFile(PackageName, Label);

                    return;
                }

                if (AppType == AppType.Shortcut)
                {
                    // A value such as "a||||b" is split into "a" and "b" for LaunchShortcut. Any
                    // parts after the second are ignored.
                    if (PackageName.Contains("||||"))
                    {
                        var packageNames = PackageName.Split("||||");
                        MainActivity.AppService.LaunchShortcut(packageNames[0], packageNames[1]);
                        return;
                    }

                    // Any other value is parsed as an intent URI. A parse exception lands in the
                    // catch below.
                    var intent = Intent.ParseUri(PackageName, IntentUriType.None);
                    if (intent == null)
                        return;

                    MainActivity.TryStartActivity(intent, Resource.String.error_cantopen_app, $"DesktopAppControlBase.OnClickShortCut. Package: {PackageName}", false);
                }
            }
            catch (Exception exception)
            {
                Android.Util.Log.Error(TAG, $"OnClickShortCut. Exception: {exception}");
            }
        }

        protected bool TryLaunchingMediaViewer(List<DesktopApp> desktopApps, string fileUri, string label, StorageMediaType storageMediaType)
        {
            // When the system-viewer setting is on, this returns false so the caller opens the
            // file itself.
            if (MainActivity.LauncherSettings.UseSystemViewerForMediaFiles)
                return false;

            if (MimeHelper.IsMediaFile(label))
            {
                // GetRange(0, Count) hands the viewer a new list holding the same items, separate
                // from the caller's list. The window is keyed by fileUri.
                var mediaViewerInput = new Data.MediaPlayback.MediaViewerInput()
                {
                    StorageMediaType = storageMediaType, 
                    FileUri = fileUri, 
                    FolderFiles = desktopApps.GetRange(0, desktopApps.Count),
                };

                MainActivity.WindowsManagerBase.CreateNewWindowAsync(WindowsManagerBase.MediaViewerWindow, fileUri, GetDesktopAffiliation(), mediaViewerInput);
                // Returning true tells callers the file is already shown, so they must not open it
                // again.
                return true;
            }

            return false;
        }

        protected virtual DesktopAffiliation GetDesktopAffiliation()
        {
            // Desktop items belong to no particular desktop. FolderedAppControl overrides this
            // with its window's affiliation.
            return DesktopAffiliation.None;
        }

        private void OpenWebLink()
        {
            var link = PackageName;
            BaseUtilities.OpenBrowserAsync(MainActivity, link);
        }

        protected void OpenFolder()
        {
            // Secure folders open only after the fingerprint dialog calls back. Other folders open
            // directly.
            if (!IsSecure)
                OpenSecureFolderCallback();
            else
                MainActivity.FingerPrintService.ShowSecurityDialog(OpenSecureFolderCallback);
        }

        private void OpenSecureFolderCallback()
        {
            LaunchFolderView();
        }

        public override bool OnLongClick(View v)
        {
            try
            {
                // Recently used apps keep the base control's long-click behaviour and do not get
                // this menu.
                if (IsRecentlyUsedApp)
                    return base.OnLongClick(v);

                CanAppBeMovedWithTouch = true;

                menu = new IconizedMenu(MainActivity, v);
                menu.SetMenuItemClickedEventHandler(OnMenuItemClick);
                menu.Inflate(Resource.Menu.appmenu_desktop_standardview, PackageName);

                // A group of items is hidden first. The type blocks below can show some again: for
                // example, remove-from-desktop comes back only for folders and web links, and
                // remove-tile for shortcuts.
                menu.HideMenuItem(Resource.Id.menuitem_paste);
                if (AppType == AppType.App)
                    menu.HideMenuItem(Resource.Id.menuitem_rename_standardview);

                menu.HideMenuItem(Resource.Id.menuitem_applysecurity);
                menu.HideMenuItem(Resource.Id.menuitem_removesecurity);
                menu.HideMenuItem(Resource.Id.menuitem_removefromdesktop_standarddesktop);
                // The icon is on the desktop already; Properties stays hidden for a desktop item.
                menu.HideMenuItem(Resource.Id.menuitem_pintodesktop);
                menu.HideMenuItem(Resource.Id.menuitem_show_properties);

                // Tiled apps lose Pin to Start. With LockTiledApps on, that item stays visible but
                // is disabled.
                if (MainActivity.AppService.IsAppTiled(this))
                    menu.HideMenuItem(Resource.Id.menuitem_pintostartmenu);

                // Exactly one of Pin to taskbar and Pinned to taskbar stays visible.
                if (MainActivity.AppService.IsAppPinned(this))
                    menu.HideMenuItem(Resource.Id.menuitem_pintotaskbar);
                else
                    menu.HideMenuItem(Resource.Id.menuitem_pinnedtotaskbar);

                if (MainActivity.LauncherSettings.LockTiledApps)
                    menu.DisableMenuItem(Resource.Id.menuitem_pintostartmenu);

                if (AppType == AppType.Folder)
                {
                    menu.HideMenuItem(Resource.Id.menuitem_removetile);
                    menu.HideMenuItem(Resource.Id.menuitem_pintodesktop);
                    menu.HideMenuItem(Resource.Id.menuitem_pinnedtotaskbar);
                    menu.UnhideMenuItem(Resource.Id.menuitem_removefromdesktop_standarddesktop);

                    // Exactly one of the two security items is shown, based on IsSecure.
                    if (!IsSecure)
                        menu.UnhideMenuItem(Resource.Id.menuitem_applysecurity);

                    if (IsSecure)
                        menu.UnhideMenuItem(Resource.Id.menuitem_removesecurity);
                }

                if (AppType == AppType.Web)
                {
                    menu.HideMenuItem(Resource.Id.menuitem_removetile);
                    menu.HideMenuItem(Resource.Id.menuitem_pinnedtotaskbar);
                    menu.HideMenuItem(Resource.Id.menuitem_pintodesktop);
                    menu.HideMenuItem(Resource.Id.menuitem_show_properties);
                    menu.UnhideMenuItem(Resource.Id.menuitem_removefromdesktop_standarddesktop);
                    menu.HideMenuItem(Resource.Id.menuitem_showopeninexplorerview);
                    menu.HideMenuItem(Resource.Id.menuitem_pintostartmenu);
                }

                // Shortcuts are removed through remove-tile, without the confirmation dialog.
                if (FileExplorerService.IsShortcut(AppType))
                {
                    menu.UnhideMenuItem(Resource.Id.menuitem_removetile);
                    menu.HideMenuItem(Resource.Id.menuitem_pinnedtotaskbar);
                    menu.HideMenuItem(Resource.Id.menuitem_pintodesktop);
                    menu.HideMenuItem(Resource.Id.menuitem_show_properties);
                    menu.HideMenuItem(Resource.Id.menuitem_showopeninexplorerview);
                    menu.HideMenuItem(Resource.Id.menuitem_removefromdesktop_standarddesktop);
                }

                // Folders and apps get no explorer, properties or copy items.
                if (AppType == AppType.Folder || AppType == AppType.App)
                {
                    menu.HideMenuItem(Resource.Id.menuitem_showopeninexplorerview);
                    menu.HideMenuItem(Resource.Id.menuitem_show_properties);
                    menu.HideMenuItem(Resource.Id.menuitem_copytoclipboard);
                }


                if (AppType == AppType.Folder)
                {
                    if (MainActivity.LauncherClipboardService.IsDataWorthyOfPastingInsideDesktopFolder())
                        menu.UnhideMenuItem(Resource.Id.menuitem_paste);
                }

                // The subclass hook runs after every built-in rule, so it can change anything set
                // above.
                CustomMenuSetup();

                menu.Show();
            }

            catch { }

            // Returns true even when building the menu failed, so the long-click is always treated
            // as handled.
            return true;
        }

        protected virtual void CustomMenuSetup() { }

        protected override void Dispose(bool disposing)
        {
            // Unhooks the checkbox, drops listeners and stops the icon timer. Nulling the handler
            // makes a pending RefreshIconCallback return at once.
            if (disposing)
            {
                CheckBox.CheckedChange -= OnCheckBoxCheckedChange;
                CheckBoxCheckedStateChanged = null;
                dynamicIconRefreshHandler?.Dispose();
                dynamicIconRefreshHandler = null;
            }

            base.Dispose(disposing);
        }
    }
}
