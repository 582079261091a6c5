/*
 * Wraps the Wi-Fi, connectivity and NFC system services for the main activity: state checks, Wi-Fi
 * and airplane-mode settings, and a list of nearby networks. GetWifiNetworks only starts a scan.
 * The WifiReceiver, registered in the constructor for scan-results broadcasts, reads the results,
 * merges access points by SSID, marks the connected one, sorts them and calls SetWifiNetworks.
 * SetWifiNetworks stores the list and raises WifiConnectionsRefreshed. The receiver reaches the
 * service through MainActivityBase.MainActivityInstance.LauncherWifiService, not a stored
 * reference. Unregister or OnDestroy removes the receiver, and Dispose drops the references and
 * event subscribers.
 */
using Android.Content;
using Android.Net;
using Android.Net.Wifi;
using Android.Nfc;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Com.TalmeRex.Launcher.WinX.Api;
using Com.TalmeRex.Launcher.WinX.Data.Wifi;
using Com.TalmeRex.Launcher.WinX.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
namespace Com.TalmeRex.Launcher.WinX.Services
{
    public class LauncherWifiService : IDisposable
    {
        public delegate void WifiConnectionsRefreshedEventHandler(object sender, WifiNetworksPopulatedEventArgs e);

        public event WifiConnectionsRefreshedEventHandler WifiConnectionsRefreshed;

        /// <summary>
        /// Starts empty. SetWifiNetworks replaces the reference rather than copying into it.
        /// </summary>
        public List<WifiNetwork> WiFiNetworks { get; private set; }


        private MainActivityBase mainActivity;

        private WifiReceiver wifiReceiver;
        private ConnectivityManager connectivityManager;
        private bool disposedValue;
        private WifiManager wifiManager;
        private NfcManager nfcManager;

        public WifiManager WifiManager => wifiManager;

        /// <summary>
        /// Failures are reported through SendEmailForBenignException, and any managers not yet
        /// obtained stay null. The public methods null-check wifiManager and nfcManager for that
        /// reason.
        /// </summary>
        public LauncherWifiService(MainActivityBase mainActivity)
        {
            try
            {
                this.mainActivity = mainActivity;
                WiFiNetworks = new List<WifiNetwork>();
                wifiManager = (WifiManager)this.mainActivity.ApplicationContext.GetSystemService(Context.WifiService);
                nfcManager = (NfcManager)mainActivity.ApplicationContext.GetSystemService(Context.NfcService);
                connectivityManager = (ConnectivityManager)this.mainActivity.GetSystemService(Context.ConnectivityService);
                wifiReceiver = new WifiReceiver();
                // The receiver listens only for scan-results broadcasts. Connection changes alone
                // do not refresh the list.
                this.mainActivity.RegisterReceiver(wifiReceiver, new IntentFilter(WifiManager.ScanResultsAvailableAction));
            }
            catch (Exception ex)
            {
                BaseUtilities.SendEmailForBenignException(this.mainActivity, ex, "LauncherWifiService construtor.");
            }
        }

        /// <summary>
        /// Results arrive asynchronously through WifiReceiver, not from this call. Exceptions from
        /// StartScan are swallowed.
        /// </summary>
        public void GetWifiNetworks()
        {
            try
            {
                wifiManager?.StartScan();
            }
            catch
            { }
        }

        public bool IsAirplaneModeOn()
        {
            // A stored value of 1 means on. A missing setting reads as 0, so it counts as off.
            return Settings.Global.GetInt(mainActivity.ContentResolver, Settings.Global.AirplaneModeOn, 0) == 1;
        }

        public bool IsNFCAvailableOnDevice() //whether device actually has an NFC chip
        {
            // Checks only that an adapter exists. IsNFCModeOn additionally requires it to be
            // enabled.
            return nfcManager != null && nfcManager.DefaultAdapter != null;
        }

        public bool IsNFCModeOn()
        {
            NfcAdapter adapter = nfcManager?.DefaultAdapter;
            return adapter != null && adapter.IsEnabled;
        }

        public bool IsWifiOn()
        {
            return (wifiManager != null && wifiManager.IsWifiEnabled);
        }

        public void LaunchAirplanModeSettings()
        {
            Intent settingsIntent = new Intent(Android.Provider.Settings.ActionAirplaneModeSettings); //"android.settings.AIRPLANE_MODE_SETTINGS"
            settingsIntent.SetFlags(ActivityFlags.NewTask);
            // The first attempt shows no error message. If it fails, the general wireless settings
            // screen is tried with an error message resource.
            if (!this.mainActivity.TryStartActivity(settingsIntent, null, "LaunchAirplanModeSettings", false))
            {
                settingsIntent = new Intent(Android.Provider.Settings.ActionWirelessSettings); //"android.settings.WIRELESS_SETTINGS"
                settingsIntent.SetFlags(ActivityFlags.NewTask);
                this.mainActivity.TryStartActivity(settingsIntent, Resource.String.quick_action_errorMessage, "LaunchAirplanModeSettings", true);
            }
        }

