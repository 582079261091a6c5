/*
 * What a touch on a window does: nothing, move it or resize it.
 */
namespace Com.TalmeRex.Launcher.WinX.Utility
{

    public enum WindowTouchIntent
    {
        None, Move, Resize
    }
}
