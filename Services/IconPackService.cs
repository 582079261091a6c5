namespace Com.TalmeRex.Launcher.WinX.Services
{
    /// <summary>
    /// Icon packs and the per-app icon and label overrides.
    /// </summary>
    public partial class IconPackService
    {
        /// <summary>
        /// The key of an app in the custom metadata: package name and activity name, as a
        /// component is written.
        /// </summary>
        public static string CreateKeyForDictionary(string packageName, string name)
        {
            return $"{packageName}/{name}";
        }
    }
}
