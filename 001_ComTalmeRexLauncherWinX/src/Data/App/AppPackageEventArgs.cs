using System;

namespace Com.TalmeRex.Launcher.WinX.Data.App
{
    /// <summary>
    /// Carries only a package name, for events about a package rather than a loaded App.
    /// </summary>
    public class AppPackageEventArgs : EventArgs
    {
        public string PackageName { get; private set; }

        public AppPackageEventArgs(string packageName)
        {
            PackageName = packageName;
        }
    }
}
