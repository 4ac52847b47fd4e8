using System;
using System.Net;

namespace DSTARAP
{
    /// <summary>
    /// A remote gateway. Frames are sent to its address on UDP port 40000, where a gateway
    /// receives, whatever port the address came with.
    /// </summary>
    public class NetworkTarget
    {
        private const int GW_PORT = 40000;

        private IPEndPoint ipendpoint;

        public NetworkTarget(IPEndPoint argipendpoint)
        {
            ipendpoint = new IPEndPoint(argipendpoint.Address, GW_PORT);
        }

        public IPEndPoint GetIPEndPoint()
        {
            return ipendpoint;
        }

        /// <summary>
        /// Compares addresses only, since a gateway sends from another port than 40000.
        /// </summary>
        public bool IsSame(NetworkTarget argnt)
        {
            return ipendpoint.Address.Equals(argnt.GetIPEndPoint().Address);
        }
    }
}
