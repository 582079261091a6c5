/*
 * Which side a window is tied to, or None; IWindowView exposes this value.
 */
namespace Com.TalmeRex.Launcher.WinX.Utility
{
    public enum DesktopAffiliation
    {
        None,
        Left,
        Right
    }
}
