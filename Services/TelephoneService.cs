/*
 * Tracks the phone's cellular state by subscribing, on construction, to Android's signal-strength,
 * data-connection, service-state and call-state callbacks and caching the latest signal level,
 * roaming flag and call state in properties. The callbacks only overwrite those properties, and
 * call-state changes also raise OnPhoneCallStateChanged. The label methods read the cached values
 * later to pick string resources for the status icon and text, checking airplane mode first
 * through the main activity's Wi-Fi service. GetSignalStrength queries the telephony manager
 * directly for registered cells, and the constructor uses it once to set HasCellService. The main
 * activity instance must already exist when this is constructed, because the telephony manager is
 * obtained through it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Timers;

using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Telephony;
using Android.Util;
using Com.TalmeRex.Launcher.WinX.Api;

using Debug = System.Diagnostics.Debug;

namespace Com.TalmeRex.Launcher.WinX.Services
{
    /// <summary>
    /// One entry per registered cell returned by GetSignalStrength, holding the ASU level and dBm
    /// reading read from that cell's signal-strength object.
    /// </summary>
    internal class CellStrength
    {
        public int AsuLevel { get; set; }
        public int Dbm { get; set; }
    }

    public class TelephoneService : PhoneStateListener
    {
        /// <summary>
        /// Log tag used by every log call in this class.
        /// </summary>
        static readonly string TAG = "TalmeRexWinX_" + typeof(TelephoneService).Name;
        TelephonyManager telephonyManager;

        /// <summary>
        /// Raised after CallState has been updated; the sender is this service and the arguments
        /// are empty.
        /// </summary>
        public event EventHandler OnPhoneCallStateChanged;

        /// <summary>
        /// Read from the static instance on every access rather than stored, so it reflects
        /// whatever MainActivityBase.MainActivityInstance holds at call time.
        /// </summary>
        MainActivityBase MainActivity => MainActivityBase.MainActivityInstance;

        public string CarrierName => telephonyManager.NetworkOperatorName;

        /// <summary>
        /// Sampled once when the listener subscribes; it is not refreshed later.
        /// </summary>
        public bool HasCellService { get; private set; }

        public string DataNetworkType
        {
            get
            {
                // Returns the name of the telephony manager's current network type enum value as
                // text.
                return telephonyManager.NetworkType.ToString();
            }
        }

        /// <summary>
        /// Constructor used by the Xamarin.Android runtime to wrap an existing Java peer; it does
        /// no subscription.
        /// </summary>
        protected TelephoneService(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public TelephoneService()
        {
            TelephoneServicePrivate();
        }

        private void TelephoneServicePrivate()
        {
            try
            {
                Log.Info(TAG, "Inside TelephoneServicePrivate");

                telephonyManager = (TelephonyManager)MainActivity.GetSystemService(Context.TelephonyService);
                // Registers this instance for four kinds of events; the platform then calls the
                // matching overrides below whenever those values change.
                telephonyManager.Listen(this, PhoneStateListenerFlags.SignalStrengths | PhoneStateListenerFlags.DataConnectionState | PhoneStateListenerFlags.ServiceState | PhoneStateListenerFlags.CallState);

                // HasCellService comes from whether any reported cell is registered, not from the
                // service-state callback.
                GetSignalStrength(out bool registeredWithSim);
                HasCellService = registeredWithSim;
            }
            catch (Exception exception)
            {
                // Failures are only logged, so construction does not throw; anything not yet
                // assigned keeps its default.
                Log.Error(TAG, $"TelephoneServicePrivate. Exception: {exception}");
            }
        }

        /// <summary>
        /// Holds the platform's signal level, which the label methods cast to
        /// SignalStrengthClassificationEnum; it keeps its default until the first signal callback
        /// arrives.
        /// </summary>
        public int SignalLevel { get; private set; }

        public bool Roaming { get; private set; }

        public CallState CallState { get; private set; }

        [Obsolete("deprecated")]
        public override void OnCallStateChanged([GeneratedEnum] CallState state, string phoneNumber)
        {
            // The state is stored before the event fires so handlers that read CallState see the
            // new value.
            CallState = state;
            OnPhoneCallStateChanged?.Invoke(this, new EventArgs());
        }

        [Obsolete("deprecated")]
        public override void OnSignalStrengthsChanged(SignalStrength signalStrength)
        {
            try
            {
                SignalLevel = signalStrength.Level;
            }
            catch (Exception)
            {
                // If reading Level throws, the level is set to Good instead of keeping the
                // previous reading.
                SignalLevel = ((int)SignalStrengthClassificationEnum.Good);
            }
        }

        [Obsolete("deprecated")]
        public override void OnServiceStateChanged(ServiceState serviceState)
        {
            Roaming = serviceState.Roaming;
        }

        /// <summary>
        /// Airplane mode takes precedence over everything; otherwise any non-idle call replaces the
        /// signal glyph with a call glyph, and only an idle phone maps the signal level to a
        /// cellData icon.
        /// </summary>
        public string GetIconTextForCellSignal()
        {
            if (MainActivity.LauncherWifiService.IsAirplaneModeOn())
            {
                return MainActivity.GetString(Resource.String.icon_airplaneMode);
            }

            int signalLabel;
            if (CallState != CallState.Idle)
            {
                switch (CallState)
                {
                    case CallState.Ringing:
                    {
                        signalLabel = Resource.String.icon_callInbound;
                        break;
                    }
                    case CallState.Offhook:
                    {
                        signalLabel = Resource.String.icon_callOffHook;
                        break;
                    }
                    default:
                    {
                        signalLabel = Resource.String.icon_callInbound;
                        break;
                    }
                }
            }
            else
            {
                // The icon numbering runs opposite to strength: Poor selects icon_cellData_5 and
                // ExcellentSignal selects icon_cellData_1.
                switch ((SignalStrengthClassificationEnum)SignalLevel)
                {
                    case SignalStrengthClassificationEnum.NoneOrUnknown:
                    {
                        signalLabel = Resource.String.icon_cellData_off;
                        break;
                    }
                    case SignalStrengthClassificationEnum.Poor:
                    {
                        signalLabel = Resource.String.icon_cellData_5;
                        break;
                    }
                    case SignalStrengthClassificationEnum.Moderate:
                    {
                        signalLabel = Resource.String.icon_cellData_4;
                        break;
                    }
                    case SignalStrengthClassificationEnum.Good:
                    {
                        signalLabel = Resource.String.icon_cellData_3;
                        break;
                    }
                    case SignalStrengthClassificationEnum.GreatSignal:
                    {
                        signalLabel = Resource.String.icon_cellData_2;
                        break;
                    }
                    case SignalStrengthClassificationEnum.ExcellentSignal:
                    {
                        signalLabel = Resource.String.icon_cellData_1;
                        break;
                    }
                    default:
                    {
                        // Levels outside the enum get the same icon as ExcellentSignal.
                        signalLabel = Resource.String.icon_cellData_1;
                        break;
                    }
                }
            }

            return MainActivity.GetString(signalLabel);
        }

        /// <summary>
        /// Unlike the icon text, this label ignores call state and depends only on airplane mode
        /// and the cached signal level.
        /// </summary>
        public string GetCellSignalLabel()
        {
            if (MainActivity.LauncherWifiService.IsAirplaneModeOn())
            {
                return MainActivity.GetString(Resource.String.wifi_airplanemode);
            }

            int signalLabel;
            switch ((SignalStrengthClassificationEnum)SignalLevel)
            {
                case SignalStrengthClassificationEnum.NoneOrUnknown:
                {
                    signalLabel = Resource.String.cellInfo_cell0barLabel;
                    break;
                }
                case SignalStrengthClassificationEnum.Poor:
                {
                    signalLabel = Resource.String.cellInfo_cell1barLabel;
                    break;
                }
                case SignalStrengthClassificationEnum.Moderate:
                {
                    signalLabel = Resource.String.cellInfo_cell2barLabel;
                    break;
                }
                case SignalStrengthClassificationEnum.Good:
                {
                    signalLabel = Resource.String.cellInfo_cell3barLabel;
                    break;
                }
                case SignalStrengthClassificationEnum.GreatSignal:
                {
                    signalLabel = Resource.String.cellInfo_cell4barLabel;
                    break;
                }
                case SignalStrengthClassificationEnum.ExcellentSignal:
                {
                    // GreatSignal and ExcellentSignal share the four-bar label.
                    signalLabel = Resource.String.cellInfo_cell4barLabel;
                    break;
                }
                default:
                {
                    // Levels outside the enum read as two bars.
                    signalLabel = Resource.String.cellInfo_cell2barLabel;
                    break;
                }
            }

            return MainActivity.GetString(signalLabel);
        }

        public string GetCallStateLabel()
        {
            int callStateLabel;
            switch (CallState)
            {
                case CallState.Idle:
                {
                    callStateLabel = Resource.String.cellInfo_phoneIdle;
                    break;
                }
                case CallState.Offhook:
                {
                    callStateLabel = Resource.String.cellInfo_phoneOffhook;
                    break;
                }
                case CallState.Ringing:
                {
                    callStateLabel = Resource.String.cellInfo_phoneRinging;
                    break;
                }
                default:
                {
                    // Any unrecognized call state is reported as idle.
                    callStateLabel = Resource.String.cellInfo_phoneIdle;
                    break;
                }
            }

            return MainActivity.GetString(callStateLabel);
        }

        /// <summary>
        /// Walks AllCellInfo, setting the flag and adding one entry for each registered cell; a
        /// null list yields an empty list with the flag false. For example, registered LTE and GSM
        /// cells plus one unregistered cell give two entries and true.
        /// </summary>
        internal List<CellStrength> GetSignalStrength(out bool hasRegiseredSim)
        {
            hasRegiseredSim = false;
            var cellInfoList = telephonyManager.AllCellInfo;
            var strengthList = new List<CellStrength>();
            if (cellInfoList != null)
            {
                foreach (var cell in cellInfoList)
                {
                    if (cell.IsRegistered)
                    {
                        hasRegiseredSim = true;
                        CellStrength cellStrengthEntity = null;
                        // Only WCDMA, GSM, LTE and CDMA cells fill the entry; a registered cell of
                        // any other type leaves it null, and that null is still added.
                        if (cell is CellInfoWcdma wcdma )
                        {
                            var ss = wcdma.CellSignalStrength;
                            cellStrengthEntity = new CellStrength { AsuLevel = ss.AsuLevel, Dbm = ss.Dbm };
                        }
                        else if (cell is CellInfoGsm gsm )
                        {
                            var ss = gsm.CellSignalStrength;
                            cellStrengthEntity = new CellStrength { AsuLevel = ss.AsuLevel, Dbm = ss.Dbm };
                        }
                        else if (cell is CellInfoLte lte )
                        {
                            var ss = lte.CellSignalStrength;
                            cellStrengthEntity = new CellStrength { AsuLevel = ss.AsuLevel, Dbm = ss.Dbm };
                        }
                        else if (cell is CellInfoCdma cdma )
                        {
                            var ss = cdma.CellSignalStrength;
                            cellStrengthEntity = new CellStrength { AsuLevel = ss.AsuLevel, Dbm = ss.Dbm };
                        }
                        strengthList.Add(cellStrengthEntity);
                    }
                }
            }
            return strengthList;
        }

        /// <summary>
        /// Unsubscribes from all telephony events and clears the event's handlers before the base
        /// class releases the Java peer.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Log.Debug(TAG, "Disposing");
                try
                {
                    // Listening with None removes every subscription; any exception is swallowed
                    // so disposal still finishes.
                    telephonyManager?.Listen(this, PhoneStateListenerFlags.None);
                }
                catch
                {
                }

                OnPhoneCallStateChanged = null;

                Log.Debug(TAG, "Disposed");
            }

            base.Dispose(disposing);
        }
    }
}
