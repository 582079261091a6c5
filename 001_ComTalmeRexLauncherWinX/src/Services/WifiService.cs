using Android.Content;
using Android.Net;
using Android.Net.Wifi;
using Android.Provider;
using Com.TalmeRex.Launcher.WinX.Data;
using Com.TalmeRex.Launcher.WinX.Data.Settings;
using Com.TalmeRex.Launcher.WinX.Data.Wifi;
using Com.TalmeRex.Launcher.WinX.Utility;
using Java.Net;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Com.TalmeRex.Launcher.WinX.Services
{
    /// <summary>
    /// Scans nearby networks and raises WifiConnectionsRefreshed when results arrive through
    /// WifiReceiver.
    /// </summary>
    public class LauncherWifiService
    {
        private readonly Context context;
        private readonly WifiReceiver wifiReceiver;
        private readonly ConnectivityManager connectivityManager;
        public WifiManager WifiManager { get; private set; }

        public List<WifiNetwork> WiFiNetworks { get; private set; }
        public event WifiConnectionsRefreshedEventHandler WifiConnectionsRefreshed;

        public LauncherWifiService(Context ctx)
        {
            context = ctx;
            WifiManager = (WifiManager)context.GetSystemService(Context.WifiService);
            connectivityManager = (ConnectivityManager)context.GetSystemService(Context.ConnectivityService);
            wifiReceiver = new WifiReceiver(this);
            // The receiver stays registered until OnDestroy, which must be called to unregister
            // it.
            context.RegisterReceiver(wifiReceiver, new IntentFilter(WifiManager.ScanResultsAvailableAction));
        }

        /// <summary>
        /// Clears the list at once; filled results only come back asynchronously through the
        /// broadcast.
        /// </summary>
        public void GetWifiNetworks()
        {
            WiFiNetworks = new List<WifiNetwork>();
            WifiManager.StartScan();
        }

        public bool IsAirplaneModeOn()
        {
            // Reads Global setting names through Settings.System; a missing value defaults to 0,
            // meaning off.
            return Android.Provider.Settings.System.GetInt(context.ContentResolver, Android.Provider.Settings.Global.AirplaneModeOn, 0) == 1;
        }
        
        public bool IsWifiOn()
        {
            return Android.Provider.Settings.System.GetInt(context.ContentResolver, Android.Provider.Settings.Global.WifiOn, 0) == 1;
        }

        public void LaunchAirplanModeSettings()
        {
            var intent = new Intent(Android.Provider.Settings.ActionAirplaneModeSettings);
            // The context must be a MainActivity here or the cast throws.
            var ctx=(MainActivity)context;
            ctx.StartActivityForResult(intent, 0);
        }

        public void SetWifiSettings(bool turnOn)
        {
            WifiManager.SetWifiEnabled(turnOn);
        }

        public WifiNetwork GetCurrentNetWork()
        {
            NetworkInfo networkInfo = connectivityManager.ActiveNetworkInfo;

            if (networkInfo == null || networkInfo.Type != ConnectivityType.Wifi)
            {
                return null;
            }

            WifiInfo wifiInfo = WifiManager.ConnectionInfo;

            WifiNetwork currentNetwork = null;

            if (wifiInfo != null)
            {
                var ssid = wifiInfo.SSID;
                
                if (!string.IsNullOrEmpty(ssid))
                {
                    // The platform wraps the SSID in quotes; one character is trimmed from each
                    // end, so "Home" becomes Home.
                    ssid = ssid.Remove(0, 1); //Remove " around ssid
                    ssid = ssid.Remove(ssid.Length - 1, 1);
                }

                currentNetwork = new WifiNetwork()
                {
                    Ssid = ssid,
                    SignalLevel = wifiInfo.Rssi,
                    SignalStrength = Utilities.GetSignalStrength(wifiInfo.Rssi)
                };
            }

            return currentNetwork;
        }

        public void OnDestroy()
        {
            context.UnregisterReceiver(wifiReceiver);
        }

        public void SetWifiNetworks(List<WifiNetwork> wiFiNetworks)
        {
            WiFiNetworks = wiFiNetworks;
            OnWifiConnectionsRefreshed(WiFiNetworks);
        }

        private void OnWifiConnectionsRefreshed(List<WifiNetwork> WiFiNetworks)
        {
            WifiConnectionsRefreshed?.Invoke(this, new WifiNetworksPopulatedEventArgs(WiFiNetworks));
        }

        public delegate void WifiConnectionsRefreshedEventHandler(object sender, WifiNetworksPopulatedEventArgs e);
    }

    class WifiReceiver : BroadcastReceiver
    {
        private readonly LauncherWifiService wifiService;
        public WifiReceiver(LauncherWifiService wifiService)
        {
            this.wifiService = wifiService;
        }

        /// <summary>
        /// Merges scan results by SSID, keeping the strongest level per SSID, then sorts them.
        /// </summary>
        public override void OnReceive(Context context, Intent intent)
        {
            var wiFiNetworks = new List<WifiNetwork>();
            var currentNetworkConnection = wifiService.GetCurrentNetWork();
            
            foreach (var scanResults in wifiService.WifiManager.ScanResults)
            {
                // Hidden networks with no SSID are left out.
                if (string.IsNullOrEmpty(scanResults.Ssid))
                    continue;

                var level = Utilities.GetSignalStrength(scanResults.Level);

                var connected = scanResults.Ssid.Equals(currentNetworkConnection?.Ssid);
                var existingSsid = wiFiNetworks.Find(t => t.Ssid == scanResults.Ssid);
                if (existingSsid != null)
                {
                    // The connected flag follows the latest result for that SSID.
                    existingSsid.WifiConnected = connected;
                    // Levels are negative dBm, so the larger value is the stronger signal: -45
                    // replaces -70.
                    if (existingSsid.SignalLevel < scanResults.Level)
                    {
                        existingSsid.SignalLevel = scanResults.Level;
                        existingSsid.SignalStrength = level;
                    }
                }
                else
                {
                    wiFiNetworks.Add(new WifiNetwork
                    {
                        Ssid = scanResults.Ssid,
                        Rank = connected ? 0 : scanResults.Level,
                        SignalLevel = scanResults.Level,
                        WifiConnected = connected,
                        SignalStrength = level,
                        Security = Utilities.IsSecure(scanResults.Capabilities)
                    });
                }
            }

            var networks = wiFiNetworks.OrderByDescending(t => t.Rank).ToList();
            wifiService.SetWifiNetworks(networks);
        }
    }
}
