using System.Collections.Generic;
using Com.TalmeRex.Launcher.WinX.Data.App;
using Com.TalmeRex.Launcher.WinX.Utility;

namespace Com.TalmeRex.Launcher.WinX.Data.MediaPlayback
{
    /// <summary>
    /// What the media viewer window opens: the file, where it is stored and the files of its
    /// folder to swipe through.
    /// </summary>
    public class MediaViewerInput
    {
        public StorageMediaType StorageMediaType { get; set; }

        public string FileUri { get; set; }

        public List<DesktopApp> FolderFiles { get; set; }
    }
}