        public void WifiSettingsToggle()
        {
            try
            {
                // Below API 29 the state is flipped directly, and only when the write-settings
                // check passes. On 29 and later the system Wi-Fi panel opens and the user toggles
                // it. Any exception is swallowed.
                if ((int)Build.VERSION.SdkInt < 29) //"This is only enabled for non-privileged apps targeting SDK version 28 (Pie) or lower"
                {

                    if (wifiManager != null && this.mainActivity.PermissionsManager.CheckSystemWritePermission())
                    {
                        if (wifiManager.IsWifiEnabled)
                        {
                            wifiManager.SetWifiEnabled(false);
                        }
                        else
                        {
                            wifiManager.SetWifiEnabled(true);
                        }
                    }
                }
                else
                {
                    Intent wifiSettings = new Intent(Settings.Panel.ActionWifi);
                    this.mainActivity.TryStartActivity(wifiSettings, null, null, false);
                }
            }
            catch
            { }
        }

        /// <summary>
        /// Sets Wi-Fi to the given state. Apps can only do that below API 29; from 29 on the
        /// system Wi-Fi panel is opened, as in WifiSettingsToggle.
        /// </summary>
        public void SetWifiSettings(bool turnOn)
        {
            try
            {
                if ((int)Build.VERSION.SdkInt < 29)
                {
                    if (wifiManager != null && this.mainActivity.PermissionsManager.CheckSystemWritePermission())
                    {
                        wifiManager.SetWifiEnabled(turnOn);
                    }
                }
                else if (IsWifiOn() != turnOn)
                {
                    // On API 29 and later the panel opens only when the state differs, so
                    // SetWifiSettings(true) with Wi-Fi already on does nothing.
                    this.mainActivity.TryStartActivity(new Intent(Settings.Panel.ActionWifi), null, null, false);
                }
            }
            catch (Exception ex)
            {
                Android.Util.Log.Error("TalmeRexWinX_" + typeof(LauncherWifiService).Name, $"SetWifiSettings. Exception: {ex}");
            }
        }

        /// <summary>
        /// Returns null unless the active network uses Wi-Fi. API 23 and later check transport
        /// capabilities; older versions check the NetworkInfo type.
        /// </summary>
        public WifiNetwork GetCurrentNetWork()
        {
            if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
            {
                Network activeNetwork = connectivityManager.ActiveNetwork;

                if (activeNetwork == null) return null;

                NetworkCapabilities networkCapabilities = connectivityManager.GetNetworkCapabilities(activeNetwork);

                if (networkCapabilities == null)
                    return null;

                if (!networkCapabilities.HasTransport(TransportType.Wifi))
                    return null;
            }
            else
            {
                NetworkInfo activeNetwork = connectivityManager.ActiveNetworkInfo;
                if (activeNetwork == null || activeNetwork.Type != ConnectivityType.Wifi)
                    return null;
            }

            // ConnectionInfo supplies the SSID and RSSI of the current connection.
            var connectionInfo = wifiManager.ConnectionInfo;

            WifiNetwork connectedNetwork = null;
            if (connectionInfo != null)
            {
                string ssid = connectionInfo.SSID;

                if (ssid?.Length > 1 && ssid.StartsWith("\"") && ssid.EndsWith("\""))
                {
                    // A UTF-8 SSID is reported in double quotes, which are stripped. For example,
                    // "\"Home\"" becomes "Home"; a name reported as hex keeps all its characters.
                    ssid = ssid.Remove(0, 1);
                    ssid = ssid.Remove(ssid.Length - 1, 1);
                }

                // SignalLevel holds the raw RSSI in dBm, and SignalStrength is derived from it by
                // the GetSignalStrength extension.
                connectedNetwork = new WifiNetwork()
                {
                    Ssid = ssid,
                    SignalLevel = connectionInfo.Rssi,
                    SignalStrength = connectionInfo.Rssi.GetSignalStrength()
                };
            }

            return connectedNetwork;
        }

        /// <summary>
        /// Exceptions are swallowed, so calling this a second time after the receiver is already
        /// unregistered is harmless.
        /// </summary>
        public void Unregister()
        {
            try
            {
                mainActivity.UnregisterReceiver(wifiReceiver);
            }
            catch { }
        }

        public void OnDestroy()
        {
            Unregister();
        }

