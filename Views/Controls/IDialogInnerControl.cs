/*
 * Implemented by content hosted in a dialog, so that it is told when the dialog is dismissed.
 */
namespace Com.TalmeRex.Launcher.WinX.Views.Controls
{
    public interface IDialogInnerControl
    {
        void OnDialogDismiss();
    }
}
