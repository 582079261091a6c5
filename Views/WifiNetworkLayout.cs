/*
 * A list row that shows one Wi-Fi network. Initialize fills the title, the description, the
 * secure-icon text and the signal icon from a WifiNetwork, then stores the network and its
 * connected flag and hooks the connect button. Setting Checked marks the row selected and shows
 * the connect button only while the row is checked, labelled according to Connected. A click hides
 * the wifiView panel and asks the host to open the system Wi-Fi settings. Initialize and the click
 * handler cast Context to MainActivity, so the row must live in that activity.
 */
using System;
using AndroidX.ViewPager2.Widget;
using Com.TalmeRex.Launcher.WinX.Data;
using Com.TalmeRex.Launcher.WinX.Data.Wifi;
using Com.TalmeRex.Launcher.WinX.Utility;
using Android.Content;
using Android.Graphics;
using Android.Net.Wifi;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Java.Lang;
using Boolean = System.Boolean;
using Exception = System.Exception;

namespace Com.TalmeRex.Launcher.WinX.Views

{
    public class WifiNetworkLayout : LinearLayout

    {
        private static readonly string TAG = "TalmeRexWinX_" + typeof(WifiNetworkLayout).Name;
        private bool isDisposed;
        /// <summary>
        /// Backing field for Checked. It takes the new value even after disposal.
        /// </summary>
        private bool checkedBool;
        private Controls.IconizedButton connectButton;
        private Controls.IconizedButton wifiConnectButton;
        /// <summary>
        /// Read by the Checked setter to choose the button label. Initialize sets Checked before
        /// Connected, so that first label uses the earlier Connected value.
        /// </summary>
        public bool Connected { get; set; }

        public bool Checked
        {
            get
            {
                return checkedBool;
            }
            set
            {
                checkedBool = value;

                // After disposal the value is still stored, but the views are left alone because
                // the button wrappers may already be disposed.
                if (isDisposed)
                    return;

                Selected = value;

                // Looked up by the same id that Initialize uses for connectButton, so both fields
                // refer to one button.
                wifiConnectButton = FindViewById<Controls.IconizedButton>(Resource.Id.buttonConnect);

                wifiConnectButton.ButtonText = Connected
                    ? Context.GetString(Resource.String.button_title_connected)
                    : Context.GetString(Resource.String.button_title_connected_select);

                // For example, Checked = false hides the button whatever Connected says.
                wifiConnectButton.Visibility = checkedBool ? ViewStates.Visible : ViewStates.Gone;
            }
        }

        public WifiNetwork WifiConnection { get; internal set; }

        public WifiNetworkLayout(Context context) : base(context)
        {

        }

        public WifiNetworkLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {

        }

        public WifiNetworkLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {

        }

        protected WifiNetworkLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {

        }

        public void ConnectButton_Click(System.Object sender, EventArgs e)
        {
            // The panel is hidden first, so it is already gone when the settings screen is
            // dismissed.
            WifiViewLayout wifiViewLayout = ((MainActivity)Context).FindViewById<WifiViewLayout>(Resource.Id.wifiView);
            wifiViewLayout.Visibility = ViewStates.Gone;

            ((MainActivity)Context).TryStartActivityForResult(new Intent(Settings.ActionWifiSettings), 0, Resource.String.message_wifi_settings, nameof(ConnectButton_Click), true);
        }

        public void Initialize(WifiNetwork wifiConnection)
        {
            Log.Info(TAG, "Inside Initialize");

            // Clears the selection and hides the button, so a row that is initialized again starts
            // unselected.
            Checked = false;

            var textViewTitle = FindViewById<TextView>(Resource.Id.textViewTitle);
            textViewTitle.Text = wifiConnection.Ssid;

            // A connected network adds its prefix and the security text follows. For example, a
            // connected secured network gives the wifi_connected text, a comma, then the
            // wifi_secured text.
            string networkDescription = string.Empty;

            var mainActivity = (MainActivity)Context;
            if (wifiConnection.WifiConnected)
            {
                networkDescription = $"{mainActivity.GetString(Resource.String.wifi_connected)}, ";
            }

            Connected = wifiConnection.WifiConnected;
            WifiConnection = wifiConnection;            

            networkDescription += wifiConnection.Security == WifiSecurity.Open
                ? mainActivity.GetString(Resource.String.wifi_open)
                : mainActivity.GetString(Resource.String.wifi_secured);

            var secureIcon = FindViewById<Controls.CustomFontTextView>(Resource.Id.secureIcon);
            // The icon text is set only for open networks; secured networks get an empty string.
            secureIcon.Text = wifiConnection.Security == WifiSecurity.Open ? mainActivity.GetString(Resource.String.wifi_secure_open_icon) : string.Empty;

            var descriptionView = FindViewById<TextView>(Resource.Id.textViewDescription);
            descriptionView.Text = networkDescription;

            // Wifi Signal Strength Icon

            var wifiStrengthView = FindViewById<Controls.CustomFontTextView>(Resource.Id.wifiSignalStrength);
            wifiStrengthView.Text = Utilities.GetIconTextForWifiSignal(wifiConnection.SignalStrength);

            connectButton = FindViewById<Controls.IconizedButton>(Resource.Id.buttonConnect);
            // Removed first, so a row initialized again keeps one handler and one click opens
            // settings once.
            connectButton.Click -= ConnectButton_Click;
            connectButton.Click += ConnectButton_Click;
        }

        protected override void Dispose(Boolean disposing)
        {
            if (disposing)
            {
                // Set first so that any later Checked write stops before touching the views.
                isDisposed = true;

                Log.Debug(TAG, "Disposing");

                if (connectButton != null)
                    connectButton.Click -= ConnectButton_Click;                

                wifiConnectButton?.Dispose();
                connectButton?.Dispose();

                Log.Debug(TAG, "Disposed");
            }

            // The base class is called on both the disposing and the finalizer paths.
            base.Dispose(disposing);
        }
    }
}
