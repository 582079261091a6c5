namespace Com.TalmeRex.Launcher.WinX.Utility
{
    /// <summary>
    /// Stored in the settings by its number; add new members only at the end.
    /// </summary>
    public enum DesktopBackgroundType
    {
        WinXWallpaper,
        SystemWallpaper,
        Color
    }
}
