/*
 * An App placed on a desktop grid, stored with its cell position, span, desktop id and parent id
 * under short JSON keys such as x and y.
 */
using Newtonsoft.Json;

namespace Com.TalmeRex.Launcher.WinX.Data.App
{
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

        [JsonProperty("desktopId")]
        public int DesktopId { get; set; }

        [JsonProperty("parentId")]
        public string ParentId { get; set; }
    }
}
