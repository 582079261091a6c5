/*
 * Rotation angles whose numeric values equal degrees, so a cast to int gives the angle directly.
 */
namespace Com.TalmeRex.Launcher.WinX.Utility
{

    public enum LiveWallpaperRotation
    {
        ZeroDegrees = 0,
        NintyDegrees = 90,
        HundredEightyDegrees = 180,
        TwoHundredSeventyDegrees = 270
    }
}
