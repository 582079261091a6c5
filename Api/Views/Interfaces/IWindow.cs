/*
 * Contract for content hosted inside a shell window view. It is initialised with its shell, its id
 * and an input object, and can take new input later. It also receives back-press, close and
 * minimise callbacks.
 */
using System.Threading.Tasks;

namespace Com.TalmeRex.Launcher.WinX.Api.Views.Interfaces
{
    public interface IWindow
    {
        MainActivityBase MainActivity { get; }

        /// <summary>
        /// Reference to the shell widget
        /// </summary>
        IWindowView Shell { get; }

        string WindowViewId { get; }

        Task InitializeWindowAsync(IWindowView shell, string windowId, object input);

        Task UpdateWindowInputAsync(object input);

        void OnViewClosed();

        Task<bool> TryToActOnBackbuttonPressAsync();

        void OnMoveBackOrMinimizeShell();
    }
}
