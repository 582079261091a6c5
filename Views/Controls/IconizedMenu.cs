/*
 * Builds and shows a popup menu of labelled, icon-bearing rows that are anchored below a view. The
 * rows come from an XML menu resource and, optionally, from an app's launcher shortcuts.
 * Inflate(int, string) turns these into groups of item data. The private Inflate turns each group
 * into row controls, puts a gray divider between groups, and keys the static rows by resource id,
 * so callers can hide, unhide or dim rows before calling Show. A static slot holds the menu now on
 * screen, so opening one menu closes the previous one. DismissMenu tears down the window, the
 * views and the handlers, so each instance serves one popup.
 */
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Com.TalmeRex.Launcher.WinX.Data;
using Com.TalmeRex.Launcher.WinX.Utility;

namespace Com.TalmeRex.Launcher.WinX.Views.Controls
{
    public class IconizedMenu
    {
        #region Member Variables

        /// <summary>
        /// Log tag used when styling the menu background fails.
        /// </summary>
        private static readonly string TAG = "TalmeRexWinX_" + typeof(IconizedMenu).Name;

        /// <summary>
        /// Names of the XML elements and attributes that Inflate(int, string) matches. Attribute
        /// names are matched by case-insensitive substring, not by equality.
        /// </summary>
        private const string MenuXmlElement_Item = "item";
        private const string MenuXmlElement_Partition = "partition";
        private const string MenuXmlAttribute_Id = "id";
        private const string MenuXmlAttribute_Title = "title";
        private const string MenuXmlAttribute_TitleStringResource = "titleStringResource";
        private const string MenuXmlAttribute_Shortcut = "menuShortcut";
        private const string MenuXmlAttribute_Icon = "icon";

        private readonly View view;
        private MainActivityBase mainActivity;
        private PopupWindow popupWindow;
        private ScrollView popupView;
        /// <summary>
        /// Holds only the static rows, keyed by resource id. Shortcut rows are never added here, so
        /// HideMenuItem, UnhideMenuItem, DisableMenuItem and the visibility test in Show cannot
        /// reach them.
        /// </summary>
        private Dictionary<int, PopupMenuItemControl> menuItemIdToMenuItemDictionary;

        #endregion

        #region Singleton

        /// <summary>
        /// The menu currently shown, if any. Show replaces it, and DismissMenu clears it in its
        /// finally block whatever happens during teardown.
        /// </summary>
        private static IconizedMenu currentMenu;

        #endregion

        #region Events

        /// <summary>
        /// Receives clicks on static rows, with the row control as sender, so a handler can read
        /// its ItemId. Shortcut rows never raise it.
        /// </summary>
        private event EventHandler MenuItemClicked;

        #endregion

        #region Constructor(s)

        public IconizedMenu(MainActivityBase context, View view)
        {
            mainActivity = context;
            this.view = view;
        }

        #endregion

        #region Static Method(s)

        public static void DismissCurrentMenu()
        {
            // Does nothing when no menu is open.
            currentMenu?.DismissMenu();
        }

        #endregion

        #region Public Instance Method(s)

        public void SetMenuItemClickedEventHandler(EventHandler onMenuItemClickHandler)
        {
            // Replaces any earlier handler rather than adding to it.
            MenuItemClicked = onMenuItemClickHandler;
        }

