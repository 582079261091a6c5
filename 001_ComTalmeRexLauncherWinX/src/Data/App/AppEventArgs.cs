using System;
using Android.Content;

namespace Com.TalmeRex.Launcher.WinX.Data.App
{
    /// <summary>
    /// Event payload for a plain App.
    /// </summary>
    public class AppEventArgs : EventArgs
    {
        public App App { get; private set; }

        public AppEventArgs(App app)
        {
            App = app;
        }
    }
}
