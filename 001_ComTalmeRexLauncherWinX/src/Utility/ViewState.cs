namespace Com.TalmeRex.Launcher.WinX.Utility
{
    /// <summary>
    /// Press and hover states come in pairs, as do the active and inactive states.
    /// </summary>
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
