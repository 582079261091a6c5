/*
 * Categories of audio stream that the launcher tells apart.
 */
namespace Com.TalmeRex.Launcher.WinX.Utility
{
    public enum AudioType
    {
        Ringer,
        VoiceCall,
        Media,
        Notification,
        System
    }
}
