using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Konfig
{
    public static class system
    {
        /// <summary>
        /// The IPv4 addresses of this machine, the loopback left out.
        /// </summary>
        public static List<string> GetIP()
        {
            // Only interfaces that are up count. IPv6 addresses are left out, and an interface
            // with several IPv4 addresses gives each one.
            return NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .SelectMany(n => n.GetIPProperties().UnicastAddresses)
                .Where(a => a.Address.AddressFamily == AddressFamily.InterNetwork)
                .Select(a => a.Address.ToString()).ToList();
        }
    }
}
