using Com.TalmeRex.Launcher.WinX.Utility;
using Newtonsoft.Json;

namespace Com.TalmeRex.Launcher.WinX.Data.Settings
{
    /// <summary>
    /// How the animated wallpaper is drawn; saved inside LauncherSettings.
    /// </summary>
    public class LiveWallperSettings
    {
        /// <summary>
        /// True keeps the movie's aspect ratio; false stretches it over the screen.
        /// </summary>
        [JsonProperty("keepAspect")]
        public bool KeepAspect { get; set; } = true;

        [JsonProperty("rotation")]
        public LiveWallpaperRotation Rotation { get; set; } = LiveWallpaperRotation.ZeroDegrees;
    }
}
