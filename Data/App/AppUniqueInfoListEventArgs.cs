/*
 * Event arguments carrying a sequence of app identities; being an IEnumerable, it may be lazy and
 * re-run each time it is enumerated.
 */
using System;
using System.Collections.Generic;

namespace Com.TalmeRex.Launcher.WinX.Data.App
{
    public class AppUniqueInfoListEventArgs : EventArgs
    {
        public IEnumerable<IAppUniqueInfo> AppUniqueInfoList { get; private set; }

        public AppUniqueInfoListEventArgs(IEnumerable<IAppUniqueInfo> appUniqueInfoList)
        {
            AppUniqueInfoList = appUniqueInfoList;
        }
    }
}
