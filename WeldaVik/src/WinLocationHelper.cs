using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Windows.Devices.Geolocation;

namespace TORVOVO.Shell
{
    /// <summary><para>Windows location helper.</para></summary>
    public static class WinLocationHelper
    {
        private const string US = "United States";

        private const int GEOCLASS_NATION = 16;

        private const int GEO_NATION = 1;

        private const int GEO_LATITUDE = 2;

        private const int GEO_LONGITUDE = 3;

        private const int GEO_ISO2 = 4;

        private const int GEO_ISO3 = 5;

        private const int GEO_RFC1766 = 6;

        private const int GEO_LCID = 7;

        private const int GEO_FRIENDLYNAME = 8;

        private const int GEO_OFFICIALNAME = 9;

        private const int GEO_TIMEZONES = 10;

        private const int GEO_OFFICIALLANGUAGES = 11;

        /// <summary><para>Get geo user identifier.</para></summary>
        /// <param name="geoId">Identifier for the geo.</param>
        /// <returns>An int.</returns>
        [DllImport("kernel32.dll")]
        private static extern int GetUserGeoID(int geoId);

        /// <summary><para>Gets geo information.</para></summary>
        /// <param name="geoid">    The geoid.</param>
        /// <param name="GeoType">  Type of the geo.</param>
        /// <param name="lpGeoData">Information describing the lp geo.</param>
        /// <param name="cchData">  The int data.</param>
        /// <param name="langid">   The langid.</param>
        /// <returns>The geo information.</returns>
        [DllImport("kernel32.dll")]
        private static extern int GetGeoInfo(
            int geoid,
            int GeoType,
            StringBuilder lpGeoData,
            int cchData,
            int langid);

        /// <summary><para>User default number of lcid.</para></summary>
        /// <returns>An int.</returns>
        [DllImport("kernel32.dll")]
        private static extern int GetUserDefaultLCID();

        /// <summary><para>Gets geo friendly name.</para></summary>
        /// <returns>The geo friendly name.</returns>
        public static string GetGeoFriendlyName()
        {
            // This is the user's nation-level geo ID. The name is returned in the language of the
            // user's default LCID.
            var geoId = GetUserGeoID(GEOCLASS_NATION);
            var langId = GetUserDefaultLCID();

            var name = new StringBuilder(50);
            // The return code is not checked, so a failed call leaves the builder empty and an
            // empty string is returned. Without a CharSet the import uses ANSI marshalling, so
            // cchData counts ANSI characters.
            GetGeoInfo(geoId, GEO_FRIENDLYNAME, name, name.Capacity, langId);

            return name.ToString();
        }

        /// <summary><para>Determines whether the specified object is us region.</para></summary>
        /// <returns>True if us region, false if not.</returns>
        public static bool IsUSRegion()
        {
            var iso2 = new StringBuilder(50);
            // Language ID 0 is passed because an ISO code does not depend on language. The
            // comparison below is exact and case-sensitive.
            GetGeoInfo(GetUserGeoID(GEOCLASS_NATION), GEO_ISO2, iso2, iso2.Capacity, 0);

            return iso2.ToString() == "US";
        }

        /// <summary><para>Gets the current location async.</para></summary>
        /// <param name="timeout">The timeout.</param>
        /// <returns>The current location async.</returns>
        public static Task<WindowsLocationInfo> GetCurrentLocationAsync(TimeSpan timeout)
        {
            return GetCurrentLocation(timeout);
        }

