/*
 * Runs as a state machine driven by timer1 ticks. The constructor parses the command-line
 * parameter into a download URL and build options, then starts the timer. Each tick acts on
 * CurrentState: it downloads the model on a worker thread, discovers cubes for 20 ticks, runs
 * cubeit.exe on another worker, and then either sends the resulting .cube file to a connected cube
 * or lets the user save it through a dialog. The worker objects report through public exitCode
 * fields that the tick polls: 1 while running, 0 on success and -1 on failure. Cube interface
 * events and button clicks only change CurrentState or flags; the next tick does the actual work.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using CubeInterface;
using System.Net;
using System.IO;
using System.Diagnostics;
using System.Web;
using System.Threading;
using System.Reflection;
using System.Runtime;

namespace CubePrinterForm
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Created in the DISCOVERING_SETUP tick, which is reached only after a successful
        /// download, so the later states that use it can rely on it being set.
        /// </summary>
        private CubeInterface.CubeInterface cubeInterface;
        private CubeDiscovery cubeDiscovery;
        
        /// <summary>
        /// Each tick of timer1_Tick handles the state held in CurrentState, and setting
        /// CurrentState is how handlers schedule work for the next tick. A state with no case in
        /// the switch, such as EXIT, leaves the tick doing nothing but resetting the progress bar.
        /// </summary>
        private enum CubeState
        {
            WEB_FILE_TRANSFER_SETUP,
            WEB_FILE_TRANSFERING,
            WEB_FILE_TRANSFER_COMPLETE,
            WEB_FILE_TRANSFER_ERROR,
            PROCESS_CUBE_SETUP,
            PROCESS_CUBE,
            PROCESS_CUBE_COMPLETE,
            PROCESS_CUBE_ERROR,
            DISCOVERING_SETUP,
            DISCOVERING,
            DISCOVERED,
            NOT_DISCOVERED_SETUP,
            NOT_DISCOVERED,
            NOT_CONNECTED,
            CONNECTING,
            CONNECTED,
            CONNECTION_ERROR,
            FILE_TRANSFER_SETUP,
            FILE_TRANSFER,
            FILE_TRANSFER_ERROR,
            FILE_TRANSFER_COMPLETE,
            EXIT
        };

        /// <summary>
        /// Starting here makes the first tick begin the download. SplitArgs overwrites it with EXIT
        /// when the parameter cannot be parsed, so nothing further happens.
        /// </summary>
        private CubeState CurrentState = CubeState.WEB_FILE_TRANSFER_SETUP;
        /// <summary>
        /// Copied from CurrentState at the end of every tick.
        /// </summary>
        private CubeState PreviousState = CubeState.NOT_CONNECTED;
        /// <summary>
        /// Source URL taken from the first field of the command-line parameter, with its prefix
        /// removed.
        /// </summary>
        public string CubeFileURL = "";
        private string CreationFileOnly = "";
        private string CubeFileName = "";
        /// <summary>
        /// Folder under the user's application data folder where the model is downloaded and where
        /// cubeit writes its output.
        /// </summary>
        private string CubeFilePath = "";
        /// <summary>
        /// Local path of the downloaded model. It is the download target, the cubeit input, and the
        /// base name for the .cube file.
        /// </summary>
        private string CubeFileNameWithPath = "";


        private Thread CubeITThread = null;
        private Thread FileDownloadThread = null;
        private Thread SaveCubeFileThread = null;

        /// <summary>
        /// Model code given to NorvirexIT: 2 yields -cube2 and any other value yields -cube1. It is
        /// read from the cube when connected, or from the radio buttons on Save.
        /// </summary>
        private static int cubeModel = 2;
        /// <summary>
        /// Material code given to NorvirexIT: 0 yields -abs, 1 yields -pla and any other value
        /// yields -all.
        /// </summary>
        private static int material = 1;


        private NorvirexIT myCubeit=null;
        private NorvirexFileTransfer myNorvirexFileTransfer=null;
        private NorvirexSaveFile mySaveCubeFile = null;

        private AutoResetEvent autoEvent = new AutoResetEvent(false);
        private TimeSpan waitTime = new TimeSpan(0, 0, 1);

        /// <summary>
        /// 1 is the default; 0 makes NorvirexIT add the inches flag -i. SplitArgs sets 0 when the
        /// unit field does not mention millimeters.
        /// </summary>
        private int units = 1;
        /// <summary>
        /// Counts ticks spent in DISCOVERING; discovery ends when it reaches 20.
        /// </summary>
        private int discoveryTime = 0;
        private bool raft = false;
        private bool supports = false;

        /// <summary>
        /// Counts ticks spent in FILE_TRANSFER_COMPLETE before the form returns to DISCOVERED.
        /// </summary>
        private int delay = 0;


        /// <summary>
        /// Bare file name from the optional file_name field, or empty when that field is absent or
        /// rejected by FileNameOnly.
        /// </summary>
        private string downloadFileName = "";
        /// <summary>
        /// Set to 1 by the Save button. The NOT_CONNECTED tick reads it to start preparing the file
        /// without a cube, and NOT_DISCOVERED_SETUP clears it.
        /// </summary>
        private int status = 0;



        /// <summary>
        /// Downloads one URL to a local path on a worker thread. exitCode starts at 1 and the
        /// WEB_FILE_TRANSFERING tick polls it from the UI thread until it becomes 0 or -1.
        /// </summary>
        public class NorvirexFileTransfer
        {
            private string CreationFile;
            private string CubeFileName;
            private AutoResetEvent autoEvent;
            public int exitCode = 1;
            public string errorString = "";

            public NorvirexFileTransfer(string creationFileName, string cubeFileName, AutoResetEvent EventDone)
            {
                CreationFile = creationFileName;
                CubeFileName = cubeFileName;
                autoEvent = EventDone;
                
            }

            // The ThreadProc method is called when the thread starts.
            public void runNorvirexFileTransfer()
            {
                
                
                try
                {

                    // Any file left at the target path is deleted first, so an earlier file with
                    // the same name is gone before the new download is written.
                    using (WebClient client = new WebClient())
                    {
                        if (File.Exists(CubeFileName))
                        {
                            File.Delete(CubeFileName);
                        }

                        client.DownloadFile(CreationFile, CubeFileName);
                        exitCode = 0;
                    }

                }
                catch (Exception ex)
                {
                    // errorString is shown in a message box by the WEB_FILE_TRANSFERING tick once
                    // it sees -1.
                    exitCode = -1;
                    errorString = "Exception Message :" + ex.Message;

                }

            }
        }


        /// <summary>
        /// Builds a command line for cubeit.exe and runs that program hidden on a worker thread. It
        /// maps the process exit code to 0 or -1 in exitCode.
        /// </summary>
        public class NorvirexIT
        {

            
            private string CreationFile;
            private ProcessStartInfo start;
            private AutoResetEvent autoEvent;
            private bool Raft = false;
            private bool Supports = false;
            /// <summary>
            /// Starts at 1, meaning still running. The PROCESS_CUBE tick waits until runNorvirexIT
            /// sets it to 0 or -1.
            /// </summary>
            public int exitCode = 1;
            private int Units = 1;
            private int style = 1; // 0 - Hollow, 1 - Strong, 2 - Solid

            /// <summary>
            /// Example: with path C:\m\a.stl, units 0, raft true, supports false, cubemodel 2 and
            /// material 1, the arguments become "C:\m\a.stl" -i -r -cube2 -strong -pla.
            /// </summary>
            public NorvirexIT(string creationFileName, int units, bool raft, bool supports, int cubemodel, int material, AutoResetEvent EventDone)
            {
                string args = "";
                this.Units = units;
                this.Raft = raft;
                this.Supports = supports;
                CreationFile = creationFileName;
                autoEvent = EventDone;

                // Double quotes are removed from the path before it is wrapped in quotes, so a
                // path containing spaces stays one argument.
                args = '"' + CreationFile.Replace("\"", "") + '"';


                if (units == 0)
                {
                    args += " -i"; // inches
                }

                if (raft)
                {
                    args += " -r"; // raft
                }

                if (supports)
                {
                    args += " -s"; // supports
                }

                if (cubemodel == 2)
                {
                    args += " -cube2";
                }
                else
                {
                    args += " -cube1";
                }

                // style is initialised to 1 and not changed in the shown code, so this chain
                // appends -strong.
                if (style == 0)
                {
                    args += " -hollow";
                }
                else if (style == 1)
                {
                    args += " -strong";
                }
                else
                {
                    args += " -solid";
                }

                if (material == 0)
                {
                    args += " -abs";
                }
                else if (material == 1)
                {
                    args += " -pla";
                }
                else
                {
                    args += " -all";
                }



                start = new ProcessStartInfo();
                start.Arguments = args;

                // cubeit.exe is looked up in the same directory as the running assembly, not on
                // the PATH.
                string cubeitDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                string cubeitPathAndfilename = cubeitDirectory + @"\cubeit.exe";

                start.FileName = cubeitPathAndfilename;

                
                
                // Both settings keep cubeit from showing a console window while it runs.
                start.WindowStyle = ProcessWindowStyle.Hidden;
                start.CreateNoWindow = true;
            }

            // The ThreadProc method is called when the thread starts.
            public void runNorvirexIT()
            {

                try
                {
                    // WaitForExit blocks only this worker thread; the UI keeps ticking and polls
                    // exitCode.
                    using (Process proc = Process.Start(start))
                    {
                        proc.WaitForExit();

                        // Retrieve the app's exit code

                        if (proc.ExitCode != 0)
                        {
                            // Any non-zero exit code from cubeit counts as failure, and the
                            // PROCESS_CUBE tick then shows Prepare Error.
                            exitCode = -1;

                        }
                        else
                        {
                            //ok
                            exitCode = 0;
                        }
                    }
                }
                catch (Exception)
                {
                    // cubeit could not be started
                    exitCode = -1;
                }

            }
        }


    
        /// <summary>
        /// Asks the user where to store the built .cube file and moves it there. It shows a dialog,
        /// so SetNorvirexSaveFile runs it on the UI thread. exitCode remains 1 while the dialog is
        /// open, and the NOT_DISCOVERED tick waits on it.
        /// </summary>
        public class NorvirexSaveFile
        {
            private string CubeFileName;
            private AutoResetEvent autoEvent;
            public int exitCode = 1;
            public string errorString = "";
            private string SavedCubeFileName = "";
            private string BuiltCubeFileNameWithPath = "";
            
            /// <summary>
            /// sourceFileName is the downloaded model path; cubeFileName is only used to suggest a
            /// name in the dialog.
            /// </summary>
            public NorvirexSaveFile(string sourceFileName, string cubeFileName, AutoResetEvent EventDone)
            {
                // Path of the .cube file built next to the download, made by swapping the
                // extension, or adding one to a name without it.
                BuiltCubeFileNameWithPath = Path.ChangeExtension(sourceFileName, ".cube"); 
                CubeFileName = cubeFileName;
                autoEvent = EventDone;

            }

            // The ThreadProc method is called when the thread starts.
            public void SaveCubeFile()
            {

                    SaveFileDialog saveFileDialog = new SaveFileDialog();
                    saveFileDialog.InitialDirectory = System.Environment.GetFolderPath(Environment.SpecialFolder.Desktop);

                    // Suggested name: for example, Norvirex__yyyyMMddHHmmss.stl is offered as
                    // Norvirex__yyyyMMddHHmmss.cube.
                    string file = Path.ChangeExtension(CubeFileName, ".cube");

                    saveFileDialog.FileName = file;
                    saveFileDialog.Filter = "Cube Files (*.cube)|*.cube";
                    saveFileDialog.FilterIndex = 2;
                    
                    
                    saveFileDialog.RestoreDirectory = true;

                    // On OK, an existing file at the chosen path is deleted first because
                    // File.Move throws if the destination exists. The move also removes the built
                    // file from the application data folder.
                    if (saveFileDialog.ShowDialog() == DialogResult.OK)
                    {
                        SavedCubeFileName = saveFileDialog.FileName;
                        if (File.Exists(SavedCubeFileName))
                        {
                            File.Delete(SavedCubeFileName);
                        }

                        File.Move(BuiltCubeFileNameWithPath, SavedCubeFileName);
                        exitCode = 0;
                    }
                    else
                    {
                        // Cancelling counts as failure, so the NOT_DISCOVERED tick reports Save
                        // Error.
                        SavedCubeFileName = "";
                        exitCode = -1;
                    }
              


            }
        }

        private delegate void SetNorvirexSaveFileDelegate(NorvirexSaveFile obj);
        /// <summary>
        /// Called from the timer tick, which already runs on the UI thread, so the else branch runs
        /// the dialog directly inside that tick. The BeginInvoke branch re-posts the call to the UI
        /// thread when it is called from any other thread.
        /// </summary>
        private void SetNorvirexSaveFile(NorvirexSaveFile obj)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(
                        new SetNorvirexSaveFileDelegate(SetNorvirexSaveFile), new object[] { obj }
                        );
            }
            else
            {
                obj.SaveCubeFile();
            }

        }

        /// <summary>
        /// Keeps the text after the last backslash or forward slash; when neither is present,
        /// LastIndexOfAny gives -1 and the whole string is kept. For example, dir/part.stl gives
        /// part.stl. A result made only of dots and spaces, or one with invalid file name
        /// characters, returns "", and SplitArgs then falls back to a generated name.
        /// </summary>
        private static string FileNameOnly(string name)
        {
            string file = name.Substring(name.LastIndexOfAny(new char[] { '\\', '/' }) + 1);
            if (file.Trim('.', ' ').Length == 0 || file.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                return "";
            }
            return file;
        }

        public string GenerateFileName(string prefix)
        {
            // Example: "Norvirex_" gives "Norvirex__" plus a 14-digit yyyyMMddHHmmss stamp plus
            // ".stl". The double underscore comes from the extra "_" added here.
            return prefix + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".stl";
            
        }

        /// <summary>
        /// args[0] is the program path, so the parameter string is args[1]. It is URL-decoded and
        /// split on '|' with empty fields dropped. On any failure the state is set to EXIT, and the
        /// timer then does nothing.
        /// </summary>
        private void SplitArgs(string[] args)
        {
            if (args.Count() < 2)
            {
                MessageBox.Show("No Parameter found");
                CurrentState = CubeState.EXIT;
                return;
            }




            string strParam = System.Web.HttpUtility.UrlDecode(args[1]);


            string[] arrParam = strParam.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
              

            // Expected order: [0] norvirex:url=..., [1] raft, [2] support, [3] unit, and an optional
            // [4] file_name=....
            if (arrParam.Count() < 4)
            {
                MessageBox.Show("Data count is less than 4." + "\nData ---  " + strParam);
                CurrentState = CubeState.EXIT;
                return;
            }

            

            // Remove string norvirex: from cube file url
            CubeFileURL = arrParam[0].Replace("norvirex:url=", "");


            CubeFilePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Cube";

            // Path.GetFileName keeps the part of the URL after its last slash, and the next line
            // drops its extension. CubeFileName is replaced again further down.
            CreationFileOnly = Path.GetFileName(CubeFileURL);
            CubeFileName = Path.GetFileNameWithoutExtension(CreationFileOnly);


            // Build if raft setting is available
            if ((arrParam[1].IndexOf("raft") >= 0) && (arrParam[1].IndexOf("false") == -1))
            {
                raft = true;
            }

            // Build if supports setting is
            if ((arrParam[2].IndexOf("support") >= 0) && (arrParam[2].IndexOf("false") == -1))
            {
                supports = true;
            }


            
            // Build in inches if required
            if (arrParam[3].IndexOf("unit") >= 0)
            {
                if (arrParam[3].IndexOf("millimeters") == -1)
                {
                    units = 0; // inches
                }

            }
                       


            // Build file sent from CubeApp will have file_name field in it compared to online creations.
            if (arrParam.Count() == 5)
            {
                // file name
                if (arrParam[4].IndexOf("file_name") >= 0)
                {
                    int index = arrParam[4].IndexOf('=');
                    if (index >= 0)
                    {
                        downloadFileName = FileNameOnly(arrParam[4].Substring(index + 1));
                    }
                }
            }

            // Set CubeFileName based on the arrParam[4] value
            // The file might have been exported from the Cube App and file name passed
            if (downloadFileName.Length > 0)
            {
                CubeFileName = downloadFileName;
            }
            else
            {
                CubeFileName = GenerateFileName("Norvirex_");

            }

            // For example, the download path becomes the application data folder, then Cube, then
            // Norvirex__yyyyMMddHHmmss.stl. A file_name without an extension is used as it is, and
            // later calls to ChangeExtension then append .cube.
            CubeFileNameWithPath = CubeFilePath + @"\" + CubeFileName;

        }

        /// <summary>
        /// The action buttons and radio buttons start disabled and are enabled once discovery
        /// finishes. The process checks run before argument parsing, and Environment.Exit ends the
        /// whole process before the timer is ever started.
        /// </summary>
        public Form1()
        {
            InitializeComponent();

            // disable adhoc & save buttons
            adhocButton.Enabled = false;
            saveButton.Enabled = false;

            // disable model & material
            cube2Button.Enabled = false;
            cubeButton.Enabled = false;
            plaButton.Enabled = false;
            absButton.Enabled = false;

            // Defaults: PLA material and the second-generation model.
            plaButton.Checked = true;
            cube2Button.Checked = true;


            // Any running process named Cube stops this program.
            Process[] cubeProcesses = Process.GetProcessesByName("Cube");

            if (cubeProcesses.Count() > 0)
            {
                MessageBox.Show("Application Cube Software running\r" +
                    "Please exit Cube Software.");
                Environment.Exit(0);
            }




        
            // A count above one means another instance of this executable is already running.
            string myAppName = Process.GetCurrentProcess().ProcessName;

            // This will get all the processes having the same name
            Process[] ps = Process.GetProcessesByName(myAppName);

            if (ps.Length > 1)
            {
                MessageBox.Show("Application is already running\r Please sexit current instance.");
                Environment.Exit(0);
            }


            string[] args = Environment.GetCommandLineArgs();
            SplitArgs(args);
            timer1.Start();
            
        }

        /// <summary>
        /// Raised by the cube interface and posted to the UI thread with BeginInvoke before
        /// touching labels. CubeConnected moves to PROCESS_CUBE_SETUP so cubeit runs with settings
        /// read from the cube. Connection failure and media errors route to their error states, and
        /// a checksum failure is only logged. The progress bar is reset after every event.
        /// </summary>
        void cubeInterface_OnCubeInterfaceEvent(CubeInterface.CubeInterface.CubeInterfaceStatusEvent cubeInterfaceStatusEvent)
        {


            // run code on the main thread of the form if required
            this.BeginInvoke(new MethodInvoker(() =>
            {
                DiagsLog.WriteLine("Cube interface status event: " + cubeInterfaceStatusEvent.ToString());


                switch (cubeInterfaceStatusEvent)
                {

                    case CubeInterface.CubeInterface.CubeInterfaceStatusEvent.CubeDisconnected:
                        DiagsLog.WriteLine("Disconnected from Cube");
                        label1.Text = "Disconnected";
                        break;

                    case CubeInterface.CubeInterface.CubeInterfaceStatusEvent.CubeConnected:
                        DiagsLog.WriteLine("Successfully connected to Cube");
                        label1.Text = "Connected";
                        CurrentState = CubeState.PROCESS_CUBE_SETUP;

                        


                        break;

                    case CubeInterface.CubeInterface.CubeInterfaceStatusEvent.CubeConnectionFail:
                        DiagsLog.WriteLine("Connection failed - Check that your Wi-Fi is connected to the Cube ad-hoc Wi-Fi network");
                        CurrentState = CubeState.CONNECTION_ERROR;
                        break;

                    case CubeInterface.CubeInterface.CubeInterfaceStatusEvent.BuildFileTransferComplete:
                        DiagsLog.WriteLine("Successfully file transfer to Cube");
                        CurrentState = CubeState.FILE_TRANSFER_COMPLETE;

                        


                        break;

                    case CubeInterface.CubeInterface.CubeInterfaceStatusEvent.ErrorNoMemoryMedia:
                        DiagsLog.WriteLine("No Cube memory media");
                        CurrentState = CubeState.FILE_TRANSFER_ERROR;
                        break;

                    case CubeInterface.CubeInterface.CubeInterfaceStatusEvent.ErrorInsufficientStorageSpace:
                        DiagsLog.WriteLine("Insufficient storage space on the Cube memory media");
                        CurrentState = CubeState.FILE_TRANSFER_ERROR;
                        break;

                    case CubeInterface.CubeInterface.CubeInterfaceStatusEvent.ErrorChecksumFail:
                        DiagsLog.WriteLine("Build file transfer checksum fail");
                        break;



                }

                progressBar1.Value = 0;


            }));

        }

        /// <summary>
        /// Rebuilt on every DISCOVERING tick, so items reflect the current discovery list. Each
        /// item text is the IP address, a newline and the friendly name; PrintButton_Click relies
        /// on that layout.
        /// </summary>
        private void GetPrinterList()
        {
            // clear lit first for no duplicates
            listView1.Items.Clear();

            string cubeName = "";
            foreach (DiscoveredCube discoveredCube in cubeDiscovery.DiscoveredCubes)
            {
                cubeName = discoveredCube.IPAddress.ToString() + "\n" + discoveredCube.FriendlyName;
                ListViewItem item = new ListViewItem();
                item.ImageIndex = 0;


                item.Text = cubeName;
                listView1.Items.Add(item);




            }

        }

    
        /// <summary>
        /// The result is not used by PrintButton_Click; success or failure arrives later through
        /// cubeInterface_OnCubeInterfaceEvent.
        /// </summary>
        private bool ConnectCube(string cubeAddress)
        {
            bool returnval = true;

            if (!cubeInterface.ConnectCube(cubeAddress, 2000))
            {
                returnval = false;
            }
            return returnval;
        }

        private void SendFile(string fileName)
        {
            cubeInterface.SendBuildFile(fileName);
        }

        /// <summary>
        /// Splitting on space and newline makes the first element the IP address; for example, an
        /// item reading IP, newline, name yields IP.
        /// </summary>
        private void PrintButton_Click(object sender, EventArgs e)
        {
            if (listView1.SelectedItems.Count > 0)
            {
                ListViewItem item = listView1.SelectedItems[0];
                string selectedItem = item.Text;
                if (selectedItem != "")
                {
                    string[] selectedItemArray = selectedItem.Split(new char[] {' ', '\n'});
                    label1.Text = "Connecting...";
                    ConnectCube(selectedItemArray[0]);
                }
            }
        }

        /// <summary>
        /// Only the state field is set here, with no controls touched, so the next tick displays
        /// the outcome.
        /// </summary>
        private void cubeInterface_OnBuildFileSendComplete()
        {

            DiagsLog.WriteLine("Sending build file complete");
            if (!cubeInterface.FileSendError)
            {
                CurrentState = CubeState.FILE_TRANSFER_COMPLETE;
            }
            else
            {
                CurrentState = CubeState.FILE_TRANSFER_ERROR;
            }

            
        }

         

      

        /// <summary>
        /// Runs on the UI thread every timer1 interval and handles exactly one state per tick. The
        /// download path runs WEB_FILE_TRANSFER_SETUP, WEB_FILE_TRANSFERING and then discovery. The
        /// print path runs PROCESS_CUBE_SETUP, PROCESS_CUBE, then FILE_TRANSFER_SETUP through
        /// FILE_TRANSFER_COMPLETE. The save path runs NOT_CONNECTED, PROCESS_CUBE and
        /// NOT_DISCOVERED, ending in EXIT.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            switch (CurrentState)
            {
                case CubeState.WEB_FILE_TRANSFER_SETUP:
                    label1.Text = "Downloading...";



                    // The worker writes only its own fields. The tick in WEB_FILE_TRANSFERING
                    // reads them to decide what comes next.
                    myNorvirexFileTransfer = new NorvirexFileTransfer(CubeFileURL, CubeFileNameWithPath, autoEvent);
                    FileDownloadThread = new Thread(myNorvirexFileTransfer.runNorvirexFileTransfer);
                    FileDownloadThread.Start();
                    
                    // Wait until thread has started
                    while (FileDownloadThread.ThreadState == System.Threading.ThreadState.Unstarted);

                    // Put the main thread to sleep for 1 milisecond to
                    // allow the FileDownloadThread thread to do some work:
                    Thread.Sleep(1);
                    CurrentState = CubeState.WEB_FILE_TRANSFERING;
                    break;

                case CubeState.WEB_FILE_TRANSFERING:
                    // An exitCode of 1 matches neither branch, so the state stays the same and the
                    // next tick checks again.
                    if (myNorvirexFileTransfer.exitCode == -1)
                    {
                        label1.Text = "Download Error";
                        CurrentState = CubeState.WEB_FILE_TRANSFER_ERROR;
                        MessageBox.Show(myNorvirexFileTransfer.errorString);
                    }
                    else if (myNorvirexFileTransfer.exitCode == 0)
                    {
                        label1.Text = "Download Successful";
                        CurrentState = CubeState.DISCOVERING_SETUP;
                    }

                    break;

                case CubeState.PROCESS_CUBE_SETUP:


                    label1.Text = "Preparing...";

                    // Get cube model and material
                    if (cubeInterface.CubeInterfaceConnectionStatus == CubeInterface.CubeInterface.CubeInterfaceStatusEvent.CubeConnected)
                    {
                        cubeModel = cubeInterface.SendGetCubeType();
                        if (cubeModel != 2)
                        {
                            cubeModel = 1;

                        }

                        material = cubeInterface.SendGetMaterialType();
                        
                        if ((material != 0) && (material != 1))
                        {
                            material = 0;

                        }
                    }

                    myCubeit = new NorvirexIT(CubeFileNameWithPath, units, raft, supports, cubeModel, material, autoEvent);
                    CubeITThread = new Thread(myCubeit.runNorvirexIT);                   
                    CubeITThread.Start();
                   
                    // Wait until thread has started
                    while (CubeITThread.ThreadState == System.Threading.ThreadState.Unstarted);

                    // Put the main thread to sleep for 1 milisecond to
                    // allow the CubeITThread thread to do some work:
                    Thread.Sleep(1);


                    CurrentState = CubeState.PROCESS_CUBE;
                    break;

                // Both outcomes delete the downloaded model; only the .cube file built next to it
                // is kept. A connected cube leads to the transfer, otherwise the save dialog is
                // shown.
                case CubeState.PROCESS_CUBE:
                    if (myCubeit.exitCode == -1)
                    {
                        if (File.Exists(CubeFileNameWithPath))
                        {
                            File.Delete(CubeFileNameWithPath);
                        }
                        label1.Text = "Prepare Error";
                        CurrentState = CubeState.PROCESS_CUBE_ERROR;


                    }
                    else if (myCubeit.exitCode == 0)
                    {
                        if (File.Exists(CubeFileNameWithPath))
                        {
                            File.Delete(CubeFileNameWithPath);
                        }

                        if (cubeInterface.CubeInterfaceConnectionStatus == CubeInterface.CubeInterface.CubeInterfaceStatusEvent.CubeConnected)
                        {
                            label1.Text = "Prepare Successful";
                            CurrentState = CubeState.FILE_TRANSFER_SETUP;
                        }
                        else
                        {
                            mySaveCubeFile = new NorvirexSaveFile(CubeFileNameWithPath, CubeFileName, autoEvent);
                            
                            // must just put in any state else the the file will be made twice. Not exit
                            CurrentState = CubeState.NOT_DISCOVERED;
                            SetNorvirexSaveFile(mySaveCubeFile);                           
                        }
                    }
                    break;
                // A fresh interface and discovery object are created each time this state runs,
                // and the handlers are attached to the new interface.
                case CubeState.DISCOVERING_SETUP:
                    // Create a Discovery object to find devices on the network

                    label1.Text = "Discovering...";
                    cubeInterface = new CubeInterface.CubeInterface();
                    cubeDiscovery = new CubeDiscovery();
                    // Setup cube interface callback and logging

                    cubeInterface.OnCubeInterfaceEvent += new CubeInterface.CubeInterface.OnCubeInterfaceEventDelegate(cubeInterface_OnCubeInterfaceEvent);
                    cubeInterface.OnBuildFileSendComplete += new CubeInterface.CubeInterface.OnBuildFileSendCompleteDelegate(cubeInterface_OnBuildFileSendComplete);

                    discoveryTime = 0;
                    CurrentState = CubeState.DISCOVERING;
                    break;

                // 20 ticks at the designer's 500 ms interval gives roughly ten seconds of
                // discovery. Found cubes lead to DISCOVERED to wait for Print, and none leads to
                // offering the save path.
                case CubeState.DISCOVERING:
                    GetPrinterList();
                    discoveryTime++;
                    if (discoveryTime >= 20)
                    {

                        if (listView1.Items.Count > 0)
                        {
                            adhocButton.Enabled = true;
                            saveButton.Enabled = true;

                            // enable model & material
                            cube2Button.Enabled = true;
                            cubeButton.Enabled = true;
                            plaButton.Enabled = true;
                            absButton.Enabled = true;
                            CurrentState = CubeState.DISCOVERED;
                        }
                        else
                        {
                            CurrentState = CubeState.NOT_DISCOVERED_SETUP;

                        }
                        discoveryTime = 0;

                    }



                    break;

                // Clearing status means the Save button has to be pressed after this point for
                // NOT_CONNECTED to continue.
                case CubeState.NOT_DISCOVERED_SETUP:
                    label1.Text = "Cube not discovered";
                    CurrentState = CubeState.NOT_CONNECTED;

                    status = 0;
                    adhocButton.Enabled = true;
                    saveButton.Enabled = true;

                    // enable model & material
                    cube2Button.Enabled = true;
                    cubeButton.Enabled = true;
                    plaButton.Enabled = true;
                    absButton.Enabled = true;

                    break;

                case CubeState.NOT_CONNECTED:
                    if (status == 1)
                    {
                        CurrentState = CubeState.PROCESS_CUBE_SETUP;
                    }

                    break;

                // Polls the save dialog result; both outcomes end in EXIT, which has no case, so
                // the form stays open but idle.
                case CubeState.NOT_DISCOVERED:
                    if (mySaveCubeFile.exitCode == -1)
                    {
                        
                        label1.Text = "Save Error";
                        CurrentState = CubeState.EXIT;


                    }
                    else if (mySaveCubeFile.exitCode == 0)
                    {
                        
                        label1.Text = "Save Successful";
                        
                        CurrentState = CubeState.EXIT;
                    }


                    break;




                // Waits here until Print connects and the CubeConnected event moves the state to
                // PROCESS_CUBE_SETUP.
                case CubeState.DISCOVERED:
                    label1.Text = "Select Cube and Press Print";
                    break;

                // A failed connection falls back to the not-discovered path, where the user can
                // save the file instead.
                case CubeState.CONNECTION_ERROR:
                
                    label1.Text = "Cube not online";
                    CurrentState = CubeState.NOT_DISCOVERED_SETUP;
                    break;
                

                // The state is changed before SendFile, so a completion handler that sets
                // FILE_TRANSFER_COMPLETE or FILE_TRANSFER_ERROR during the send is not overwritten
                // by this case.
                case CubeState.FILE_TRANSFER_SETUP:
                    CurrentState = CubeState.FILE_TRANSFER;
                   

                    delay = 0;
                    // The .cube file sits next to the downloaded model and has the same base name,
                    // for example "Norvirex__yyyyMMddHHmmss.stl" becomes
                    // "Norvirex__yyyyMMddHHmmss.cube". Only the extension is replaced; a name without
                    // one gets ".cube" added.
                    string cubefile = Path.ChangeExtension(CubeFileNameWithPath, ".cube");
                    SendFile(cubefile);
                    
                    break;

                case CubeState.FILE_TRANSFER:
                    label1.Text = "File Transfer in Progress...";
                    break;

                // After more than 20 ticks, about ten seconds at 500 ms, the form returns to
                // DISCOVERED and the sent .cube file is deleted locally.
                case CubeState.FILE_TRANSFER_COMPLETE:
                    label1.Text = "File Transfer Successful";
                    delay++;
                    if (delay > 20)
                    {
                        CurrentState = CubeState.DISCOVERED;
                        string file = Path.ChangeExtension(CubeFileNameWithPath, ".cube");
                        
                        if (File.Exists(file))
                        {
                            File.Delete(file);
                        }
                    }
                    break;

                // The error state is not left by the tick itself; only a button or a cube event
                // moves the form on.
                case CubeState.FILE_TRANSFER_ERROR:

                    label1.Text = "File Transfer Error";
                    break;



            }

            PreviousState = CurrentState;

            // progreeBar1 
            if ((CurrentState == CubeState.PROCESS_CUBE) || (CurrentState == CubeState.WEB_FILE_TRANSFERING) || (CurrentState == CubeState.CONNECTING)
                    || (CurrentState == CubeState.DISCOVERING) || (CurrentState == CubeState.FILE_TRANSFER))
            {
                if (progressBar1.Value >= 100)
                {
                    progressBar1.Value = 0;
                }
                else
                {
                    progressBar1.Value += 10;

                }


            }
            else
            {
                progressBar1.Value = 0;


            }


        

        }

        /// <summary>
        /// Reuses the interface and discovery objects made in DISCOVERING_SETUP and runs another
        /// 20-tick discovery pass.
        /// </summary>
        private void adhocButton_Click(object sender, EventArgs e)
        {
            // restart discovery

            discoveryTime = 0;
            CurrentState = CubeState.DISCOVERING;
        }

        /// <summary>
        /// Maps the radio buttons to the codes NorvirexIT expects: second generation gives 2 and
        /// otherwise 1; PLA gives 1 and otherwise 0. status is only read by the NOT_CONNECTED tick,
        /// so clicking in other states does not start a build by itself.
        /// </summary>
        private void saveButton_Click(object sender, EventArgs e)
        {

            cubeModel = 1;
            if (cube2Button.Checked == true)
            {
                cubeModel = 2;
            }

            material = 0;
            if (plaButton.Checked == true)
            {
                material = 1;
            }

            


            status = 1;

            
        }

        

        /// <summary>
        /// Choosing the second-generation model makes PLA selectable again without changing the
        /// current material choice.
        /// </summary>
        private void cube2Button_CheckedChanged(object sender, EventArgs e)
        {
            plaButton.Enabled = true;
        }

        /// <summary>
        /// Choosing the first model disables PLA and forces ABS to be the selected material.
        /// </summary>
        private void cubeButton_CheckedChanged(object sender, EventArgs e)
        {
            plaButton.Enabled = false;
            absButton.Checked = true;  
        }

        private void plaButton_CheckedChanged(object sender, EventArgs e)
        {

        }

        private void absButton_CheckedChanged(object sender, EventArgs e)
        {

        }

       
    }
}
