/*
 * Finds local IPv4 addresses and adapter details for status reporting, and the only state it holds
 * is the logger. GetLocalIpInternet asks the OS which local address routes to a check address.
 * NetworkInterfaceGetList uses that answer to move the matching adapter to the front of its list.
 * GetIpAddress walks the adapters on its own without that route check. Failures are logged and
 * become null or a partial list rather than exceptions.
 */
using Microsoft.Extensions.Logging;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace Dravodor.AutoUpdater.MonitorModules.Services
{
    internal class SystemUtils
    {
        /// <summary>
        /// Default argument of GetLocalIpInternet, so NetworkInterfaceGetList, which passes no
        /// address, always routes toward it; AutoUpdaterStatusMonitorParameters also uses it as its
        /// InternetCheckAddress default.
        /// </summary>
        internal const string DEFAULT_INTERNET_CHECK_ADDRESS = "8.8.8.8";

        private readonly ILogger logger;

        internal SystemUtils(ILogger logger)
        {
            this.logger = logger;
        }

        /// <summary>
        /// Returns the first IPv4 address on the first adapter that is up and not loopback, in the
        /// order the OS lists them, or null.
        /// </summary>
        internal string GetIpAddress()
        {
            try
            {
                string localIP = null;
                var networkInterfaces = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces();
                foreach (var networkInterface in networkInterfaces)
                {
                    if (networkInterface.OperationalStatus == System.Net.NetworkInformation.OperationalStatus.Up &&
                        networkInterface.NetworkInterfaceType != System.Net.NetworkInformation.NetworkInterfaceType.Loopback)
                    {
                        var addresses = networkInterface.GetIPProperties().UnicastAddresses;
                        var ipAddresses = addresses.Select(p => p.Address);

                        foreach (var ipAddress in ipAddresses)
                        {
                            // Only IPv4 counts, so an adapter with only IPv6 addresses is passed
                            // over and the search moves on to the next adapter.
                            if (ipAddress.AddressFamily == AddressFamily.InterNetwork)
                            {
                                localIP = ipAddress.ToString();
                                break;
                            }
                        }
                    }

                    // The inner break only leaves the address loop; without this check, a later
                    // adapter would overwrite localIP and the last match would win instead of the
                    // first.
                    if (!string.IsNullOrEmpty(localIP))
                    {
                        break;
                    }
                }

                return localIP;
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Error getting IP address");
                return null;
            }
        }

        /// <summary>
        /// Lists usable adapters, moving the one that holds the internet-facing address to the
        /// front. If an exception occurs, it returns whatever was collected before it.
        /// </summary>
        internal List<NetworkInterfaceDetails> NetworkInterfaceGetList()
        {
            var detailsList = new List<NetworkInterfaceDetails>();

            try
            {
                // A null adapter array becomes an empty list, so the method then returns an empty
                // list instead of throwing.
                var networkInterfaces = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces()?.ToList() ?? [];
                foreach (var networkInterface in networkInterfaces)
                {
                    // Keeps IPv4 addresses only, as strings; a null address collection also
                    // becomes an empty list, so that adapter fails the count check below.
                    var ipAddressList = networkInterface.GetIPProperties().UnicastAddresses?.Where(x => x.Address.AddressFamily == AddressFamily.InterNetwork)
                        ?.Select(x => $"{x.Address}")
                        ?.ToList() ?? [];
                    var macAddress = ConvertToMACAddress(networkInterface.GetPhysicalAddress());

                    // Requiring a MAC address skips adapters with no physical address, such as
                    // tunnels.
                    if (ipAddressList.Count > 0 && networkInterface.OperationalStatus == System.Net.NetworkInformation.OperationalStatus.Up && !string.IsNullOrEmpty(macAddress))
                    {
                        // IpAddress is the adapter's first IPv4 entry, and only that entry is
                        // compared in the reordering below, so an internet-facing address in a
                        // later position does not move its adapter.
                        var details = new NetworkInterfaceDetails()
                        {
                            Name = networkInterface.Name,
                            Description = networkInterface.Description,
                            MacAddress = macAddress,
                            Status = networkInterface.OperationalStatus,
                            IpAddressList = ipAddressList,
                            IpAddress = ipAddressList?.FirstOrDefault()
                        };

                        detailsList.Add(details);
                    }
                }

                if (detailsList.Count > 0)
                {
                    var ip = GetLocalIpInternet();
                    if (ip != null)
                    {
                        var matchingNetworkInterface = detailsList.FirstOrDefault(x => x.IpAddress == ip.ToString());
                        if (matchingNetworkInterface != null)
                        {
                            // Removing and then inserting keeps the other adapters in their
                            // original relative order.
                            detailsList.Remove(matchingNetworkInterface);
                            detailsList.Insert(0, matchingNetworkInterface);
                        }
                    }
                }

                return detailsList;
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Error getting network interface list");
                // Adapters added before the failure stay in the returned list.
                return detailsList;
            }
        }

        private static string ConvertToMACAddress(System.Net.NetworkInformation.PhysicalAddress address)
        {
            if (address is null)
            {
                // An empty string rather than null; the caller checks with IsNullOrEmpty, so both
                // cases skip the adapter.
                return "";
            }

            var addressBytes = address.GetAddressBytes();
            if (addressBytes is null || addressBytes.Length == 0)
            {
                return "";
            }

            // Each byte becomes two uppercase hex digits, so bytes 00, 1A, FF give "00:1A:FF".
            return string.Join(":", addressBytes.Select(b => b.ToString("X2")));
        }

        /// <summary>
        /// Connecting a UDP socket sends no packet; it only makes the OS pick a route and fill in
        /// the local endpoint. The destination just selects that route.
        /// </summary>
        internal IPAddress GetLocalIpInternet(string internetCheckAddress = DEFAULT_INTERNET_CHECK_ADDRESS)
        {
            try
            {
                // The socket is IPv4, so any address returned is IPv4.
                using var socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                // A host name is resolved first; when resolution fails or there is no route,
                // Connect throws, and the catch logs the error and the method returns null.
                socket.Connect(internetCheckAddress, 53);

                // A local endpoint that is not an IPEndPoint falls through to the null return.
                if (socket.LocalEndPoint is IPEndPoint endPoint)
                {
                    return endPoint.Address;
                }
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Error getting local IP address for internet connection");
            }

            return null;
        }
    }
}
