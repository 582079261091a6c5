/*
 * Physical form of the device: flat, folding, or with a hinge.
 */
namespace Com.TalmeRex.Launcher.WinX.Utility
{
    public enum DeviceType
    {
        Flat,
        FoldType,
        HingeType
    }
}
