/*
 * Listens on UDP port 55555 and turns each datagram of at least 91 bytes from an address not yet
 * seen into a DiscoveredCube. The cube's name is taken from bytes 60 to 90 with trailing NULs
 * removed. A 20-second timer publishes the addresses collected during the current window as
 * DiscoveredCubes and starts a new empty collection, so a cube that stops sending drops out after
 * one window. The receive callback and the timer share both lists under lock(this).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Timers;


namespace CubeInterface
{
    public class CubeDiscovery
    {
        const int listenPort = 55555;
        const int TmrAccumulatedCubeIPaddressesInterval = 20 * 1000; // ms

        private UdpClient udpClient;

        private List<DiscoveredCube> accumulatedDiscoveredCubes = new List<DiscoveredCube>();
        private System.Timers.Timer tmrAccumulatedCubeIPaddresses;

        /// <summary>
        /// Replaced, never modified in place, so a caller holding this list keeps a stable
        /// snapshot.
        /// </summary>
        public List<DiscoveredCube> DiscoveredCubes { get; private set; }

        public CubeDiscovery()
        {
            udpClient = new UdpClient(listenPort);
            udpClient.BeginReceive(new AsyncCallback(ReceiveCallback), udpClient);
            DiscoveredCubes = accumulatedDiscoveredCubes;

            tmrAccumulatedCubeIPaddresses = new System.Timers.Timer(TmrAccumulatedCubeIPaddressesInterval);
            tmrAccumulatedCubeIPaddresses.Elapsed += new ElapsedEventHandler(tmrAccumulatedCubeIPaddresses_Elapsed);
            tmrAccumulatedCubeIPaddresses.Start();
        }

        private void ReceiveCallback(IAsyncResult ar)
        {
            UdpClient u = (UdpClient)ar.AsyncState;
            // EndReceive replaces this endpoint with the sender's address and port, and the
            // duplicate check uses that address.
            IPEndPoint ipEndPoint = new IPEndPoint(IPAddress.Any, listenPort);
            byte[] receiveBytes = u.EndReceive(ar, ref ipEndPoint);

            // Duplicates are checked only against the current window, so a cube that keeps sending
            // is added again once per window.
            if (receiveBytes != null && receiveBytes.Length >= 60 + 31 &&
                ContainsIP(accumulatedDiscoveredCubes, ipEndPoint.Address) == false)
            {
                string s = Encoding.ASCII.GetString(receiveBytes, 60, 31);
                string friendlyName = s.TrimEnd(new char[] { '\x00' });
                // Adds to a copy, so a list that callers may be enumerating never changes.
                lock (this)
                {
                    List<DiscoveredCube> cubes = new List<DiscoveredCube>(accumulatedDiscoveredCubes);
                    cubes.Add(new DiscoveredCube(ipEndPoint.Address, friendlyName));
                    // True only before the first timer tick, so cubes heard then appear at once
                    // instead of waiting 20 seconds.
                    if (DiscoveredCubes == accumulatedDiscoveredCubes)
                        DiscoveredCubes = cubes;
                    accumulatedDiscoveredCubes = cubes;
                }
            }

            // Re-armed after every datagram, including rejected ones, so listening continues.
            u.BeginReceive(new AsyncCallback(ReceiveCallback), u);
        }

        bool ContainsIP(List<DiscoveredCube> discoveredCubes, IPAddress ipAddress)
        {
            bool res = false;
            foreach (DiscoveredCube d in discoveredCubes)
            {
                if (d.IPAddress.Equals(ipAddress))
                {
                    res = true;
                    break;
                }
            }
            return res;
        }

        /// <summary>
        /// Swaps in the finished window; ReceiveCallback then fills the new empty list until the
        /// next tick.
        /// </summary>
        private void tmrAccumulatedCubeIPaddresses_Elapsed(object sender, ElapsedEventArgs e)
        {
            lock (this)
            {
                DiscoveredCubes = accumulatedDiscoveredCubes;
                accumulatedDiscoveredCubes = new List<DiscoveredCube>();
            }
            Console.WriteLine("Timer: DiscoveredCubes = {0}", DiscoveredCubes.Count);
        }
    }
}
