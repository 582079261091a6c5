/*
 * The part of the interface that a colour setting applies to.
 */
namespace Com.TalmeRex.Launcher.WinX.Utility
{
    public enum ColorEntity
    {
        Desktop,
        Theme,
        Tiles
    }
}
