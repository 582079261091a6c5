/*
 * Direction of a remote data transfer, with None meaning no transfer.
 */
namespace Com.TalmeRex.Launcher.WinX.Utility
{
    public enum OneDriveDataTransferAction
    {
        None,
        UploadToOneDrive,
        DownloadFromOneDrive,
        CopyOneDriveToOneDrive
    }
}
