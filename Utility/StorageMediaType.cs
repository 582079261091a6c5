/*
 * Kind of storage location or media category a file view shows; FileExplorerApp derives it from an
 * item's Name.
 */
namespace Com.TalmeRex.Launcher.WinX.Utility
{
    public enum StorageMediaType
    {
        None,
        Images,
        Videos,
        Audio,
        Files,
        FolderAppControl,
        OneDrive,
        Apk,
        Desktop,
        Folder,
        Local,
        Media,
        StandardView,
        VirtualDevice
    }
}
