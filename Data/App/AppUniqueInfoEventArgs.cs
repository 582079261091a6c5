/*
 * Event arguments carrying one app identity as IAppUniqueInfo, set once through the constructor.
 */
using System;

namespace Com.TalmeRex.Launcher.WinX.Data.App
{
    public class AppUniqueInfoEventArgs : EventArgs
    {
        public IAppUniqueInfo AppUniqueInfo { get; private set; }

        public AppUniqueInfoEventArgs(IAppUniqueInfo appUniqueInfo)
        {
            AppUniqueInfo = appUniqueInfo;
        }
    }
}
