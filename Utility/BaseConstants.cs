using System.Collections.Generic;

namespace Com.TalmeRex.Launcher.WinX.Utility
{
    /// <summary>
    /// Fixed rules shared by the desktop: which kinds of desktop items may be dropped into a
    /// desktop folder (apps, files and shortcuts; not folders or widgets).
    /// </summary>
    public static class BaseConstants
    {
        public static readonly ISet<AppType> AppTypesWhichCanGoInAFolder = new HashSet<AppType>
        {
            AppType.App,
            AppType.File,
            AppType.Shortcut,
            AppType.SystemFileShortcut,
            AppType.SystemFolderShortcut,
            AppType.NetworkLocationShortcut,
            AppType.WebShortcut,
            AppType.Web,
        };
    }
}
