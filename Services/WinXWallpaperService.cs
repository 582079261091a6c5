using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Com.TalmeRex.Launcher.WinX.Data.Settings;
using Com.TalmeRex.Launcher.WinX.Utility;
using Newtonsoft.Json.Linq;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace Com.TalmeRex.Launcher.WinX.Services
{
    /// <summary>
    /// Sets the system wallpaper for the desktop background types: one of the launcher's own
    /// (WinX) wallpapers, a plain fill in the theme colour, a picture file, or Bing's picture of
    /// the day. Everything goes through Android's WallpaperManager; the desktop itself shows the
    /// wallpaper through a transparent background, or a solid colour for the Color type.
    /// </summary>
    public class WinXWallpaperService : IDisposable
    {
        #region Variables
        private static readonly string TAG = "TalmeRexWinX_" + typeof(WinXWallpaperService).Name;
        private const string BingAddress = "https://www.bing.com";
        private MainActivityBase mainActivity;
        private WallpaperManager wallpaperManager;
        private bool disposedValue;
        #endregion

        #region Constructors
        public WinXWallpaperService(MainActivityBase mainActivity)
        {
            this.mainActivity = mainActivity;
            try
            {
                wallpaperManager = WallpaperManager.GetInstance(mainActivity.ApplicationContext);
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"WinXWallpaperService. Exception: {exception}");
            }
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Sets the WinX wallpaper at this index of PersonalizeSettingsData.WallPaperDrawables as
        /// the system wallpaper, and stores the index and the time of the change (the slideshow
        /// counts from it). False when the index is out of range or the wallpaper cannot be set.
        /// </summary>
        public async Task<bool> SetWinXWallpaperAsync(int wallpaperIndex)
        {
            try
            {
                if (wallpaperManager == null || wallpaperIndex < 0 || wallpaperIndex >= PersonalizeSettingsData.WallPaperDrawables.Count)
                {
                    return false;
                }

                int drawableId = PersonalizeSettingsData.WallPaperDrawables[wallpaperIndex];
                await Task.Run(() => wallpaperManager.SetResource(drawableId));

                var launcherSettings = mainActivity.LauncherSettings;
                launcherSettings.WinXWallpaperIndex = wallpaperIndex;
                launcherSettings.WinXWallpaperLastRefreshDateTimeInUtc = DateTime.UtcNow;
                mainActivity.LocalStorageService.SaveSettings(launcherSettings);
                return true;
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"SetWinXWallpaperAsync. Exception: {exception}");
                return false;
            }
        }

        /// <summary>
        /// Fills the system wallpaper with the theme colour (background type Theme).
        /// </summary>
        public async Task<bool> SetThemeColorAsPrimaryColorOfWallpaperAsync()
        {
            try
            {
                if (wallpaperManager == null)
                {
                    return false;
                }

                Color themeColor = Color.ParseColor(mainActivity.LauncherSettings.ThemeColor);
                var metrics = mainActivity.Resources.DisplayMetrics;
                Bitmap bitmap = Bitmap.CreateBitmap(Math.Max(metrics.WidthPixels, 1), Math.Max(metrics.HeightPixels, 1), Bitmap.Config.Argb8888);
                bitmap.EraseColor(themeColor.ToArgb());
                await Task.Run(() => wallpaperManager.SetBitmap(bitmap));
                return true;
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"SetThemeColorAsPrimaryColorOfWallpaperAsync. Exception: {exception}");
                return false;
            }
        }

        /// <summary>
        /// Downloads Bing's picture of the day (its archive names the picture of today), sets it as
        /// the system wallpaper and stores the time of the change. False when it cannot be
        /// downloaded (no network) or set, leaving the wallpaper unchanged.
        /// </summary>
        public async Task<bool> SetWallpaperFromBingAsync()
        {
            try
            {
                if (wallpaperManager == null)
                {
                    return false;
                }

                Bitmap bitmap;
                using (var httpClient = new HttpClient(new Xamarin.Android.Net.AndroidMessageHandler()))
                {
                    string archive = await httpClient.GetStringAsync(BingAddress + "/HPImageArchive.aspx?format=js&idx=0&n=1");
                    string pictureUrl = (string)JObject.Parse(archive)["images"][0]["url"];
                    byte[] picture = await httpClient.GetByteArrayAsync(BingAddress + pictureUrl);
                    bitmap = await Task.Run(() => BitmapFactory.DecodeByteArray(picture, 0, picture.Length));
                }

                if (bitmap == null)
                {
                    return false;
                }

                await Task.Run(() => wallpaperManager.SetBitmap(bitmap));
                var launcherSettings = mainActivity.LauncherSettings;
                launcherSettings.BingWallpaperToChangeAtDateTimeUtc = DateTime.UtcNow;
                mainActivity.LocalStorageService.SaveSettings(launcherSettings);
                return true;
            }
            catch (Exception exception)
            {
                Log.Warn(TAG, $"SetWallpaperFromBingAsync. {exception.Message}");
                return false;
            }
        }

        /// <summary>
        /// Sets a picture file as the system wallpaper and switches the desktop to the system
        /// wallpaper. Local files only; a OneDrive file needs a signed-in user.
        /// </summary>
        public async Task<bool> SetWallpaperFromFileAsync(string filePath, string fileName, StorageMediaType storageMediaType)
        {
            try
            {
                Bitmap bitmap = null;
                if (storageMediaType != StorageMediaType.OneDrive && wallpaperManager != null)
                {
                    bitmap = await Task.Run(() => BitmapFactory.DecodeFile(filePath));
                }

                if (bitmap == null)
                {
                    Log.Warn(TAG, $"SetWallpaperFromFileAsync. Cannot read '{fileName}' ({filePath}, {storageMediaType}) as a picture.");
                    BaseUtilities.ShowToast(mainActivity, Resource.String.errorMessage_actionFailed);
                    return false;
                }

                await Task.Run(() => wallpaperManager.SetBitmap(bitmap));
                mainActivity.LauncherSettings.SetBackgroundAsSystemWallpaper();
                return true;
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"SetWallpaperFromFileAsync. Exception: {exception}");
                BaseUtilities.ShowToast(mainActivity, Resource.String.errorMessage_actionFailed);
                return false;
            }
        }

        /// <summary>
        /// The desktop's own background: transparent, so the system wallpaper shows through, or
        /// (resetColorToTransparent false, background type Color) the chosen desktop colour.
        /// </summary>
        public void SetBackgroundAsColor(View desktopView, bool resetColorToTransparent)
        {
            try
            {
                if (resetColorToTransparent)
                {
                    desktopView.SetBackgroundColor(Color.Transparent);
                }
                else
                {
                    desktopView.SetBackgroundColor(Color.ParseColor(mainActivity.LauncherSettings.DesktopColor));
                }
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"SetBackgroundAsColor. Exception: {exception}");
            }
        }

        /// <summary>
        /// Opens the system's picture picker; the chosen picture comes back through
        /// MainActivityBase.ActivityResultCalled with this request code.
        /// </summary>
        public void SelectImage(int requestCode)
        {
            try
            {
                var intent = new Intent(Intent.ActionGetContent);
                intent.SetType("image/*");
                intent.AddCategory(Intent.CategoryOpenable);
                mainActivity.TryStartActivityForResult(intent, requestCode, Resource.String.errorMessage_actionFailed, "SelectImage");
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"SelectImage. Exception: {exception}");
            }
        }
        #endregion

        #region Dispose
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    wallpaperManager = null;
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
        #endregion
    }
}
