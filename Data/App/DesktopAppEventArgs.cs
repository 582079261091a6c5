/*
 * Event arguments carrying one DesktopApp, fixed at construction by a private setter.
 */
using System;

namespace Com.TalmeRex.Launcher.WinX.Data.App
{
    public class DesktopAppEventArgs : EventArgs
    {
        public DesktopApp App { get; private set; }

        public DesktopAppEventArgs(DesktopApp app)
        {
            App = app;
        }
    }
}
