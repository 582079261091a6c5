/*
 * Overall visual style preset chosen for the launcher.
 */
namespace Com.TalmeRex.Launcher.WinX.Utility
{
    public enum LauncherStyle
    {
        Win10Legacy,
        Win10Modern,
        Win11
    }
}
