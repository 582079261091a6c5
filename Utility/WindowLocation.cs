/*
 * Where a window is placed: free, docked to an edge or corner, centred, or full screen.
 */
namespace Com.TalmeRex.Launcher.WinX.Utility
{
    public enum WindowLocation
    {
        FreeFlow, Top, Left, Right, Bottom, Center, TopLeft, TopRight, BottomLeft, BottomRight, FullScreen, None
    }
}
