using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics;
using Android.Util;
using Com.TalmeRex.Launcher.WinX.Api;
using Com.TalmeRex.Launcher.WinX.Data.App;
using Com.TalmeRex.Launcher.WinX.Utility;
using Com.TalmeRex.Launcher.WinX.Views;
using Com.TalmeRex.Launcher.WinX.Views.Controls;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;

namespace Com.TalmeRex.Launcher.WinX.Services
{
    /// <summary>
    /// The icon packs part of IconPackService: icon packs are apps on the device that answer the
    /// usual icon-pack intents and map app components to drawables in their appfilter; with none
    /// installed (or none in use) the service works with none.
    /// </summary>
    public partial class IconPackService : IDisposable
    {
        #region Fields

        private static readonly string TAG = "TalmeRexWinX_" + typeof(IconPackService).Name;

        /// <summary>
        /// The icon pack name kept with an icon the user picked from an image, so a new pick
        /// always replaces the stored bitmap.
        /// </summary>
        private const string ManualIconPackPackageName = "Unknown.D4582FC2-293E-47E7-820D-F7852EE6D1C0";

        /// <summary>
        /// The intent actions icon packs declare on one of their activities.
        /// </summary>
        private static readonly string[] IconPackIntentActions = new[]
        {
            "org.adw.launcher.THEMES",
            "com.gau.go.launcherex.theme",
            "com.novalauncher.THEME",
            "com.teslacoilsw.launcher.THEME",
        };

        private readonly object syncObject = new object();

        /// <summary>
        /// The appfilter of each pack read so far: component ("ComponentInfo{package/class}") to
        /// drawable name, plus the theming entries (iconback, iconmask, iconupon, scale).
        /// </summary>
        private readonly Dictionary<string, IconPackFilter> iconPackFilters = new Dictionary<string, IconPackFilter>();
        protected MainActivityBase mainActivity;
        private bool eventsRegistered;
        private bool disposedValue;

        #endregion Fields

        #region Properties

        /// <summary>
        /// The pack whose icons the launcher uses for every app (a launcher setting, picked on the
        /// Personalize icon packs page); null when it uses none.
        /// </summary>
        public string IconPackPackageNameInUse => mainActivity?.LauncherSettings?.IconPackPackageNameInUse;

        /// <summary>
        /// True when an installed icon pack is in use, so icons come from it. Without one, icons
        /// can only be changed to a picked image.
        /// </summary>
        public bool IsOperational
        {
            get
            {
                var iconPackPackageName = IconPackPackageNameInUse;
                return !string.IsNullOrEmpty(iconPackPackageName) && IsPackageInstalled(iconPackPackageName);
            }
        }

        /// <summary>
        /// The app whose icon is being changed from a picked image; the picked image comes back as
        /// an activity result.
        /// </summary>
        public IAppUniqueInfo CurrentAppUniqueInfoForIconChange { get; set; }

        #endregion Properties

        public IconPackService()
        {
            mainActivity = MainActivityBase.MainActivityInstance;
        }

        #region Icon packs

        /// <summary>
        /// The icon packs installed on the device, sorted by label.
        /// </summary>
        public List<IconPackApp> LoadInstalledIconPacks()
        {
            var iconPacks = new List<IconPackApp>();
            try
            {
                var packageManager = mainActivity.PackageManager;
                var seenPackages = new HashSet<string>();
                foreach (var action in IconPackIntentActions)
                {
                    var resolveInfos = packageManager.QueryIntentActivities(new Intent(action), PackageInfoFlags.MatchAll);
                    foreach (var resolveInfo in resolveInfos ?? new List<ResolveInfo>())
                    {
                        string packageName = resolveInfo.ActivityInfo?.PackageName;
                        if (string.IsNullOrEmpty(packageName) || !seenPackages.Add(packageName))
                        {
                            continue;
                        }

                        iconPacks.Add(new IconPackApp()
                        {
                            PackageName = packageName,
                            Label = resolveInfo.LoadLabel(packageManager),
                            Icon = resolveInfo.LoadIcon(packageManager),
                        });
                    }
                }
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"LoadInstalledIconPacks. Exception: {exception}");
            }

            return iconPacks.OrderBy(t => t.Label, StringComparer.CurrentCultureIgnoreCase).ToList();
        }

