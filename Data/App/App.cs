/*
 * Record for one launcher entry that is saved and loaded as JSON through Newtonsoft, with each
 * stored property mapped to a fixed key.
 */
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Com.TalmeRex.Launcher.WinX.Utility;
using Newtonsoft.Json;

namespace Com.TalmeRex.Launcher.WinX.Data.App
{
    public class App : IAppUniqueInfo
    {
        private Bitmap shortcutBitmap;

        /// <summary>
        /// The JSON keys are the stored format, so renaming one leaves values saved under the old
        /// key unread; note the mixed casing, as with BadgeCount and IsSecure.
        /// </summary>
        [JsonProperty("sortRank")]
        public int SortRank { get; set; }

        [JsonProperty("packageName")]
        public string PackageName { get; set; }

        [JsonProperty("label")]
        public string Label { get; set; }

        [JsonProperty("BadgeCount")]
        public int BadgeCount { get; set; }

        /// <summary>
        /// Not serialised, so a deserialised App has a null Icon.
        /// </summary>
        [JsonIgnore]
        public Drawable Icon { get; set; }

        [JsonProperty("type")]
        public AppType AppType { get; set; }

        [JsonProperty("IsSecure")]
        public bool IsSecure { get; set; }


        /// <summary>
        /// Written and read through BitmapJsonConverter, making this the only bitmap on App that
        /// survives serialisation.
        /// </summary>
        [JsonProperty("bitmap")]
        [JsonConverter(typeof(BitmapJsonConverter))]
        public Bitmap ShortcutBitmap
        {
            get
            {
                return shortcutBitmap;
            }
            set
            {
                shortcutBitmap = value;
            }
        }

        [JsonProperty("iconResource")]
        public int IconResource { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonIgnore]
        public LauncherActivityInfo LauncherActivityInfo { get; set; }

        [JsonIgnore]
        public bool HasDynamicIcon { get; set; }
    }
}
