using System;
using System.Collections.Generic;

namespace Com.TalmeRex.Launcher.WinX.Data
{
    /// <summary>
    /// What a colour setting row shows and reports: its id, header text, the colours offered
    /// ("#AARRGGBB" strings), the chosen colour and the callback that stores a new one.
    /// </summary>
    public class ColorSettingData
    {
        public int Id { get; set; }

        public int HeaderTextResource { get; set; }

        public IList<string> InitialColorList { get; set; }

        public string SelectedColor { get; set; }

        public Action<int, string> CallbackFunction { get; set; }
    }
}