        public void Inflate(int menuResource, string appPackageName = null)
        {
            // Returns null when no package is given or the query fails. Either way no shortcut
            // group is built.
            var appSpecificShortcuts = FetchAppSpecificShortcuts(appPackageName);
            var dataList = new List<List<PopupMenuItemDataBase>>();
            if (appSpecificShortcuts != null && appSpecificShortcuts.Count > 0)
            {
                var shortcutMenuItemList = new List<PopupMenuItemDataBase>();
                dataList.Add(shortcutMenuItemList);
                var launcher = (LauncherApps)mainActivity.GetSystemService(Context.LauncherAppsService);
                foreach (var shortcutInfo in appSpecificShortcuts)
                {
                    var shortcutItem = new PopupMenuItemDataDynamic
                    {
                        Title = shortcutInfo.Label(), 
                        ShortcutPackage = shortcutInfo.Package,
                        ShortcutId = shortcutInfo.Id,
                        Icon = launcher.GetShortcutBadgedIconDrawable(shortcutInfo, (int)mainActivity.Resources.DisplayMetrics.DensityDpi)
                    };
                    shortcutMenuItemList.Add(shortcutItem);
                }
            }

            using (var xml = mainActivity.Resources.GetXml(menuResource))
            {
                // Null means a new group should begin. The next node read creates the list and
                // appends it to dataList. This is why the loop starts with no group.
                List<PopupMenuItemDataBase> menuItemList = null;

                xml.MoveToContent();

                while (xml.Read())
                {
                    if (menuItemList == null)
                    {
                        menuItemList = new List<PopupMenuItemDataBase>();
                        dataList.Add(menuItemList);
                    }

                    if (xml.NodeType == XmlNodeType.Element)
                    {
                        // A partition element only ends the current group. The following group
                        // opens at the next node read, which may be an end tag or whitespace
                        // rather than an item.
                        if (xml.Name == MenuXmlElement_Partition)
                        {
                            menuItemList = null;
                        }

                        if (xml.Name == MenuXmlElement_Item)
                        {
                            var menuItem = new PopupMenuItemDataStatic();
                            for (var i = 0; i < xml.AttributeCount; i++)
                            {
                                xml.MoveToAttribute(i);

                                // Attribute checks run in a fixed order. titleStringResource and
                                // menuShortcut are tested before title, because a substring match
                                // on "title" would also catch titleStringResource.
                                if (xml.Name.Contains(MenuXmlAttribute_Id, StringComparison.OrdinalIgnoreCase))
                                {
                                    var idValue = xml.Value;
                                    // Drops the first character and parses the rest. For example,
                                    // "@2131230900" gives 2131230900. A value whose remainder is
                                    // not a number makes int.Parse throw, which aborts Inflate.
                                    menuItem.ResourceId = int.Parse(idValue.Substring(1, idValue.Length - 1));
                                }
                                else if (xml.Name.Contains(MenuXmlAttribute_TitleStringResource, StringComparison.OrdinalIgnoreCase))
                                {
                                    var idValue = xml.Value;
                                    // The parsed number is used as a string resource id, and the
                                    // resolved text becomes the row title.
                                    menuItem.Title = mainActivity.GetString(int.Parse(idValue.Substring(1, idValue.Length - 1)));
                                }
                                else if (xml.Name.Contains(MenuXmlAttribute_Shortcut, StringComparison.OrdinalIgnoreCase))
                                {
                                    menuItem.ShortcutCommand = xml.Value;
                                }
                                else if (xml.Name.Contains(MenuXmlAttribute_Title, StringComparison.OrdinalIgnoreCase))
                                {
                                    menuItem.Title = xml.Value;
                                }
                                else if (xml.Name.Contains(MenuXmlAttribute_Icon, StringComparison.OrdinalIgnoreCase))
                                {
                                    var value = xml.Value;
                                    if (!string.IsNullOrEmpty(value) 
                                        && int.TryParse(value.Substring(1, value.Length - 1), out int resourceId))
                                    {
                                        menuItem.IconText = mainActivity.GetString(resourceId);
                                    }
                                    else
                                    {
                                        menuItem.IconText = value;
                                    }
                                }
                            }

                            // menuItemList is never null here, because the check at the top of the
                            // loop ran for this same node.
                            menuItemList.Add(menuItem);
                        }
                    }
                }
            }

            // Hands the grouped data to the private Inflate, which builds the views.
            Inflate(dataList);
        }

        public void Inflate(List<PopupMenuItemDataBase> menuItemData)
        {
            // Wraps the list as a single group, so no dividers are drawn.
            var menuItemDataListGrouping = new List<List<PopupMenuItemDataBase>>(new[] { menuItemData });
            Inflate(menuItemDataListGrouping);
        }

        #endregion

        #region Private Method(s)

