/*
 * Builds the main window's startup state and holds the camera math used by the OpenGL view. The
 * constructor stops when a process with a fixed other name, or a second copy of itself, is
 * running. Otherwise it loads settings, picks the print mode, seeds colours, lights and view
 * boxes, wires the printer link events and checks a stored licence key, and releases ModelListLock
 * only at its end. The link handlers move to the UI thread and end any progress dialog before
 * showing a message. ViewMatrix and IViewMatrix are kept as inverses by InvGlRotate and
 * InvGlTranslate, and AdjustView, AdjustLightPos and SetupViewingFrustum read them to fit the
 * platform box, place the light and build the orthographic projection.
 */
using System;
using System.Collections;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using SharpGL;
using System.IO;
using System.Diagnostics;
using System.Windows.Markup;
using System.Windows.Resources;

namespace Norvirex
{
    public partial class MainWindow : Window
    {
        // DLG windows
        private DLGModelInfo _DLGModelInfo = new DLGModelInfo();
        private DLGCubeFileInfo m_DLGCubeFileInfo = new DLGCubeFileInfo();

        private DLGColor m_DLGColor = new DLGColor();
        private DLGOptions m_DLGOptions = new DLGOptions();
        private DLGOrientScale m_DLGOrientScale = new DLGOrientScale();

        // Others for rotate, move, size
        float M_SQRT1_2 = 0.707106781186547524400844362f;
        /// <summary>
        /// M_SQRT1_2 is 1/√2, the reciprocal of M_SQRT2.
        /// </summary>
        float M_SQRT2 = 1.414213562373095048801688724f;

        // OpenGL
        private String CubeFileName = "";
        private int DISPLAY_LIST_SIZE = 8192;

        string ClientVersion = "2.0.7";
        string FirmwareVersion = "1.09";
        string FirmwareVersion2 = "2.00";
        string ClientVersionLatest = "2.0.7";
        string FirmwareVersionLatest = "1.09";
        string FirmwareVersionLatest2 = "2.00";

        /// <summary>
        /// ViewMatrix maps model coordinates to view coordinates and IViewMatrix is its inverse.
        /// Both are row-major with the translation in column 3, applied to column points (x, y, z,
        /// 1). ClearFreeViewMatrix, InvGlRotate and InvGlTranslate each update the two together so
        /// the pair stays inverse.
        /// </summary>
        double[,] IViewMatrix = new double[4, 4]; // inverted view matrix
        double[,] ViewMatrix = new double[4, 4];  // view matrix
        // Define Intializations
        double[] ViewVolume = new double[6];
        /// <summary>
        /// ViewVol is the box the view should show: left, right, bottom, top, near, far. ViewVolume
        /// is that box widened in x or y by SetupViewingFrustum to match the window aspect, and it
        /// is what gl.Ortho receives.
        /// </summary>
        double[] ViewVol = new double[6]; // 2011-May-27

        float[] m_bkcolor = new float[4];
        float[] m_platformColor = new float[4];
        float[] m_materialAmbient = new float[4];
        float[] m_materialAmbientOut = new float[4];

        float[] m_ambientLight0 = new float[4];
        float[] m_diffuseLight0 = new float[4];
        float[] m_positionLight0 = new float[4];

        float[] m_SelectedColor = new float[4];

        // For Rotate 
        double[] m_rotate_axis = new double[3];

        // others math const used
        float M_PI = 3.1415926535897931f;

        // Light default position, relative to viewing volume
        float LX = 40, LY = 40, LZ = 50, LW = 1.0f;        // light position

        DateTime m_BtnMoveMouseEnterTime = DateTime.MinValue;
        DateTime m_BtnRotateMouseEnterTime = DateTime.MinValue;
        DateTime m_BtnSizeMouseEnterTime = DateTime.MinValue;
        System.Windows.Threading.DispatcherTimer m_dispatcherTimer = new System.Windows.Threading.DispatcherTimer();

        private SUPPORTTYPE m_SupportPattern = SUPPORTTYPE.UNDEF;
        private bool checkClientVersion = true;

        private _3DThread m_BackgrndThread = new _3DThread("Background");
        private string m_CurrentModelName = "";
        private bool? m_UICallback_FileDlgStatus = null;
        private string m_UICallback_STLFileName = "";

        Key KeyState = Key.Clear;

        ArrayList listDRMKeyValues = new ArrayList();
        string m_macAddress = "";

        private float PreviousScale = 1.0f;

        ArrayList LoadMultipleModels = new ArrayList();

        HIDBootLoader.Form1 BootLoader = new HIDBootLoader.Form1();

