using Android.Graphics.Drawables;

namespace Com.TalmeRex.Launcher.WinX.Data
{
    /// <summary>
    /// A menu entry for an app shortcut: the app's package, the shortcut id and its icon.
    /// </summary>
    public class PopupMenuItemDataDynamic : PopupMenuItemDataBase
    {
        public string ShortcutPackage { get; set; }

        public string ShortcutId { get; set; }

        public Drawable Icon { get; set; }
    }
}
