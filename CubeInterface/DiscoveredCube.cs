/*
 * Pairs a cube's IP address with the name read from its discovery datagram; both are fixed at
 * construction.
 */
namespace CubeInterface
{
    public class DiscoveredCube
    {
        public System.Net.IPAddress IPAddress { get; private set; }
        public string FriendlyName { get; private set; }

        public DiscoveredCube(System.Net.IPAddress ipAddress, string friendlyName)
        {
            IPAddress = ipAddress;
            FriendlyName = friendlyName;
        }
    }
}