        public MainWindow()
        {
            try
            {
                InitializeComponent();
                // Any running process with this fixed name stops startup: a message is shown and
                // Environment.Exit(0) ends the process before anything else is set up.
                System.Diagnostics.Process[] sameProcesses = System.Diagnostics.Process.GetProcessesByName("CubePrint");

                if (sameProcesses.Count() > 0)
                {
                    MessageBox.Show("Application CubePrint running\rPlease exit CubePrint.");
                    System.Environment.Exit(0);
                }

                // Capture name of process
                string strCurrentProcess = System.Diagnostics.Process.GetCurrentProcess().ProcessName;
                // Get all instances of currently running instances of our process
                Process[] processes = Process.GetProcessesByName(strCurrentProcess);
                // If there is more than one instance...
                if (processes.Length > 1)
                {
                    // The list from GetProcessesByName includes this process, so a length above
                    // one means another copy is already running; that copy is left alone and this
                    // one exits.
                    MessageBox.Show("Application is already running\rPlease load model into currently running norvirex.");
                    // Exit the new instance since app already running
                    Environment.Exit(0);
                }

                DLGDiscover = new DLGDiscoverCube();

                CommandLineArgs = App.mArgs;

                // catch display changes
                Microsoft.Win32.SystemEvents.DisplaySettingsChanged += new EventHandler(SystemEvents_DisplaySettingsChanged);
                // Sets the window size for the current screen now; the handler subscribed just
                // above repeats this on every display change.
                ScaleAppToDisplayResolution();

                // Initial count 0, maximum 1: anything that waits on ModelListLock blocks until
                // the constructor releases it. A second Release while the count is already 1 would
                // throw SemaphoreFullException.
                ModelListLock = new Semaphore(0, 1);

                // Decrypt key here
                byte[] pbCipherKey = System.Text.Encoding.ASCII.GetBytes(BlowFishCSharp.Blowfish.UnScrambleKey(keyString));
                // BlowfishEncrypt has to exist before the licence check further down, which
                // deciphers with it.
                BlowfishEncrypt = new BlowFishCSharp.Blowfish(pbCipherKey);

                m_Config = Config.Load();
                // Maps the stored fill and material to one print-mode record. For CUBE2, ABS reads
                // the ABS set and both PLA and PLAABS read the PLA set; for example, SemiHollow
                // with PLAABS gives PLA.Strong. For any other model only ABS is mapped, to
                // ABS_CUBE. Other materials, or a fill outside the three listed, leave
                // CurrentPrintMode as Config.Load set it.
                if (m_Config.global.Model == MODEL.CUBE2)
                {
                    if (m_Config.global.PrintFill == PRINTFILL.AlmostHollow && m_Config.global.Material == MATERIAL.ABS)
                        m_Config.CurrentPrintMode = m_Config.ABS.Hollow;
                    if (m_Config.global.PrintFill == PRINTFILL.SemiHollow && m_Config.global.Material == MATERIAL.ABS)
                        m_Config.CurrentPrintMode = m_Config.ABS.Strong;
                    if (m_Config.global.PrintFill == PRINTFILL.SemiSolid && m_Config.global.Material == MATERIAL.ABS)
                        m_Config.CurrentPrintMode = m_Config.ABS.Solid;

                    if (m_Config.global.PrintFill == PRINTFILL.AlmostHollow && m_Config.global.Material == MATERIAL.PLA)
                        m_Config.CurrentPrintMode = m_Config.PLA.Hollow;
                    if (m_Config.global.PrintFill == PRINTFILL.SemiHollow && m_Config.global.Material == MATERIAL.PLA)
                        m_Config.CurrentPrintMode = m_Config.PLA.Strong;
                    if (m_Config.global.PrintFill == PRINTFILL.SemiSolid && m_Config.global.Material == MATERIAL.PLA)
                        m_Config.CurrentPrintMode = m_Config.PLA.Solid;

                    if (m_Config.global.PrintFill == PRINTFILL.AlmostHollow && m_Config.global.Material == MATERIAL.PLAABS)
                        m_Config.CurrentPrintMode = m_Config.PLA.Hollow;
                    if (m_Config.global.PrintFill == PRINTFILL.SemiHollow && m_Config.global.Material == MATERIAL.PLAABS)
                        m_Config.CurrentPrintMode = m_Config.PLA.Strong;
                    if (m_Config.global.PrintFill == PRINTFILL.SemiSolid && m_Config.global.Material == MATERIAL.PLAABS)
                        m_Config.CurrentPrintMode = m_Config.PLA.Solid;
                }
                else
                {
                    if (m_Config.global.PrintFill == PRINTFILL.AlmostHollow && m_Config.global.Material == MATERIAL.ABS)
                        m_Config.CurrentPrintMode = m_Config.ABS_CUBE.Hollow;
                    if (m_Config.global.PrintFill == PRINTFILL.SemiHollow && m_Config.global.Material == MATERIAL.ABS)
                        m_Config.CurrentPrintMode = m_Config.ABS_CUBE.Strong;
                    if (m_Config.global.PrintFill == PRINTFILL.SemiSolid && m_Config.global.Material == MATERIAL.ABS)
                        m_Config.CurrentPrintMode = m_Config.ABS_CUBE.Solid;
                }

                // The stored 0–255 colour components become a fully opaque WPF colour with alpha
                // 255.
                Color winBackgrndColor = Color.FromArgb(255, m_Config.global.m_BkgrndColor.red, m_Config.global.m_BkgrndColor.green, m_Config.global.m_BkgrndColor.blue);
                SetWinBackgrndColor(winBackgrndColor);
                m_DLGColor.SetConfig(m_Config);

                // Platform is built from the config before SetExtents reads its PlatformExtents
                // and before any view fitting reads its work volume.
                platform = new Platform(m_Config);

                // define default orientation scale extents from platform dimensions
                m_DLGOrientScale.DefaultUnits = m_Config.global.DefaultUnits;
                m_DLGOrientScale.SetExtents(platform.PlatformExtents);

                // Initialize Title bar status
                SetUnitsTitleStatus(m_Config.global.DefaultUnits);
                SetRaftTitleStatus(m_Config.global.CreateRaft);
                SetSupportsTitleStatus(m_Config.global.CreateSupports);
                SetPrintModeTitleStatus(m_Config.global.PrintFill, m_Config.global.Material);
                SetMachineModelTitleStatus(m_Config.global.Model);

                m_dispatcherTimer.Tick += new EventHandler(m_dispatcherTimer_Tick);
                // This TimeSpan constructor takes days, hours, minutes, seconds and milliseconds,
                // so m_TimerInterval is read as milliseconds.
                m_dispatcherTimer.Interval = new TimeSpan(0, 0, 0, 0, m_TimerInterval);
                m_dispatcherTimer.Start();

                // OpenGL variables initialization
                m_bkcolor[0] = 201.0F / 255.0F;
                // Colours are RGBA in the 0 to 1 range OpenGL takes. The background is three 0–255
                // byte values each divided by 255, and it is fully opaque.
                m_bkcolor[1] = 211.0F / 255.0F;
                m_bkcolor[2] = 226.0F / 255.0F;
                m_bkcolor[3] = 1;

                m_platformColor[0] = 0;
                m_platformColor[1] = 0.9F;
                m_platformColor[2] = 1;
                m_platformColor[3] = 1;

                m_materialAmbient[0] = 0.5F;
                m_materialAmbient[1] = 1.00F;
                m_materialAmbient[2] = 1.00F;
                m_materialAmbient[3] = 1;

                m_materialAmbientOut[0] = 1.00F; // Out of build volume color
                m_materialAmbientOut[1] = 0.0F;
                m_materialAmbientOut[2] = 0.00F;
                m_materialAmbientOut[3] = 1;

                // m_SelectedColor is opaque yellow: red and green at 1, blue at 0.
                m_SelectedColor[0] = 1.00F;
                m_SelectedColor[1] = 1.00F;
                m_SelectedColor[2] = 0.0F;
                m_SelectedColor[3] = 1;

                // Ambient and diffuse light are both a neutral grey at 0.35 per channel.
                m_ambientLight0[0] = 0.35F;
                m_ambientLight0[1] = 0.35F;
                m_ambientLight0[2] = 0.35F;
                m_ambientLight0[3] = 1;

                m_diffuseLight0[0] = 0.35F;
                m_diffuseLight0[1] = 0.35F;
                m_diffuseLight0[2] = 0.35F;
                m_diffuseLight0[3] = 1;

                // This starting light position is replaced by AdjustLightPos, which derives it
                // from LX, LY, LZ, LW and IViewMatrix.
                m_positionLight0[0] = 0.0F;
                m_positionLight0[1] = 0.0F;
                m_positionLight0[2] = 50.0F;
                m_positionLight0[3] = 1;


                // Define viewing volume
                ViewVol[0] = -(6.0D);
                // Starting requested box: x from -6 to 12, y from -6 to 10, z from -100 to 100.
                // AdjustView and SetupViewingFrustum later overwrite parts of it.
                ViewVol[1] = 12.0D;
                ViewVol[2] = -(6.0D);
                ViewVol[3] = 10.0D;
                ViewVol[4] = -100D;
                ViewVol[5] = 100D;

                // ViewVolume starts as a unit box. GetViewOrientationExtents reads it before
                // SetupViewingFrustum first fills it, so the first axis placement uses these unit
                // spans.
                ViewVolume[0] = 0.0F;
                ViewVolume[1] = 1.0F;
                ViewVolume[2] = 0.0F;
                ViewVolume[3] = 1.0F;
                ViewVolume[4] = 0.0F;
                ViewVolume[5] = 1.0F;

                // DiagsLog output goes to WriteDiags; the link handlers below all log through
                // DiagsLog.WriteLine.
                CubeInterface.DiagsLog.DiagsLogEvent += new CubeInterface.DiagsLog.DiagsLogDelegate(WriteDiags);

                // Setup WiFi Interface
                cubeInterface = new CubeInterface.CubeInterface();
                // When called off the UI thread, the status and completion handlers re-post
                // themselves to the Dispatcher; the progress handler does not.
                cubeInterface.OnCubeInterfaceEvent += new CubeInterface.CubeInterface.OnCubeInterfaceEventDelegate(cubeInterface_OnCubeInterfaceEvent);
                cubeInterface.OnBuildFileSendProgressChange += new CubeInterface.CubeInterface.OnBuildFileSendProgressChangeDelegate(cubeInterface_OnBuildFileSendProgressChange);
                cubeInterface.OnBuildFileSendComplete += new CubeInterface.CubeInterface.OnBuildFileSendCompleteDelegate(cubeInterface_OnBuildFileSendComplete);

                // Handle case of License Key present, but not enabled. 
                LicenseKeyEnabled = false;
                // LicenseKeyEnabled stays false unless a non-empty NetworkKey deciphers to the MAC
                // address read for the configured network name.
                if (m_Config.global.NetworkKey.Length > 0)
                {
                    m_macAddress = GetMacAddress(m_Config.global.NetworkName);

                    byte[] MessageEncrypted = new byte[16];
                    for (int i = 0; i < 16; i++)
                    {
                        MessageEncrypted[i] = 0;
                    }

                    // decrypt
                    int len = (int)m_Config.global.NetworkKey.Length;
                    // NetworkKey is read as hex, two characters per byte. A 32-digit key yields 16
                    // bytes and fills the zeroed 16-byte buffer; a shorter key leaves the tail of
                    // the buffer zero before deciphering.
                    byte[] Key = new byte[len / 2];
                    for (int i = 0; i < len; i += 2)
                    {
                        Key[i / 2] = Convert.ToByte(m_Config.global.NetworkKey.Substring(i, 2), 16);
                    }
                    for (int i = 0; i < Key.Count(); i++) MessageEncrypted[i] = Key[i];
                    BlowfishEncrypt.Decipher(MessageEncrypted, 16);
                    // Only the first 12 deciphered bytes are kept. They are read as ASCII and the
                    // whole string is compared with m_macAddress; any difference leaves the
                    // licence disabled.
                    byte[] MAC = new byte[12];
                    for (int i = 0; i < MAC.Count(); i++) MAC[i] = MessageEncrypted[i];
                    string MacAddress = System.Text.Encoding.ASCII.GetString(MAC);
                    if (m_macAddress.CompareTo(MacAddress) == 0)
                    {
                        LicenseKeyEnabled = true;
                    }
                }

                // A result of 0 is treated as a successful lookup. Each newer firmware string is
                // taken only if it is non-empty and parses as a number; otherwise the built-in
                // value stays.
                int result = GetWebClientFirmwareVersions(Norvirex_Version_XML);
                if (result == 0)
                {
                    double val;
                    if (FirmwareVersionLatest.Length > 0 && Double.TryParse(FirmwareVersionLatest, out val))
                        FirmwareVersion = FirmwareVersionLatest;
                    if (FirmwareVersionLatest2.Length > 0 && Double.TryParse(FirmwareVersionLatest2, out val))
                        FirmwareVersion2 = FirmwareVersionLatest2;
                }
                // App.version and App.firmwareVersion are set whether or not the lookup succeeded.
                App.version = ClientVersion;
                App.firmwareVersion = FirmwareVersion;

                // Released once config, licence and version lookups have completed (or by the
                // catch below when setup stops part way).
                ModelListLock.Release(1);

                // Created right after the release, so a null _autoResetEvent with a non-null lock
                // tells the catch that the release has not happened yet. If the lock was never
                // created, the catch prepares neither.
                _autoResetEvent = new AutoResetEvent(false);

            }
            catch (System.Exception ex)
            {
                string t = ex.Message;
                // Setup stopped before its end (an odd-length licence key throws above): the
                // model list lock and the read event are still made ready, or their waiters,
                // the first draw among them, block for good.
                if (_autoResetEvent == null && ModelListLock != null)
                {
                    ModelListLock.Release(1);
                    _autoResetEvent = new AutoResetEvent(false);
                }
            }
        }

