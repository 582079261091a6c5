using Android.Content;
using System;

namespace Com.TalmeRex.Launcher.WinX.Data.App
{
    /// <summary>
    /// Event payload for an app placed on the desktop grid.
    /// </summary>
    public class DesktopAppEventArgs : EventArgs
    {
        public DesktopApp App { get; private set; }

        public DesktopAppEventArgs(DesktopApp app)
        {
            App = app;
        }
    }
}
