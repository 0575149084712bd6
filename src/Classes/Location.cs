/*
 * Gets a device position in three steps: it returns the cached last known fix if there is one,
 * null when geolocation is unavailable or turned off, and otherwise a fresh fix requested with a
 * 20-second timeout. Exceptions are rethrown to the caller unchanged.
 */
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using System;
using System.Threading.Tasks;

namespace ElneVik.Classes
{
    public class Location
    {
        public async Task<Position> GetCurrentLocation()
        {
            Position retVal = null;

            try
            {
                var locator = CrossGeolocator.Current;
                locator.DesiredAccuracy = 100;

                retVal = await locator.GetLastKnownLocationAsync();

                if (retVal != null)
                {
                    return retVal;
                }

                if (!locator.IsGeolocationAvailable || !locator.IsGeolocationEnabled)
                {
                    //not available or enabled
                    return null;
                }

                retVal = await locator.GetPositionAsync(TimeSpan.FromSeconds(20), null, true);
            }
            catch (Exception)
            {
                throw;
            }

            return retVal;
        }
    }
}