        /// <summary>
        /// Starts a connection only when the link reports CubeDisconnected; in any other state
        /// nothing happens. It opens a fresh progress dialog in LinkCube mode, then asks the link
        /// to connect to ipAddress with 2000 as the second argument.
        /// cubeInterface_OnCubeInterfaceEvent handles the connected and failed states and closes
        /// the dialog through DisplayTransferErrorMessage. The return value is always 0.
        /// </summary>
        public int ConnectCube(string ipAddress)
        {
            int ret = 0;
            if (cubeInterface.CubeInterfaceConnectionStatus == CubeInterface.CubeInterface.CubeInterfaceStatusEvent.CubeDisconnected)
            {
                m_Progress = PROGRESS.LinkCube;
                CloseProgressDlg();
                m_DLGProgress = new DLGProgress(true);
                m_DLGProgress.Owner = this;
                m_DLGProgress.Show();
                ClearProgress();
                CubeInterface.DiagsLog.WriteLine("Initiate connection");
                if (cubeInterface.ConnectCube(ipAddress, 2000) == true)
                {
                    CubeInterface.DiagsLog.WriteLine("Connecting");
                }
            }
            return (ret);
        }

        /// <summary>
        /// Shows the outcome of a build-file send, and FileSendError picks which message. It ends
        /// the progress state before the dialog appears.
        /// </summary>
        void cubeInterface_OnBuildFileSendComplete()
        {
            // Raised on the socket's receive thread; the message box needs the UI thread.
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new DELEGATE_VoidVoid(cubeInterface_OnBuildFileSendComplete));
                return;
            }
            // obtain the fileName from the filePath
            string BuildFileName = CubeFileName;
            // Keeps the text after the last backslash. With no backslash, LastIndexOf gives -1, so
            // the whole path is kept. For example, a path ending in \models\part.cube yields
            // part.cube.
            BuildFileName = BuildFileName.Substring(BuildFileName.LastIndexOf("\\") + 1);
            // FileInfo reads the size from disk at this point, so CubeFileName must still name an
            // existing file.
            System.IO.FileInfo fileInfo = new System.IO.FileInfo(CubeFileName);
            // get the file length
            long length = fileInfo.Length;

