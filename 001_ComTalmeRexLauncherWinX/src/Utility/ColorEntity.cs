namespace Com.TalmeRex.Launcher.WinX.Utility
{
    /// <summary>
    /// Chooses which of the three colour settings a colour choice applies to.
    /// </summary>
    public enum ColorEntity
    {
        Desktop,
        Theme,
        Tiles
    }
}
