using System;

namespace CubeInterface
{
	// The host program uses CubeInterface to communicate with Cubes
	// The host program implements a GUI
	// The host program links to this CubeInterface assembly and creates an instance of
	// class CubeInterface to interact with Cubes
	// CubeInterface implements a focused interface to the Cube packetized network protocol
	
	public class CubeInterface
	{
		// Maximum Cube EXE link time
		// This time limited should be exceed by the host implemented GUI in order to
		// give the true reason for failure since user input errors at the UI are
		// the most likely cause for init link failure
		private const double m_MaxLinkTime = 25000.0;

		// Cube state machine states
		public enum CubeInterfaceStatusEvent
		{
			CubeDisconnected,
			CubeConnecting,
			CubeConnected,
			CubeConnectionFail,
			BuildFileTransferComplete,
			Error,
			ErrorNotReady,
			ErrorNoMemoryMedia,
			ErrorInsufficientStorageSpace,
			ErrorDuplicateFileName,
			ErrorChecksumFail
		};

		// Event delegates
		public delegate void OnCubeInterfaceEventDelegate(CubeInterfaceStatusEvent cubeInterfaceStatusEvent);
		public event OnCubeInterfaceEventDelegate OnCubeInterfaceEvent;
		public delegate void OnBuildFileSendCompleteDelegate();
		public event OnBuildFileSendCompleteDelegate OnBuildFileSendComplete;
		public delegate void OnBuildFileSendProgressChangeDelegate(byte percent);
		public event OnBuildFileSendProgressChangeDelegate OnBuildFileSendProgressChange;

		// Link level Cube protocol state machine
		private CubeProtocol cubeProtocol;
		// Socket client connects to Cube port
		private SocketClient cubeSocketClient;

		// Current state
		private CubeInterfaceStatusEvent cubeInterfaceConnectionStatus;
		public CubeInterfaceStatusEvent CubeInterfaceConnectionStatus
		{
			get { return cubeInterfaceConnectionStatus; }
		}

		// Gets the maximum time expected for the link to complete
		public double MaxLinkTime
		{
			get { return m_MaxLinkTime; }
		}

		// Gets the checksum
		public UInt16 Checksum
		{
			get { return cubeProtocol.Checksum; }
		}

		// Gets file error events during send build file
		public bool FileSendError
		{
			get { return cubeProtocol.FileSendError; }
		}

		public CubeInterface()
		{
			// create socket client
			cubeSocketClient = new SocketClient(0);
			cubeSocketClient.OnSocketClientStatusChange += new SocketClient.OnSocketClientStatusChangeDelegate(cubeSocketClient_OnSocketClientStatusChange);
			
			// create the link level Cube protocol state machine
			cubeProtocol = new CubeProtocol(cubeSocketClient);
			cubeProtocol.OnCubeResponse += new CubeProtocol.OnCubeResponseDelegate(cubeProtocol_OnCubeResponse);
			cubeProtocol.OnBuildFileSendProgressChange += new CubeProtocol.OnBuildFileSendProgressChangeDelegate(cubeProtocol_OnBuildFileSendProgressChange);
			cubeProtocol.OnBuildFileSendComplete += new CubeProtocol.OnBuildFileSendCompleteDelegate(cubeProtocol_OnBuildFileSendComplete);
		}
		
		// Cube interface APIs called by the host application
		

		// Connects to Cube process
		public bool ConnectCube(string hostIP, int hostPort)
		{
			bool successfulInitIssued = false;
			
			// not currently connected or connecting
			if (cubeInterfaceConnectionStatus == CubeInterfaceStatusEvent.CubeDisconnected)
			{
				// set state first, since the connect callback may finish before Connect returns
				cubeInterfaceConnectionStatus = CubeInterfaceStatusEvent.CubeConnecting;
				successfulInitIssued = cubeSocketClient.Connect(hostIP, hostPort);
				// set state back if unsuccessful
				if (!successfulInitIssued)
					cubeInterfaceConnectionStatus = CubeInterfaceStatusEvent.CubeDisconnected;
			}

			return successfulInitIssued;
		}

		// Sends the Get Type message from host to Cube
		public int SendGetCubeType()
		{
			// packet transaction sequence ID
			int transactionSequenceId = 0;

			if (cubeInterfaceConnectionStatus == CubeInterfaceStatusEvent.CubeConnected)
			{
				// Get Type request message header
				cubeProtocol.SendGetCubeType(ref transactionSequenceId);
			}
			return transactionSequenceId;
		}

