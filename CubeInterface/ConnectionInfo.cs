/*
 * Pairs a socket's network stream with a byte buffer for received data.
 */
using System.Net.Sockets;

namespace CubeInterface
{
    class ConnectionInfo
    {
        public NetworkStream SocketNetworkStream { get; set; }
        public byte[] RxBuffer { get; set; }

    }
}
