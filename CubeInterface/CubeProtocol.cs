/*
 * Drives a framed request-response exchange with a cube over a SocketClient. Outgoing messages are
 * 0xFF, a type letter, an ASCII payload and 0x00, and incoming bytes are reassembled into the same
 * frames. A build file is uploaded as a chain of steps in which an Ok to the size, name and file
 * each triggers the next send from inside ProcessMessage, ending with a hex checksum; any other
 * response code is raised through OnCubeResponse and the state returns to Idle. Cube and material
 * type queries instead block the caller on an AutoResetEvent until a frame is parsed or two
 * seconds pass. cubeProtocolState is shared by both paths and must be Idle before an upload
 * starts.
 */
using System;
using System.Threading;
using System.IO;

namespace CubeInterface
{
    internal class CubeProtocol
    {
        internal enum MessageResponseCode
        {
            Ok = 0,
            Error = 1,
            NotReady = 2,
            NoMemoryMedia = 3,
            InsufficientStorageSpace = 4,
            DuplicateFileName = 5,
            ChecksumFail = 6
        }

        internal delegate void OnCubeResponseDelegate(MessageResponseCode responseCode);
        internal event OnCubeResponseDelegate OnCubeResponse;

        internal delegate void OnBuildFileSendProgressChangeDelegate(byte percent);
        internal event OnBuildFileSendProgressChangeDelegate OnBuildFileSendProgressChange;

        internal delegate void OnBuildFileSendCompleteDelegate();
        internal event OnBuildFileSendCompleteDelegate OnBuildFileSendComplete;

        /// <summary>
        /// Frames cannot be longer than this; the receive handler discards partial data when the
        /// index reaches 100.
        /// </summary>
        const byte RxBufLen = 100;
        const byte msgStart = 0xFF;
        const byte msgEnd = 0x00;
        /// <summary>
        /// Sent alone, without framing, after the raw file bytes; the escaping in SendBuildFile
        /// keeps 0xFE out of the data, so this byte can only mean end of file.
        /// </summary>
        const byte msgEndBuildFileTransfer = 0xFE;
        /// <summary>
        /// Prefix for data bytes 0xFD, 0xFE and 0xFF, which are sent as this byte followed by the
        /// value minus 0xFD (0, 1 or 2).
        /// </summary>
        const byte msgEscCode = 0xFD;
        const byte msgFileSize = (byte)'S';
        const byte msgFileName = (byte)'N';
        const byte msgFileChecksum = (byte)'C';
        const byte msgAbortTransfer = (byte)'A';
        const byte msgResponse = (byte)'R';
        const byte msgMaterialType = (byte)'M';
        const byte msgCubeType = (byte)'T';
        /// <summary>
        /// Offsets within a received frame: the start byte, the type letter, then the first payload
        /// character, which carries the response digit.
        /// </summary>
        const byte msgIdxStart = 0;
        const byte msgIdxType = 1;       
        const byte msgIdxPayload = 2;

        ushort m_Checksum;
        public ushort Checksum
        {
            get { return m_Checksum; }
        }

        bool m_FileSendError;
        public bool FileSendError
        {
            get { return m_FileSendError; }
        }

        /// <summary>
        /// Signalled by ProcessMessage when a query caller is waiting; m_AutoResetWait is nonzero
        /// only between a query send and the end of its wait.
        /// </summary>
        private AutoResetEvent _autoResetEvent = new AutoResetEvent(false);
        int m_AutoResetWait;

        int cubeType;
        int materialType;

        enum CubeProtocolState
        {
            Idle,
            SendBuildFileSize,
            SendBuildFileName,
            SendBuildFile,
            SendBuildFileCheckSum,
            SendGetMaterial,
            SendGetCubeType,
        }

        /// <summary>
        /// Which reply is expected next; ProcessMessage interprets each Response frame according to
        /// this, and a disconnect resets it to Idle.
        /// </summary>
        CubeProtocolState cubeProtocolState;

        private SocketClient cubeSocketClient;

        private string buildFilePath;

        private byte[] rxBuf = new byte[RxBufLen];
        /// <summary>
        /// Number of bytes held in rxBuf for the frame being assembled; kept across OnReceiveData
        /// calls so a frame can span several reads.
        /// </summary>
        private byte rxBufIdx;

        /// <summary>
        /// Set by AbortSendBuildFile and checked before each byte by the SendBuildFile loop; it is
        /// cleared only on the abort path in ProcessMessage.
        /// </summary>
        bool abortSendBuildFile;

