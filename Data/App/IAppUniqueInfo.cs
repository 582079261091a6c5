/*
 * Identifies an app by package name plus name; AppsCustomMetadata builds its dictionary keys from
 * these two values.
 */
namespace Com.TalmeRex.Launcher.WinX.Data.App
{
    public interface IAppUniqueInfo
    {
        string PackageName { get; }

        string Name { get; }
    }
}
