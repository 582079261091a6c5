/*
 * Whether a contacts list shows every contact or only the favourites.
 */
namespace Com.TalmeRex.Launcher.WinX.Utility
{
    public enum ContactsDisplayFlag
    {
        All,
        Favorite,
    }
}