        internal CubeProtocol(SocketClient cubeSocketClient)
        {
            this.cubeSocketClient = cubeSocketClient;
            cubeSocketClient.OnSocketClientStatusChange += new SocketClient.OnSocketClientStatusChangeDelegate(cubeSocketClient_OnSocketClientStatusChange);
            cubeSocketClient.OnReceiveData += new SocketClient.OnRecieveDataDelegate(cubeSocketClient_OnReceiveData);
        }

        /// <summary>
        /// Starts an upload by sending the file size; the remaining steps run from ProcessMessage
        /// as each Ok arrives. The state is set before the write so that a reply arriving at once
        /// finds SendBuildFileSize.
        /// </summary>
        internal void SendBuildFile(string buildFilePath)
        {
            if (cubeProtocolState != CubeProtocolState.Idle)
                throw new ApplicationException("CubeProtocol: Busy");
            if (!File.Exists(buildFilePath))
                throw new ApplicationException("CubeProtocol: Build file does not exist");
            this.buildFilePath = buildFilePath;
            FileInfo fileInfo = new FileInfo(buildFilePath);
            cubeProtocolState = CubeProtocolState.SendBuildFileSize;
            SendBuildFileSize(fileInfo.Length);
        }

        /// <summary>
        /// Only requests an abort. The transfer loop stops before its next byte, then
        /// ProcessMessage sends the abort frame and returns to Idle without raising completion,
        /// unless a send error also occurred.
        /// </summary>
        internal void AbortSendBuildFile()
        {
            if (cubeProtocolState != CubeProtocolState.SendBuildFile)
                throw new ApplicationException("CubeProtocol: Not sending build file");
            abortSendBuildFile = true;
        }

        /// <summary>
        /// Only a disconnect resets the protocol to Idle, which lets a new upload start.
        /// </summary>
        private void cubeSocketClient_OnSocketClientStatusChange(int socketClientId, SocketClient.SocketClientStatus socketClientStatus)
        {
            if (socketClientStatus == SocketClient.SocketClientStatus.Disconnected)
                cubeProtocolState = CubeProtocolState.Idle;
        }

        /// <summary>
        /// Reassembles frames from arbitrary chunks. Bytes are stored until a 0x00 ends the frame,
        /// and a 0xFF anywhere restarts the frame at index 1, dropping stray bytes before it.
        /// Example: the chunks FF 52 and 30 00 together yield the frame FF 'R' '0' 00, which is
        /// processed as an Ok response.
        /// </summary>
        private void cubeSocketClient_OnReceiveData(byte[] rxData)
        {
            foreach (byte b in rxData)
            {
                // Stored before the checks, so the count passed to ProcessMessage includes the
                // 0x00 terminator.
                rxBuf[rxBufIdx++] = b;
                if (b == msgEnd)
                {
                    ProcessMessage(rxBuf, rxBufIdx);
                    rxBufIdx = 0;
                }
                else if (b == msgStart)
                {
                    rxBuf[msgIdxStart] = msgStart;
                    rxBufIdx = 1;
                }
                // A frame with no terminator within 100 bytes is discarded by starting over at
                // index 0.
                if (rxBufIdx == RxBufLen)
                {
                    DiagsLog.WriteLine("CubeProtocol: Rx buf overflow");
                    rxBufIdx = 0;
                }
            }
        }

        /// <summary>
        /// Returns false on timeout. Clearing m_AutoResetWait afterwards keeps a late reply from
        /// setting the event, which would make the next query's wait return at once.
        /// </summary>
        private bool WaitForMessageComplete(int timeout)
        {
            bool res = _autoResetEvent.WaitOne(timeout);
            m_AutoResetWait = 0;
            return res;
        }

