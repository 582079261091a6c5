namespace Com.TalmeRex.Launcher.WinX.Utility
{
    /// <summary>
    /// The buttons of the quick action panel. LauncherSettings.SelectedQuickActions stores them as
    /// numbers, so existing values must keep their place.
    /// </summary>
    public enum QuickActionType
    {
        Search,
        Power_Solid,
        AndroidSettings_Solid,
        LockScreen_Solid,
        Wifi_Solid,
        Sound_Solid,
        Flashlight_Solid,
        ScreenOrientation_Solid,
        Notifications_Solid,
        WinXSettingsPanel_Solid,
        ScreensaverActivation_Solid
    }
}
