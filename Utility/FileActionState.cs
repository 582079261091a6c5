/*
 * Outcome of a file operation, including empty-file, no-op and canceled results.
 */
namespace Com.TalmeRex.Launcher.WinX.Utility
{
    public enum FileActionState
    {
        NA,
        Succeeded,
        Failed,
        EmptyFile,
        NoOp,
        Canceled
    }
}
