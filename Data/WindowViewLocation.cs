using Com.TalmeRex.Launcher.WinX.Utility;
using Newtonsoft.Json;

namespace Com.TalmeRex.Launcher.WinX.Data
{
    /// <summary>
    /// Saved place of a window: its snap position and, for a free-flow window, its position and
    /// size in pixels. A size of 0 means the window's default size.
    /// </summary>
    public class WindowViewLocation
    {
        [JsonProperty("location")]
        public WindowLocation Location { get; set; }

        [JsonProperty("x")]
        public int X { get; set; }

        [JsonProperty("y")]
        public int Y { get; set; }

        [JsonProperty("width")]
        public int Width { get; set; }

        [JsonProperty("height")]
        public int Height { get; set; }
    }
}
