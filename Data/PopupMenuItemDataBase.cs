namespace Com.TalmeRex.Launcher.WinX.Data
{
    /// <summary>
    /// One entry of an IconizedMenu: its title.
    /// </summary>
    public abstract class PopupMenuItemDataBase
    {
        public string Title { get; set; }
    }
}