        private void Inflate(List<List<PopupMenuItemDataBase>> menuItemDataListGrouping)
        {
            // Each call inflates a fresh view tree and a fresh id dictionary, so a second Inflate
            // replaces the first menu's rows instead of adding to them.
            popupView = (ScrollView)mainActivity.LayoutInflater.Inflate(Resource.Layout.iconized_menu, null);
            var layout = popupView.FindViewById<LinearLayout>(Resource.Id.iconizedMenuMainLayout);
            UpdateMenuViewToMatchWindowsStyle(layout);
            
            menuItemIdToMenuItemDictionary = new Dictionary<int, PopupMenuItemControl>();

            // Lets a divider go before every group except the first. With three groups, two
            // dividers are drawn.
            bool firstPass = true;
            var margin = mainActivity.DeviceConstants.ControlMargin;
            foreach (var menuItemDataList in menuItemDataListGrouping)
            {
                if (!firstPass)
                {
                    var partitionView = new LinearLayout(mainActivity);
                    // The divider is a 1-pixel-high, full-width gray strip, inset by the control
                    // margin on the left and right.
                    var partitionViewLayoutParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, 1);
                    partitionViewLayoutParams.SetMargins(margin, 0, margin, 0);
                    partitionView.SetBackgroundColor(Color.Gray);
                    layout.AddView(partitionView, partitionViewLayoutParams);
                }
                firstPass = false;
                
                foreach (var menuItemData in menuItemDataList)
                {
                    if (menuItemData is PopupMenuItemDataStatic)
                    {
                        var staticMenuItemData = menuItemData as PopupMenuItemDataStatic;
                        var menuItem = new PopupMenuItemControl(mainActivity)
                        {
                            Label = menuItemData.Title,
                            Shortcut = staticMenuItemData.ShortcutCommand,
                            Icon = staticMenuItemData.IconText,
                            ItemId = staticMenuItemData.ResourceId
                        };

                        menuItem.SetClickedEventHandler(OnMenuItemClicked);
                        layout.AddView(menuItem);
                        // Dictionary.Add throws if two static items share a resource id, so ids in
                        // one menu must be unique.
                        menuItemIdToMenuItemDictionary.Add(staticMenuItemData.ResourceId, menuItem);
                    }
                    else if (menuItemData is PopupMenuItemDataDynamic)
                    {
                        var dynamicMenuItemData = menuItemData as PopupMenuItemDataDynamic;
                        var menuItem = new PopupMenuItemControlDynamic(mainActivity)
                        {
                            Label = menuItemData.Title,
                            Icon = dynamicMenuItemData.Icon,
                            ShortcutPackage = dynamicMenuItemData.ShortcutPackage,
                            ShortcutId = dynamicMenuItemData.ShortcutId
                        };
                        // Shortcut rows get the same click handler. OnMenuItemClicked tells them
                        // apart by their control type.
                        menuItem.SetClickedEventHandler(OnMenuItemClicked);
                        layout.AddView(menuItem);
                    }
                }
            }
        }

        private void UpdateMenuViewToMatchWindowsStyle(LinearLayout view)
        {
            try
            {
                var backgroundColor = ThemeUtilities.WindowColorWithTransparency;
                // Legacy Windows 10 mode uses square corners, and other modes use the wide radius.
                var cornerRadius = mainActivity.LauncherSettings.IsLegacyWindows10Mode 
                    ? 0 : mainActivity.DeviceConstants.WideRadius;

                BaseUtilities.SetRoundedViewColorAndRadius(
                    view,
                    backgroundColor,
                    cornerRadius,
                    ThemeUtilities.OutlineColor1);
            }
            catch (Exception e)
            {
                // Styling failures are only logged, so the menu still builds and shows with its
                // default look.
                Log.Error(TAG, $"UpdateMenuViewToMatchWindowsStyle. Exception: {e}");
            }
        }

