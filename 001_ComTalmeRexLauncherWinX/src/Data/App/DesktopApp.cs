using Newtonsoft.Json;

namespace Com.TalmeRex.Launcher.WinX.Data.App
{
    /// <summary>
    /// An App placed on the desktop grid. The position and span are measured in grid cells.
    /// </summary>
    public class DesktopApp : App
    {
        [JsonProperty("x")]
        public int GridX { get; set; }

        [JsonProperty("y")]
        public int GridY { get; set; }

        [JsonProperty("spanX")]
        public int SpanX { get; set; }

        [JsonProperty("spanY")]
        public int SpanY { get; set; }

        /// <summary>
        /// Used to tell apart which desktop the entry belongs to.
        /// </summary>
        [JsonProperty("desktopId")]
        public int DesktopId { get; set; }

        [JsonProperty("parentId")]
        public string ParentId { get; set; }
    }
}
