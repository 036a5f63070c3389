// Stand-in for a Cube printer (a device), for CubePrinterForm and the CubeInterface library.
// It announces itself once a second over UDP to port 55555 of -address (91 bytes, its name at
// bytes 60..90), listens on TCP port 2000 and answers the frames of CubeProtocol.cs:
//   FF 'T' 00 -> FF 'R' <type digit> 00        FF 'M' 00 -> FF 'R' <material digit> 00
//   FF 'S' <size> 00 and FF 'N' <name> 00 -> R0, then the data (FD escapes) up to FE -> R0
//   FF 'C' <4 hex digits> 00 -> R0 and the file is stored in -folder under its name, or R6 when
//   the Fletcher-16 checksum does not match; FF 'A' 00 drops the transfer.
// Usage: CubePrinter.exe [-address 127.0.0.1] [-name Cube] [-type 2] [-material 1] [-folder CubePrinterFiles]
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace CubePrinter
{
    static class Program
    {
        static string address = "127.0.0.1";
        static string name = "Cube";
        static int type = 2;
        static int material = 1;
        static string folder = "CubePrinterFiles";

        static void Main(string[] args)
        {
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i].TrimStart('-', '/').ToLowerInvariant())
                {
                    case "address": address = args[i + 1]; break;
                    case "name": name = args[i + 1]; break;
                    case "type": type = int.Parse(args[i + 1]); break;
                    case "material": material = int.Parse(args[i + 1]); break;
                    case "folder": folder = args[i + 1]; break;
                    default: throw new ArgumentException("unknown setting " + args[i]);
                }
            }
            Directory.CreateDirectory(folder);
            TcpListener listener = new TcpListener(IPAddress.Any, 2000);
            listener.Start();
            new Thread(Announce) { IsBackground = true }.Start();
            Console.WriteLine("CubePrinter '" + name + "' type " + type + " material " + material + ": announcing to " + address + ":55555, listening on TCP 2000, storing in " + Path.GetFullPath(folder));
            while (true)
            {
                using (TcpClient client = listener.AcceptTcpClient())
                {
                    Console.WriteLine("connected: " + client.Client.RemoteEndPoint);
                    try
                    {
                        Serve(client.GetStream());
                    }
                    catch (IOException e)
                    {
                        Console.WriteLine("connection lost: " + e.Message);
                    }
                    Console.WriteLine("disconnected");
                }
            }
        }

        static void Announce()
        {
            byte[] packet = new byte[91];
            byte[] nameBytes = Encoding.ASCII.GetBytes(name);
            Array.Copy(nameBytes, 0, packet, 60, Math.Min(nameBytes.Length, 31));
            using (UdpClient udp = new UdpClient())
            {
                while (true)
                {
                    udp.Send(packet, packet.Length, address, 55555);
                    Thread.Sleep(1000);
                }
            }
        }

        static void Serve(NetworkStream stream)
        {
            List<byte> frame = null;   // the frame being collected, from FF up to 00
            List<byte> data = null;    // the build file while its data are streaming
            bool escape = false;
            string fileName = "";
            byte[] received = null;
            int b;
            while ((b = stream.ReadByte()) != -1)
            {
                if (data != null && b != 0xFF)
                {
                    if (escape)
                    {
                        data.Add((byte)(b + 0xFD));
                        escape = false;
                    }
                    else if (b == 0xFD)
                    {
                        escape = true;
                    }
                    else if (b == 0xFE)
                    {
                        received = data.ToArray();
                        data = null;
                        Reply(stream, 0);
                    }
                    else
                    {
                        data.Add((byte)b);
                    }
                }
                else if (b == 0xFF)
                {
                    // A start byte always begins a new frame; during data it can only be an abort.
                    data = null;
                    frame = new List<byte>();
                }
                else if (frame != null && b != 0x00)
                {
                    frame.Add((byte)b);
                }
                else if (frame != null)
                {
                    string payload = frame.Count > 1 ? Encoding.ASCII.GetString(frame.ToArray(), 1, frame.Count - 1) : "";
                    char kind = frame.Count > 0 ? (char)frame[0] : ' ';
                    frame = null;
                    switch (kind)
                    {
                        case 'T': Reply(stream, type); break;
                        case 'M': Reply(stream, material); break;
                        case 'S': Console.WriteLine("size " + payload); Reply(stream, 0); break;
                        case 'N':
                            fileName = Path.GetFileName(payload);
                            data = new List<byte>();
                            Reply(stream, 0);
                            break;
                        case 'C':
                            ushort sum = Fletcher16(received ?? new byte[0]);
                            bool ok = received != null && sum == Convert.ToUInt16(payload, 16);
                            if (ok)
                            {
                                File.WriteAllBytes(Path.Combine(folder, fileName), received);
                            }
                            Console.WriteLine((ok ? "stored " : "checksum fail ") + fileName + " (" + (received ?? new byte[0]).Length + " bytes, checksum " + sum.ToString("X4") + ", sent " + payload + ")");
                            received = null;
                            Reply(stream, ok ? 0 : 6);
                            break;
                        case 'A': Console.WriteLine("transfer aborted"); received = null; break;
                    }
                }
            }
        }

        static void Reply(NetworkStream stream, int code)
        {
            stream.Write(new byte[] { 0xFF, (byte)'R', (byte)('0' + code), 0x00 }, 0, 4);
        }

        // Fletcher-16 as CubeProtocol.CalculateChecksum makes it: sum1 in the low byte, sum2 in the high byte.
        static ushort Fletcher16(byte[] bytes)
        {
            int sum1 = 0;
            int sum2 = 0;
            foreach (byte x in bytes)
            {
                sum1 = (sum1 + x) % 255;
                sum2 = (sum2 + sum1) % 255;
            }
            return (ushort)((sum2 << 8) | sum1);
        }
    }
}
