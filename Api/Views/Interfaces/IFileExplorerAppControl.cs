/*
 * A foldered app control that also reports which kind of storage media it shows.
 */
using Com.TalmeRex.Launcher.WinX.Utility;

namespace Com.TalmeRex.Launcher.WinX.Api.Views.Interfaces
{
    public interface IFileExplorerAppControl : IFolderedAppControl
    {
        StorageMediaType StorageMediaType { get; }
    }
}
