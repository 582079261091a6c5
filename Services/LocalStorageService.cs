using Com.TalmeRex.Launcher.WinX.Data.Settings;

namespace Com.TalmeRex.Launcher.WinX.Services
{
    /// <summary>
    /// The launcher's storage: LocalStorageServiceBase keeps everything in the activity's
    /// preferences and backup files; this class gives the defaults used when nothing is stored
    /// yet or after a reset.
    /// </summary>
    public class LocalStorageService : LocalStorageServiceBase
    {
        public LocalStorageService(MainActivityBase activity) : base(activity)
        {
        }

        /// <summary>
        /// A new object on every call, because loading changes the one it gets. The profile name
        /// is left empty so that loading fills in the localized default.
        /// </summary>
        public override LauncherAgnosticSettings DefaultLauncherAgnosticSettings
        {
            get => new LauncherAgnosticSettings();
        }

        /// <summary>
        /// A new object on every call. Sizes and colours stay unset here; loading replaces them
        /// with the screen's defaults and the first palette entries.
        /// </summary>
        public override LauncherSettings DefaultLauncherSettings
        {
            get => LauncherSettings.DefaultSettings;
        }
    }
}
