namespace Com.TalmeRex.Launcher.WinX.Utility
{
    /// <summary>
    /// The numbers are set explicitly, so the order of members can change without changing their
    /// values.
    /// </summary>
    public enum AudioType
    {
        Ringer = 0,
        VoiceCall = 1,
        Media = 2,
        Notification = 3,
        System = 4,
    }
}
