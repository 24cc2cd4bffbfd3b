/*
 * Describes one network interface; IpAddressList starts empty, so addresses can be appended
 * without a null check.
 */
namespace Dravodor.AutoUpdater.MonitorModules.Services
{
    public class NetworkInterfaceDetails
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string MacAddress { get; set; }
        public string IpAddress { get; set; }
        public System.Net.NetworkInformation.OperationalStatus Status { get; set; }
        public List<string> IpAddressList { get; set; } = [];
    }
}
