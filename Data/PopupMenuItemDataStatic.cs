namespace Com.TalmeRex.Launcher.WinX.Data
{
    /// <summary>
    /// A menu entry from menu XML: its item id, keyboard shortcut text and icon glyph.
    /// </summary>
    public class PopupMenuItemDataStatic : PopupMenuItemDataBase
    {
        public int ResourceId { get; set; }

        public string ShortcutCommand { get; set; }

        public string IconText { get; set; }
    }
}
