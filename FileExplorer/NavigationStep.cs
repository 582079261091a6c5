using Com.TalmeRex.Launcher.WinX.Utility;

namespace Com.TalmeRex.Launcher.WinX.FileExplorer
{
    /// <summary>
    /// Where a folder window stands: the storage media, the id of its window, the breadcrumb path
    /// shown and the folder itself (a path, or the This PC name).
    /// </summary>
    public class NavigationStep
    {
        public NavigationStep(StorageMediaType storageMediaType, string windowId, string breadCrumbPath, string packageName)
        {
            StorageMediaType = storageMediaType;
            WindowId = windowId;
            BreadCrumbPath = breadCrumbPath;
            PackageName = packageName;
        }

        public StorageMediaType StorageMediaType { get; }

        public string WindowId { get; }

        public string BreadCrumbPath { get; }

        public string PackageName { get; }
    }
}
