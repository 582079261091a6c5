/*
 * Kinds of launcher entry. App.AppType is JSON-mapped, so under numeric enum serialisation,
 * reordering these members changes the meaning of saved data.
 */
namespace Com.TalmeRex.Launcher.WinX.Utility
{
    public enum AppType
    {
        App,
        Widget,
        Folder,
        File,
        Shortcut,
        SystemFolder,
        SystemFile,
        SystemFileShortcut,
        SystemFolderShortcut,
        RecycleBinFolder,
        AppsFolder,
        EXE,
        NetworkLocationShortcut,
        Special,
        UWP,
        Web,
        WebShortcut,
        Window
    }
}
