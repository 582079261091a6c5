/*
 * Layout used to show the items inside a folder view.
 */
namespace Com.TalmeRex.Launcher.WinX.Utility
{
    public enum FolderAppsViewStyle
    {
        SmallGrid,
        MediumGrid,
        LargeGrid,
        List,
        Details
    }
}
