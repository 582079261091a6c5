namespace Com.TalmeRex.Launcher.WinX.Utility
{
    /// <summary>
    /// Serialised as its number, so adding a member anywhere but the end changes how stored entries
    /// load.
    /// </summary>
    public enum AppType
    {
        App,
        Widget,
        Folder,
        File,
        Shortcut
    }
}
