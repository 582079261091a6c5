/*
 * Lists Wi-Fi networks in the taskbar panel. Each population subscribes once to the service's
 * WifiConnectionsRefreshed event and asks for the networks. The answer arrives later through that
 * event, which rebuilds all rows in a dedicated container. Row clicks keep exactly one row
 * checked, and Dispose unsubscribes and disposes the rows.
 */
using System;
using System.Threading.Tasks;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Com.TalmeRex.Launcher.WinX.Data.Wifi;
using Com.TalmeRex.Launcher.WinX.Utility;

namespace Com.TalmeRex.Launcher.WinX.Views
{
    /// <summary>
    /// The Wi-Fi panel of the taskbar: each time it is shown it asks the Wi-Fi service for the
    /// networks and lists one WifiNetworkLayout row per network when they arrive. Tapping a row
    /// checks it, which shows its Connect button, and unchecks the others.
    /// </summary>
    public class WifiViewLayout : DynamicViewLayoutBase
    {
        private static readonly string TAG = "TalmeRexWinX_" + typeof(WifiViewLayout).Name;

        /// <summary>
        /// Holds only WifiNetworkLayout rows, which the cast in Row_Click relies on.
        /// </summary>
        private LinearLayout networksContainer;
        /// <summary>
        /// Guards against adding the handler again on every showing; a double subscription would
        /// rebuild the list twice per refresh.
        /// </summary>
        private bool subscribed;

        public WifiViewLayout(Context context) : base(context) { }
        public WifiViewLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public WifiViewLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected WifiViewLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        protected override int RecurringIntervalInMilliSeconds => 0;

        protected override void Initialize()
        {
            base.Initialize();
            // Keeping the rows in their own container lets RemoveRows clear them without touching
            // the panel's other children.
            networksContainer = new LinearLayout(Context) { Orientation = Orientation.Vertical };
            AddView(networksContainer, new LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent));
        }

        protected override Task OneTimePopulationWorkAsync()
        {
            try
            {
                var wifiService = MainActivityBase.LauncherWifiService;
                if (!subscribed)
                {
                    wifiService.WifiConnectionsRefreshed += WifiService_WifiConnectionsRefreshed;
                    subscribed = true;
                }

                // Nothing comes back here; the networks arrive through
                // WifiService_WifiConnectionsRefreshed.
                wifiService.GetWifiNetworks();
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"OneTimePopulationWorkAsync. Exception: {exception}");
            }

            return Task.CompletedTask;
        }

        protected override Task<bool> RecurringPopulationWorkAsync() => Task.FromResult(false);

        private void WifiService_WifiConnectionsRefreshed(object sender, WifiNetworksPopulatedEventArgs e)
        {
            try
            {
                // A refresh can arrive after the panel is disposed.
                if (IsDisposed || networksContainer == null)
                {
                    return;
                }

                RemoveRows();
                foreach (var network in e.WifiConnections)
                {
                    // The parent supplies the layout parameters, but attachToRoot is false, so the
                    // row is added explicitly below.
                    var row = (WifiNetworkLayout)LayoutInflater.From(Context).Inflate(Resource.Layout.wifi_network_item, networksContainer, false);
                    row.Initialize(network);
                    // Removed again in RemoveRows.
                    BaseUtilities.ConfigureAsyncButtonHandlers(row, Row_Click);
                    networksContainer.AddView(row);
                }
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"WifiService_WifiConnectionsRefreshed. Exception: {exception}");
            }
        }

        private void Row_Click(object sender, EventArgs e)
        {
            for (int i = 0; i < networksContainer.ChildCount; i++)
            {
                var row = (WifiNetworkLayout)networksContainer.GetChildAt(i);
                // Tapping the second of three rows leaves them unchecked, checked, unchecked.
                row.Checked = row == sender;
            }
        }

        private void RemoveRows()
        {
            // Going from the last index down keeps removal from shifting children that have not
            // been visited yet.
            for (int i = networksContainer.ChildCount - 1; i >= 0; i--)
            {
                var row = networksContainer.GetChildAt(i);
                BaseUtilities.RemoveButtonHandlers(row, Row_Click);
                networksContainer.RemoveViewAt(i);
                // The row is disposed only after its handler is removed and it is detached.
                row.Dispose();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The flag keeps the handler from being removed when it was never added.
                if (subscribed)
                {
                    MainActivityBase.LauncherWifiService.WifiConnectionsRefreshed -= WifiService_WifiConnectionsRefreshed;
                    subscribed = false;
                }

                if (networksContainer != null)
                {
                    RemoveRows();
                    networksContainer = null;
                }
            }

            base.Dispose(disposing);
        }
    }
}