        /// <summary>
        /// Any complete frame releases a waiting query, but only Response frames ('R') advance the
        /// state machine.
        /// </summary>
        private void ProcessMessage(byte[] rxBuf, byte rxBufIdx)
        {
            if (rxBuf[msgIdxType] == msgResponse)
            {
                // The payload is one ASCII digit: '0' maps to Ok and '5' to DuplicateFileName.
                MessageResponseCode messageResponseCode = (MessageResponseCode)(rxBuf[msgIdxPayload] - '0');
                DiagsLog.WriteLine("< Response: " + messageResponseCode);
                switch (cubeProtocolState)
                {
                    case CubeProtocolState.Idle:
                        break;
                    case CubeProtocolState.SendBuildFileSize:
                        if (messageResponseCode == MessageResponseCode.Ok)
                        {
                            cubeProtocolState = CubeProtocolState.SendBuildFileName;
                            // Only the part after the last backslash is sent, so C:\jobs\part.bld
                            // sends part.bld. A path without a backslash sends the whole string,
                            // because LastIndexOf gives -1 and adding 1 gives 0.
                            SendBuildFileName(buildFilePath.Substring(buildFilePath.LastIndexOf('\\') + 1));
                        }
                        else
                        {
                            if (OnCubeResponse != null)
                                OnCubeResponse(messageResponseCode);
                            cubeProtocolState = CubeProtocolState.Idle;
                        }
                        break;
                    case CubeProtocolState.SendBuildFileName:
                        if (messageResponseCode == MessageResponseCode.Ok)
                        {
                            cubeProtocolState = CubeProtocolState.SendBuildFile;
                            // Streams the whole file synchronously inside this data handler; the
                            // end marker or the abort frame follows, depending on the flags it
                            // leaves.
                            SendBuildFile();
                            if (abortSendBuildFile == false && m_FileSendError == false)
                                SendEndBuildFile();
                            else
                            {
                                abortSendBuildFile = false;
                                SendAbortSendBuildFile();
                                cubeProtocolState = CubeProtocolState.Idle;
                                // A send that failed partway is aborted and still completes, so
                                // the caller reads FileSendError.
                                if (m_FileSendError && OnBuildFileSendComplete != null)
                                    OnBuildFileSendComplete();
                            }
                        }
                        else
                        {
                            if (OnCubeResponse != null)
                                OnCubeResponse(messageResponseCode);
                            cubeProtocolState = CubeProtocolState.Idle;
                        }
                        break;
                    case CubeProtocolState.SendBuildFile:
                        if (messageResponseCode == MessageResponseCode.Ok)
                        {
                            // The checksum is computed only after the cube acknowledges the file,
                            // by reading the file from disk again.
                            ushort s = CalculateChecksum();
                            cubeProtocolState = CubeProtocolState.SendBuildFileCheckSum;
                            SendBuildFileChecksum(s);
                        }
                        else
                        {
                            if (OnCubeResponse != null)
                                OnCubeResponse(messageResponseCode);
                            cubeProtocolState = CubeProtocolState.Idle;
                        }
                        break;
                    case CubeProtocolState.SendBuildFileCheckSum:
                        if (messageResponseCode != MessageResponseCode.Ok)
                        {
                            m_FileSendError = true;
                            if (OnCubeResponse != null)
                                OnCubeResponse(messageResponseCode);
                        }
                        // Completion is raised even when the checksum response is an error, after
                        // that error has been reported and FileSendError set.
                        cubeProtocolState = CubeProtocolState.Idle;
                        DiagsLog.WriteLine("Transfer complete");
                        if (OnBuildFileSendComplete != null)
                            OnBuildFileSendComplete();
                        break;
                    case CubeProtocolState.SendGetMaterial:
                        // Type replies reuse the response frame layout, so a payload digit '3'
                        // gives 3. No event is raised; the waiting query reads this field once the
                        // event below is set.
                        materialType = (rxBuf[msgIdxPayload] - '0');
                        cubeProtocolState = CubeProtocolState.Idle;
                        break;
                    case CubeProtocolState.SendGetCubeType:
                        cubeType = (rxBuf[msgIdxPayload] - '0');
                        cubeProtocolState = CubeProtocolState.Idle;
                        break;
                }
            }
            // Set after the state handling, so a woken query sees the updated cubeType or
            // materialType.
            if (m_AutoResetWait > 0)
            {
                m_AutoResetWait = 0;
                _autoResetEvent.Set();
            }
        }

