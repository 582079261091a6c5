/*
 * Colour scheme choice: a fixed dark or light scheme, or System.
 */
namespace Com.TalmeRex.Launcher.WinX.Utility
{
    public enum ColorScheme
    {
        Dark,
        Light,
        System
    }
}
