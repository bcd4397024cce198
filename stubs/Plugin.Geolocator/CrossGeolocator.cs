// Stand-in for the Plugin.Geolocator library (Xam.Plugin.Geolocator; not served by NuGet here):
// CrossGeolocator.Current reads a simulated GPS that the host (phone) drives through the static
// device hooks below. With no fix (DevicePosition null) or location turned off, GetPositionAsync
// waits for a fix until the timeout and then throws TaskCanceledException.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Geolocator.Abstractions;

namespace Plugin.Geolocator
{
    public static class CrossGeolocator
    {
        static Position _devicePosition;

        public static bool IsSupported { get; set; } = true;

        public static IGeolocator Current { get; set; } = new SimulatedGeolocator();

        // Device hook: whether the device has location hardware and the app may use it.
        public static bool DeviceLocationAvailable { get; set; } = true;

        // Device hook: whether location (GPS) is switched on.
        public static bool DeviceLocationEnabled { get; set; } = true;

        // Device hook: the current fix, null when there is none. Setting a fix also makes it the
        // last known position.
        public static Position DevicePosition
        {
            get => _devicePosition;
            set
            {
                _devicePosition = value;
                if (value != null)
                    LastKnownPosition = value;
            }
        }

        // Device hook: the cached fix returned by GetLastKnownLocationAsync, null when there is none.
        public static Position LastKnownPosition { get; set; }

        // Device hook: reverse geocoding (there is no network geocoder); by default no addresses.
        public static Func<Position, IEnumerable<Address>> AddressLookup { get; set; }

        class SimulatedGeolocator : IGeolocator
        {
            public bool IsGeolocationAvailable => DeviceLocationAvailable;

            public bool IsGeolocationEnabled => DeviceLocationAvailable && DeviceLocationEnabled;

            Position CurrentFix => IsGeolocationEnabled ? Copy(DevicePosition) : null;

            public Task<Position> GetLastKnownLocationAsync()
            {
                return Task.FromResult(IsGeolocationAvailable ? Copy(LastKnownPosition) : null);
            }

            public async Task<Position> GetPositionAsync(TimeSpan? timeout = null, CancellationToken? cancelToken = null)
            {
                var token = cancelToken ?? CancellationToken.None;
                var deadline = timeout.HasValue ? DateTime.UtcNow + timeout.Value : DateTime.MaxValue;
                while (true)
                {
                    token.ThrowIfCancellationRequested();
                    var fix = CurrentFix;
                    if (fix != null)
                    {
                        fix.Timestamp = DateTimeOffset.Now;
                        return fix;
                    }
                    var left = deadline - DateTime.UtcNow;
                    if (left <= TimeSpan.Zero)
                        throw new TaskCanceledException("No location fix before the timeout.");
                    var wait = left < TimeSpan.FromMilliseconds(100) ? left : TimeSpan.FromMilliseconds(100);
                    await Task.Delay(wait, token).ConfigureAwait(false);
                }
            }

            public Task<IEnumerable<Address>> GetAddressesForPositionAsync(Position position, string mapKey = null)
            {
                if (position == null)
                    throw new ArgumentNullException(nameof(position));
                var found = AddressLookup?.Invoke(position) ?? Enumerable.Empty<Address>();
                return Task.FromResult<IEnumerable<Address>>(found.ToList());
            }

            static Position Copy(Position p)
            {
                return p == null ? null : new Position(p.Latitude, p.Longitude) { Timestamp = p.Timestamp };
            }
        }
    }
}
