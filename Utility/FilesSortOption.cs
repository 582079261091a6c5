/*
 * Sort order for file lists by date, name or size, each ascending or descending.
 */
namespace Com.TalmeRex.Launcher.WinX.Utility
{
    public enum FilesSortOption
    {
        DateDescending,
        DateAscending,
        NameAscending,
        NameDescending,
        SizeAscending,
        SizeDescending
    }
}