        /// <summary>
        /// Fletcher-16 over the file: both running sums are reduced mod 255 and packed with sum2 in
        /// the high byte and sum1 in the low byte. Example: the bytes 01 02 give sum1 1 then 3 and
        /// sum2 1 then 4, so the result is 0x0403. A read failure sets m_FileSendError but still
        /// returns the sums reached so far.
        /// </summary>
        private ushort CalculateChecksum()
        {
            FileStream fileStream = new FileStream(buildFilePath, FileMode.Open, FileAccess.Read);
            // http://en.wikipedia.org/wiki/Fletcher's_checksum
            byte[] checkSumBuf = new byte[4096];
            int length;
            ushort sum1 = 0;
            ushort sum2 = 0;
            try
            {
                do
                {
                    // A read that returns fewer than 4096 bytes ends the loop as end of file.
                    length = fileStream.Read(checkSumBuf, 0, 4096);
                    for (int i = 0; i < length; i++)
                    {
                        sum1 = (ushort)((sum1 + checkSumBuf[i]) % 255);
                        sum2 = (ushort)((sum2 + sum1) % 255);
                    }
                } while (length == 4096);
            }
            catch (Exception e)
            {
                m_FileSendError = true;
                DiagsLog.WriteLine("CubeProtocol: Error generating checksum:\n" + e.ToString());
            }
            finally
            {
                fileStream.Close();
            }
            m_Checksum = (ushort)((sum2 << 8) | sum1);
            return m_Checksum;
        }

        /// <summary>
        /// The payload is the length in decimal ASCII: a 1234-byte file gives FF 'S' '1' '2' '3'
        /// '4' 00.
        /// </summary>
        private void SendBuildFileSize(long buildFileLength)
        {
            char[] fileLenStr = buildFileLength.ToString().ToCharArray();
            byte[] TxBuf = new byte[fileLenStr.Length + 3];
            byte TxBufIdx = 0;
            TxBuf[TxBufIdx++] = msgStart;
            TxBuf[TxBufIdx++] = msgFileSize;
            foreach (char c in fileLenStr)
                TxBuf[TxBufIdx++] = (byte)c;
            TxBuf[TxBufIdx++] = msgEnd;
            DiagsLog.WriteLine("> Build file size");
            cubeSocketClient.Write(TxBuf, TxBuf.Length);
        }

        /// <summary>
        /// Blocks for up to two seconds and returns 0 in type on timeout. cubeType is cleared
        /// first, so a wake-up caused by a frame other than the type reply also yields 0.
        /// </summary>
        internal void SendGetCubeType(ref int type)
        {
            cubeType = 0;
            byte[] TxBuf = new byte[3];
            byte TxBufIdx = 0;
            TxBuf[TxBufIdx++] = msgStart;
            TxBuf[TxBufIdx++] = msgCubeType;
            TxBuf[TxBufIdx++] = msgEnd;
            DiagsLog.WriteLine("> Cube type");
            cubeProtocolState = CubeProtocolState.SendGetCubeType;
            // Armed before the write, so a reply that arrives before WaitOne still sets the event;
            // an AutoResetEvent stays set until a wait consumes it.
            m_AutoResetWait = 2000;
            cubeSocketClient.Write(TxBuf, TxBuf.Length);
            if (WaitForMessageComplete(2000))
                type = cubeType;
            else
                type = 0;
        }

        /// <summary>
        /// Same pattern as SendGetCubeType, but sends the 'M' request and fills materialType.
        /// </summary>
        internal void SendGetMaterialType(ref int type)
        {
            materialType = 0;
            byte[] TxBuf = new byte[3];
            byte TxBufIdx = 0;
            TxBuf[TxBufIdx++] = msgStart;
            TxBuf[TxBufIdx++] = msgMaterialType;
            TxBuf[TxBufIdx++] = msgEnd;
            DiagsLog.WriteLine("> Material type");
            cubeProtocolState = CubeProtocolState.SendGetMaterial;
            m_AutoResetWait = 2000;
            cubeSocketClient.Write(TxBuf, TxBuf.Length);
            if (WaitForMessageComplete(2000))
                type = materialType;
            else
                type = 0;
        }

        /// <summary>
        /// Each char is cast to a single byte, so characters above 0xFF lose their high byte.
        /// </summary>
        private void SendBuildFileName(string buildFileName)
        {
            char[] fileNameChr = buildFileName.ToCharArray();
            byte[] TxBuf = new byte[fileNameChr.Length + 3];
            byte TxBufIdx = 0;
            TxBuf[TxBufIdx++] = msgStart;
            TxBuf[TxBufIdx++] = msgFileName;
            foreach (char c in fileNameChr)
                TxBuf[TxBufIdx++] = (byte)c;
            TxBuf[TxBufIdx++] = msgEnd;
            DiagsLog.WriteLine("> Build file name");
            cubeSocketClient.Write(TxBuf, TxBuf.Length);
        }

