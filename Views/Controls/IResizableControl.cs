/*
 * Contract for a control resized from a dialog: capability flags for smooth resizing, width
 * changes and size reset, plus callbacks for launch, dismissal, the four arrow presses and reset.
 */
namespace Com.TalmeRex.Launcher.WinX.Views.Controls
{
    public interface IResizableControl
    {
        bool SupportSmoothResize { get; }
        bool IsWidthChangeable { get; }
        bool SupportsResettingSize { get; }
        void OnDialogLaunch();
        void OnPressDownArrow();
        void OnPressLeftArrow();
        void OnPressRightArrow();
        void OnDialogDismiss();
        void OnPressUpArrow();
        void OnResetSize();
    }
}
