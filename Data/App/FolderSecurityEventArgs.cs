/*
 * Event arguments pairing a package name with a security flag, both fixed at construction.
 */
using System;

namespace Com.TalmeRex.Launcher.WinX.Data.App
{

    public class FolderSecurityEventArgs : EventArgs
    {
        public string PackageName { get; private set; }
        public bool IsSecure { get; private set; }

        public FolderSecurityEventArgs(string packageName, bool isSecure)
        {
            PackageName = packageName;
            IsSecure = isSecure;
        }
    }
}
