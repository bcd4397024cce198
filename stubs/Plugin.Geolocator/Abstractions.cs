// Stand-in for the Plugin.Geolocator library (Xam.Plugin.Geolocator; not served by NuGet here):
// the geolocator contract, a position, and a reverse-geocoded address.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Plugin.Geolocator.Abstractions
{
    /// <summary>
    /// Only latitude, longitude and timestamp here; the library's Position also carries accuracy,
    /// altitude, speed and heading.
    /// </summary>
    public class Position
    {
        public Position() { }

        public Position(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public DateTimeOffset Timestamp { get; set; }
    }

    public class Address
    {
        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public string PostalCode { get; set; }

        public string Locality { get; set; }
    }

    public interface IGeolocator
    {
        bool IsGeolocationAvailable { get; }

        bool IsGeolocationEnabled { get; }

        Task<Position> GetLastKnownLocationAsync();

        Task<Position> GetPositionAsync(TimeSpan? timeout = null, CancellationToken? cancelToken = null);

        Task<IEnumerable<Address>> GetAddressesForPositionAsync(Position position, string mapKey = null);
    }
}
