using Android.Content;
using Android.Hardware.Biometrics;
using Android.OS;
using Android.Runtime;
using Android.Telephony;
using Java.Lang;
using System.Collections.Generic;

namespace Com.TalmeRex.Launcher.WinX.Services
{
    /// <summary>
    /// Signal reading of one registered cell: AsuLevel and Dbm are copied unchanged from the
    /// platform.
    /// </summary>
    internal class CellStrength
    {
        public int AsuLevel { get; set; }
        public int Dbm { get; set; }
    }


    public class TelephoneService
    {
        private readonly Context context;
        private readonly TelephonyManager telephonyManager;

        public TelephoneService(Context ctx)
        {
            context = ctx;
            telephonyManager = (TelephonyManager)context.GetSystemService(Context.TelephonyService);

            // HasCellService is sampled once here and is not refreshed later.
            GetSignalStrength(out bool registeredWithSim);
            HasCellService = registeredWithSim;
        }

        public bool HasCellService { get; private set; }

        public string CarrierName
        {
            get
            {
                return telephonyManager.NetworkOperatorName;
            }
        }


        public string DataNetworkType
        {
            get
            {
                return telephonyManager.NetworkType.ToString();
            }
        }

        /// <summary>
        /// Returns one entry per registered cell; an entry is null when the cell type is none of
        /// WCDMA, GSM, LTE or CDMA, and the list is empty when cell info is unavailable.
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
                        if (cell is CellInfoWcdma w )
                        {
                            var ss = w.CellSignalStrength;
                            cellStrengthEntity = new CellStrength { AsuLevel = ss.AsuLevel, Dbm = ss.Dbm };
                        }
                        else if (cell is CellInfoGsm g )
                        {
                            var ss = g.CellSignalStrength;
                            cellStrengthEntity = new CellStrength { AsuLevel = ss.AsuLevel, Dbm = ss.Dbm };
                        }
                        else if (cell is CellInfoLte l )
                        {
                            var ss = l.CellSignalStrength;
                            cellStrengthEntity = new CellStrength { AsuLevel = ss.AsuLevel, Dbm = ss.Dbm };
                        }
                        else if (cell is CellInfoCdma c1 )
                        {
                            var ss = c1.CellSignalStrength;
                            cellStrengthEntity = new CellStrength { AsuLevel = ss.AsuLevel, Dbm = ss.Dbm };
                        }
                        strengthList.Add(cellStrengthEntity);
                    }
                }
            }
            return strengthList;
        }
    }
}
