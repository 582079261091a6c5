/*
 * What the launcher does in response to a configured gesture.
 */
namespace Com.TalmeRex.Launcher.WinX.Utility
{
    public enum GestureAction
    {
        NoAction,
        ShowStartPanel,
        ShowQuickAction,
        ShowSearchView,
        ShowAndroidStatusBar,
        ShowHiddenApps
    }
}
