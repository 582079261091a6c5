namespace Com.TalmeRex.Launcher.WinX.Utility
{
    /// <summary>
    /// None is the default; FreeFlow and FullScreen are placements that do not refer to an edge or
    /// corner.
    /// </summary>
    public enum WindowLocation
    {
        None,
        FreeFlow,
        Top,
        Left,
        Right,
        Bottom,
        Center,
        TopLeft,
        TopRight,
        BottomLeft,
        BottomRight,
        FullScreen
    }
}
