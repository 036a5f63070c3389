using System;
using System.Net;
using System.Net.Sockets;

namespace CubeInterface
{
	internal class SocketClient
	{
		internal delegate void OnSocketClientStatusChangeDelegate(int socketClientId, SocketClientStatus socketClientStatus);
		internal delegate void OnRecieveDataDelegate(byte[] rxData);

		internal event OnSocketClientStatusChangeDelegate OnSocketClientStatusChange;
		internal event OnRecieveDataDelegate OnReceiveData;
		internal enum SocketClientStatus
		{
			Connected,
			ConnectFailed,
			Disconnected,
		};

		private const int RxBufSize = 256;
		private TcpClient myTcpClient;
		private NetworkStream myNetworkStream;
		private string hostIP;
		private int hostPort;
		private uint bytesReceived;
		private long bytesSent;
		private int socketClientId;
		private bool connecting;

		// statistics
		internal uint BytesReceived
		{
			get { return bytesReceived; }
		}

		internal long BytesSent
		{
			get { return bytesSent; }
		}

		// async state object passed to the ReadCallback() method
		private class AsyncCallbackData
		{
			public NetworkStream NetworkStream;
			public byte[] Buffer;
		}
		
		// destructor
		~SocketClient()
		{
			// tidy up if user is lazy and fails to call Close()
			if (myNetworkStream != null)
				myNetworkStream.Close();
			if (myTcpClient != null)
				myTcpClient.Close();
		}
		
		// constructor
		internal SocketClient(int socketClientId)
		{
			this.socketClientId = socketClientId;
		}

		internal bool ConnectBlocking(string hostIP, int hostPort)
		{
			bool connected = false;
			if(myNetworkStream != null &&
			   myNetworkStream.CanWrite)
			{
				connected = true;
			}
			else
			{
				this.hostIP = hostIP;
				this.hostPort = hostPort;
			
				try 
				{
					// create TcpClient
					myTcpClient = new TcpClient();
					myTcpClient.NoDelay = true;
					// connect to host
					myTcpClient.Connect(IPAddress.Parse(hostIP), hostPort);
				
					// get network stream
					myNetworkStream = myTcpClient.GetStream();
					DiagsLog.WriteLine("SocketClient: Connected");
					connected = true;
					if(OnSocketClientStatusChange != null)
					   OnSocketClientStatusChange(socketClientId, SocketClientStatus.Connected);
					try
					{
						// begin asynchronous read
						AsyncCallbackData asyncCallbackData = new AsyncCallbackData();
						asyncCallbackData.NetworkStream = myNetworkStream;
						asyncCallbackData.Buffer = new byte[RxBufSize];
						myNetworkStream.BeginRead(asyncCallbackData.Buffer, 0, RxBufSize, new AsyncCallback(ReadCallback), asyncCallbackData);
					}
					catch(Exception e)
					{
						DiagsLog.WriteLine("SocketClient: BeginRead error: \r\n" + e);
					}
				} 
				catch (Exception e) 
				{
					DiagsLog.WriteLine("SocketClient: Connect error: \r\n" + e);
				}
			}
			return connected;
		}
		
		internal bool Connect(string hostIP, int hostPort)
		{
			bool connectIssued = false;
			if(!connecting &&
			   myNetworkStream != null &&
			   myNetworkStream.CanWrite)
			{
				// already connected
			}
			else
			{
				this.hostIP = hostIP;
				this.hostPort = hostPort;
			
				try 
				{
					// create TcpClient
					myTcpClient = new TcpClient();
					myTcpClient.NoDelay = true;
					// connect to host; set the flag first, since the callback may finish before BeginConnect returns
					connecting = true;
					myTcpClient.BeginConnect(IPAddress.Parse(hostIP), hostPort, new AsyncCallback(ConnectCallback), myTcpClient);
					connectIssued = true;
				} 
				catch (Exception e) 
				{
					connecting = false;
					DiagsLog.WriteLine("SocketClient: Connect error: \r\n" + e);
				}
			}
			return connectIssued;
		}

