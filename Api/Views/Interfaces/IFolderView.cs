using Com.TalmeRex.Launcher.WinX.FileExplorer;

namespace Com.TalmeRex.Launcher.WinX.Api.Views.Interfaces
{
    /// <summary>
    /// A folder view exposing its navigation state and the id of its window.
    /// </summary>
    public interface IFolderView
    {
        /// <summary>
        /// This is a reference to WinXExplorer to know the state of the fileexplorer and the shell
        /// </summary>
        NavigationStep NavigationStep { get; }
        string WindowViewId { get; }
    }
}
