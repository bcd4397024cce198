// Stand-in for Xamarin.Essentials (Connectivity only): the network state is what the host (the
// phone) says it is, and SetNetworkAccess raises ConnectivityChanged as the Android broadcast
// receiver would.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Xamarin.Essentials
{
    public enum NetworkAccess
    {
        Unknown = 0,
        None = 1,
        Local = 2,
        ConstrainedInternet = 3,
        Internet = 4
    }

    public enum ConnectionProfile
    {
        Unknown = 0,
        Bluetooth = 1,
        Cellular = 2,
        Ethernet = 3,
        WiFi = 4
    }

    public class ConnectivityChangedEventArgs : EventArgs
    {
        public ConnectivityChangedEventArgs(NetworkAccess access, IEnumerable<ConnectionProfile> connectionProfiles)
        {
            NetworkAccess = access;
            ConnectionProfiles = connectionProfiles;
        }

        public NetworkAccess NetworkAccess { get; }

        public IEnumerable<ConnectionProfile> ConnectionProfiles { get; }

        public override string ToString() =>
            $"{nameof(NetworkAccess)}: {NetworkAccess}, {nameof(ConnectionProfiles)}: [{string.Join(", ", ConnectionProfiles ?? Enumerable.Empty<ConnectionProfile>())}]";
    }

    public static class Connectivity
    {
        static readonly object Gate = new object();
        /// <summary>
        /// Starts as Internet over WiFi and stays at that fixed value until the host calls
        /// SetNetworkAccess, whereas Xamarin.Essentials reads the device's current network state
        /// each time it is asked.
        /// </summary>
        static NetworkAccess access = NetworkAccess.Internet;
        static ConnectionProfile[] profiles = { ConnectionProfile.WiFi };

        public static NetworkAccess NetworkAccess
        {
            get { lock (Gate) return access; }
        }

        public static IEnumerable<ConnectionProfile> ConnectionProfiles
        {
            get { lock (Gate) return profiles.ToArray(); }
        }

        public static event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

        /// <summary>
        /// Host hook: sets the device's network state. ConnectivityChanged is raised (on the
        /// caller's thread) only when the access or the profiles change.
        /// </summary>
        public static void SetNetworkAccess(NetworkAccess networkAccess, params ConnectionProfile[] connectionProfiles)
        {
            if (connectionProfiles == null || connectionProfiles.Length == 0)
                connectionProfiles = networkAccess == NetworkAccess.None ? new ConnectionProfile[0] : new[] { ConnectionProfile.WiFi };
            ConnectivityChangedEventArgs args;
            lock (Gate)
            {
                if (access == networkAccess && profiles.SequenceEqual(connectionProfiles))
                    return;
                access = networkAccess;
                profiles = connectionProfiles.ToArray();
                args = new ConnectivityChangedEventArgs(access, profiles.ToArray());
            }
            ConnectivityChanged?.Invoke(null, args);
        }
    }
}