        /// <summary>
        /// The icon the pack gives the app's activity, or null when the pack has none for it.
        /// </summary>
        public Bitmap FetchBitmapFromIconPack(string iconPackPackageName, IAppUniqueInfo appUniqueInfo, LauncherActivityInfo launcherActivityInfo)
        {
            try
            {
                if (string.IsNullOrEmpty(iconPackPackageName) || appUniqueInfo == null)
                {
                    return null;
                }

                var filter = GetIconPackFilter(iconPackPackageName);
                if (filter == null)
                {
                    return null;
                }

                string packageName = launcherActivityInfo?.ComponentName?.PackageName ?? appUniqueInfo.PackageName;
                string className = launcherActivityInfo?.ComponentName?.ClassName ?? appUniqueInfo.Name;
                string component = $"ComponentInfo{{{packageName}/{className}}}";
                if (!filter.Components.TryGetValue(component, out string drawableName))
                {
                    // Some packs list the component with the short class name.
                    string shortClassName = className != null && packageName != null && className.StartsWith(packageName + ".", StringComparison.Ordinal)
                        ? className.Substring(packageName.Length)
                        : null;
                    if (shortClassName == null || !filter.Components.TryGetValue($"ComponentInfo{{{packageName}/{shortClassName}}}", out drawableName))
                    {
                        return null;
                    }
                }

                return DecodeDrawable(filter.Resources, iconPackPackageName, drawableName);
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"FetchBitmapFromIconPack. Exception: {exception}");
                return null;
            }
        }

        /// <summary>
        /// The bitmap drawn on the pack's icon background (iconback) at the pack's scale, for icons
        /// the pack does not have. Null when no pack is in use or the pack has no background.
        /// </summary>
        public Bitmap GetThemedBitmap(Bitmap bitmap)
        {
            try
            {
                if (bitmap == null || string.IsNullOrEmpty(IconPackPackageNameInUse))
                {
                    return null;
                }

                var filter = GetIconPackFilter(IconPackPackageNameInUse);
                if (filter == null || string.IsNullOrEmpty(filter.IconBack))
                {
                    return null;
                }

                var iconBack = DecodeDrawable(filter.Resources, IconPackPackageNameInUse, filter.IconBack);
                if (iconBack == null)
                {
                    return null;
                }

                int width = iconBack.Width;
                int height = iconBack.Height;
                var themedBitmap = Bitmap.CreateBitmap(width, height, Bitmap.Config.Argb8888);
                var canvas = new Canvas(themedBitmap);
                canvas.DrawBitmap(iconBack, 0, 0, null);
                int scaledWidth = (int)(width * filter.Scale);
                int scaledHeight = (int)(height * filter.Scale);
                int left = (width - scaledWidth) / 2;
                int top = (height - scaledHeight) / 2;
                canvas.DrawBitmap(bitmap, null, new Rect(left, top, left + scaledWidth, top + scaledHeight), null);
                return themedBitmap;
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"GetThemedBitmap. Exception: {exception}");
                return null;
            }
        }

        /// <summary>
        /// Opens the icon change dialog of one app.
        /// </summary>
        public void ShowIconChangeDialogForIndividualApps(AppControlBase appControl, LauncherActivityInfo launcherActivityInfo)
        {
            try
            {
                if (appControl == null)
                {
                    return;
                }

                CurrentAppUniqueInfoForIconChange = appControl;
                var iconChangeDialog = new IconChangeDialog(mainActivity, appControl, launcherActivityInfo);
                iconChangeDialog.Show(mainActivity.SupportFragmentManager, nameof(IconChangeDialog));
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"ShowIconChangeDialogForIndividualApps. Exception: {exception}");
            }
        }

        private bool IsPackageInstalled(string packageName)
        {
            try
            {
                return mainActivity?.PackageManager.GetPackageInfo(packageName, 0) != null;
            }
            catch (PackageManager.NameNotFoundException)
            {
                return false;
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"IsPackageInstalled. Exception: {exception}");
                return false;
            }
        }

        /// <summary>
        /// Reads a pack's appfilter once (from its xml resources, else from its assets).
        /// </summary>
        private IconPackFilter GetIconPackFilter(string iconPackPackageName)
        {
            lock (syncObject)
            {
                if (iconPackFilters.TryGetValue(iconPackPackageName, out IconPackFilter cachedFilter))
                {
                    return cachedFilter;
                }
            }

            if (!IsPackageInstalled(iconPackPackageName))
            {
                return null;
            }

            var filter = new IconPackFilter()
            {
                Resources = mainActivity.PackageManager.GetResourcesForApplication(iconPackPackageName),
            };

            int appFilterId = filter.Resources.GetIdentifier("appfilter", "xml", iconPackPackageName);
            if (appFilterId > 0)
            {
                using (XmlReader reader = filter.Resources.GetXml(appFilterId))
                {
                    ReadAppFilter(reader, filter);
                }
            }
            else
            {
                using (Stream stream = filter.Resources.Assets.Open("appfilter.xml"))
                using (XmlReader reader = XmlReader.Create(stream))
                {
                    ReadAppFilter(reader, filter);
                }
            }

            lock (syncObject)
            {
                iconPackFilters[iconPackPackageName] = filter;
            }

            return filter;
        }

        private static void ReadAppFilter(XmlReader reader, IconPackFilter filter)
        {
            while (reader.Read())
            {
                if (reader.NodeType != XmlNodeType.Element)
                {
                    continue;
                }

                switch (reader.Name)
                {
                    case "item":
                        string component = reader.GetAttribute("component");
                        string drawable = reader.GetAttribute("drawable");
                        if (!string.IsNullOrEmpty(component) && !string.IsNullOrEmpty(drawable))
                        {
                            filter.Components[component] = drawable;
                        }
                        break;
                    case "iconback":
                        filter.IconBack = reader.GetAttribute("img1") ?? reader.GetAttribute("img");
                        break;
                    case "scale":
                        if (float.TryParse(reader.GetAttribute("factor"), NumberStyles.Float, CultureInfo.InvariantCulture, out float scale) && scale > 0)
                        {
                            filter.Scale = scale;
                        }
                        break;
                }
            }
        }

        private static Bitmap DecodeDrawable(Resources resources, string iconPackPackageName, string drawableName)
        {
            int drawableId = resources.GetIdentifier(drawableName, "drawable", iconPackPackageName);
            if (drawableId <= 0)
            {
                return null;
            }

            return BitmapFactory.DecodeResource(resources, drawableId);
        }

        /// <summary>
        /// What a pack's appfilter says.
        /// </summary>
        private class IconPackFilter
        {
            public Resources Resources { get; set; }
            public Dictionary<string, string> Components { get; } = new Dictionary<string, string>();
            public string IconBack { get; set; }
            public float Scale { get; set; } = 1f;
        }

        #endregion Icon packs

        #region Events

        /// <summary>
        /// Binds the service to the current activity for the picked-image result of a manual icon
        /// change, or lets it go.
        /// </summary>
        public void RegisterOrUnRegisterEvents(bool register)
        {
            try
            {
                if (register)
                {
                    if (eventsRegistered && mainActivity != null)
                    {
                        mainActivity.ActivityResultCalled -= MainActivity_ActivityResultCalled;
                    }

                    mainActivity = MainActivityBase.MainActivityInstance ?? mainActivity;
                    mainActivity.ActivityResultCalled += MainActivity_ActivityResultCalled;
                    eventsRegistered = true;
                }
                else if (eventsRegistered)
                {
                    if (mainActivity != null)
                    {
                        mainActivity.ActivityResultCalled -= MainActivity_ActivityResultCalled;
                    }

                    eventsRegistered = false;
                }
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"RegisterOrUnRegisterEvents. Exception: {exception}");
            }
        }

        /// <summary>
        /// The image picked for the app in CurrentAppUniqueInfoForIconChange becomes its icon.
        /// </summary>
        private void MainActivity_ActivityResultCalled(object sender, ActivityResultEventArgs e)
        {
            if (e.RequestCode != ActivityRequestCodes.PICK_IMAGE_FOR_ICON)
            {
                return;
            }

            var appUniqueInfo = CurrentAppUniqueInfoForIconChange;
            CurrentAppUniqueInfoForIconChange = null;
            if (e.ResultCode != Android.App.Result.Ok || e.Data?.Data == null || appUniqueInfo == null)
            {
                return;
            }

            try
            {
                Bitmap bitmap;
                using (var stream = mainActivity.ContentResolver.OpenInputStream(e.Data.Data))
                {
                    bitmap = BitmapFactory.DecodeStream(stream);
                }

                if (bitmap == null)
                {
                    BaseUtilities.ShowToast(mainActivity, Resource.String.errorMessage_actionFailed);
                    return;
                }

                var launcherActivityInfo = (appUniqueInfo as AppControlBase)?.LauncherActivityInfo;
                mainActivity.AppService.UpdateIconOfCustomMetadata(appUniqueInfo, launcherActivityInfo, ManualIconPackPackageName, bitmap);
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"MainActivity_ActivityResultCalled. Exception: {exception}");
                BaseUtilities.ShowToast(mainActivity, Resource.String.errorMessage_actionFailed);
            }
        }

        #endregion Events

        #region Dispose

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    RegisterOrUnRegisterEvents(false);
                    lock (syncObject)
                    {
                        iconPackFilters.Clear();
                    }

                    CurrentAppUniqueInfoForIconChange = null;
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

        #endregion Dispose
    }
}
