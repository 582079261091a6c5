using System;
using Android.Graphics;

namespace Com.TalmeRex.Launcher.WinX.Data
{
    /// <summary>
    /// What an icon setting row shows and reports: its id, header text, default icon, the chosen
    /// image, the callback that stores a new image and whether the launcher restarts after it.
    /// </summary>
    public class IconChangeSettingData
    {
        public int Id { get; set; }

        public int HeaderTextResource { get; set; }

        public int DefaultIconResource { get; set; }

        public Bitmap CurrentImage { get; set; }

        public Action<int, Bitmap> CallbackFunction { get; set; }

        public bool StartLauncher { get; set; }
    }
}
