/*
 * Security type of a Wi-Fi network: open, or one of two encryption schemes.
 */
namespace Com.TalmeRex.Launcher.WinX.Utility
{
    public enum WifiSecurity
    {
        Open,
        WPA,
        WEP
    }
}
