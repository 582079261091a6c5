/*
 * A desktop app for a file-explorer item, whose size, modification time and file id are kept out
 * of JSON.
 */
using Com.TalmeRex.Launcher.WinX.Utility;
using Newtonsoft.Json;

namespace Com.TalmeRex.Launcher.WinX.Data.App
{
    public class FileExplorerApp : DesktopApp
    {
        [JsonIgnore]
        public long SizeInBytes { get; set; }

        [JsonIgnore]
        public long ModifiedDate { get; set; }

        [JsonIgnore]
        public long FileId { get; set; }

        /// <summary>
        /// Recomputed from Name on every read, so it follows any change to Name.
        /// </summary>
        [JsonIgnore]
        public StorageMediaType StorageMediaType => BaseUtilities.GetStorageMediaType(Name);
    }
}
