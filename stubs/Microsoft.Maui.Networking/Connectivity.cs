// Stand-in for the members of MAUI's Microsoft.Maui.Networking that the consumer app calls
// (MAUI's own package throws on plain net10.0). It reads the machine's network interfaces and
// raises ConnectivityChanged when the operating system reports an address or availability change.
using System.Net.NetworkInformation;

namespace Microsoft.Maui.Networking;

public enum NetworkAccess
{
    Unknown,
    None,
    Local,
    ConstrainedInternet,
    Internet
}

public enum ConnectionProfile
{
    Unknown,
    Bluetooth,
    Cellular,
    Ethernet,
    WiFi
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
}

/// <summary>
/// MAUI's IConnectivity also declares ConnectivityChanged; this one has only the two properties,
/// and the event lives solely on the static class.
/// </summary>
public interface IConnectivity
{
    NetworkAccess NetworkAccess { get; }
    IEnumerable<ConnectionProfile> ConnectionProfiles { get; }
}

public static class Connectivity
{
    private static event EventHandler<ConnectivityChangedEventArgs>? Changed;

    public static IConnectivity Current { get; } = new MachineConnectivity();
    public static NetworkAccess NetworkAccess => Current.NetworkAccess;
    public static IEnumerable<ConnectionProfile> ConnectionProfiles => Current.ConnectionProfiles;

    public static event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged
    {
        add
        {
            if (Changed == null)
            {
                NetworkChange.NetworkAddressChanged += OnNetworkChanged;
                NetworkChange.NetworkAvailabilityChanged += OnNetworkChanged;
            }
            Changed += value;
        }
        remove
        {
            Changed -= value;
            if (Changed == null)
            {
                NetworkChange.NetworkAddressChanged -= OnNetworkChanged;
                NetworkChange.NetworkAvailabilityChanged -= OnNetworkChanged;
            }
        }
    }

    private static void OnNetworkChanged(object? sender, EventArgs e) =>
        Changed?.Invoke(null, new ConnectivityChangedEventArgs(NetworkAccess, ConnectionProfiles));

    private sealed class MachineConnectivity : IConnectivity
    {
        private static IEnumerable<NetworkInterface> Up() => NetworkInterface.GetAllNetworkInterfaces()
            .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback);

        // An interface with a gateway reaches beyond this network; one without reaches only the local one.
        public NetworkAccess NetworkAccess
        {
            // MAUI may report ConstrainedInternet or Unknown, but here access comes only from
            // interface status and gateways, so it is always None, Local or Internet.
            get
            {
                var up = Up().ToList();
                if (up.Count == 0) return NetworkAccess.None;
                return up.Any(n => n.GetIPProperties().GatewayAddresses.Count > 0) ? NetworkAccess.Internet : NetworkAccess.Local;
            }
        }

        public IEnumerable<ConnectionProfile> ConnectionProfiles => Up().Select(n => n.NetworkInterfaceType switch
        {
            NetworkInterfaceType.Wireless80211 => ConnectionProfile.WiFi,
            NetworkInterfaceType.Ethernet or NetworkInterfaceType.GigabitEthernet or NetworkInterfaceType.FastEthernetT => ConnectionProfile.Ethernet,
            NetworkInterfaceType.Wwanpp or NetworkInterfaceType.Wwanpp2 => ConnectionProfile.Cellular,
            _ => ConnectionProfile.Unknown
        }).Distinct().ToList();
    }
}