        public void SetWifiNetworks(List<WifiNetwork> wiFiNetworks)
        {
            // The old list is cleared before the reference is replaced, so anyone still holding
            // it, such as earlier event args, sees it empty.
            WiFiNetworks.Clear();
            WiFiNetworks = wiFiNetworks;
            OnWifiConnectionsRefreshed(WiFiNetworks);
        }

        private void OnWifiConnectionsRefreshed(List<WifiNetwork> wifiNetworks)
        {
            WifiConnectionsRefreshed?.Invoke(this, new WifiNetworksPopulatedEventArgs(wifiNetworks));
        }

        /// <summary>
        /// Clears references and subscribers only once. Unregistering the receiver is done
        /// separately, by Unregister.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    WifiConnectionsRefreshed = null;
                    wifiReceiver = null;
                    wifiManager = null;
                    connectivityManager = null;
                    nfcManager = null;
                    WiFiNetworks?.Clear();
                    mainActivity = null;
                }

                disposedValue = true;
            }
        }

        /// <summary>
        /// Returns an empty list when no WifiManager was obtained. WifiReceiver treats an exception
        /// here as a missing location permission.
        /// </summary>
        internal IList<ScanResult> GetWifiScanResults()
        {
            if (wifiManager == null) return new List<ScanResult>();

            return wifiManager.ScanResults;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }

    /// <summary>
    /// Builds the network list from each scan-results broadcast and hands it to the service.
    /// </summary>
    class WifiReceiver : BroadcastReceiver
    {
        private LauncherWifiService WifiService => MainActivityBase.MainActivityInstance.LauncherWifiService;
        public WifiReceiver()
        { }

        public override void OnReceive(Context context, Intent intent)
        {
            try
            {
                List<WifiNetwork> wifiNetworks = new List<WifiNetwork>();
                // The connected network is read first so that each scan result can be compared
                // with its SSID.
                var connectedNetwork = WifiService.GetCurrentNetWork();
                IList<ScanResult> scanResults = new List<ScanResult>();
                try
                {
                    scanResults = WifiService.GetWifiScanResults();
                }
                catch (Exception)
                {
                    // The toast and the permission request happen only when the broadcast context
                    // is the main activity. Otherwise the list is built from no results.
                    if (context is MainActivityBase activity)
                    {
                        BaseUtilities.ShowToast(context, Resource.String.Permission_justification_location_from_wifiView);
                        activity.PermissionsManager.CheckLocationPermission(PermissionsManager.LocationPermissionRequestIdFromWifiView);
                    }
                }
                foreach (var scanResult in scanResults)
                {
                    // Results with an empty SSID, such as hidden networks, are skipped.
                    if (string.IsNullOrEmpty(scanResult.Ssid)) continue;

                    var signalStrength = scanResult.Level.GetSignalStrength();
                    // Equals against a null SSID gives false, so with no Wi-Fi connection no entry
                    // is marked connected.
                    bool bIsCurrentNetWork = scanResult.Ssid.Equals(connectedNetwork?.Ssid);
                    // Several access points can share one SSID. They are merged into one entry
                    // that keeps the strongest level, and its Rank follows that level.
                    var foundNetwork = wifiNetworks.Find(t => t.Ssid == scanResult.Ssid);

                    if (foundNetwork != null)
                    {
                        foundNetwork.WifiConnected = bIsCurrentNetWork;
                        //Find the strongest signal 
                        if (foundNetwork.SignalLevel < scanResult.Level) //higher meaning stronger (dBm values are negative, so strongest signal is closer to zero)
                        {
                            foundNetwork.SignalLevel = scanResult.Level;
                            foundNetwork.SignalStrength = signalStrength;
                            // Rank is the level in dBm, or 0 for the connected network. For
                            // example, connected at -70 with others at -50 and -80 sorts as 0,
                            // -50, -80, so the connected network comes first.
                            foundNetwork.Rank = bIsCurrentNetWork ? 0 : scanResult.Level;
                        }
                    }
                    else
                    {
                        // Security is taken from the first access point seen for this SSID and is
                        // not updated by later duplicates.
                        wifiNetworks.Add(new WifiNetwork()
                        {
                            Ssid = scanResult.Ssid,
                            Rank = bIsCurrentNetWork ? 0 : scanResult.Level,
                            SignalLevel = scanResult.Level,
                            WifiConnected = bIsCurrentNetWork,
                            SignalStrength = signalStrength,
                            Security = BaseUtilities.GetWifiSecurity(scanResult.Capabilities)
                        });
                    }
                }


                var sortedNetworks = wifiNetworks.OrderByDescending(t => t.Rank).ToList();

                // Any exception in the receiver is swallowed, so a failed broadcast leaves the
                // previous list and raises no event.
                WifiService.SetWifiNetworks(sortedNetworks);
            }
            catch
            { }
        }

    }
}
