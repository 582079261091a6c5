/*
 * Event argument that carries the Wi-Fi network found to be current after a refresh, set once at
 * construction.
 */
using System;

namespace Com.TalmeRex.Launcher.WinX.Data.Wifi
{
    public class CurrentWifiNetworkRefreshedEventArgs : EventArgs
    {
        public WifiNetwork CurrentWifiNetwork { get; private set; }

        public CurrentWifiNetworkRefreshedEventArgs(WifiNetwork currentWifiNetwork)
        {
            CurrentWifiNetwork = currentWifiNetwork;
        }
    }
}