		public int SendGetMaterialType()
		{
			// packet transaction sequence ID
			int transactionSequenceId = 0;

			if (cubeInterfaceConnectionStatus == CubeInterfaceStatusEvent.CubeConnected)
			{
				// Get Material Type request message header
				cubeProtocol.SendGetMaterialType(ref transactionSequenceId);
			}
			return transactionSequenceId;
		}

		// Sends a build file from host to Cube
		public void SendBuildFile(string buildFilePath)
		{
			if (cubeInterfaceConnectionStatus == CubeInterfaceStatusEvent.CubeConnected)
			{
				// send
				cubeProtocol.SendBuildFile(buildFilePath);
			}
		}

		// Abort SendBuildFile()
		public void AbortSendBuildFile()
		{
			if (cubeInterfaceConnectionStatus == CubeInterfaceStatusEvent.CubeConnected)
			{
				// send
				cubeProtocol.AbortSendBuildFile();
			}
		}

		////////////////////////////////////////////////////////////////////////
		// callbacks delegates
		////////////////////////////////////////////////////////////////////////
			
		// socket and protocol events
		private void cubeSocketClient_OnSocketClientStatusChange(int socketClientId, SocketClient.SocketClientStatus socketClientStatus)
		{
			switch(socketClientStatus)
			{
				case (SocketClient.SocketClientStatus.Connected):
					// set state
					cubeInterfaceConnectionStatus = CubeInterfaceStatusEvent.CubeConnected;
					if (OnCubeInterfaceEvent != null)
						OnCubeInterfaceEvent(CubeInterfaceStatusEvent.CubeConnected);
					break;
				case (SocketClient.SocketClientStatus.ConnectFailed):
					cubeInterfaceConnectionStatus = CubeInterfaceStatusEvent.CubeDisconnected;
					if (OnCubeInterfaceEvent != null)
						OnCubeInterfaceEvent(CubeInterfaceStatusEvent.CubeConnectionFail);
					break;
				case (SocketClient.SocketClientStatus.Disconnected):
					cubeInterfaceConnectionStatus = CubeInterfaceStatusEvent.CubeDisconnected;
					if (OnCubeInterfaceEvent != null)
						OnCubeInterfaceEvent(CubeInterfaceStatusEvent.CubeDisconnected);
					break;
			}
		}

		private void cubeProtocol_OnCubeResponse(CubeProtocol.MessageResponseCode responseCode)
		{
			if (OnCubeInterfaceEvent != null)
			{
				switch(responseCode)
				{
					case (CubeProtocol.MessageResponseCode.Ok):
						// ignore general OK
						break;
					case (CubeProtocol.MessageResponseCode.Error):
						OnCubeInterfaceEvent(CubeInterfaceStatusEvent.Error);
						break;
					case (CubeProtocol.MessageResponseCode.NotReady):
						OnCubeInterfaceEvent(CubeInterfaceStatusEvent.ErrorNotReady);
						break;
					case (CubeProtocol.MessageResponseCode.NoMemoryMedia):
						OnCubeInterfaceEvent(CubeInterfaceStatusEvent.ErrorNoMemoryMedia);
						break;
					case (CubeProtocol.MessageResponseCode.InsufficientStorageSpace):
						OnCubeInterfaceEvent(CubeInterfaceStatusEvent.ErrorInsufficientStorageSpace);
						break;
					case (CubeProtocol.MessageResponseCode.DuplicateFileName):
						OnCubeInterfaceEvent(CubeInterfaceStatusEvent.ErrorDuplicateFileName);
						break;
					case (CubeProtocol.MessageResponseCode.ChecksumFail):
						OnCubeInterfaceEvent(CubeInterfaceStatusEvent.ErrorChecksumFail);
						break;
					default:
						// ignore
						break;
				}
			}
		}

		private void cubeProtocol_OnBuildFileSendProgressChange(Byte percent)
		{
			if (OnBuildFileSendProgressChange != null)
				OnBuildFileSendProgressChange(percent);
		}

		private void cubeProtocol_OnBuildFileSendComplete()
		{
			if (OnBuildFileSendComplete != null)
				OnBuildFileSendComplete();
		}
	}
}
