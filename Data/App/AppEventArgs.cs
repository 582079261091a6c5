/*
 * Event arguments carrying one App, set once in the constructor.
 */
using System;

namespace Com.TalmeRex.Launcher.WinX.Data.App
{

    public class AppEventArgs : EventArgs
    {
        public App App { get; private set; }

        public AppEventArgs(App app)
        {
            App = app;
        }
    }
}
