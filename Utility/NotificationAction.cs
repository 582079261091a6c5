/*
 * Whether a notification event reports a posting or a removal.
 */
namespace Com.TalmeRex.Launcher.WinX.Utility
{
    public enum NotificationAction
    {
        Posted, Removed
    }
}
