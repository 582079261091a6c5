/*
 * Event arguments carrying a single package name, fixed at construction by a private setter.
 */
using System;

namespace Com.TalmeRex.Launcher.WinX.Data.App
{

    public class AppPackageEventArgs : EventArgs
    {
        public string PackageName { get; private set; }

        public AppPackageEventArgs(string packageName)
        {
            PackageName = packageName;
        }
    }
}
