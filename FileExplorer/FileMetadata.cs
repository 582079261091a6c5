using Android.Graphics;
using Android.Graphics.Drawables;

namespace Com.TalmeRex.Launcher.WinX.FileExplorer
{
    /// <summary>
    /// Facts about a file or folder that arrive after its icon is shown: a thumbnail (bitmap,
    /// drawable or resource id), whether it is a folder, its child count and whether the details
    /// columns are hidden.
    /// </summary>
    public class FileMetadata
    {
        public Bitmap Bitmap { get; set; }

        public BitmapDrawable BitmapDrawable { get; set; }

        public int IconResource { get; set; }

        public bool IsFolder { get; set; }

        public int ChildCount { get; set; }

        public bool HideDetails { get; set; }
    }
}