        public void Show()
        {
            // Closing the previous menu first keeps at most one popup on screen.
            if (currentMenu != null)
            {
                currentMenu.DismissMenu();
            }

            currentMenu = this;

            // do not show if there are no child items to display
            if (!menuItemIdToMenuItemDictionary.Values.Any(t => t.Visibility == ViewStates.Visible))
            {
                currentMenu.DismissMenu();
                return;
            }

            view.PlaySoundEffect(SoundEffects.Click);
            popupView.Measure(ViewGroup.LayoutParams.WrapContent,ViewGroup.LayoutParams.WrapContent);
            // Caps the popup at three quarters of the desktop height, and the ScrollView scrolls
            // any overflow. For example, with a desktop of 2000 the cap is 1500, so a menu
            // measuring 1800 is shown 1500 high.
            var height = Math.Min(popupView.MeasuredHeight, (int) (mainActivity.WindowsManagerBase.DesktopHeight * .75));

            popupWindow = new PopupWindow(popupView)
            {
                OutsideTouchable = true, 
                Touchable = true, 
                Width = popupView.MeasuredWidth,
                Height = height,
                AnimationStyle = Resource.Style.popup_window,
            };

            popupWindow.SetBackgroundDrawable(BaseUtilities.ConvertBitmapToDrawable(mainActivity, null));

            try
            {
                // If the window cannot be attached to the anchor, the exception is turned into a
                // toast rather than thrown.
                popupWindow.ShowAsDropDown(view);
            }
            catch
            {
                BaseUtilities.ShowToast(mainActivity, Resource.String.case_dismisses_menu_exception);
            }
        }

        private IList<ShortcutInfo> FetchAppSpecificShortcuts(string appPackageName)
        {
            try
            {
                if (string.IsNullOrEmpty(appPackageName))
                {
                    return null;
                }

                var launcher = (LauncherApps)mainActivity.GetSystemService(Context.LauncherAppsService);
                var query = new LauncherApps.ShortcutQuery();
                // Asks for both dynamic and manifest-declared shortcuts of that one package, for
                // the current user.
                query.SetQueryFlags(LauncherAppsShortcutQueryFlags.MatchDynamic | LauncherAppsShortcutQueryFlags.MatchManifest);
                query.SetPackage(appPackageName);
                return launcher.GetShortcuts(query, Process.MyUserHandle());
            }
            catch
            {
                return null;
            }
        }

        private void OnMenuItemClicked(object sender, EventArgs e)
        {
            // Shortcut rows launch their shortcut directly. All other rows are passed to the
            // caller's handler.
            if (sender is PopupMenuItemControlDynamic)
            {
                var shortcutMenuItem = sender as PopupMenuItemControlDynamic;
                mainActivity.AppService.LaunchShortcut(shortcutMenuItem.ShortcutPackage, shortcutMenuItem.ShortcutId);
            }
            else
            {
                MenuItemClicked?.Invoke(sender, new EventArgs());
            }
            // Only the window is dismissed here, not DismissMenu, so currentMenu keeps this
            // instance until another menu is shown or DismissCurrentMenu is called.
            popupWindow.Dismiss();
        }

        public void DismissMenu()
        {
            try
            {
                popupWindow.Dismiss();
                // Any failure in Dismiss or Dispose is swallowed, but currentMenu is still cleared
                // in finally.
                Dispose();
            }
            catch
            {
                // not important
            }

            finally
            {
                currentMenu = null;
            }
        }

        internal void HideMenuItem(int menuItemResourceId)
        {
            // Unknown ids are ignored, so callers can hide items that a given menu resource does
            // not contain.
            if (menuItemIdToMenuItemDictionary.ContainsKey(menuItemResourceId))
            {
                menuItemIdToMenuItemDictionary[menuItemResourceId].Visibility = ViewStates.Gone;
            }
        }

        internal void UnhideMenuItem(int menuItemResourceId)
        {
            if (menuItemIdToMenuItemDictionary.ContainsKey(menuItemResourceId))
            {
                menuItemIdToMenuItemDictionary[menuItemResourceId].Visibility = ViewStates.Visible;
            }
        }

        internal void DisableMenuItem(int menuItemResourceId)
        {
            if (menuItemIdToMenuItemDictionary.ContainsKey(menuItemResourceId))
            {
                // Only dims the row's text colours. The click handler stays attached.
                menuItemIdToMenuItemDictionary[menuItemResourceId].Disable();
            }
        }

        #endregion

        #region Private Method(s)

        private void Dispose()
        {
            mainActivity = null;
            currentMenu = null;
            // Disposes and removes the row controls before disposing the container. Afterwards the
            // instance holds no activity, handler or rows, so it cannot be shown again.
            popupView.FindViewById<LinearLayout>(Resource.Id.iconizedMenuMainLayout).DisposeAndRemoveChildren(true);
            popupView.Dispose();
            MenuItemClicked = null;
            menuItemIdToMenuItemDictionary.Clear();
            popupWindow?.Dispose();
        }

        #endregion
    }
}