        /// <summary>
        /// Sends the file unframed in chunks of about 4 KB with byte escaping. Progress is reported
        /// as 0 at the start, again whenever it changes after a chunk, and as 100 at the end unless
        /// aborted. Exceptions set m_FileSendError instead of propagating, and ProcessMessage then
        /// handles the error like an abort.
        /// </summary>
        private void SendBuildFile()
        {
            DiagsLog.WriteLine("> Build file");
            m_FileSendError = false;
            FileStream fileStream = null;
            try
            {
                byte percent = 0;
                if (OnBuildFileSendProgressChange != null) OnBuildFileSendProgressChange(0);
                fileStream = new FileStream(buildFilePath, FileMode.Open, FileAccess.Read);
                // One spare byte, because an escape pair can take the index from 4095 to 4097
                // before the flush check runs.
                byte[] TxBuf = new byte[4097];
                int TxBufIdx = 0;
                int c = fileStream.ReadByte();
                while ((c != -1) && (abortSendBuildFile == false))
                {
                    // Bytes 0x00 to 0xFC are sent as they are; 0xFF becomes FD 02 and 0xFD becomes
                    // FD 00.
                    if (c < msgEscCode)
                    {
                        TxBuf[TxBufIdx++] = (byte)c;
                    }
                    else
                    {
                        TxBuf[TxBufIdx++] = msgEscCode;
                        TxBuf[TxBufIdx++] = (byte)(c - msgEscCode);
                    }

                    if (TxBufIdx >= 4096)
                    {
                        cubeSocketClient.Write(TxBuf, TxBufIdx);
                        TxBufIdx = 0;
                        // Percent is based on file bytes read, not escaped bytes sent: at position
                        // 8192 of a 20000-byte file it is 40.
                        byte p = (byte)((100 * fileStream.Position) / fileStream.Length);
                        if (percent != p)
                        {
                            percent = p;
                            if (OnBuildFileSendProgressChange != null)
                                OnBuildFileSendProgressChange(p);
                        }
                    }
                    c = fileStream.ReadByte();
                }
                if (TxBufIdx > 0)
                    cubeSocketClient.Write(TxBuf, TxBufIdx);
                // An aborted transfer ends without the 100 report.
                if ((abortSendBuildFile == false) && (OnBuildFileSendProgressChange != null))
                    OnBuildFileSendProgressChange(100);
            }
            catch (Exception e)
            {
                m_FileSendError = true;
                DiagsLog.WriteLine("SendBuildFile exception: \n" + e);
            }
            finally
            {
                if (fileStream != null) fileStream.Close();
            }
        }

        /// <summary>
        /// A single bare byte with no start or end framing; the Ok that follows it moves
        /// ProcessMessage from SendBuildFile to the checksum step.
        /// </summary>
        private void SendEndBuildFile()
        {
            byte[] TxBuf = new byte[1];
            TxBuf[0] = msgEndBuildFileTransfer;
            DiagsLog.WriteLine("> End build file");
            cubeSocketClient.Write(TxBuf, TxBuf.Length);
        }

        private void SendBuildFileChecksum(ushort buildFileChecksum)
        {
            // X4 always yields four uppercase hex digits, so 0x0403 becomes "0403" and the fixed
            // 7-byte frame is filled exactly.
            char[] fileCheckSumChr = buildFileChecksum.ToString("X4").ToCharArray();
            byte[] TxBuf = new byte[7];
            byte TxBufIdx = 0;
            TxBuf[TxBufIdx++] = msgStart;
            TxBuf[TxBufIdx++] = msgFileChecksum;
            TxBuf[TxBufIdx++] = (byte)fileCheckSumChr[0];
            TxBuf[TxBufIdx++] = (byte)fileCheckSumChr[1];
            TxBuf[TxBufIdx++] = (byte)fileCheckSumChr[2];
            TxBuf[TxBufIdx++] = (byte)fileCheckSumChr[3];
            TxBuf[TxBufIdx++] = msgEnd;
            DiagsLog.WriteLine("> Build file checksum");
            cubeSocketClient.Write(TxBuf, TxBuf.Length);
        }

        /// <summary>
        /// The frame FF 'A' 00 is sent right after the last partial chunk of raw data.
        /// </summary>
        private void SendAbortSendBuildFile()
        {
            byte[] TxBuf = new byte[3];
            byte TxBufIdx = 0;
            TxBuf[TxBufIdx++] = msgStart;
            TxBuf[TxBufIdx++] = msgAbortTransfer;
            TxBuf[TxBufIdx++] = msgEnd;
            DiagsLog.WriteLine("> Abort send build file");
            cubeSocketClient.Write(TxBuf, TxBuf.Length);
        }

    }
}
