namespace Com.TalmeRex.Launcher.WinX.Services
{
    /// <summary>
    /// This launcher's icon pack service; it uses the shared icon pack handling as it is.
    /// </summary>
    public class WinXIconPackService : IconPackService
    {
        public WinXIconPackService() : base()
        {
        }
    }
}
