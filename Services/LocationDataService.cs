/*
 * Fetches the device's last known location through Xamarin.Essentials and keeps it with the time
 * it was obtained, to tell whether that copy is under two minutes old.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace Com.TalmeRex.Launcher.WinX.Services
{
    public class LocationDataService
    {
        public Location LocationData { get; private set; }
        static readonly TimeSpan cacheExpiryDuration = new TimeSpan(0, 2, 0);

        /// <summary>
        /// Static, so every instance shares it: a call made while another is in flight gets null at
        /// once rather than waiting.
        /// </summary>
        private static bool isLoadingLocationData = false;
        public DateTime LastUpdated { get; private set; }
        public async Task<Location> GetFreshLocationAsync()
        {
            if (isLoadingLocationData)
            {
                return null;
            }

            isLoadingLocationData = true;
            try
            {
                LocationData = await Geolocation.GetLastKnownLocationAsync();
                if (LocationData != null)
                {
                    LastUpdated = DateTime.Now;
                }
                return LocationData;
            }
            finally
            {
                isLoadingLocationData = false;
            }
        }

        public bool IsLocationDataFresh()
        {
            // LastUpdated starts at DateTime.MinValue, so this is false until a non-null fetch. An
            // update 90 seconds old is fresh; one 120 seconds old is not.
            return DateTime.Now - LastUpdated < cacheExpiryDuration;
        }
    }
}
