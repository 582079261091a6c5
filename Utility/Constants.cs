using Android.Content.PM;

namespace Com.TalmeRex.Launcher.WinX.Utility
{
    public static class Constants
    {
        /// <summary>
        /// Feature numbers are compared against a stored feature version to decide which one-time
        /// changes or prompts are due.
        /// </summary>
        public const int FeatureVersionForNewMyPCShortcut = 8;

        /// <summary>
        /// Last version No for which Window Images will be default ones
        /// </summary>
        public const int FeatureVersionForWin10ModernDefault = 7;

        /// <summary>
        /// Latest feature version require for feature update, which will prompt the user to launch the welcome screen
        /// </summary>
        public const int LatestFeatureVersion = 8;

        /// <summary>
        /// Start of the log tags of the launcher's classes.
        /// </summary>
        public const string LogTag = "TalmeRexWinX";


        public const string ReviewLauncherLink = "https://play.google.com/store/apps/details?id=com.TalmeRex.Launcher.WinX";

        public const string LauncherVersionExternalUrl = "https://www.launcher-updates.example/launcherversion.json";
    }
}
