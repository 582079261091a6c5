/*
 * Source of the desktop background: a wallpaper, a plain colour or a theme.
 */
namespace Com.TalmeRex.Launcher.WinX.Utility
{
    public enum DesktopBackgroundType
    {
        WinXWallpaper,
        SystemWallpaper,
        Color,
        BingWallPaper,
        Theme
    }
}
