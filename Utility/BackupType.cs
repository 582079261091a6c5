/*
 * Which saved data set a backup or restore step handles.
 */
namespace Com.TalmeRex.Launcher.WinX.Utility
{
    public enum BackupType
    {
        LauncherSettings,
        TiledApps,
        PinnedApps,
        DesktopApps,
        HiddenApps,
        AppsMetadata
    }
}
