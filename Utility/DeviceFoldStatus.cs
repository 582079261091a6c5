/*
 * Fold state of a foldable device, from closed through half open to fully open.
 */
namespace Com.TalmeRex.Launcher.WinX.Utility
{
    public enum DeviceFoldStatus
    {
        Closed,
        FullOpen,
        HalfOpen
    }
}
