/*
 * What a create-new action makes, with None when nothing is chosen.
 */
namespace Com.TalmeRex.Launcher.WinX.Utility
{
    public enum CreateOption
    {
        None,
        Folder,
        TxtFile,
        WordFile,
        ExcelFile,
        PowerpointFile
    }
}
