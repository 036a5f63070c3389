using System;
using System.Net.Sockets;
using System.Net;

namespace CubeInterface
{
	// Tcp server that accepts connections and reads from them asynchronously
	public class SocketServer
	{
		public delegate void OnNewConnectionDelegate(NetworkStream newNetworkStream);
		public event OnNewConnectionDelegate OnNewConnection;
		public delegate void OnRecieveDataDelegate(byte[] rxBuffer, NetworkStream networkStream);
		public event OnRecieveDataDelegate OnReceiveData;
		
		private TcpListener myTcpListener;
		// current client
		private TcpClient myTcpClient;

		// assigned by OpenTcpSocketListener and used by the async methods
		// for diagnostics after OpenTcpSocketListener returns
		int port;

		// statistics
		public UInt32 TotalBytesReceived { get; set; }
		public UInt32 TotalBytesSent { get; set; }

		public SocketServer()
		{
		}
		
		// Listen for connection on any IP on the machine
		public void OpenTcpSocketListener(int port)
		{ 
			this.port = port;
			DiagsLog.WriteLine("SocketServer: Listening on any port ");

			// create the socket listener
			myTcpListener = new TcpListener(IPAddress.Any, port);
		
			try
			{
				// start socket listener
				myTcpListener.Start();
			}
			catch(Exception e)
			{
				DiagsLog.WriteLine("Caught exception:\r\n" + e);
				throw;
			}
			try
			{
				// begin asynchronous TCP accept connection
				myTcpListener.BeginAcceptTcpClient(new AsyncCallback(AcceptTcpClientCallback), myTcpListener);
				DiagsLog.WriteLine("SocketServer: Waiting for a connection on port " + port);
			}
			catch(Exception)
			{
				DiagsLog.WriteLine("SocketServer: BeginAcceptTcpClient error, check port not already in use");
			}
		}
		
		// destructor
		~SocketServer()
		{
			// tidy up if user is lazy and fails to call Close()
			if (myTcpListener != null)
				myTcpListener.Stop();
			if (myTcpClient != null)
				myTcpClient.Close();
		}

		// return true if some data was sent
		public bool Write(byte[] sendBuffer, NetworkStream networkStream)
		{
			bool sendData = false;
			if (networkStream != null)
			{
				if (networkStream.CanWrite)
				{
					networkStream.BeginWrite(sendBuffer, 0, sendBuffer.Length, new AsyncCallback(WriteCallback), networkStream);
					lock (this) TotalBytesSent += (uint)sendBuffer.Length;
					sendData = true;
				}
				else
				{
					DiagsLog.WriteLine("SocketServer: Unable to write to network stream");
				}
			}
			else
			{
				DiagsLog.WriteLine("SocketServer: Network stream null");
			}
			return sendData;
		}
		
		// Called: when a connection is accepted
		// The underlying TcpClient network stream is converted to a NetworkStream
		// and asynchronous read requests are sent
		private void AcceptTcpClientCallback(IAsyncResult ar)
		{
			// Get TcpListener object
			TcpListener myTcpListener = (TcpListener)ar.AsyncState;
			// call EndAcceptTcpClient to retrieve the TcpClient
			myTcpClient = myTcpListener.EndAcceptTcpClient(ar);
			DiagsLog.WriteLine("SocketServer: Accepted TCP client port " + port);
			
			// turn off Nagle algorithm
			myTcpClient.NoDelay = true;
			// enable a hard timeout on BeginRead() in case of stalled or disconnected partner
			myTcpClient.ReceiveTimeout = 50; // 0.05s, meaningless for send
			
			// get network stream
			NetworkStream socketNetworkStream = myTcpClient.GetStream();
			// enable a hard timeout on BeginRead() in case of stalled or disconnected partner
			socketNetworkStream.ReadTimeout = 50;
		
			// read data
			byte[] bufferRead = new byte[256];
			ConnectionInfo connectionInfo = new ConnectionInfo(){ SocketNetworkStream = socketNetworkStream, RxBuffer = bufferRead };
			try
			{
				// begin asynchronous read
				socketNetworkStream.BeginRead(bufferRead, 0, 256, new AsyncCallback(ReadCallback), connectionInfo);
			}
			catch(Exception e)
			{
				DiagsLog.WriteLine("SocketServer: Error BeginRead:\r\n" + e);
			}
			try
			{
				// begin looking for another TcpClient to attach to the same port
				myTcpListener.BeginAcceptTcpClient(new AsyncCallback(AcceptTcpClientCallback), myTcpListener);
				DiagsLog.WriteLine("SocketServer: Waiting for a connection on port " + port);
			}
			catch(Exception)
			{
				DiagsLog.WriteLine("SocketServer: BeginAcceptTcpClient error, check port not already in use");
			}
			
			// report the new connection
			if (OnNewConnection != null)
				OnNewConnection(socketNetworkStream);
		}

		// Called: from async thread IAsyncResult.AsyncState
		//         on thread returning from ReadCallback() - when one or more bytes are
		//			read from the network
		// Handles asynchronous read requests
		// Must start a new BeginRead to continue reading network data
		private void ReadCallback(IAsyncResult ar)
		{		
			int bytesRead;
			// recover state object with stream and buffer from BeginRead
			ConnectionInfo connInfo = (ConnectionInfo) ar.AsyncState;

			try
			{
				// end asynchronous read
				bytesRead = connInfo.SocketNetworkStream.EndRead(ar);
				
				if(bytesRead > 0)
				{
					// statistics
					lock (this) TotalBytesReceived += (uint)bytesRead;

					// copy read buffer
					byte[] rxBuffer = new byte[bytesRead];
					Array.Copy(connInfo.RxBuffer, rxBuffer, bytesRead);

					// process received data
					if (OnReceiveData != null)
					{
						try
						{
							OnReceiveData(rxBuffer, connInfo.SocketNetworkStream);
						}
						catch (Exception e)
						{
							// a failing handler must not stop the reads below
							DiagsLog.WriteLine("SocketServer: Caught Exception:\r\n" + e);
						}
					}
					// read next data
					connInfo.SocketNetworkStream.BeginRead(connInfo.RxBuffer, 0, 256, new AsyncCallback(ReadCallback), connInfo);
				}
				else
				{
					// read returned zero bytes - connection dead
					connInfo.SocketNetworkStream.Close();
					DiagsLog.WriteLine("SocketServer: Disonnected port " + port);
				}	
			}
			catch(ObjectDisposedException e)
			{
				DiagsLog.WriteLine("SocketServer: Old network stream closed port " + port + ":\r\n" + e);
			}
			catch(System.IO.IOException e)
			{
				DiagsLog.WriteLine("SocketServer: IOException caught and handled port " + port + ":\r\n" + e);
				connInfo.SocketNetworkStream.Close();
			}
			catch(Exception e)
			{
				DiagsLog.WriteLine("SocketServer: Error receiving data in read thread port: " + port + " exception: \n" + e);
			}
		}
		
		// Called: from the thread that finishes this async request, probably the read thread
		// Obligatory but unreferenced async write callback method that handles
		// asynchronous write requests
		//
		// Note: Write returning is not the same as delivery
		//
		// "If no exception is thrown, the write operation is guaranteed to have
		// sufficient buffer space to store the data that was written." - MSDN 
		private void WriteCallback(IAsyncResult ar)
		{
			NetworkStream networkStream = (NetworkStream)ar.AsyncState;
			try
			{
				// end asynchronous write
				networkStream.EndWrite(ar);
			}
			catch(Exception e)
			{
				DiagsLog.WriteLine("SocketServer: Error ending async write:\r\n" + e);
			}
		}
	}
}
