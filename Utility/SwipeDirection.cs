/*
 * Horizontal swipe direction, with None when there was no swipe.
 */
namespace Com.TalmeRex.Launcher.WinX.Utility
{
    public enum SwipeDirection
    {
        None,
        Left,
        Right
    }
}
