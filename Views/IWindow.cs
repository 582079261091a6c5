/*
 * Describes a window hosted in a WindowsViewLayout shell, exposing that shell, its MainActivity
 * and its id.
 */
using Android.Content;
using Android.Views;
using Com.TalmeRex.Launcher.WinX.Data.App;

namespace Com.TalmeRex.Launcher.WinX.Views
{
    public interface IWindow
    {
        MainActivity MainActivity { get; }

        WindowsViewLayout Shell { get; }

        string WindowViewId { get; }

        /// <summary>
        /// Supplies the shell, the window id and any extra arguments.
        /// </summary>
        void Initialize(WindowsViewLayout shell, string windowId, params object[] input);

        void OnViewClosed();
    }
}
