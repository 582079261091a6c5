namespace Com.TalmeRex.Launcher.WinX.Api.Views.Interfaces
{
    /// <summary>
    /// An app control that stands for a folder.
    /// </summary>
    public interface IFolderedAppControl : IDesktopAppControlBase
    {
    }
}
