/*
 * Opens one TCP connection to a fixed link-local endpoint on port 2000, sends an ASCII greeting
 * and disconnects. openSocket always returns 0 when it returns; a failed connect or write throws
 * to the caller, since nothing here catches it.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Norvirex
{
    class Socket
    {
        public Socket()
        {
        }

        public int openSocket()
        {
            int result = 0;
            // Disposing the client also closes its stream, whether the send succeeds or throws.
            using (TcpClient client = new TcpClient())
            {
                IPEndPoint endPoint = new IPEndPoint(IPAddress.Parse("169.254.1.1"), 2000);
                client.Connect(endPoint);
                NetworkStream stream = client.GetStream();
                ASCIIEncoding encoding = new ASCIIEncoding();
                byte[] message = encoding.GetBytes("Hello Server!");
                stream.Write(message, 0, message.Length);
                stream.Flush();
            }
            return result;
        }
    }
}
