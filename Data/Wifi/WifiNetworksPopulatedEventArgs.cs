/*
 * Event argument carrying a list of Wi-Fi networks, set once through the constructor and read-only
 * to handlers.
 */
using System;
using System.Collections.Generic;

namespace Com.TalmeRex.Launcher.WinX.Data.Wifi
{
    public class WifiNetworksPopulatedEventArgs : EventArgs
    {
        public List<WifiNetwork> WifiConnections { get; private set; }

        public WifiNetworksPopulatedEventArgs(List<WifiNetwork> connections)
        {
            WifiConnections = connections;
        }
    }
}
