namespace Com.TalmeRex.Launcher.WinX.Utility
{
    /// <summary>
    /// The numbers are explicit, so stored values stay stable.
    /// </summary>
    public enum WifiSecurity : int
    {
        Open = 0,
        WPA = 1,
        WEP = 2
    }
}
