/*
 * Base Android view for one app entry in the launcher. It inflates an item layout, binds an App's
 * identity, label, badge and icon, and reacts to taps, long presses, mouse right-clicks and drags.
 * Constructors inflate the views. Initialize then binds data and wires listeners, while
 * InitializeLight binds display data only, and renaming needs Initialize to have run. Icons load
 * asynchronously after binding. A long press opens a context menu and starts a drag, and a delayed
 * callback closes the menu if the drag is still running 700 ms later. Subclasses swap layout,
 * configuration, renaming and menu handling through virtual members.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Com.TalmeRex.Launcher.WinX.Api.Views.Interfaces;
using Com.TalmeRex.Launcher.WinX.Data;
using Com.TalmeRex.Launcher.WinX.Data.App;
using Com.TalmeRex.Launcher.WinX.FileExplorer;
using Com.TalmeRex.Launcher.WinX.Services;
using Com.TalmeRex.Launcher.WinX.Utility;
using View = Android.Views.View;

namespace Com.TalmeRex.Launcher.WinX.Views.Controls
{
    public abstract class AppControlBase : LinearLayout, IAppControlBase, View.IOnClickListener, View.IOnLongClickListener, TextView.IOnEditorActionListener
    {
        private static readonly string TAG = "TalmeRexWinX_" + typeof(AppControlBase).Name;

        /// <summary>
        /// Set once Dispose runs, whether or not managed cleanup was requested.
        /// </summary>
        protected bool IsDisposed { get; private set; }
        public bool IsRecentlyUsedApp { get; set; }
        /// <summary>
        /// Resolved through the static activity instance on every access, so all controls share one
        /// activity and its services.
        /// </summary>
        protected MainActivity MainActivity => MainActivity.MainActivityInstance; 
        public string PackageName { get; protected set; }
        public bool HasDynamicIcon { get; protected set; }
        public LauncherActivityInfo LauncherActivityInfo { get; private set; }
        public AppType AppType { get; private set; }
        public string Name { get; protected set; }

        /// <summary>
        /// Stored only in the label view, and reading falls back to empty when that view is
        /// missing. Setting it also rebuilds the accessibility description, appending the badge
        /// text when the count is non-zero, which is the same rule BadgeCount applies.
        /// </summary>
        public string Label
        {
            get => LabelTextView?.Text ?? string.Empty;
            protected set
            {
                LabelTextView?.SetText(value, TextView.BufferType.Normal);
                BaseUtilities.SetContentDescription(this, badgeCount == 0 ? value : value + " " + BadgeTextView.Text);
            }
        }

        private bool isSecure;

        /// <summary>
        /// Copy of LabelTextView cached in DrawViews; renaming toggles this field's visibility
        /// directly.
        /// </summary>
        protected TextView labelTextView;


        public virtual bool Checked
        {
            get => CheckBox.Checked;
            set => CheckBox.Checked = value;
        }

        private int badgeCount;

        /// <summary>
        /// Each view property below runs a FindViewById lookup on every access instead of caching
        /// the result; the virtual ones can be overridden when a subclass layout differs.
        /// </summary>
        protected LinearLayout AppControlLayout => FindViewById<LinearLayout>(Resource.Id.appControlLayout);

        protected virtual CheckBox CheckBox => FindViewById<CheckBox>(Resource.Id.checkBox);

        protected virtual ImageView IconView => FindViewById<ImageView>(Resource.Id.iconView);

        protected virtual CustomFontTextView TextIconView => FindViewById<CustomFontTextView>(Resource.Id.textIconView);

        protected virtual LinearLayout BadgeIconView => FindViewById<LinearLayout>(Resource.Id.badgeIconView);

        protected virtual TextView BadgeTextView => FindViewById<TextView>(Resource.Id.badgeTextView);

        protected virtual TextView LabelTextView => FindViewById<TextView>(Resource.Id.labelTextView);

        protected virtual LinearLayout TextEditFrame => FindViewById<LinearLayout>(Resource.Id.textEditFrame);

        protected virtual EditText EditTextView => FindViewById<EditText>(Resource.Id.edittextview);


        public override string ToString()
        {
            return PackageName + "," + Label;
        }

        private LinearLayout textEditFrame;
        /// <summary>
        /// Context menu rebuilt on each long press; kept so the drag callback and Dispose can reach
        /// the latest one.
        /// </summary>
        protected IconizedMenu menu;

        private EditText editText;

        /// <summary>
        /// A non-null drawable clears the text icon so image and glyph are not shown together; null
        /// leaves any text icon in place.
        /// </summary>
        public Drawable Icon
        {
            get => IconView.Drawable;
            protected set
            {
                IconView.SetImageDrawable(value);
                if (value != null)
                    TextIcon = string.Empty;
            }
        }

        public string TextIcon
        {
            get => TextIconView.Text;

            // Null or whitespace-only input becomes empty text; any exception from the view is
            // swallowed.
            protected set
            {
                try
                {
                    TextIconView.Text = string.IsNullOrWhiteSpace(value) ? string.Empty : value;
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Only folders react to the flag. They use the locked or normal folder image from launcher
        /// settings, unthemed, when one is set, and otherwise the built-in secure or plain folder
        /// drawable. Other types only store the flag, and AppType must already be assigned for the
        /// folder check to match.
        /// </summary>
        public bool IsSecure
        {
            get => isSecure;
            set
            {
                isSecure = value;
                if (AppType == AppType.AppsFolder)
                    if (isSecure)
                        if (MainActivity.LauncherSettings.LockedFolderFullIcon != null)
                            SetShortcutBitmap(MainActivity.LauncherSettings.LockedFolderFullIcon, false);
                        else
                            SetIconResource(Resource.Drawable.list_desktop_secure_folder_icon);
                    else if (MainActivity.LauncherSettings.FolderFullIcon != null)
                        SetShortcutBitmap(MainActivity.LauncherSettings.FolderFullIcon, false);
                    else
                        SetIconResource(Resource.Drawable.list_desktop_folder_icon);
            }
        }

        /// <summary>
        /// Resource ids of zero or below are ignored, leaving both IconResource and the image
        /// unchanged.
        /// </summary>
        public void SetIconResource(int resource)
        {
            if (resource > 0)
            {
                IconResource = resource;
                IconView.SetImageResource(resource);
            }
        }

        /// <summary>
        /// Stores the raw bitmap even when null, but only a non-null bitmap changes the image. With
        /// theming, the icon pack's version is used when it returns one, otherwise the raw bitmap.
        /// </summary>
        public void SetShortcutBitmap(Bitmap value, bool themed = true)
        {
            ShortcutBitmap = value;
            if (value != null)
            {
                if (themed)
                {
                    var themedBitmap = MainActivity.IconPackService.GetThemedBitmap(value);
                    Icon = BaseUtilities.ConvertBitmapToDrawable(MainActivity, themedBitmap ?? value);
                }
                else
                {
                    Icon = BaseUtilities.ConvertBitmapToDrawable(MainActivity, value);
                }
            }
        }

        /// <summary>
        /// Null is ignored, so an existing icon is never cleared through this method.
        /// </summary>
        public void SetBitmapDrawable(Drawable value)
        {
            if (value != null)
                Icon = value;
        }

        /// <summary>
        /// A zero count hides the badge view; any other value shows it with text from
        /// NotificationData. The content description follows the same rule as the Label setter.
        /// Exceptions are swallowed.
        /// </summary>
        public int BadgeCount
        {
            get => badgeCount;
            set
            {
                try
                {
                    badgeCount = value;
                    BadgeIconView.Visibility = badgeCount == 0 ? ViewStates.Gone : ViewStates.Visible;
                    BadgeTextView.Text = NotificationData.GetBadgeCountText(value);
                    BaseUtilities.SetContentDescription(this,
                        badgeCount == 0 ? Label : Label + " " + BadgeTextView.Text);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Last bitmap passed to SetShortcutBitmap, before any theming.
        /// </summary>
        public Bitmap ShortcutBitmap { get; private set; }

        /// <summary>
        /// Each context-based constructor inflates the layout immediately through DrawViews.
        /// </summary>
        public AppControlBase(Context context) : base(context)
        {
            DrawViews(context);
        }

        public AppControlBase(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            DrawViews(context);
        }

        public AppControlBase(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs,
            defStyleAttr)
        {
            DrawViews(context);
        }

        /// <summary>
        /// Used when the runtime wraps an existing Java object; nothing is inflated here.
        /// </summary>
        protected AppControlBase(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// Applies the orientation to the inner item layout as well as this container, keeping both
        /// in step.
        /// </summary>
        public override Orientation Orientation
        {
            get => base.Orientation;
            set
            {
                AppControlLayout.Orientation = value;
                base.Orientation = value;
            }
        }

        public int IconResource { get; private set; }

        /// <summary>
        /// Runs from the constructors, so the virtual Inflater is called before any subclass
        /// constructor body has run. The RelativeLayout parameters pin the control to its parent's
        /// top-left corner. The badge colour is read from launcher settings, so MainActivity must
        /// already exist at construction.
        /// </summary>
        private void DrawViews(Context context)
        {
            var inflater = (LayoutInflater) context.GetSystemService(Context.LayoutInflaterService);
            Inflater(inflater);

            var layoutParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent,
                ViewGroup.LayoutParams.WrapContent);
            layoutParams.AddRule(LayoutRules.AlignParentLeft);
            layoutParams.AddRule(LayoutRules.AlignParentTop);
            LayoutParameters = layoutParams;
            
            BaseUtilities.SetBadgeColor(BadgeIconView, MainActivity.LauncherSettings.BadgeColor);

            Focusable = true;
            // Stays non-clickable until SetCustomConfiguration registers a click listener, which
            // makes the view clickable again.
            Clickable = false;
            labelTextView = LabelTextView;
        }

        /// <summary>
        /// Overrides inflate a different layout into this view; the views looked up by id must
        /// exist in it unless their properties are overridden too.
        /// </summary>
        protected virtual void Inflater(LayoutInflater inflater)
        {
            inflater.Inflate(Resource.Layout.control_applist, this);
        }

        /// <summary>
        /// Called from Initialize after data binding; an override that skips the base gets no click
        /// or long-click listeners.
        /// </summary>
        protected virtual void SetCustomConfiguration()
        {
            Orientation = Orientation.Horizontal;
            SetGravity(GravityFlags.Start);
            SetOnLongClickListener(this);
            SetOnClickListener(this);
        }

        /// <summary>
        /// Binds displayed data and the badge without attaching listeners. AppType is assigned
        /// before IsSecure because the IsSecure setter chooses a folder icon from it. A null app
        /// leaves the control untouched, and an exception silently stops binding at the failing
        /// step.
        /// </summary>
        public virtual void InitializeLight(App app, bool loadImage = true)
        {
            try
            {
                if (app == null)
                    return;

                Label = app.Label;
                Name = app.Name;
                PackageName = app.PackageName;
                LauncherActivityInfo = app.LauncherActivityInfo;
                AppType = app.AppType;
                IsSecure = app.IsSecure;
                HasDynamicIcon = app.HasDynamicIcon;

                // Badge lookup is skipped while the notification list is unavailable, keeping the
                // previous count.
                if (MainActivity != null && MainActivity.NotificationDataList != null)
                    BadgeCount = MainActivity.NotificationDataList.GetBadgeCount(app.PackageName,
                        app.AppType == AppType.AppsFolder);

                // The icon load is started without awaiting, so this method returns before the
                // image arrives.
                if (loadImage)
                    LoadImageAsync(app);
                else
                {
                    // With no image requested, a divider-coloured background acts as a placeholder
                    // and both icon forms are cleared.
                    IconView.SetBackgroundColor(ThemeUtilities.DividerMask);
                    Icon = null;
                    TextIcon = null;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Icon sources in order: the drawable from the app service, otherwise file metadata. A
        /// shortcut bitmap on the app is applied last and replaces either one, themed through the
        /// icon pack.
        /// </summary>
        public virtual async Task LoadImageAsync(App app)
        {
            IconView.SetBackgroundColor(Color.Transparent);

            var drawable = await MainActivity.AppService.LoadIcon(app);
            // A control bound to another app while the icon loaded keeps that app's icon.
            if (Name != app.Name || PackageName != app.PackageName)
                return;
            if (drawable != null)
                Icon = drawable;
            else
            {
                var metadata = await MainActivity.AppService.GetFileMetadataAsync(app);
                // Identity is checked again after the second await for the same reason.
                if (Name != app.Name || PackageName != app.PackageName)
                    return;
                SetMetaData(metadata);
            }

            if (app.ShortcutBitmap != null)
                SetShortcutBitmap(app.ShortcutBitmap);
        }

        public void SetIcon(Drawable drawable)
        {
            Icon = drawable;
            if (Icon != null)
                TextIcon = string.Empty;
        }

        /// <summary>
        /// Uses the first available source in the order drawable, resource id, bitmap. The
        /// background turns transparent whenever metadata is present, even if none of the three is
        /// set.
        /// </summary>
        public virtual void SetMetaData(FileMetadata metadata)
        {
            try
            {
                if (metadata != null)
                {
                    if (metadata.BitmapDrawable != null) SetBitmapDrawable(metadata.BitmapDrawable);
                    else if (metadata.IconResource > 0) SetIconResource(metadata.IconResource);
                    else if (metadata.Bitmap != null) SetShortcutBitmap(metadata.Bitmap);

                    IconView.SetBackgroundColor(Color.Transparent);
                }
            }
            catch (Exception ex)
            {
                Log.Error(TAG, $"SetMetaData. Exception: {ex}");
            }
        }

        /// <summary>
        /// Full binding: InitializeLight, then the rename views, listeners and drag handler.
        /// Handlers are removed before being added, so repeated calls on the same control leave one
        /// subscription each.
        /// </summary>
        public virtual void Initialize(App app, bool loadImage = true)
        {
            if (app == null)
                return;

            try
            {
                InitializeLight(app, loadImage);

                // Cached for RenameFolderOrFile and RenameFolderOrFileDone, which rely on these
                // fields being set here.
                textEditFrame = TextEditFrame;

                editText = EditTextView;

                editText.SetBackgroundColor(ThemeUtilities.MyTextContrastColor);
                editText.SetOnEditorActionListener(this);

                SetCustomConfiguration();

                Hover -= BaseUtilities.OnViewHover;
                FocusChange -= BaseUtilities.OnFocusChange;

                Hover += BaseUtilities.OnViewHover;
                FocusChange += BaseUtilities.OnFocusChange;

                if (MainActivity != null && MainActivity.KeyboardService != null)
                {
                    MainActivity.KeyboardService.MouseRightClicked -= MainActivity_MouseRightClicked;
                    MainActivity.KeyboardService.MouseRightClicked += MainActivity_MouseRightClicked;
                }

                InitializeRunnablesIfNull();
            }
            catch (Exception ex)
            {
                Log.Error(TAG, $"Initialize. Exception: {ex}");
            }
        }

        /// <summary>
        /// The keyboard service raises this for every subscribed control. Only the control that
        /// currently has focus reacts, opening its context menu exactly as a long press would.
        /// </summary>
        void MainActivity_MouseRightClicked(object sender, EventArgs e)
        {
            var inFocus = BaseUtilities.InFocusView;
            if (inFocus != null && inFocus == this)
            {
                OnLongClick(LabelTextView);
            }
        }

        /// <summary>
        /// Detaches only the right-click handler; hover and focus handlers stay attached.
        /// </summary>
        public void ClearEventListners()
        {
            MainActivity.KeyboardService.MouseRightClicked -= MainActivity_MouseRightClicked;
        }

        private void UninstallApp()
        {
            MainActivity.AppService.UninstallApp(PackageName);
        }

        /// <summary>
        /// Resizes the icon to a size-by-size square centred in its parent; the cast requires
        /// FrameLayout parameters on the icon view.
        /// </summary>
        public virtual void SetAppSize(int size)
        {
            var iconViewParams = (FrameLayout.LayoutParams)IconView.LayoutParameters;
            iconViewParams.Width = size;
            iconViewParams.Height = size;
            iconViewParams.Gravity = GravityFlags.Center;
            IconView.LayoutParameters = iconViewParams;
        }

        /// <summary>
        /// Size is in scale-independent pixels, so it follows the user's font scale.
        /// </summary>
        public void SetAppLabelSize(int labelSize)
        {
            LabelTextView.SetTextSize(ComplexUnitType.Sp, labelSize);
        }

        /// <summary>
        /// Closes the start panel first when the setting asks for it; entries of type Special
        /// launch nothing here.
        /// </summary>
        public virtual void OnClick(View v)
        {
            try
            {
                if (MainActivity.LauncherSettings.CloseStartPanelOnAppOpen)
                    BaseUtilities.UpdateDynamicViewsVisibility((MainActivity)Context, null, out _, false);

                if (AppType != AppType.Special)
                    MainActivity.AppService.LaunchApp(Name, PackageName);
            }
            catch (Exception ex)
            {
                Log.Error(TAG, $"OnClick. Exception: {ex}");
            }
        }

        /// <summary>
        /// Hides the whole inflated item layout, icon and label included.
        /// </summary>
        protected void HideOriginalChildControls()
        {
            AppControlLayout.Visibility = ViewStates.Gone;
        }

        /// <summary>
        /// Copies only package, name, type and label; used to pass this entry to the share action.
        /// </summary>
        protected App ConvertToApp()
        {
            return new App
            {
                PackageName = PackageName,
                Name = Name,
                AppType = AppType,
                Label = Label,
            };
        }

        /// <summary>
        /// Always returns true so the press is consumed, and with no package name no menu opens.
        /// Items are hidden by state. Remove-from-recent is hidden, then restored for recent apps.
        /// Rename is hidden for recent apps in Windows 11 mode with pinned labels hidden. Exactly
        /// one of add-to-desktop and show-app remains. Locked tiles disable the tile item rather
        /// than hide it. A drag starts right after the menu shows.
        /// </summary>
        public virtual bool OnLongClick(View v)
        {
            if (string.IsNullOrEmpty(PackageName))
                return true;

            // A new menu replaces the previous one on every long press.
            menu = new IconizedMenu(MainActivity, this);
            menu.SetMenuItemClickedEventHandler(OnMenuItemClick);

            try
            {
                menu.Inflate(Resource.Menu.list_app, PackageName);
                menu.HideMenuItem(Resource.Id.menu_id_remove_this_from_recently_used);

                if (IsRecentlyUsedApp && MainActivity.LauncherSettings.IsWindows11Mode &&
                    MainActivity.LauncherSettings.HidePinnedAppsLabel)
                    menu.HideMenuItem(Resource.Id.menu_id_rename_this_app);

                if (MainActivity.AppService.IsAppTiled(this))
                    menu.HideMenuItem(Resource.Id.menu_id_add_this_to_tileview);

                if (MainActivity.AppService.IsAppPinned(this))
                    menu.HideMenuItem(Resource.Id.menu_id_pin_to_quick_stats);

                if (MainActivity.AppService.IsCurrentAppHidden(PackageName))
                    menu.HideMenuItem(Resource.Id.menu_id_hide_this_app);

                if (MainActivity.LauncherSettings.LockTiledApps)
                    menu.DisableMenuItem(Resource.Id.menu_id_add_this_to_tileview);

                if (MainActivity.AppService.IsAppOnDesktop(this))
                    menu.HideMenuItem(Resource.Id.menu_id_add_this_to_desktop);
                else 
                    menu.HideMenuItem(Resource.Id.menu_id_show_app);

                if (IsRecentlyUsedApp)
                    menu.UnhideMenuItem(Resource.Id.menu_id_remove_this_from_recently_used);


                menu.Show();

                SafelyStartDragAndDrop();
            }
            catch (Exception ex)
            {
                Log.Error(TAG, $"OnLongClick. Exception: {ex}");
            }

            return true;
        }

        /// <summary>
        /// Drags start only on API levels above Marshmallow, with empty clip data and this control
        /// as local state; any failure is ignored.
        /// </summary>
        protected void SafelyStartDragAndDrop()
        {
            try
            {
                if (Build.VERSION.SdkInt > BuildVersionCodes.M)
                {
                    var clipData = ClipData.NewPlainText(string.Empty, string.Empty);
                    var shadowBuilder = new DragShadowBuilder(this);
                    StartDragAndDrop(clipData, shadowBuilder, this, 0);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// The dismiss handler is created once, and only where drags can start, under the same API
        /// check.
        /// </summary>
        private void InitializeRunnablesIfNull()
        {
            if (handler == null && Build.VERSION.SdkInt > BuildVersionCodes.M)
            {
                Action action = () => DelayedCallback();
                handler = new WeakHandler(action);
            }
        }

        Utility.WeakHandler handler;
        /// <summary>
        /// Cleared when a drag starts and set when it ends; read by DelayedCallback.
        /// </summary>
        private bool dragEnded;

        /// <summary>
        /// Runs 700 ms after a drag starts. If the drag is still in progress, the open menu is
        /// dismissed. A drag that already ended leaves the menu open.
        /// </summary>
        private void DelayedCallback()
        {
            if (!dragEnded)
            {
                menu?.DismissMenu();
            }
        }

        /// <summary>
        /// Returning true on Started keeps this view receiving the drag's later events. Ended
        /// records the flag, then falls through to base handling.
        /// </summary>
        public override bool OnDragEvent(DragEvent e)
        {
            switch (e.Action)
            {
                case DragAction.Started:
                    {
                        handler?.PostDelayed(700);
                        dragEnded = false;
                        return true;
                    }
                case DragAction.Exited:
                    {
                        return true;
                    }
                case DragAction.Ended:
                    {
                        dragEnded = true;
                        break;
                    }
            }

            return base.OnDragEvent(e);
        }

        /// <summary>
        /// Swaps the label for the edit box, prefilled with the current label, and shows the soft
        /// keyboard; completion arrives through OnEditorAction.
        /// </summary>
        public void RenameFolderOrFile()
        {
            textEditFrame.Visibility = ViewStates.Visible;
            labelTextView.Visibility = ViewStates.Gone;

            editText.Text = Label;
            editText.RequestFocus();

            BaseUtilities.ShowSoftKeyboard(MainActivity, editText);
        }

        public void UpdateIconForApp()
        {
            MainActivity.IconPackService.ShowIconChangeDialogForIndividualApps(this, LauncherActivityInfo);
        }

        /// <summary>
        /// Only the Done action or an Enter key event tries to finish renaming. Short-circuiting
        /// means other actions never reach RenameFolderOrFileDone and return false.
        /// </summary>
        public bool OnEditorAction(TextView v, [GeneratedEnum] ImeAction actionId, KeyEvent e)
        {
            return (actionId == ImeAction.Done ||
                    e != null &&
                    e.KeyCode == Keycode.Enter) &&
                   RenameFolderOrFileDone();
        }

        /// <summary>
        /// An empty entry shows a toast, keeps the editor open and returns true, consuming the
        /// action. A non-empty entry updates Label, restores the label view, persists through
        /// OnRenameControl and hides the keyboard. It returns false so default handling continues.
        /// </summary>
        private bool RenameFolderOrFileDone()
        {
            if (!string.IsNullOrEmpty(editText.Text))
            {
                Label = editText.Text;
                textEditFrame.Visibility = ViewStates.Gone;
                labelTextView.Visibility = ViewStates.Visible;
                OnRenameControl(editText.Text);

                BaseUtilities.HideSoftKeyboard(MainActivity, this);
                
                return false;
            }

            BaseUtilities.ShowToast(MainActivity, Resource.String.text_field_can_not_be_empty);
            return true;
        }

        /// <summary>
        /// Default persistence stores the new label as custom metadata for this control; overrides
        /// can store it differently.
        /// </summary>
        protected virtual void OnRenameControl(string newLabel)
        {
            MainActivity.AppService.UpdateLabelOfCustomMetadata(this, newLabel);
        }

        /// <summary>
        /// The sender must be a PopupMenuItemControl, and unknown item ids do nothing. Tile-view
        /// and quick-stats pinning both call PinApps, differing only in the second argument.
        /// </summary>
        protected virtual void OnMenuItemClick(object sender, EventArgs e)
        {
            switch (((PopupMenuItemControl)sender).ItemId)
            {
                case Resource.Id.menu_id_add_this_to_desktop:
                    MainActivity.AppService.AddAppsToDesktopView(new List<IAppUniqueInfo> { this });
                    break;
                case Resource.Id.menu_id_uninstall:
                    UninstallApp();
                    break;
                case Resource.Id.menu_id_rename_this_app:
                    RenameFolderOrFile();
                    break;
                case Resource.Id.menu_id_customize_app:
                    UpdateIconForApp();
                    break;
                case Resource.Id.menu_id_view_details:
                    MainActivity.AppService.DisplayAppDetails(PackageName);
                    break;
                case Resource.Id.menu_id_share_this_app:
                    MainActivity.FileExplorerService.ShareAsync(new List<App> { ConvertToApp() },
                        StorageMediaType.Apk);
                    break;
                case Resource.Id.menu_id_add_this_to_tileview:
                    MainActivity.AppService.PinApps(new List<IAppUniqueInfo> { this }, false);
                    break;
                case Resource.Id.menu_id_pin_to_quick_stats:
                    MainActivity.AppService.PinApps(new List<IAppUniqueInfo> { this });
                    break;
                case Resource.Id.menu_id_hide_this_app:
                    MainActivity.AppService.HideApp(PackageName);
                    break;
                case Resource.Id.menu_id_show_app:
                    MainActivity.AppService.HighlightDesktopApp(this);
                    break;
                case Resource.Id.menu_id_remove_this_from_recently_used:
                    MainActivity.AppService.RemoveRecentApp(this);
                    break;
            }
        }

        /// <summary>
        /// Detaches the hover, focus, right-click, click and long-click handlers, disposes the icon
        /// views and drops the drag handler. IsDisposed is set even when disposing is false.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                LauncherActivityInfo = null;
                menu?.SetMenuItemClickedEventHandler(null);

                Hover -= BaseUtilities.OnViewHover;
                FocusChange -= BaseUtilities.OnFocusChange;

                if (MainActivity != null && MainActivity.KeyboardService != null)
                {
                    MainActivity.KeyboardService.MouseRightClicked -= MainActivity_MouseRightClicked;
                }

                SetOnLongClickListener(null);
                SetOnClickListener(null);
                TextIconView?.Dispose();
                IconView?.Dispose();
                handler?.Dispose();
                handler = null;
            }

            IsDisposed = true;
            base.Dispose(disposing);
        }
    }
}