        /// <summary><p>Gets the current location.</p></summary>
        /// <param name="timeout">The timeout.</param>
        /// <returns>The task.</returns>
        private static async Task<WindowsLocationInfo> GetCurrentLocation(TimeSpan timeout)
        {
            // Unless access is granted, no position is requested and the result is null.
            var accessStatus = await Geolocator.RequestAccessAsync();

            if (accessStatus != GeolocationAccessStatus.Allowed)
            {
                return null;
            }

            var locator = new Geolocator
                              {
                                  DesiredAccuracy =
                                      PositionAccuracy.Default
                              };

            // The timeout cancels the position request, and the resulting
            // OperationCanceledException is turned into null. The token source is disposed only
            // after the await has finished.
            using var cancellationTokenSource = new CancellationTokenSource(timeout);
            try
            {
                var position = await locator.GetGeopositionAsync().AsTask(cancellationTokenSource.Token);

                var address = position?.CivicAddress;

                double? latitude = null;
                double? longitude = null;
                if (position?.Coordinate != null)
                {
                    // Coordinates are kept to two decimals, so 47.64389 becomes 47.64.
                    latitude = Math.Round(position.Coordinate.Latitude, 2);
                    longitude = Math.Round(position.Coordinate.Longitude, 2);
                }

                var locationInfo = CreateLocationInfo(address, latitude, longitude);

                // A location whose texts are all blank and which has no coordinates is reported as
                // null, just like no location.
                return IsEmpty(locationInfo) ? null : locationInfo;
            }
            catch (OperationCanceledException)
            {
                return null;
            }
        }

        /// <summary><para>Creates a location information.</para></summary>
        /// <param name="address">  The address.</param>
        /// <param name="latitude"> The latitude.</param>
        /// <param name="longitude">The longitude.</param>
        /// <returns>The new location information.</returns>
        private static WindowsLocationInfo CreateLocationInfo(
            CivicAddress address,
            double? latitude,
            double? longitude)
        {
            // An address whose fields are all empty still produces an object here. IsEmpty then
            // filters it out.
            if (address == null && latitude == null && longitude == null)
            {
                return null;
            }

            // The region is taken from the civic address State.
            return new WindowsLocationInfo(
                address?.Country,
                address?.State,
                address?.City,
                latitude,
                longitude);
        }

        /// <summary><para>Query if 'locationInfo' is empty.</para></summary>
        /// <param name="locationInfo">Information describing the location.</param>
        /// <returns>True if empty, false if not.</returns>
        private static bool IsEmpty(WindowsLocationInfo locationInfo)
        {
            return locationInfo == null ||
                   (string.IsNullOrWhiteSpace(locationInfo.Country)
                    && string.IsNullOrWhiteSpace(locationInfo.Region)
                    && string.IsNullOrWhiteSpace(locationInfo.City)

                    && locationInfo.Latitude == null
                    && locationInfo.Longitude == null);
        }
    }

    /// <summary><para>Values that represent WindowsLocationInfos.</para></summary>
    public sealed class WindowsLocationInfo
    {
        /// <summary><para>Initializes a new instance of the
        ///  <see cref="WindowsLocationInfo"/> class.</para></summary>
        /// <param name="country">  The country.</param>
        /// <param name="region">   The region.</param>
        /// <param name="city">     The city.</param>
        /// <param name="latitude"> The latitude.</param>
        /// <param name="longitude">The longitude.</param>
        public WindowsLocationInfo(
            string country,
            string region,
            string city,
            double? latitude = null,
            double? longitude = null)
        {
            this.Country = country;
            this.Region = region;
            this.City = city;
            this.Latitude = latitude;
            this.Longitude = longitude;
        }

        /// <summary><para>Gets the country.</para></summary>
        /// <value><para>The country.</para></value>
        public string Country { get; }

        /// <summary><para>Gets the region.</para></summary>
        /// <value><para>The region.</para></value>
        public string Region { get; }

        /// <summary><para>Gets the city.</para></summary>
        /// <value><para>The city.</para></value>
        public string City { get; }

        /// <summary><para>Gets the latitude.</para></summary>
        /// <value><para>The latitude.</para></value>
        public double? Latitude { get; }

        /// <summary><para>Gets the longitude.</para></summary>
        /// <value><para>The longitude.</para></value>
        public double? Longitude { get; }
    }
}
