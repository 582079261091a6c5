/*
 * Adds a parent id and calls for label visibility and label colour to the base app control
 * contract.
 */
using Com.TalmeRex.Launcher.WinX.Utility;

namespace Com.TalmeRex.Launcher.WinX.Api.Views.Interfaces
{
    public interface IDesktopAppControlBase : IAppControlBase
    {
        string ParentId { get; }
        void UpdateLabelVisibility(bool visible);
        void ChangeLabelColor(bool darkColor);
        AppType AppType { get; }
    }
}
