/*
 * Declares the shared delegate and enum types and, in MainWindow, loads a cube file and turns it
 * into an OpenGL display list. LoadCubeFile makes the ten-argument LoadCubeFile call for the
 * summary values and the vertex count, then sizes and pins a buffer that GetCubeData fills.
 * CompleteReadCube compiles the buffer into lines on the dispatcher thread, and
 * UpdateCubeFileInfoDLG shows the time, material and extents. The loader blocks on _autoResetEvent
 * until the compile has run, and only then unpins the buffer. App keeps the startup arguments.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Collections;
using System.IO.Ports;
using System.IO;
using System.Xml.Serialization;
using System.Runtime.InteropServices;

using SharpGL;
using SharpGL.WPF;

using Norvirex.Properties;

namespace Norvirex
{
    /// <summary>
    /// Several of these delegates are used with Dispatcher.BeginInvoke to re-post a method onto the
    /// UI thread, so each signature must match its target method exactly.
    /// </summary>
    public delegate string DELEGATE_StringString(string strVal);
    public delegate void DELEGATE_VoidBool(bool value);
    public delegate void DELEGATE_VoidDefaultPrinter(MODEL model);
    public delegate void DELEGATE_VoidDefaultPrintMode(PRINTFILL mode, MATERIAL material);
    public delegate void DELEGATE_VoidDefaultUnits(Units units);
    public delegate void DELEGATE_VoidDouble(Double value);
    public delegate void DELEGATE_VoidDoubleString(Double dblVal, string strVal);
    /// <summary>
    /// Its nine parameters match UpdateCubeFileInfoDLG in order: minutes, material, file name, then
    /// the three minimum and three maximum extents.
    /// </summary>
    public delegate void DELEGATE_VoidFloatFloatString(Single fVal1, Single fVal2, string strVal, float fVal3, float fVal4, float fVal5,float fVal6, float fVal7, float fVal8);
    public delegate void DELEGATE_VoidModel(Model model);
    public delegate void DELEGATE_VoidModelComplete(Model model, bool checkUnits);
    public delegate void DELEGATE_VoidString(string strVal);
    /// <summary>
    /// Matches CompleteReadCube, including the ref buffer parameter.
    /// </summary>
    public delegate void DELEGATE_VoidCubeComplete(ref byte[] buffer, int numOfVertices);
    public delegate void DELEGATE_VoidStringArray(ArrayList strVal);

    public delegate void DELEGATE_VoidVoid();

    public enum XCD
    {
        XOK = 0,
        XBusy,
        XAbort
    }

    public enum FillStyle
    {
        Hollow = 0,
        Strong = 1,
        Solid  = 2
    }

    public enum MATERIAL { PLA, ABS, PLAABS };

    public enum SUPPORTANGLE { Low = 0, Medium, High };
    public enum OUTSIDESHELL { Thin = 0, Medium, Thick };
    public enum PRINTFILL { AlmostHollow, SemiHollow, SemiSolid };
    /// <summary>
    /// Units.MM is the value CompleteReadCube checks; any other default unit turns on the 25.4
    /// divisor.
    /// </summary>
    public enum Units { Inch = 0, MM = 1 };

    public enum ModelFormat { ASCII = 0, BINARY }
    public enum MODEL { CUBE = 0, CUBE2 };
    public enum MODEL_TYPE { STL = 0, STL_SUPPORTS };

    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        //various states of mouse, can add more
        enum MouseState
        {
            MouseInactive = 0,
            LeftMouseUp = 1,
            LeftMouseDown = 2,
            RightMouseUp = 3,
            RightMouseDown = 4,
            MouseWheel = 5,
        }

        // hot key states
        enum HotKeyState
        {
            HotKey_Inactive    = 0,
            HotKey_Translate   = 1,
            HotKey_Rotate      = 2,
            HotKey_ModelSelect = 3
        }

        //to define Views
        enum View
        {
            NoView = 0,
            TopView = 1,
            FrontView = 2,
            BottomView = 3,
            BackView = 4,
            LeftView = 5,
            RightView = 6,
            IsometricView = 7,
            FreeView = 8
        }

        //to define progress
        enum PROGRESS
        {
            Idle = 0,
            SupportGeneration = 1,
            Slizing = 2,
            Verify = 3,
            WriteSTL = 4,
            WriteCreation = 5,
            ReadSTL = 6,
            ReadCreation = 7,
            LinkCube = 8,
            Print = 9,
            ReadCube = 10
        }

        //for license operations
        enum LICENSE
        {
            LICENSE_ON = 0,
            LICENSE_OFF = 1
        }
        enum Action
        {
            Picking = 0,
            TrackBall = 1,
            Translate = 2
        }

        private delegate void DiagsDelegate(string message);

        public enum DPYTYPE { Wireframe, Shaded, WireframeShaded, Points }
        enum SUPPORTTYPE { CURTAIN_SUPPORTS = 0, FINEPOINT_SUPPORTS, UNDEF };

    
        /// <summary>
        /// Each vertex in byteBuffer is 16 bytes: X, Y, Z and a code, all stored as 4-byte floats.
        /// The method must run where gl is usable, and it always signals _autoResetEvent when done,
        /// which LoadCubeFile waits for.
        /// </summary>
        private void CompleteReadCube(ref byte[] byteBuffer, int numberOfVertices)
        {
            float X = 0;
            float Y = 0;
            float Z = 0;
            int code = 0;
			int Look = 0;
            float f = 1;
            bool bMoveTo;
            int  lastCode;

            // Off the UI thread the call only queues itself and returns at once; the caller must
            // keep the buffer alive until the event is set.
            if (!Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(
                        DispatcherPriority.Normal,
                        new DELEGATE_VoidCubeComplete(CompleteReadCube), byteBuffer, numberOfVertices);
            }
            else
            {
                // convert to inch
                if (m_Config.global.DefaultUnits != Units.MM)
                    f = 25.4F;

                // Each load takes a new list id, and start and end are the same id because the
                // whole cube goes into one list.
                DisplayList++;

                CubeStartDisplayList = DisplayList;

                CubeEndDisplayList = DisplayList;

                gl.NewList(CubeStartDisplayList, OpenGL.GL_COMPILE);


                bMoveTo = false;

                lastCode = -1;

                float curX = 0.0f, curY = 0.0f, curZ = 0.0f;

                for (int i = 0; i < numberOfVertices; i++)
                {
                    bMoveTo = false;

                    X = BitConverter.ToSingle(byteBuffer, Look * 4);
                    Y = BitConverter.ToSingle(byteBuffer, (Look + 1) * 4);
                    Z = BitConverter.ToSingle(byteBuffer, (Look + 2) * 4);
                    // The code is stored as a float and truncated to an int.
                    code = (int)BitConverter.ToSingle(byteBuffer, (Look + 3) * 4);

                    // A code above 127 carries a move flag in its high bit: a stored 129 becomes a
                    // move with code 1.
                    if (code > 127)
                    {
                        bMoveTo = true;
                        code = code - 128;
                    }

                    // Look counts floats, so it moves four floats (16 bytes) per vertex.
                    Look = Look + 4;

                    // Vertices with code 2 are skipped entirely: they neither draw nor move the
                    // pen, and they leave lastCode unchanged.
                    if (code != 2)
                    {
                        // The colour is set only when the code changes, so a run of same-code
                        // segments costs one SetVectorColor call.
                        if (lastCode != code)
                        { 
                            SetVectorColor(code);
                        }
						lastCode = code;

                        // A move only repositions the pen; a plain vertex draws a segment from the
                        // pen to itself, and then becomes the pen. The first segment starts at the
                        // origin if no move came before it.
                        if (bMoveTo)
                        {
                            curX = X / f;
                            curY = Y / f;
                            curZ = Z / f;
                        }
                        else
                        {
                            gl.Begin(OpenGL.GL_LINES);
                            gl.Vertex(curX, curY, curZ);
                            gl.Vertex(X / f, Y / f, Z / f);
                            gl.End();

                            curX = X / f;
                            curY = Y / f;
                            curZ = Z / f;
                        }
                    }
                }

                gl.EndList();

                // This releases the WaitOne in LoadCubeFile. On the UI thread it happens before
                // the wait, and the auto-reset event then lets that wait pass at once.
                _autoResetEvent.Set();
            }
        }

        private void LoadCubeFile(string fileName)
        {
            float minutes = 0, material = 0;
            int numberOfVertices = 0;

            m_ProgressART = 0;
            // CubeFileName and m_CurrentModelName are set before the load, so they hold this name
            // even if it fails.
            CubeFileName = fileName;


	        float minX=0;
	        float minY=0;
	        float minZ=0;
	        float maxX=0;
	        float maxY=0;
	        float maxZ=0;

	        m_CurrentModelName = System.IO.Path.GetFileNameWithoutExtension(fileName);

	        int loadResult = LoadCubeFile(fileName, ref minutes, ref material, ref numberOfVertices, ref minX, ref minY, ref minZ, ref maxX, ref maxY, ref maxZ);

            // A non-zero result is a failed load (0 is success, as for the other native calls),
            // and the values it gave back do not count.
            if (loadResult != 0)
            {
                DisplayMessageBox("Failed reading cube file:\r\"" + m_CurrentModelName + "\"");
                ClearProgress();
                CloseProgressDlg();
                EnblAllButtons();
                return;
            }

            // each vertex holds four 4-byte values; the count must fit a single buffer
            if (numberOfVertices < 0 || numberOfVertices > int.MaxValue / (4 * 4))
            {
                ClearProgress();
                CloseProgressDlg();
                CubeReadButtonEnable();
                return;
            }

            byte[] byteBuffer = new byte[numberOfVertices * 4 * 4];
            // Pinning keeps the buffer's address fixed while GetCubeData writes through pBuffer
            // and until the handle is freed after the wait.
            GCHandle handle = GCHandle.Alloc(byteBuffer, GCHandleType.Pinned);
            IntPtr pBuffer = handle.AddrOfPinnedObject();

            GetCubeData(pBuffer);

            CompleteReadCube(ref byteBuffer, numberOfVertices);

	        UpdateCubeFileInfoDLG(minutes, material, fileName, minX, minY, minZ, maxX, maxY , maxZ);

            //wait until all threads finish jobs
            _autoResetEvent.WaitOne();
            handle.Free();

            CubeLoaded = true;
            ClearProgress();
            CloseProgressDlg();
            CubeReadButtonEnable();
        }

        /// <summary>
        /// Like CompleteReadCube, it re-posts itself when called off the UI thread. It does nothing
        /// when the info dialog does not exist.
        /// </summary>
        private void UpdateCubeFileInfoDLG(float minutes, float material, string FileName, float minX, float minY, float minZ, float maxX, float maxY, float maxZ)
        {
            if (!Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(
                        DispatcherPriority.Normal,
                        new DELEGATE_VoidFloatFloatString(UpdateCubeFileInfoDLG), minutes, material, FileName, minX, minY, minZ, maxX, maxY, maxZ);
            }
            else
            {
                if (m_DLGCubeFileInfo != null)
                {
                    m_DLGCubeFileInfo.Units_ = Units.MM;

                    // The folder is cut at the last backslash and the extension at the last dot,
                    // so "dir\part.v1.cube" shows as "part.v1".
                    FileName = FileName.Substring(FileName.LastIndexOf("\\") + 1);
                    FileName = FileName.Remove(FileName.LastIndexOf('.'));

                    m_DLGCubeFileInfo.CubeFileName = FileName;
                    // Whole hours and leftover minutes are both truncated: 135.7 minutes gives 2
                    // and 15, shown as "2 h, 15 min"; 45 minutes shows as "45 min".
                    int Hour = (int)(minutes / 60);
		            int Min = (int)(minutes % 60);

                    if (Hour == 0)
                    {
			            m_DLGCubeFileInfo.BuildTimeEstimation = Min.ToString() + " min";
		            }
		            else
		            {
                        m_DLGCubeFileInfo.BuildTimeEstimation = Hour.ToString() + " h, " + Min.ToString() + " min";
                    }
		            
                    m_DLGCubeFileInfo.MaterialConsumptionEst = material;

                    m_DLGCubeFileInfo.MinExtentX = minX;
                    m_DLGCubeFileInfo.MinExtentY = minY;
                    m_DLGCubeFileInfo.MinExtentZ = minZ;

                    m_DLGCubeFileInfo.MaxExtentX = maxX;
                    m_DLGCubeFileInfo.MaxExtentY = maxY;
                    m_DLGCubeFileInfo.MaxExtentZ = maxZ;

                    // Size is max minus min and the centre is the midpoint: min -10 and max 30
                    // give an extent of 40 and a centre of 10.
                    m_DLGCubeFileInfo.ExtentX = maxX - minX;
                    m_DLGCubeFileInfo.ExtentY = maxY - minY;
                    m_DLGCubeFileInfo.ExtentZ = maxZ - minZ;

                    m_DLGCubeFileInfo.CenterX = (maxX + minX) / 2.0f;
                    m_DLGCubeFileInfo.CenterY = (maxY + minY) / 2.0f;
                    m_DLGCubeFileInfo.CenterZ = (maxZ + minZ) / 2.0f;
                }
            }
        }
    }




    public partial class App : Application
    {
        /// <summary>
        /// It stays null when the program starts with no arguments, so readers must check for null
        /// rather than an empty array.
        /// </summary>
        public static string[] mArgs = null;
        public static string version = "";
        public static string firmwareVersion = "";

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // It is only stored here and read elsewhere.
            if (e.Args.Length > 0)
            {
                mArgs = e.Args;
            }
        }
    }
}
