/*
 * Lets callers read the desktop grid's cell size and switch to a desktop by id.
 */
namespace Com.TalmeRex.Launcher.WinX.Api.Views.Interfaces
{
    public interface IDesktopView
    {
        int GetCellWidth();
        int GetCellHeight();
        void GoToDesktop(int desktopId, bool forceNavigate = true);
    }
}
