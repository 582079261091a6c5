/*
 * Lists four edges, Top, Left, Right and Bottom, plus None for no edge.
 */
namespace Com.TalmeRex.Launcher.WinX.Utility
{
    enum TouchLocation
    {
        None,
        Top,
        Left,
        Right,
        Bottom
    }
}
