/*
 * Immutable pair of package name and name implementing IAppUniqueInfo; Name is null when only a
 * package name is given.
 */
namespace Com.TalmeRex.Launcher.WinX.Data.App
{
    public class AppUniqueInfo : IAppUniqueInfo
    {
        public string PackageName { get; }
        public string Name { get; }

        public AppUniqueInfo(string packageName, string name = null)
        {
            PackageName = packageName;
            Name = name;
        }
    }
}
