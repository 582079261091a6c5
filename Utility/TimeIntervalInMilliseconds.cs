namespace Com.TalmeRex.Launcher.WinX.Utility
{
    /// <summary>
    /// Refresh intervals of the taskbar panels; zero turns the repeating refresh off.
    /// </summary>
    public enum TimeIntervalInMilliseconds
    {
        NoRecurring = 0,
    }
}
