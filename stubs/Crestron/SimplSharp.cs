// Stand-in for the host's device-driver SDK (processor helpers): reads this machine's own values.
using System.Linq;
using System.Net.NetworkInformation;

namespace Crestron.SimplSharp
{
    public static class CrestronEthernetHelper
    {
        public enum ETHERNET_PARAMETER_TO_GET { GET_MAC_ADDRESS }

        /// <summary>The MAC address of this machine's first working network adapter, as "aa:bb:cc:dd:ee:ff".</summary>
        public static string GetEthernetParameter(ETHERNET_PARAMETER_TO_GET parameter, short adapter)
        {
            byte[] mac = NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .OrderBy(n => n.OperationalStatus == OperationalStatus.Up ? 0 : 1)
                .Select(n => n.GetPhysicalAddress().GetAddressBytes())
                .Skip(adapter)
                .FirstOrDefault(b => b.Length > 0 && b.Any(x => x != 0));
            return mac == null ? string.Empty : string.Join(":", mac.Select(b => b.ToString("x2")));
        }
    }
}
