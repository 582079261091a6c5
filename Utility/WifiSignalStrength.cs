/*
 * Wi-Fi signal level, ranging from airplane mode and no signal up to good.
 */
namespace Com.TalmeRex.Launcher.WinX.Utility
{
    public enum WifiSignalStrength
    {
        AirplaneMode,
        NoSignal,
        Week,
        Medium,
        Good
    }
}
