using Android.Views;
using Com.TalmeRex.Launcher.WinX.Data;
using Com.TalmeRex.Launcher.WinX.Utility;
using Com.TalmeRex.Launcher.WinX.Views.Controls;
using System.Threading.Tasks;

namespace Com.TalmeRex.Launcher.WinX.Api.Views.Interfaces
{
    /// <summary>
    /// Each window is a view, that hosts a struts for UI and has to one windows that can be hosted within it and have its own chrome. 
    /// This chrome has ability to be stretched, moved and do stuff like close, minimize 
    /// </summary>
    public interface IWindowView
    {
        /// <summary>
        /// Size, icon and name describe the window chrome, not the hosted content.
        /// </summary>
        ViewStates Visibility { get; set; }

        string WindowType { get; }

        IWindow ChildWindow { get; }

        WindowPegControl PegView { get; set; }

        int Width { get; }
        int Height { get; }
        string Icon { get; }

        string Name { get; }

        /// <summary>
        /// The side of the desktop this window is tied to, or None.
        /// </summary>
        DesktopAffiliation MyDesktopAffiliation { get; }
        /// <summary>
        /// Has to be called to intialize view
        /// </summary>
        /// <param name="mainActivity"></param>
        void Initialize(MainActivityBase mainActivity, string windowType, DesktopAffiliation desktopAffiliation);

        /// <summary>
        /// Re-applies the window layout for the current orientation.
        /// </summary>
        void ReOrientWindow();

        /// <summary>
        /// Called when the window is about to be closed
        /// </summary>
        void CloseView();

        void BringBack();

        void BringToFront();

        /// <summary>
        /// saveLocation controls whether the new position is kept.
        /// </summary>
        void SetLocation(WindowViewLocation value, bool saveLocation);

        /// <summary>
        /// Creates the child window of the given type and hosts it in this shell.
        /// </summary>
        Task AddScenarioViewAsync(string childViewType, string windowId, object input);

        void SetWindowLogo(string icon, string name);
    }
}
