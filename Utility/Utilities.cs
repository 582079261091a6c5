using Android.Content;
using Android.Media;
using Android.OS;
using Android.Util;
using System;
using System.Collections.Generic;

namespace Com.TalmeRex.Launcher.WinX.Utility
{
    /// <summary>
    /// The ids of the taskbar panels (dynamic views) and the glyphs of the taskbar's Wi-Fi,
    /// battery and volume buttons.
    /// </summary>
    public static class Utilities
    {
        static readonly string TAG = "TalmeRexWinX_" + typeof(Utilities).Name;

        // Segoe MDL2 glyphs of the icon font.
        const string WifiAirplaneGlyph = "\uE709";
        const string WifiNoSignalGlyph = "\uEB5E";
        const string WifiWeakGlyph = "\uE872";
        const string WifiMediumGlyph = "\uE873";
        const string WifiGoodGlyph = "\uE701";
        const string VolumeMuteGlyph = "\uE74F";
        const string VolumeVibrateGlyph = "\uE877";
        const string VolumeLowGlyph = "\uE993";
        const string VolumeMediumGlyph = "\uE994";
        const string VolumeHighGlyph = "\uE995";

        /// <summary>
        /// The ids of the panels in main_layout that open from the taskbar and the start menu; at
        /// most one of them is visible.
        /// </summary>
        public static IEnumerable<int> DynamicViewsList { get; } = new List<int>
        {
            Resource.Id.startButtonWin10,
            Resource.Id.startButtonWin11,
            Resource.Id.cortanaView,
            Resource.Id.batteryView,
            Resource.Id.cellSignalView,
            Resource.Id.volumeView,
            Resource.Id.contactsView,
            Resource.Id.wifiView,
            Resource.Id.dateTimeView,
            Resource.Id.collapsedSystemTrayView,
            Resource.Id.quickActionOptionsView,
            Resource.Id.widgetsButton,
            Resource.Id.window_AboutView,
        };

        public static string GetIconTextForWifiSignal(WifiSignalStrength signalStrength)
        {
            return signalStrength switch
            {
                WifiSignalStrength.AirplaneMode => WifiAirplaneGlyph,
                WifiSignalStrength.NoSignal => WifiNoSignalGlyph,
                WifiSignalStrength.Week => WifiWeakGlyph,
                WifiSignalStrength.Medium => WifiMediumGlyph,
                _ => WifiGoodGlyph,
            };
        }

        /// <summary>
        /// The glyph of the current Wi-Fi state: airplane mode, off or not connected, or the
        /// connected network's signal.
        /// </summary>
        public static string GetIconTextForWifiSignal(MainActivityBase mainActivity)
        {
            var wifiService = mainActivity.LauncherWifiService;
            if (wifiService.IsAirplaneModeOn())
            {
                return GetIconTextForWifiSignal(WifiSignalStrength.AirplaneMode);
            }
            var network = wifiService.IsWifiOn() ? wifiService.GetCurrentNetWork() : null;
            return GetIconTextForWifiSignal(network?.SignalStrength ?? WifiSignalStrength.NoSignal);
        }

        /// <summary>
        /// The string resource of the battery glyph for the current charge and charging state.
        /// </summary>
        public static int GetIconResourceForBatteryPercent()
        {
            bool charging = false;
            try
            {
                var batteryManager = (BatteryManager)Android.App.Application.Context.GetSystemService(Context.BatteryService);
                charging = batteryManager.IsCharging;
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"GetIconResourceForBatteryPercent. Exception: {exception}");
            }
            if (charging)
            {
                return Resource.String.icon_battery_charging;
            }
            var charge = BaseUtilities.BatteryCharge;
            return charge switch
            {
                < 10 => Resource.String.icon_battery_empty,
                < 40 => Resource.String.icon_battery_low,
                < 70 => Resource.String.icon_battery_half,
                < 95 => Resource.String.icon_battery_high,
                _ => Resource.String.icon_battery_full,
            };
        }

        /// <summary>
        /// The glyph of the ringer mode and ring volume.
        /// </summary>
        public static string GetIconTextForVolumeButton(MainActivityBase mainActivity)
        {
            var audioManager = (AudioManager)mainActivity.GetSystemService(Context.AudioService);
            switch (audioManager.RingerMode)
            {
                case RingerMode.Silent:
                    return VolumeMuteGlyph;
                case RingerMode.Vibrate:
                    return VolumeVibrateGlyph;
            }
            var max = Math.Max(1, audioManager.GetStreamMaxVolume(Android.Media.Stream.Ring));
            var percent = 100 * audioManager.GetStreamVolume(Android.Media.Stream.Ring) / max;
            return percent == 0 ? VolumeMuteGlyph : percent < 34 ? VolumeLowGlyph : percent < 67 ? VolumeMediumGlyph : VolumeHighGlyph;
        }
    }
}
