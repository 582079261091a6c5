namespace Com.TalmeRex.Launcher.WinX.Utility
{
    /// <summary>
    /// Ordered from the weakest state to the strongest, so the values can be compared.
    /// </summary>
    public enum WifiSignalStrength : int
    {
        AirplaneMode,
        NoSignal,
        Week,
        Medium,
        Good
    }
}
