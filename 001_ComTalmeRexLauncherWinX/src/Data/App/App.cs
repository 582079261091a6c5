using Android.Media.Effect;
using Android.Graphics;
using Android.Graphics.Drawables;
using Com.TalmeRex.Launcher.WinX.Utility;
using Com.TalmeRex.Launcher.WinX.Views;
using Newtonsoft.Json;

namespace Com.TalmeRex.Launcher.WinX.Data.App
{
    /// <summary>
    /// A launcher entry of any AppType, serialised to JSON for storage.
    /// </summary>
    public class App
    {
        [JsonProperty("packageName")]
        public string PackageName { get; set; }

        [JsonProperty("label")]
        public string Label { get; set; }

        [JsonProperty("BadgeCount")]
        public int BadgeCount { get; set; }

        /// <summary>
        /// Not serialised, so it is null after loading until it is set again.
        /// </summary>
        [JsonIgnore]
        public Drawable Icon { get; set; }

        [JsonProperty("type")]
        public AppType AppType { get; set; }

        [JsonProperty("IsSecure")]
        public bool IsSecure { get; set; }

        /// <summary>
        /// Written and read through BitmapJsonConverter, because a Bitmap cannot be serialised by
        /// default.
        /// </summary>
        [JsonProperty("bitmap")]
        [JsonConverter(typeof(BitmapJsonConverter))]
        public Bitmap ShortcutBitmap { get; set; }
    }
}