            m_Progress = PROGRESS.Idle;
            CloseProgressDlg();
            CubeInterface.DiagsLog.WriteLine("Sending build file complete");

            string str;
            // report error condition
            if (cubeInterface.FileSendError == false)
            {
                // On success the dialog shows the bare file name, its size on disk in bytes and
                // the checksum held by the link.
                str = "Successfully sent build file to Cube\r\"" + BuildFileName + "\"\rFile Size: " + length + " Bytes\rChecksum: " + cubeInterface.Checksum;
            }
            else
            {
                str = "Failed sending file to Cube\r\"" + BuildFileName + "\"\r";
            }

            DLGMessageBox dlg = new DLGMessageBox(MessageBoxButton.OK);
            dlg._ShowDialog(this, str, 13, -10, -125);
        }

        /// <summary>
        /// Turns a link status into a log line and a one-button message. Called off the UI thread,
        /// it re-posts itself through BeginInvoke with the same argument and returns; the posted
        /// call then takes the else branch. Every listed state goes through
        /// DisplayTransferErrorMessage, which also clears the progress state. States not listed are
        /// only logged.
        /// </summary>
        void cubeInterface_OnCubeInterfaceEvent(CubeInterface.CubeInterface.CubeInterfaceStatusEvent cubeInterfaceStatusEvent)
        {
            if (!this.Dispatcher.CheckAccess()) // CheckAccess returns true if you're on the dispatcher thread
            {
                CubeInterface.CubeInterface.OnCubeInterfaceEventDelegate d = new CubeInterface.CubeInterface.OnCubeInterfaceEventDelegate(cubeInterface_OnCubeInterfaceEvent);

                // Invoking requires a delegate that conforms to method signature
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, d, cubeInterfaceStatusEvent);
            }
            else
            {
                CubeInterface.DiagsLog.WriteLine("Cube interface status event: " + cubeInterfaceStatusEvent);
                switch (cubeInterfaceStatusEvent)
                {
                    case CubeInterface.CubeInterface.CubeInterfaceStatusEvent.CubeDisconnected:
                        {
                            CubeInterface.DiagsLog.WriteLine("Disconnected from Cube");
                            DisplayTransferErrorMessage("Disconnected from Cube");
                        }
                        break;
                    case CubeInterface.CubeInterface.CubeInterfaceStatusEvent.CubeConnected:
                        {
                            CubeInterface.DiagsLog.WriteLine("Successfully connected to Cube");
                            DisplayTransferErrorMessage("Successfully connected to Cube");
                        }
                        break;
                    case CubeInterface.CubeInterface.CubeInterfaceStatusEvent.CubeConnectionFail:
                        {
                            CubeInterface.DiagsLog.WriteLine("Connection failed - Check that your Wi-Fi is connected to the Cube ad-hoc Wi-Fi network");
                            DisplayTransferErrorMessage("Connecting to Cube failed.\rCheck that your Wi-Fi is connected\r to the Cube ad-hoc Wi-Fi network");
                        }
                        break;

                    case CubeInterface.CubeInterface.CubeInterfaceStatusEvent.ErrorNoMemoryMedia:
                        {
                            CubeInterface.DiagsLog.WriteLine("No Cube memory media");
                            DisplayTransferErrorMessage("No memory media detected in the Cube");
                        }
                        break;

                    case CubeInterface.CubeInterface.CubeInterfaceStatusEvent.ErrorInsufficientStorageSpace:
                        {
                            CubeInterface.DiagsLog.WriteLine("Insufficient storage space on the Cube memory media");
                            DisplayTransferErrorMessage("Insufficient storage space on the Cube memory media");
                        }
                        break;

                    case CubeInterface.CubeInterface.CubeInterfaceStatusEvent.ErrorChecksumFail:
                        {
                            CubeInterface.DiagsLog.WriteLine("Build file transfer checksum fail");
                            DisplayTransferErrorMessage("There was a problem transferring the build file.\rPlease retry sending the build file");
                        }
                        break;
                } // case

            } // if
        } // cube interface status

        /// <summary>
        /// Shared ending for link messages: sets m_Progress to Idle and closes the progress dialog
        /// before opening the modal box, so no progress dialog stays open behind it.
        /// </summary>
        void DisplayTransferErrorMessage(string message)
        {
            m_Progress = PROGRESS.Idle;
            CloseProgressDlg();
            DLGMessageBox dlg = new DLGMessageBox(MessageBoxButton.OK);
            dlg._ShowDialog(this, message, 13);
        }

        /// <summary>
        /// Progress is shown only while m_Progress is Print; reports that arrive in any other state
        /// are dropped. percent goes straight to SetProgress, with the bare file name taken the
        /// same way as in the completion handler.
        /// </summary>
        void cubeInterface_OnBuildFileSendProgressChange(byte percent)
        {
            if (m_Progress == PROGRESS.Print)
            {
                string str = CubeFileName;
                str = str.Substring(str.LastIndexOf("\\") + 1);
                SetProgress(percent, "Sending File to Printer\r\"" + str + "\"");

            }
        }

        void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
            ScaleAppToDisplayResolution();
        }

        /// <summary>
        /// Chooses one of two fixed window sizes. A primary screen at most 800 units tall gets 900
        /// by 600 and a taller one gets 1200 by 800; for example, 768 gives the small size and 1080
        /// the large. UpdateDlgPositions runs after each resize.
        /// </summary>
        void ScaleAppToDisplayResolution()
        {
            if (SystemParameters.PrimaryScreenHeight <= 800.0)
            {
                Width = 900.0;
                Height = 600.0;
            }
            else
            {
                Width = 1200.0;
                Height = 800.0;
            }

            UpdateDlgPositions();
        }

        /************ OPEN GL ************/

        public void SetupViewport(int cx, int cy)
        {
            // The viewport covers the whole cx by cy area from the lower-left corner.
            gl.Viewport(0, 0, cx, cy);
        }

        /// <summary>
        /// Resets both matrices to identity. The pair stays inverse and the view returns to its
        /// untransformed orientation.
        /// </summary>
        public void ClearFreeViewMatrix()
        {
            int j, k;

            for (j = 0; j < 4; j++)
            {
                for (k = 0; k < 4; k++)
                {
                    if (j == k) IViewMatrix[j, k] = 1.0F;
                    else IViewMatrix[j, k] = 0.0F;
                }
            }

            for (j = 0; j < 4; j++)
            {
                for (k = 0; k < 4; k++)
                {
                    if (j == k) ViewMatrix[j, k] = 1.0F;
                    else ViewMatrix[j, k] = 0.0F;
                }
            }
        }

        // calculate the extent for positioning the three axes
        public void GetViewOrientationExtents(float[] orientationOrigin, float[] TheOtherCorner)
        {
            // constants
            float OriginInPixelX = 70.0F;
            // Places the axis indicator a fixed 70 pixels in from the lower-left of the visible
            // box, 35 pixels long. Pixels are converted to view units using the current ViewVolume
            // and window size.
            float length = 35.0F;

            float[] MinPt = new float[3];

            // These are view units per pixel, also stored in m_RatioInX and m_RatioInY. Example:
            // ViewVolume x from 0 to 1 over a my_cx of 500 gives 0.002, so 70 pixels is 0.14 units
            // and 35 pixels is 0.07.
            m_RatioInX = (float)(ViewVolume[1] - ViewVolume[0]) / my_cx;
            m_RatioInY = (float)(ViewVolume[3] - ViewVolume[2]) / my_cy;

            MinPt[0] = (float)ViewVolume[0] + OriginInPixelX * m_RatioInX;
            MinPt[1] = (float)ViewVolume[2] + OriginInPixelX * m_RatioInY;
            MinPt[2] = 0;

            // MinPt is a view-space point on the z = 0 plane. Multiplying it by IViewMatrix, each
            // row times the column (x, y, z, 1), gives its model coordinates.
            orientationOrigin[0] = (float)(IViewMatrix[0, 0] * MinPt[0] + IViewMatrix[0, 1] * MinPt[1]
                + IViewMatrix[0, 2] * MinPt[2] + IViewMatrix[0, 3] * 1.0F);
            orientationOrigin[1] = (float)(IViewMatrix[1, 0] * MinPt[0] + IViewMatrix[1, 1] * MinPt[1]
                + IViewMatrix[1, 2] * MinPt[2] + IViewMatrix[1, 3] * 1.0F);
            orientationOrigin[2] = (float)(IViewMatrix[2, 0] * MinPt[0] + IViewMatrix[2, 1] * MinPt[1]
                + IViewMatrix[2, 2] * MinPt[2] + IViewMatrix[2, 3] * 1.0F);

            // The second corner is offset by the same 35-pixel length along each model axis, all
            // scaled by the x ratio, so the box is a cube even when the x and y ratios differ.
            TheOtherCorner[0] = orientationOrigin[0] + length * m_RatioInX;
            TheOtherCorner[1] = orientationOrigin[1] + length * m_RatioInX;
            TheOtherCorner[2] = orientationOrigin[2] + length * m_RatioInX;
        }

        /// <summary>
        /// Fits the requested box to the platform-with-work-volume box as seen through ViewMatrix.
        /// x and y get a 10% margin on each side; for example, a view span of 0 to 100 becomes -10
        /// to 110. Near and far are the negated view z, because the orthographic box measures depth
        /// along -z, with a margin of 1 unit. ViewVolume is not changed here.
        /// </summary>
        public void AdjustView()
        {
            float[] InViewMin = new float[3];
            float[] InViewMax = new float[3];

            FindExtentInView(platform.WithWorkVolumeMin, platform.WithWorkVolumeMax, InViewMin, InViewMax);

            ViewVol[0] = InViewMin[0] - 0.1F * (InViewMax[0] - InViewMin[0]);
            ViewVol[1] = InViewMax[0] + 0.1F * (InViewMax[0] - InViewMin[0]);
            ViewVol[2] = InViewMin[1] - 0.1F * (InViewMax[1] - InViewMin[1]);
            ViewVol[3] = InViewMax[1] + 0.1F * (InViewMax[1] - InViewMin[1]);
            ViewVol[4] = -InViewMax[2] - 1.0F;
            ViewVol[5] = -InViewMin[2] + 1.0F;
        }

        /// <summary>
        /// Finds the view-space bounds of an axis-aligned model box. All eight corners are
        /// transformed by ViewMatrix and the per-axis min and max are kept, because after a
        /// rotation any corner can be extreme. Only the first three rows are used, with w taken as
        /// 1. The output arrays are only written, so their contents on entry do not matter.
        /// </summary>
        public void FindExtentInView(float[] MinPt, float[] MaxPt, float[] MinPtInView, float[] MaxPtInView)
        {
            int i, j;

            float[,] PtList = new float[8, 3];

            // 8 vertices

            PtList[0, 0] = MinPt[0];      //  0   7
            PtList[0, 1] = MinPt[1];      //
            PtList[0, 2] = MinPt[2];      //
            PtList[1, 0] = MaxPt[0];      //     6    1
            PtList[1, 1] = MinPt[1];      //
            PtList[1, 2] = MinPt[2];      //  3    2
            PtList[2, 0] = MaxPt[0];      //
            PtList[2, 1] = MaxPt[1];      //
            PtList[2, 2] = MinPt[2];      //  4    5
            PtList[3, 0] = MinPt[0];      //
            PtList[3, 1] = MaxPt[1];      //
            PtList[3, 2] = MinPt[2];
            PtList[4, 0] = MinPt[0];
            PtList[4, 1] = MinPt[1];
            PtList[4, 2] = MaxPt[2];
            PtList[5, 0] = MaxPt[0];
            PtList[5, 1] = MinPt[1];
            PtList[5, 2] = MaxPt[2];
            PtList[6, 0] = MaxPt[0];
            PtList[6, 1] = MaxPt[1];
            PtList[6, 2] = MaxPt[2];
            PtList[7, 0] = MinPt[0];
            PtList[7, 1] = MaxPt[1];
            PtList[7, 2] = MaxPt[2];

            for (i = 0; i < 3; i++)
            {
                // These starting bounds assume transformed coordinates lie within plus or minus
                // 100000.
                MaxPtInView[i] = -100000.0F;
                MinPtInView[i] = 100000.0F;
            }

            float[] TmpPt = new float[3];
            for (i = 0; i < 8; i++)
            {
                for (j = 0; j < 3; j++)
                {
                    TmpPt[j] = (float)(ViewMatrix[j, 0] * PtList[i, 0] + ViewMatrix[j, 1] * PtList[i, 1]
                            + ViewMatrix[j, 2] * PtList[i, 2] + ViewMatrix[j, 3] * 1.0F);
                }
                for (j = 0; j < 3; j++)
                {
                    if (TmpPt[j] > MaxPtInView[j]) MaxPtInView[j] = TmpPt[j];
                    if (TmpPt[j] < MinPtInView[j]) MinPtInView[j] = TmpPt[j];
                }
            }
        }

        /// <summary>
        /// Keeps the light fixed relative to the camera. The view-space point (LX, LY, LZ, LW),
        /// which is (40, 40, 50, 1), is mapped through IViewMatrix into model coordinates. With
        /// identity matrices the result is simply (40, 40, 50). Call this after changing the
        /// matrices so the light follows them.
        /// </summary>
        public void AdjustLightPos()
        {
            // Update location to have fixed location with respect to viewing position
            m_positionLight0[0] = (float)(IViewMatrix[0, 0] * LX + IViewMatrix[0, 1] * LY + IViewMatrix[0, 2] * LZ + IViewMatrix[0, 3] * LW);
            m_positionLight0[1] = (float)(IViewMatrix[1, 0] * LX + IViewMatrix[1, 1] * LY + IViewMatrix[1, 2] * LZ + IViewMatrix[1, 3] * LW);
            m_positionLight0[2] = (float)(IViewMatrix[2, 0] * LX + IViewMatrix[2, 1] * LY + IViewMatrix[2, 2] * LZ + IViewMatrix[2, 3] * LW);
            m_positionLight0[3] = 1.0F;
        }

        /// <summary>
        /// Builds the orthographic projection. x and y come from ViewVol as already set; this
        /// method sets only near and far. It then widens one axis for the window aspect into
        /// ViewVolume and passes that to gl.Ortho, which, like glOrtho, multiplies onto whatever
        /// matrix is current.
        /// </summary>
        public void SetupViewingFrustum()
        {
            int i;

            float[] MinPt = new float[3]; // stores min pt of a box combining work vol wtih platform
            float[] MaxPt = new float[3]; // stores max pt of a box combining work vol with platform
            float[] MinPtInView = new float[3]; // stores the extent of min pt in view (can be negative)
            float[] MaxPtInView = new float[3]; // stores the extent of max pt in view (can be negative)

            float[] OriOrigin = new float[3];
            float[] OriAnother = new float[3];
            // Called before ViewVolume is recomputed below, so the indicator position comes from
            // the previous ViewVolume.
            GetViewOrientationExtents(OriOrigin, OriAnother);

            // combines work volume with platform
            for (i = 0; i < 3; i++)
            {
                MinPt[i] = platform.WithWorkVolumeMin[i];
                MaxPt[i] = platform.WithWorkVolumeMax[i];
            }
            // Grows the box on each axis so the axis indicator always lies inside it.
            for (i = 0; i < 3; i++)
            {
                // Adjust MinPt and MaxPt value if necessary
                if (MinPt[i] > OriOrigin[i]) MinPt[i] = OriOrigin[i];
                if (MinPt[i] > OriAnother[i]) MinPt[i] = OriAnother[i];
                if (MaxPt[i] < OriOrigin[i]) MaxPt[i] = OriOrigin[i];
                if (MaxPt[i] < OriAnother[i]) MaxPt[i] = OriAnother[i];
            }

            // Expand MinPt and MaxPt with a bit clearance
            float[] expandedMinPt = new float[3];
            // Each axis is widened by half its length at both ends, so its span doubles: 0 to 10
            // becomes -5 to 15.
            float[] expandedMaxPt = new float[3];
            for (i = 0; i < 3; i++)
            {
                float len = MaxPt[i] - MinPt[i];
                expandedMinPt[i] = MinPt[i] - 0.5F * len;
                expandedMaxPt[i] = MaxPt[i] + 0.5F * len;
            }

            FindExtentInView(expandedMinPt, expandedMaxPt, MinPtInView, MaxPtInView);

            // Self manipulation to set far and near plane

            ViewVol[4] = -MaxPtInView[2] - 20.0F;
            // Near and far come from the negated view z of the enlarged box, plus 20 units each
            // way. The x and y limits of that box are not used.
            ViewVol[5] = -MinPtInView[2] + 20.0F;

            float ViewingVolumex = (float)(ViewVol[1] - ViewVol[0]);
            float ViewingVolumey = (float)(ViewVol[3] - ViewVol[2]);
            // View units per pixel on each axis. The axis with the finer ratio is widened until
            // both ratios match, and the box centre is kept.
            float RatioInX = ViewingVolumex / my_cx;
            float RatioInY = ViewingVolumey / my_cy;

            for (i = 0; i < 6; i++) ViewVolume[i] = ViewVol[i];

            // Example: ViewVol x from -6 to 12 (span 18) and y from -6 to 10 (span 16) on 900 by
            // 600 give 0.02 and about 0.0267, so the else branch runs. The ratio is 1.333, x grows
            // by 3 on each side to -9 to 15, and 24 / 900 then matches the y ratio.
            if (RatioInX > RatioInY)
            {
                float RatioInViewY = RatioInX / RatioInY;
                ViewVolume[2] = ViewVol[2] - (RatioInViewY - 1) * 0.5F * ViewingVolumey;
                ViewVolume[3] = ViewVol[3] + (RatioInViewY - 1) * 0.5F * ViewingVolumey;
            }
            else
            {
                float RatioInViewX = RatioInY / RatioInX;
                ViewVolume[0] = ViewVol[0] - (RatioInViewX - 1) * 0.5F * ViewingVolumex;
                ViewVolume[1] = ViewVol[1] + (RatioInViewX - 1) * 0.5F * ViewingVolumex;
            }

            gl.Ortho(ViewVolume[0], ViewVolume[1], ViewVolume[2], ViewVolume[3], ViewVolume[4], ViewVolume[5]);
        }

        /// <summary>
        /// Rotates the view by degree degrees about the axis (x, y, z) and keeps the inverse in
        /// step. R uses the Rodrigues form n nᵀ + cos·(I − n nᵀ) + sin·[n]×, where Con is n nᵀ,
        /// Identity holds I − n nᵀ and Conv is the cross-product matrix. ViewMatrix becomes
        /// ViewMatrix · R(degree) and IViewMatrix becomes R(−degree) · IViewMatrix, the inverse of
        /// that product.
        /// </summary>
        public void InvGlRotate(double degree, double x, double y, double z)
        {
            int i, j, k;
            double[,] TransMatrix = new double[4, 4];
            double[,] InvRotMatrix = new double[4, 4];
            double[,] TmpMatrix = new double[4, 4];

            double[,] Conv = new double[3, 3];
            double[,] Con = new double[3, 3];
            double[,] Identity = new double[3, 3];
            double[] Normal = new double[3];

            // A zero axis gives a length of 0, and Normal and both matrices fill with NaN, so the
            // axis must be non-zero.
            double length = Math.Sqrt(x * x + y * y + z * z);
            Normal[0] = x / length;
            Normal[1] = y / length;
            Normal[2] = z / length;

            Conv[0, 0] = 0;
            Conv[0, 1] = -Normal[2];
            Conv[0, 2] = Normal[1];
            Conv[1, 0] = Normal[2];
            Conv[1, 1] = 0;
            Conv[1, 2] = -Normal[0];
            Conv[2, 0] = -Normal[1];
            Conv[2, 1] = Normal[0];
            Conv[2, 2] = 0;

            for (i = 0; i < 3; i++)
            {
                for (j = 0; j < 3; j++)
                {
                    Con[i, j] = Normal[i] * Normal[j];
                }
            }

            for (i = 0; i < 3; i++)
            {
                for (j = 0; j < 3; j++)
                {
                    if (i == j) Identity[i, j] = 1 - Con[i, j];
                    else Identity[i, j] = -Con[i, j];
                }
            }

            // The inverse rotation uses the negated angle. Example: 90 degrees about z gives R
            // with rows (0, -1, 0), (1, 0, 0), (0, 0, 1), which turns x into y; the negated angle
            // gives its transpose.
            double sinv = Math.Sin(-degree * Math.PI / 180);
            double cosv = Math.Cos(-degree * Math.PI / 180);

            for (i = 0; i < 3; i++)
            {
                for (j = 0; j < 3; j++)
                {
                    InvRotMatrix[i, j] = Con[i, j] + cosv * Identity[i, j] + sinv * Conv[i, j];
                }
            }

            InvRotMatrix[0, 3] = 0;
            InvRotMatrix[1, 3] = 0;
            InvRotMatrix[2, 3] = 0;

            InvRotMatrix[3, 3] = 1;
            InvRotMatrix[3, 0] = 0;
            InvRotMatrix[3, 1] = 0;
            InvRotMatrix[3, 2] = 0;

            // The old inverse is copied first, because the product is written back into
            // IViewMatrix while it is still being read.
            for (i = 0; i < 4; i++)
            {
                for (j = 0; j < 4; j++)
                {
                    TmpMatrix[i, j] = IViewMatrix[i, j];
                }
            }

            for (i = 0; i < 4; i++)
            {
                for (j = 0; j < 4; j++)
                {
                    length = 0;
                    for (k = 0; k < 4; k++)
                    {
                        length += InvRotMatrix[i, k] * TmpMatrix[k, j];
                    }
                    IViewMatrix[i, j] = length;
                }
            }

            double sinvv = Math.Sin(degree * Math.PI / 180);
            double cosvv = Math.Cos(degree * Math.PI / 180);

            for (i = 0; i < 3; i++)
            {
                for (j = 0; j < 3; j++)
                {
                    TransMatrix[i, j] = Con[i, j] + cosvv * Identity[i, j] + sinvv * Conv[i, j];
                }
            }

            TransMatrix[0, 3] = 0;
            TransMatrix[1, 3] = 0;
            TransMatrix[2, 3] = 0;

            TransMatrix[3, 3] = 1;
            TransMatrix[3, 0] = 0;
            TransMatrix[3, 1] = 0;
            TransMatrix[3, 2] = 0;

            for (i = 0; i < 4; i++)
            {
                for (j = 0; j < 4; j++)
                {
                    TmpMatrix[i, j] = ViewMatrix[i, j];
                }
            }

            // Post-multiplies, the opposite side from the inverse above, because the inverse of
            // ViewMatrix · R is R⁻¹ · IViewMatrix. Swapping either order would break the inverse
            // pair.
            for (i = 0; i < 4; i++)
            {
                for (j = 0; j < 4; j++)
                {
                    length = 0;
                    for (k = 0; k < 4; k++)
                    {
                        length += TmpMatrix[i, k] * TransMatrix[k, j];
                    }
                    ViewMatrix[i, j] = length;
                }
            }
        }

        /// <summary>
        /// Translation counterpart of InvGlRotate. ViewMatrix becomes ViewMatrix · T(x, y, z) and
        /// IViewMatrix becomes T(−x, −y, −z) · IViewMatrix, so the two stay inverse. T is the
        /// identity with the offset in column 3. For example, with an identity ViewMatrix and (1,
        /// 2, 3), column 3 of ViewMatrix becomes 1, 2, 3 and column 3 of IViewMatrix becomes -1,
        /// -2, -3.
        /// </summary>
        private void InvGlTranslate(double x, double y, double z)
        {
            int i, j, k;
            double[,] TransMatrix = new double[4, 4];
            double[,] InvTransMatrix = new double[4, 4];
            double[,] TmpMatrix = new double[4, 4];

            for (i = 0; i < 4; i++)
            {
                for (j = 0; j < 4; j++)
                {
                    if (i == j)
                    {
                        TransMatrix[i, j] = 1.0F;
                        InvTransMatrix[i, j] = 1.0F;
                    }
                    else
                    {
                        TransMatrix[i, j] = 0.0F;
                        InvTransMatrix[i, j] = 0.0F;
                    }
                }
            }

            InvTransMatrix[0, 3] -= x;
            InvTransMatrix[1, 3] -= y;
            InvTransMatrix[2, 3] -= z;

            TransMatrix[0, 3] += x;
            TransMatrix[1, 3] += y;
            TransMatrix[2, 3] += z;

            double length;
            // TmpMatrix holds the old value while each product is written back into the same
            // matrix.
            for (i = 0; i < 4; i++)
            {
                for (j = 0; j < 4; j++)
                {
                    TmpMatrix[i, j] = IViewMatrix[i, j];
                }
            }

            for (i = 0; i < 4; i++)
            {
                for (j = 0; j < 4; j++)
                {
                    length = 0;
                    for (k = 0; k < 4; k++)
                    {
                        length += InvTransMatrix[i, k] * TmpMatrix[k, j];
                    }
                    IViewMatrix[i, j] = length;
                }
            }

            for (i = 0; i < 4; i++)
            {
                for (j = 0; j < 4; j++)
                {
                    TmpMatrix[i, j] = ViewMatrix[i, j];
                }
            }

            for (i = 0; i < 4; i++)
            {
                for (j = 0; j < 4; j++)
                {
                    length = 0;
                    for (k = 0; k < 4; k++)
                    {
                        length += TmpMatrix[i, k] * TransMatrix[k, j];
                    }
                    ViewMatrix[i, j] = length;
                }
            }
        }
    }
}
