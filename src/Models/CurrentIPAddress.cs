using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace DMS.API.Models
{
    public static class CurrentIPAddress
    {
        // This host's IPv4 address, as the node list names the nodes.
        public static string GetLocalIPAddress()
        {
            return Dns.GetHostEntry(Dns.GetHostName()).AddressList
                .First(ip => ip.AddressFamily == AddressFamily.InterNetwork).ToString();
        }
    }
}
