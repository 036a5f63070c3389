/*
 * Exercises the CubeInterface library over live loopback sockets. A PrinterPeer accepts the
 * library's TCP connection and plays the printer side of the framed protocol on a background task,
 * while the test thread calls the library and waits on its events with timeouts. Each send test
 * scripts the peer's reads and answers in the exact order the library must write size, name, data
 * and checksum, so any mismatch shows up as a failed assertion or a timeout. Other tests cover UDP
 * discovery on port 55555, the diagnostics day file and SocketServer's receive and write path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CubeInterface;
using Xunit;
using Status = CubeInterface.CubeInterface.CubeInterfaceStatusEvent;

// A printer peer on 127.0.0.1 that speaks the framed protocol: frames are FF <type> <payload> 00,
// build file data is escaped (FD, byte - FD) and ends with FE.
class PrinterPeer : IDisposable
{
	/// <summary>
	/// Port 0 lets the system choose a free loopback port, which Port reads back once Start has
	/// bound it.
	/// </summary>
	TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
	public NetworkStream Stream;
	BufferedStream input;
	public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

	public PrinterPeer() { listener.Start(); }

	/// <summary>
	/// Blocks a pool thread until the library dials in. Reads go through the BufferedStream, while
	/// Answer writes straight to Stream.
	/// </summary>
	public Task Accept() { return Task.Run(() => { Stream = listener.AcceptTcpClient().GetStream(); input = new BufferedStream(Stream); }); }

	/// <summary>
	/// Collects bytes up to the 00 terminator and drops the FF start byte, so FF 'S' '1' '0' 00
	/// comes back as "S10" with the type letter first; a closed connection (-1) throws instead of
	/// looping forever.
	/// </summary>
	public string ReadFrame()
	{
		var sb = new StringBuilder();
		int b;
		while ((b = input.ReadByte()) != 0x00)
		{
			if (b == -1) throw new EndOfStreamException();
			if (b != 0xFF) sb.Append((char)b);
		}
		return sb.ToString();
	}

	// Reads escaped data up to the FE marker, or returns null at an abort frame (FF 'A' 00).
	public byte[] ReadData()
	{
		var data = new MemoryStream();
		int b;
		while ((b = input.ReadByte()) != 0xFE)
		{
			// A raw FF can only start a frame here, because FF data bytes arrive escaped; the rest
			// of that frame is read so the stream stays aligned.
			if (b == 0xFF) { ReadFrame(); return null; }
			// An escaped pair FD x stands for x + FD: FD 00 gives FD, FD 01 gives FE and FD 02
			// gives FF, the three bytes that would otherwise be read as markers.
			data.WriteByte((byte)(b == 0xFD ? input.ReadByte() + 0xFD : b));
		}
		return data.ToArray();
	}

	/// <summary>
	/// The reply frame is FF 'R' &lt;digit&gt; 00. '0' accepts a step; the tests below use other
	/// digits as error codes.
	/// </summary>
	public void Answer(char digit) { Stream.Write(new byte[] { 0xFF, (byte)'R', (byte)digit, 0x00 }, 0, 4); }

	public void Dispose() { listener.Stop(); if (Stream != null) Stream.Close(); }
}

public class CubeInterfaceTests
{
	/// <summary>
	/// Static, so it gathers events from every interface Connect creates; the handler locks it
	/// while adding.
	/// </summary>
	static List<Status> events = new List<Status>();

	static CubeInterface.CubeInterface Connect(PrinterPeer peer)
	{
		var cube = new CubeInterface.CubeInterface();
		var connected = new ManualResetEvent(false);
		cube.OnCubeInterfaceEvent += s => { lock (events) events.Add(s); if (s == Status.CubeConnected) connected.Set(); };
		// The accept starts before ConnectCube so the peer is already waiting. The test needs both
		// the true result and the CubeConnected event, and it waits on accepted so that
		// peer.Stream is set before any scripted read.
		Task accepted = peer.Accept();
		Assert.True(cube.ConnectCube("127.0.0.1", peer.Port));
		Assert.True(connected.WaitOne(5000));
		accepted.Wait(5000);
		return cube;
	}

	static string TempFile(byte[] content)
	{
		// A GUID in the name keeps runs from sharing a file; the peer later checks this name in
		// the N frame.
		string path = Path.Combine(Path.GetTempPath(), "build" + Guid.NewGuid().ToString("N") + ".cube");
		File.WriteAllBytes(path, content);
		return path;
	}

	[Fact]
	public void ConnectToListeningPortThenClosedPort()
	{
		using (var peer = new PrinterPeer())
			Assert.Equal(Status.CubeConnected, Connect(peer).CubeInterfaceConnectionStatus);

		// Binding a listener and stopping it at once gives a loopback port that is very likely
		// closed, so the connect attempt is refused.
		var closed = new TcpListener(IPAddress.Loopback, 0);
		closed.Start();
		int port = ((IPEndPoint)closed.LocalEndpoint).Port;
		closed.Stop();
		var cube = new CubeInterface.CubeInterface();
		var failed = new ManualResetEvent(false);
		cube.OnCubeInterfaceEvent += s => { if (s == Status.CubeConnectionFail) failed.Set(); };
		cube.ConnectCube("127.0.0.1", port);
		Assert.True(failed.WaitOne(5000));
		Assert.Equal(Status.CubeDisconnected, cube.CubeInterfaceConnectionStatus);
	}

	[Fact]
	public void ReadsTypeAndMaterialAndZeroWithoutAnswer()
	{
		using (var peer = new PrinterPeer())
		{
			var cube = Connect(peer);
			// The peer answers two queries and then reads a third without replying; the test
			// expects that unanswered query to return 0.
			var printer = Task.Run(() =>
			{
				Assert.Equal("T", peer.ReadFrame());
				peer.Answer('2');
				Assert.Equal("M", peer.ReadFrame());
				peer.Answer('1');
				Assert.Equal("T", peer.ReadFrame());
			});
			Assert.Equal(2, cube.SendGetCubeType());
			Assert.Equal(1, cube.SendGetMaterialType());
			Assert.Equal(0, cube.SendGetCubeType());
			printer.Wait(5000);
		}
	}

	[Fact]
	public void SendsBuildFileWithFramesEscapesAndChecksum()
	{
		byte[] content = new byte[10000];
		// Because 7 is coprime to 256, i * 7 as a byte runs through all 256 values, so the content
		// includes FD, FE and FF bytes that must be escaped.
		for (int i = 0; i < content.Length; i++) content[i] = (byte)(i * 7);
		string path = TempFile(content);
		string name = Path.GetFileName(path);
		using (var peer = new PrinterPeer())
		{
			var cube = Connect(peer);
			var progress = new List<byte>();
			var complete = new ManualResetEvent(false);
			cube.OnBuildFileSendProgressChange += p => progress.Add(p);
			cube.OnBuildFileSendComplete += () => complete.Set();
			string size = null, fileName = null, checksum = null;
			byte[] data = null;
			// The reads and answers follow the order the library must use: size frame, name frame,
			// escaped data, then checksum frame, each acknowledged with '0'.
			var printer = Task.Run(() =>
			{
				size = peer.ReadFrame(); peer.Answer('0');
				fileName = peer.ReadFrame(); peer.Answer('0');
				data = peer.ReadData(); peer.Answer('0');
				checksum = peer.ReadFrame(); peer.Answer('0');
			});
			// Another program holding the file open for reading does not stop the send.
			using (File.Open(path, FileMode.Open, FileAccess.Read, FileShare.Read))
			{
				// The path is passed with backslash separators, so the send must accept them as
				// well.
				cube.SendBuildFile(path.Replace('/', '\\'));
				Assert.True(complete.WaitOne(10000));
			}
			printer.Wait(5000);
			Assert.Equal("S10000", size);
			Assert.Equal("N" + name, fileName);
			Assert.Equal(content, data);
			int sum1 = 0, sum2 = 0;
			// Fletcher-16: sum1 adds up the bytes and sum2 adds up sum1, both modulo 255. For the
			// bytes 1, 2, sum1 goes 1 then 3 and sum2 goes 1 then 4, giving 0x0403, sent as
			// "C0403".
			foreach (byte b in content) { sum1 = (sum1 + b) % 255; sum2 = (sum2 + sum1) % 255; }
			Assert.Equal("C" + ((sum2 << 8) | sum1).ToString("X4"), checksum);
			Assert.Equal((ushort)((sum2 << 8) | sum1), cube.Checksum);
			Assert.Equal(0, progress.First());
			Assert.Equal(100, progress.Last());
		}
	}

	// The answer at the given step (0 size, 1 name, 2 data, 3 checksum) is an error code.
	[Theory]
	[InlineData(0, '3', Status.ErrorNoMemoryMedia)]
	[InlineData(1, '4', Status.ErrorInsufficientStorageSpace)]
	[InlineData(3, '6', Status.ErrorChecksumFail)]
	public void ErrorAnswersAreReportedAsStatus(int failingStep, char code, Status expected)
	{
		// All five bytes but the first two need escaping, so even this short data block goes
		// through the FD escape path.
		string path = TempFile(new byte[] { 1, 2, 0xFD, 0xFE, 0xFF });
		using (var peer = new PrinterPeer())
		{
			var cube = Connect(peer);
			var reported = new ManualResetEvent(false);
			cube.OnCubeInterfaceEvent += s => { if (s == expected) reported.Set(); };
			var printer = Task.Run(() =>
			{
				// The peer plays each step up to the failing one and answers it with the error
				// digit, then stops; step 2 is the data block, so it is read with ReadData.
				for (int step = 0; step <= failingStep; step++)
				{
					if (step == 2) peer.ReadData(); else peer.ReadFrame();
					peer.Answer(step == failingStep ? code : '0');
				}
			});
			cube.SendBuildFile(path);
			Assert.True(reported.WaitOne(5000));
			printer.Wait(5000);
			// A checksum the printer refuses makes the completed send a failed one.
			Assert.Equal(failingStep == 3, cube.FileSendError);
		}
	}

	[Fact]
	public void AbortsSendInProgress()
	{
		// Eight MiB of zeros keeps the send running long enough for the abort to land in the
		// middle of the data.
		string path = TempFile(new byte[8 * 1024 * 1024]);
		using (var peer = new PrinterPeer())
		{
			var cube = Connect(peer);
			var started = new ManualResetEvent(false);
			var complete = false;
			cube.OnBuildFileSendProgressChange += p => { if (p == 0) started.Set(); };
			cube.OnBuildFileSendComplete += () => complete = true;
			byte[] data = new byte[1];
			var printer = Task.Run(() =>
			{
				peer.ReadFrame(); peer.Answer('0');
				peer.ReadFrame(); peer.Answer('0');
				// Waits for progress 0 and then 200 ms more before aborting from the peer's task;
				// ReadData returns null only when an abort frame comes in place of the FE end
				// marker.
				started.WaitOne(5000);
				Thread.Sleep(200);
				cube.AbortSendBuildFile();
				data = peer.ReadData();
			});
			cube.SendBuildFile(path);
			Assert.True(printer.Wait(20000));
			Assert.Null(data);
			Assert.False(complete);
		}
	}

	[Fact]
	public void DiscoversAnnouncingPrintersOnce()
	{
		// The listener stays bound for the life of the test run: CubeDiscovery has no way to close it.
		var discovery = new CubeDiscovery();
		using (var udp = new UdpClient())
		{
			// The name sits at offset 60 of a 100-byte announcement. The 90-byte datagram before
			// it must be ignored, and the repeated announcement must not add a second entry.
			byte[] announcement = new byte[100];
			Encoding.ASCII.GetBytes("Cube Alpha").CopyTo(announcement, 60);
			udp.Send(new byte[90], 90, "127.0.0.1", 55555);
			udp.Send(announcement, announcement.Length, "127.0.0.1", 55555);
			udp.Send(announcement, announcement.Length, "127.0.0.1", 55555);
			Thread.Sleep(500);
		}
		DiscoveredCube cube = Assert.Single(discovery.DiscoveredCubes);
		Assert.Equal(IPAddress.Loopback, cube.IPAddress);
		Assert.Equal("Cube Alpha", cube.FriendlyName);

		// The list can be walked while announcements from other printers come in.
		Task announce = Task.Run(() =>
		{
			for (int i = 2; i < 200; i++)
				using (var udp = new UdpClient(new IPEndPoint(IPAddress.Parse("127.0.0." + i), 0)))
					udp.Send(new byte[100], 100, "127.0.0.1", 55555);
		});
		// Walking the list while announcements arrive must not throw, and each entry must carry a
		// FriendlyName.
		while (!announce.IsCompleted)
			foreach (DiscoveredCube d in discovery.DiscoveredCubes) Assert.NotNull(d.FriendlyName);
		Thread.Sleep(500);
		Assert.Equal(199, discovery.DiscoveredCubes.Count);
	}

	[Fact]
	public void DiagsLogRaisesEventAndAppendsToDayFile()
	{
		string raised = null;
		DiagsLog.DiagsLogDelegate handler = m => raised = m;
		DiagsLog.DiagsLogEvent += handler;
		string message = "diags " + Guid.NewGuid();
		DiagsLog.WriteLine(message);
		DiagsLog.DiagsLogEvent -= handler;
		Assert.EndsWith(message, raised);
		string logs = Path.Combine(Path.GetDirectoryName(typeof(DiagsLog).Assembly.Location), "Logs");
		// The day file sits in a Logs folder beside the library assembly and is named by the local
		// date in yyyyMMdd form.
		string day = Path.Combine(logs, "Status Event Data Connector diagnostics log " + DateTime.Now.ToString("yyyyMMdd") + ".txt");
		Assert.Contains(message, File.ReadAllText(day));
	}

	[Fact]
	public void SocketServerHandsOnConnectionsAndDataAndWritesBack()
	{
		// The probe finds a free port and releases it so the server can bind it.
		var probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		var server = new SocketServer();
		var connected = new ManualResetEvent(false);
		var received = new ManualResetEvent(false);
		byte[] rx = null;
		server.OnNewConnection += s => connected.Set();
		var thrown = new ManualResetEvent(false);
		server.OnReceiveData += (buffer, stream) =>
		{
			// A first byte of 0 makes the handler throw; the server must keep reading, so the next
			// write still reaches the handler.
			if (buffer[0] == 0) { thrown.Set(); throw new InvalidOperationException(); }
			rx = buffer; server.Write(new byte[] { 9, 8 }, stream); received.Set();
		};
		server.OpenTcpSocketListener(port);
		using (var client = new TcpClient("127.0.0.1", port))
		{
			Assert.True(connected.WaitOne(5000));
			// A handler that throws does not stop the reading of what follows.
			client.GetStream().Write(new byte[] { 0 }, 0, 1);
			Assert.True(thrown.WaitOne(5000));
			client.GetStream().Write(new byte[] { 1, 2, 3 }, 0, 3);
			Assert.True(received.WaitOne(5000));
			Assert.Equal(new byte[] { 1, 2, 3 }, rx);
			byte[] back = new byte[2];
			// The two bytes the handler wrote with server.Write come back on the same client
			// connection.
			client.GetStream().Read(back, 0, 2);
			Assert.Equal(new byte[] { 9, 8 }, back);
		}
	}
}
