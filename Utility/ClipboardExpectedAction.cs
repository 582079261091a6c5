/*
 * Pending clipboard action, with None when nothing is cut or copied.
 */
namespace Com.TalmeRex.Launcher.WinX.Utility
{
    public enum ClipboardExpectedAction
    {
        None,
        Cut,
        Copy,
    }
}
