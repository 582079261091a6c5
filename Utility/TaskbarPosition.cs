/*
 * The screen edge the taskbar is docked to.
 */
namespace Com.TalmeRex.Launcher.WinX.Utility
{
    public enum TaskbarPosition
    {
        Bottom,
        Top
    }
}
