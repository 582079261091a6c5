/*
 * A pinned app control that also carries a recently-used flag.
 */
using Com.TalmeRex.Launcher.WinX.Utility;

namespace Com.TalmeRex.Launcher.WinX.Api.Views.Interfaces
{
    public interface ITiledAppControl : IPinnedAppControl
    {
        bool IsRecentlyUsedApp { get; set; }
    }
}
