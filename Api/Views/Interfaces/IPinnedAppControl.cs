namespace Com.TalmeRex.Launcher.WinX.Api.Views.Interfaces
{
    /// <summary>
    /// An app control pinned to the taskbar or the start panel.
    /// </summary>
    public interface IPinnedAppControl : IDesktopAppControlBase
    {
    }
}
