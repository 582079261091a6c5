/*
 * Touch, hover and activation changes that a view can be told about.
 */
namespace Com.TalmeRex.Launcher.WinX.Utility
{
    public enum ViewState
    {
        Press,
        Unpress,
        HoverEnter,
        HoverExit,
        ViewMadeActive,
        ViewMadeInactive
    }
}