		private void ConnectCallback(IAsyncResult ar)
		{
			TcpClient tcpClient = (TcpClient)ar.AsyncState;
			try
			{
				tcpClient.EndConnect(ar);
			}
			catch(SocketException)
			{
				// refused or unreachable: Connected stays false
			}
			if(!tcpClient.Connected)
			{
				// did not connect
				tcpClient.Close();
				if (OnSocketClientStatusChange != null)
					OnSocketClientStatusChange(socketClientId, SocketClientStatus.ConnectFailed);
			}	
			else
			{
				// get network stream
				myNetworkStream = tcpClient.GetStream();
				// finished connection
				if (OnSocketClientStatusChange != null)
					OnSocketClientStatusChange(socketClientId, SocketClientStatus.Connected);
				try
				{
					// begin asynchronous read
					AsyncCallbackData asyncCallbackData = new AsyncCallbackData();
					asyncCallbackData.NetworkStream = myNetworkStream;
					asyncCallbackData.Buffer = new byte[RxBufSize];
					myNetworkStream.BeginRead(asyncCallbackData.Buffer, 0, RxBufSize, new AsyncCallback(ReadCallback), asyncCallbackData);
				}
				catch(Exception e)
				{
					DiagsLog.WriteLine("SocketClient: BeginRead error: \r\n" + e);
				}
			}
			connecting = false;
		}
		
		internal void Write(byte[] txData, int length)
		{
			if(myNetworkStream != null &&
				myNetworkStream.CanWrite)
			{
				myNetworkStream.Write(txData, 0, length);
				bytesSent += length;
			}
			else
			{
				throw new ApplicationException("SocketClient: Error writing");
			}
		}
		
		internal void Read(ref byte[] rxData, ref int length)
		{
			if(myNetworkStream != null &&
				myNetworkStream.CanRead)
			{
				length = myNetworkStream.Read(rxData, 0, length);
			}
			else
			{
				throw new ApplicationException("SocketClient: Error reading");
			}
		}

		// Called: from async thread IAsyncResult.AsyncState
		//         on thread returning from ReadCallback() - when one or more bytes are
		//			read from the network
		// Handles asynchronous read requests
		// Must start a new BeginRead to continue reading network data
		private void ReadCallback(IAsyncResult ar)
		{
			int bytesRead;
			// recover state object with network stream and buffer from BeginRead
			AsyncCallbackData asyncCallbackData = (AsyncCallbackData)ar.AsyncState;
			NetworkStream myNetworkStream = asyncCallbackData.NetworkStream;
			try
			{
				// end asynchronous read
				bytesRead = myNetworkStream.EndRead(ar);
			
				if(bytesRead > 0)
				{
					// copy read buffer
					byte[] rxBuffer = asyncCallbackData.Buffer;

					// process received data
					if (OnReceiveData != null)
					{
						Array.Resize(ref rxBuffer, bytesRead);
						try
						{
							OnReceiveData(rxBuffer);
						}
						catch (Exception e)
						{
							DiagsLog.WriteLine("SocketClient: Caught Exception:\r\n" + e);
							DiagsLog.WriteLine("SocketClient: rxBuffer.Length=" + rxBuffer.Length);
							DiagsLog.WriteLine("SocketClient: bytesRead=" + bytesRead);
						}
					}
					// read next data
					asyncCallbackData.Buffer = new byte[RxBufSize];
					myNetworkStream.BeginRead(asyncCallbackData.Buffer, 0, RxBufSize, new AsyncCallback(ReadCallback), asyncCallbackData);
					bytesReceived += (uint) bytesRead;
				}
				else
				{
					// read returned zero bytes - connection dead
					myNetworkStream.Close();
					DiagsLog.WriteLine("SocketClient: Disonnected port " + hostPort);
					if (OnSocketClientStatusChange != null)
						OnSocketClientStatusChange(socketClientId, SocketClientStatus.Disconnected);
				}	
			}
			catch(ObjectDisposedException)
			{
				DiagsLog.WriteLine("SocketClient: Old network stream closed port " + hostPort);
			}
			catch(System.IO.IOException)
			{
				// This exception can be caused from a disconnect on the Cube close app side.
				// Because the app uses .NET networking there is no way to guarantee a break
				// near the message boundaries (frame sync sequence or checksum).  It is possible
				// that one end might read one or more messages and the other end not get even a single
				// frame sync sequence or checksum.  This can lead to one end using an old network stream
				// and causing an exception, and adds extra complexity to the message parser to clear the partial
				// message and wait for frame sync.  It is easier to just handle this error here at the async
				// read layer by simply closing the stream.

				DiagsLog.WriteLine("SocketClient: IOException caught and handled port " + hostPort);
				myNetworkStream.Close();
				if (myNetworkStream == this.myNetworkStream)
				{
					DiagsLog.WriteLine("SocketClient: Disonnected port " + hostPort);
				}
				else
				{
					DiagsLog.WriteLine("SocketClient: Old network stream was replaced" + hostPort);													
				}

				if (OnSocketClientStatusChange != null)
					OnSocketClientStatusChange(socketClientId, SocketClientStatus.Disconnected);
			}
			catch(Exception e)
			{
				DiagsLog.WriteLine("SocketClient: Error receiving data in read thread port " + hostPort + " exception: \n" + e);
			}
		}
	}
}
