/*
 * Offers three visibility choices for a view: Visible, Invisible or Toggle.
 */
namespace Com.TalmeRex.Launcher.WinX.Utility
{
    public enum ViewVisibilityEnum
    {
        Visible,
        Invisible,
        Toggle
    }
}
