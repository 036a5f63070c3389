/*
 * Declares the entry points into native libraries for verifying models, slicing, generating
 * supports and building and loading .cube files. WriteSTL writes the current model's transformed
 * triangles as binary STL. GetWebClientFirmwareVersions reads the latest client and firmware
 * version strings from an XML source, and the status-bar labels are updated from anywhere.
 * WriteSTL reads the model's header, triangle list and current matrix, and reports its progress
 * through m_ProgressART; it clears the model's modified flags only when every block has been
 * written. The title setters can be called from any thread: off the UI thread they re-post
 * themselves to the Dispatcher and return at once, so the label changes happen later.
 * SetUnitsTitleStatus also pushes the units and platform extents into m_DLGOrientScale.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using System.Threading;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Xml;

namespace Norvirex
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
		private CubeInterface.CubeInterface cubeInterface;


        private Action ActionMode;


        private MouseState MouseStatus = MouseState.MouseInactive;


        private HotKeyState HK_State = HotKeyState.HotKey_Inactive;

		private float m_RatioInX;
        private float m_RatioInY;
        private int my_cx;
        private int my_cy;
		int FreeRotateFlag;
        private bool m_bPartExisting;
        private double m_angle;




        private View CurrentView;
        private System.Windows.Point m_SelectedPoint;
        private System.Windows.Point m_LeftMouseDownPoint;
        private double m_ProgressART;

        int xOffset = 0, yOffset = 0;

        /// <summary>
        /// Static, so every MainWindow instance shares this one semaphore.
        /// </summary>
        private static Semaphore ModelListLock;

        private uint displayListNumber = 0;

        private uint CubeStartDisplayList = 0;
        private uint CubeEndDisplayList = 0;

        private bool CubeLoaded = false;




        private const double PopupDelay = 0.25;
        private const double DOUBLE_TOLERANCE = 1e-06;
        private const int m_TimerInterval = 250;
        /// <summary>
        /// Not passed to native code as it stands: WriteSTL runs it through Blowfish.UnScrambleKey
        /// before each SaveEncryptFile call.
        /// </summary>
        private const string keyString = "YOUR_ENCRYPTION_KEY";
        private const string FirmwareURL = "http://firmware.example/public/cube";
        private const string Norvirex_Version_XML = "http://updates.example/resource.aspx?link_id=12";
        private double m_LastLeft = 0;
        private double m_LastTop = 0;

		private DLGDiscoverCube DLGDiscover;
        private DLGProgress m_DLGProgress;


		private Config m_Config;
		public SharpGL.OpenGL gl;
        private Platform platform;
        private PROGRESS m_Progress;
        private Model m_CurrentModel;


        private double m_CubeLinkProgress;

        public BlowFishCSharp.Blowfish BlowfishEncrypt;


        private bool abortPrint = false;
        private bool LicenseKeyEnabled;

        #region Display StLs


        /// <summary>
        /// Every import here uses Cdecl, which must match how the DLL exports the function. On
        /// 32-bit Windows a mismatch leaves the stack unbalanced after the call returns.
        /// </summary>
        [DllImport("verify.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern double GetVerifyProgress();

        [DllImport("verify.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void ClearVerifyProgress();


        [DllImport("verify.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void verifyAbort(int abortState);


        /// <summary>
        /// The string array reaches native code as a pointer to ANSI C strings with no length
        /// attached, so the count is passed separately in size.
        /// </summary>
        [DllImport("verify.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int verify(int size, [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPStr)]
                                                    string[] str);



        #endregion


        #region Converge, generate support structures, create .cube file

        [DllImport("zslicent.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void zsliceAbortAPI(int foo);


        [DllImport("zslicent.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int getCurrentLayerAPI();


        [DllImport("zslicent.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int getTotalLayersAPI();

        /// <summary>
        /// With no CharSet given, the string is marshalled as an ANSI char pointer.
        /// </summary>
        [DllImport("zslicent.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int zsliceAPI(string foo);


        [DllImport("zslicent.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int waitForSliceToComplete(int millisec);



        /// <summary>
        /// A C# bool is marshalled by default as a 4-byte Win32 BOOL, so the native parameters must
        /// have that size.
        /// </summary>
        [DllImport("SupportGeneration.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetSupportGenerationParams(bool RemoveOverhangRegions, double Overhang_Region_Threshold_MM);


        [DllImport("SupportGeneration.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void AbortGenDefaults(bool abort);


        [DllImport("SupportGeneration.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void AbortCtl2odf(bool abort);


        [DllImport("SupportGeneration.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern double GetCtl2odfProgress();


        [DllImport("SupportGeneration.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void ClearCtl2odfProgress();


        [DllImport("SupportGeneration.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern double GetGenDefaultsProgress();


        [DllImport("SupportGeneration.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void ClearGenDefaultsProgress();









        /// <summary>
        /// The rectangular float[,] is laid out as one contiguous row-major block, so native code
        /// receives a flat pointer to its elements. The string array is passed with its count in
        /// size, as for verify.
        /// </summary>
        [DllImport("SupportGeneration.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int ctl2odf(int size, [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPStr)] string[] str, 
                                                int SupportAngle, int GridSize, float BeamCompensation, float ZLayerCompensation, int SupportPattern, 
                                                float MinimumSupportHeight, float MinZOfPart, int SpecialAlignLicense, int SpecialHearingAidLicense, 
                                                int Units, bool GenerateCTLfile, float[,] ModelMatr);




        /// <summary>
        /// As with ctl2odf, the file names arrive as an array of ANSI strings and size gives how
        /// many there are.
        /// </summary>
        [DllImport("SupportGeneration.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int GenerateDefaults(int size, [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPStr)] string[] str, 
                                                int SupportPattern, int MachineType, int ResinType, float MaxX, float MaxY, float MaxZ, 
                                                float MinimumSupportHeight, float MinZOfPart, float LayerThickness, 
                                                int SpecialAlignLicense, int SpecialHearingAidLicense, int SpecialOptoformLicense);






        [DllImport("convergecube.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern float GetBTETime();


                                        




        [DllImport("convergecube.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SET_CUBE_INITIAL_DWELL_TIME(int value);

        [DllImport("convergecube.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void AddDRM(string Name);

        [DllImport("convergecube.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetFirmwareVersion(string Name);



        /// <summary>
        /// The file name is marshalled as an ANSI string, and newRetraction as a 4-byte BOOL.
        /// </summary>
        [DllImport("convergecube.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AddSliceModel(string fileNamePtr,
                                               float fillSpacing,
                                               float fillDownSpacing,
                                               float fillDownAngle,
                                               float hatchSpacing,
                                               float minFillVector,
                                               float fillRetraction,
                                               float hatchRetraction,
                                               bool newRetraction);








        [DllImport("convergecube.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void ConvergeAbort(int abort);


        /// <summary>
        /// licenseKey is marshalled as a 4-byte BOOL; the path goes as an ANSI string.
        /// </summary>
        [DllImport("convergecube.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int CreateCubeFile(string fileNamePtr, float platformX, float platformY, int units, bool licenseKey,
                                                                   int materialType, int cubeType);



        [DllImport("convergecube.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SET_CUBE_JUMP_SPEED(float value);

        [DllImport("convergecube.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SET_CUBE_MIN_LAYER_TIME(int value, int QuickLayerMaxTime,int QuickLayerTemperature, int QuickLayerDwellTime);


        [DllImport("convergecube.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SET_CUBE_DRAW_RAFT_PART_SPEED(float value);    
        [DllImport("convergecube.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SET_CUBE_DRAW_RAFT_PLATFORM_SPEED(float value);
        [DllImport("convergecube.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SET__CUBE_DRAW_RAFT_SPEED(float value);        
        [DllImport("convergecube.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SET_CUBE_DRAW_FILL_SPEED(float value);
        [DllImport("convergecube.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SET_CUBE_DRAW_HATCH_SPEED(float value);
        [DllImport("convergecube.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SET_CUBE_DRAW_SUPPORT_SPEED(float value);
        [DllImport("convergecube.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SET_CUBE_DRAW_NO_RAFT_FIRSTLAYER_BORDER_SPEED(float value);
        [DllImport("convergecube.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SET_CUBE_DRAW_NO_RAFT_FIRSTLAYER_SUPPORT_SPEED(float value);
        [DllImport("convergecube.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SET_CUBE_DRAW_NO_RAFT_FIRSTLAYER_FILL_SPEED(float value);


        [DllImport("convergecube.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SET_CUBE_DRAW_NO_RAFT_FIRSTLAYER_TEMP(float value);
        [DllImport("convergecube.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SET_CUBE_DRAW_NO_RAFT_FIRSTLAYER_BORDER_EXTRUDER_RPM(float value);
        [DllImport("convergecube.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SET_CUBE_DRAW_NO_RAFT_FIRSTLAYER_FILL_EXTRUDER_RPM(float value);    
       
        [DllImport("convergecube.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SET_CUBE_DRAW_BORDER_SPEED(float value);
        [DllImport("convergecube.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SET_CUBE_DRAW_SHORT_SPEED(float value);



        [DllImport("convergecube.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SET_CUBE_DRAW_RAFT_PART_EXTRUDER_SPEED(float value);
        [DllImport("convergecube.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SET_CUBE_DRAW_RAFT_PLATFORM_EXTRUDER_SPEED(float value);
        [DllImport("convergecube.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SET__CUBE_DRAW_RAFT_EXTRUDER_SPEED(float value);
        [DllImport("convergecube.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SET_CUBE_DRAW_FILL_EXTRUDER_SPEED(float value);
        [DllImport("convergecube.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SET_CUBE_DRAW_HATCH_EXTRUDER_SPEED(float value);
        [DllImport("convergecube.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SET_CUBE_DRAW_SUPPORT_EXTRUDER_SPEED(float value);
        [DllImport("convergecube.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SET_CUBE_DRAW_BORDER_EXTRUDER_SPEED(float value);
        [DllImport("convergecube.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SET_CUBE_DRAW_SHORT_EXTRUDER_SPEED(float value);


        [DllImport("convergecube.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SET_CUBE_EXTRUDER_1_BUILD_TEMP(int value);
        [DllImport("convergecube.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SET_CUBE_EXTRUDER_2_BUILD_TEMP(int value);

        [DllImport("convergecube.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SET_CUBE_PART_FAN_OPTIONS(bool quicklayerpartfanon, int partfanonlayer);




        /// <summary>
        /// encryptBuffer is a raw address, so the managed array behind it must stay pinned until
        /// the call returns. WriteSTL does this with a GCHandle around each call.
        /// </summary>
        [DllImport("convergecube.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern int SaveEncryptFile(string filename, IntPtr encryptBuffer, int length, string password);

		/// <summary>
		/// Each ref argument passes the address of the caller's variable, so the native side writes
		/// its results straight into those variables.
		/// </summary>
		[DllImport("convergecube.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int LoadCubeFile(string cubeFileName,
                                              ref float minutes,
                                              ref float material,
                                              ref int numberOfVertices,
                                              ref float minX,
                                              ref float minY,
                                              ref float minZ,
                                              ref float maxX,
                                              ref float maxY,
                                              ref float maxZ);




        /// <summary>
        /// Takes a bare pointer, so the size and layout of the record it fills are up to the
        /// caller.
        /// </summary>
        [DllImport("convergecube.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetCubeData(IntPtr pDataRecord);


        #endregion



        [DllImport("convergecube.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetCubeProgress();









        /// <summary>
        /// These five values and PreviousScale are reset together by ResetPreviousOrientScale.
        /// </summary>
        float PreviousTranslationX = 0;
        float PreviousTranslationY = 0;
        float PreviousRotationX = 0;
        float PreviousRotationY = 0;
        float PreviousRotationZ = 0;


        
        private AutoResetEvent _autoResetEvent;
        private string[] CommandLineArgs;





		/// <summary>
		/// Writes the model to model.ModelWorkName. It first writes a chunk holding the header
		/// buffer and the 4-byte triangle count, then the triangles in blocks of BUFFER_SIZE, each
		/// vertex transformed by model.CurrentMatrix. Every chunk is pinned, handed to
		/// SaveEncryptFile with the unscrambled key, and then written to the open writer, in that
		/// order. Failures inside the try are returned as the exception's message instead of "OK".
		/// </summary>
		private string WriteSTL(Model model)
		{
			Triangle Tri;
			BinaryWriter bw = null;
			float[] tempInputVect3D = new float[3];
			float[] tempOutputVect3D = new float[3];
			int offset = 0;

			//---------------------------------
			// prepare header
			//---------------------------------
			byte[] buffHeader = new byte[84];
			int i;
			for (i = 0; i < 84; i++) 
                buffHeader[i] = 0;
			// This copy runs before the try, so an m_header shorter than 80 bytes throws out of
			// the method instead of coming back as a message.
			for (i = 0; i < 80; i++) 
                buffHeader[i] = model.m_header[i];
			
			// Counts triangles, not bytes: a full block of 16384 triangles at 50 bytes each is
			// 819200 bytes.
			int BUFFER_SIZE = 16384;
			MemoryStream mem = new MemoryStream();
			GCHandle gch = new GCHandle();

			// Progress starts from zero on every call, so a reader of m_ProgressART sees only this
			// write.
			m_ProgressART = 0;
			try
			{

				// FileMode.Create truncates any existing file of that name.
				bw = new BinaryWriter(File.Open(model.ModelWorkName, FileMode.Create));
				mem.Write(buffHeader, 0, 84);
				offset += 80;
				//---------------------------------
				// prepare numberOfTriangles
				//---------------------------------

				byte[] array = BitConverter.GetBytes(model.m_NumberOfTriangles);
				mem.Write(array, 0, 4);
				offset += 4;
                
                byte[] chunkBytes = mem.ToArray();
                // Pinning keeps the garbage collector from moving the array while native code
                // holds its address; the handle is freed right after the write.
                gch = GCHandle.Alloc(chunkBytes, GCHandleType.Pinned);
                IntPtr pByteArray = gch.AddrOfPinnedObject();

                SaveEncryptFile(model.ModelWorkName, pByteArray, chunkBytes.Length, BlowFishCSharp.Blowfish.UnScrambleKey(keyString));
                bw.Write(chunkBytes, 0, chunkBytes.Length);

				gch.Free();



				// Splits the triangles into blocks. For 40000 triangles the passes take 16384,
				// 16384 and then 7232, leaving numTrianglesLeft at 0. With no triangles the loop
				// never runs, and only the header chunk is written.
				int numTrianglesLeft = model.m_NumberOfTriangles;
				int trianglesInBlock = 0;
				int blockIndex = 0;
				//BLOCK iteration
				while ( numTrianglesLeft > 0 )
				{


					//--------------------------------
					//for saving triangle list
					//--------------------------------
					if ( numTrianglesLeft > BUFFER_SIZE )
					{
						trianglesInBlock = BUFFER_SIZE;
						numTrianglesLeft -= BUFFER_SIZE;
					}
					else
					{
						trianglesInBlock = numTrianglesLeft;
						numTrianglesLeft = 0;
					}

					// Emptying the stream makes each chunk hold just this block's bytes; offset
					// now counts bytes within the block for the padding step.
					mem.Seek(0, SeekOrigin.Begin);
					mem.SetLength(0);
					offset = 0;
					int indexInBlock = 0;


					for (indexInBlock = 0; indexInBlock < trianglesInBlock; ++indexInBlock)
					{
						// blockIndex counts finished blocks, so indexInBlock + blockIndex*BUFFER_SIZE is the index in the
						// whole list. With blockIndex = 1 and indexInBlock = 5 this is triangle 16389.
						Tri = new Triangle( model.m_Triangles[indexInBlock + blockIndex*BUFFER_SIZE]);

						//---------------------------------
						//transform vertices
						//---------------------------------
						for (int j = 0; j < 3; ++j)
						{
							// The temporary vectors are reused for every vertex, which is why each
							// result is copied back into Tri before the next vertex.
							tempInputVect3D[0] = Tri.Vertices[j].x;
							tempInputVect3D[1] = Tri.Vertices[j].y;
							tempInputVect3D[2] = Tri.Vertices[j].z;

							//transform
							model.CurrentMatrix.GetTransformedVertex(tempInputVect3D, tempOutputVect3D);

							//copy back transformed vertex
							Tri.Vertices[j].x = tempOutputVect3D[0];
							Tri.Vertices[j].y = tempOutputVect3D[1];
							Tri.Vertices[j].z = tempOutputVect3D[2];
						}
                        // The normal is recomputed from the transformed vertices, since a rotation
                        // changes the face direction and a stored normal would no longer match.
                        Tri.normal = Tri.find_normal();
						// Each record takes 50 bytes: 12 for the normal, 36 for the three vertices
						// and 2 for the attribute. BitConverter uses the machine's byte order,
						// which is little-endian on x86 and x64, as binary STL expects.
						array = BitConverter.GetBytes(Tri.normal.x);
						mem.Write(array, 0, 4);

						array = BitConverter.GetBytes(Tri.normal.y);
						mem.Write(array, 0, 4);

						array = BitConverter.GetBytes(Tri.normal.z);
						mem.Write(array, 0, 4);


						for (int j = 0; j < 3; ++j)
						{
							array = BitConverter.GetBytes(Tri.Vertices[j].x);
							mem.Write(array, 0, 4);


							array = BitConverter.GetBytes(Tri.Vertices[j].y);
							mem.Write(array, 0, 4);

							array = BitConverter.GetBytes(Tri.Vertices[j].z);
							mem.Write(array, 0, 4);
						}

						// Only the first two bytes of the attribute's byte form are written,
						// keeping the record at 50 bytes.
						array = BitConverter.GetBytes(Tri.attribute);
						mem.Write(array, 0, 2);

						offset += 50;


						// Uses the global triangle index. With 40000 triangles the last one gives
						// 39999/40000*100 = 99.9975, so the value stays just under 100 when the
						// loop ends.
						m_ProgressART = ((double)(indexInBlock + blockIndex *BUFFER_SIZE)/ model.m_NumberOfTriangles) * 100.0;
					}

					// Pads the block with zero bytes to a multiple of 8. A full block (819200
					// bytes) needs none, so only a final short block is padded: 3 triangles are
					// 150 bytes, 150 % 8 = 6, so 2 zero bytes are added.
					int left = offset % 8;
					byte[] pAlign = new byte[1];
					pAlign[0] = 0;
					if (left > 0)
					{
						for (int v = 0; v < 8 - left; ++v)
						{
							mem.Write(pAlign, 0, 1);
							++offset;
						}
					}
                    // Each block goes through the same pin, SaveEncryptFile and write sequence as
                    // the header chunk.
                    chunkBytes = mem.ToArray();
                    gch = GCHandle.Alloc(chunkBytes, GCHandleType.Pinned);
                    pByteArray = gch.AddrOfPinnedObject();
                    SaveEncryptFile(model.ModelWorkName, pByteArray , chunkBytes.Length, BlowFishCSharp.Blowfish.UnScrambleKey(keyString));
                    bw.Write(chunkBytes, 0, chunkBytes.Length);
                    gch.Free();


					// Must advance after each block, or the next block would reread triangles from
					// the start of the list.
					++blockIndex;
				}
			}
				catch (Exception e)
			{
				// On failure the writer and stream are closed here, because the normal close after
				// the try is skipped by the return; a handle still pinned is freed too.
				if (gch.IsAllocated)
					gch.Free();
				if (bw != null)
					bw.Close();
				mem.Close();
				mem.Dispose();
				return e.Message;
			}
			bw.Close();
			

			mem.Close();
			mem.Dispose();
			// Only a file written to the end marks the model unmodified.
			model.ModifiedExtentState = false;
			model.ModifiedState = false;
			return "OK";
	
		}






        /// <summary>
        /// Reads the XML at url and stores the text of the client_version, firmware_version and
        /// firmware_version2 elements in the matching fields. Returns 0 on success and 1 if any
        /// exception occurs while opening or reading.
        /// </summary>
        private int GetWebClientFirmwareVersions(string url)
        {
            string xmlMessage = "";
            int error = 0;
            try
            {
                using (XmlReader reader = XmlReader.Create(url))
                {

                    while (reader.Read())
                    {
                        // Each match overwrites its field, so if an element repeats, the last one
                        // wins. An element that never appears leaves its field as it was.
                        if (reader.IsStartElement() && reader.Name == "client_version")
                        {
                            xmlMessage = reader.ReadString();
                            ClientVersionLatest = xmlMessage;
							Debug.WriteLine("Latest Client version={0}", ClientVersionLatest);

                        }
                        if (reader.IsStartElement() && reader.Name == "firmware_version")
                        {
                            xmlMessage = reader.ReadString();
                            FirmwareVersionLatest = xmlMessage;
							Debug.WriteLine("Latest Firmware version={0}", FirmwareVersionLatest);
                        }
                        if (reader.IsStartElement() && reader.Name == "firmware_version2")
                        {
                            xmlMessage = reader.ReadString();
							FirmwareVersionLatest2 = xmlMessage;
                            Debug.WriteLine("Latest Firmware 2 version={0}", FirmwareVersionLatest2);
                        }
                    }

                    reader.Close();

                }
            }
            catch (Exception ex)
            {
				Debug.WriteLine("********************************** GetWebClientFirwareVersions failed {0}", ex.Message);
                // Values stored before the failure are kept, so after an error the fields can hold
                // a mix of new and earlier versions.
                error = 1;
            }
			return error;
        }






        /// <summary>
        /// Returns the remembered values to scale 1 with no translation or rotation on any axis.
        /// </summary>
        private void ResetPreviousOrientScale()
        {
            PreviousScale = 1.0f;
            PreviousTranslationX = 0.0f;
            PreviousTranslationY = 0.0f;
            PreviousRotationX = 0.0f;
            PreviousRotationY = 0.0f;
            PreviousRotationZ = 0.0f;
        }





        /// <summary>
        /// Read-only access to the current platform; callers cannot replace it through this
        /// property.
        /// </summary>
        public Platform _Platform { get { return this.platform; } }











        #region Title Status Operations

        public void SetUnitsTitleStatus(Units units)
        {
			string UnitsMessage;

            // Off the UI thread the method queues a call to itself with the same argument and
            // returns. BeginInvoke does not wait, so the label changes only after the Dispatcher
            // runs that call.
            if(!Dispatcher.CheckAccess()) 
            {
                DELEGATE_VoidDefaultUnits d = new DELEGATE_VoidDefaultUnits(this.SetUnitsTitleStatus);
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, d, units);
                return;
            }
            else
            {
				UnitsMessage = "Units: ";
				// Any value other than Units.MM shows "Inch".
				if ( units == Units.MM )
					UnitsStatus.Content = UnitsMessage + "MM";
				else
					UnitsStatus.Content = UnitsMessage + "Inch";
				m_DLGOrientScale.DefaultUnits = units;
				// The platform extents change with the units; the translation sliders map onto them.
				m_DLGOrientScale.SetExtents(platform.PlatformExtents);
				m_DLGOrientScale.UpdateKnobs();
            }
        }



        public void SetRaftTitleStatus(bool onoff)
        {
            string RaftMessage;

            // The same Dispatcher re-post as SetUnitsTitleStatus, so this is callable from worker
            // threads.
            if(!Dispatcher.CheckAccess()) 
            {
                DELEGATE_VoidBool d = new DELEGATE_VoidBool(this.SetRaftTitleStatus);
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, d, onoff);
                return;
            }
            else
            {
				RaftMessage  = "Raft: ";
				if (onoff == true)
					RaftStatus.Content = RaftMessage + "On";
				else
					RaftStatus.Content = RaftMessage + "Off";
            }
        }




        public void SetMachineModelTitleStatus(MODEL model)
        {
            string MachineModelMessage;

            // Queues itself on the Dispatcher when called off the UI thread, like the other title
            // setters.
            if(!Dispatcher.CheckAccess()) 
            {
                DELEGATE_VoidDefaultPrinter d = new DELEGATE_VoidDefaultPrinter(this.SetMachineModelTitleStatus);
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, d, model);
                return;
            }
            else
            {
				MachineModelMessage  = "Printer: ";
				// Only MODEL.CUBE2 shows "Cube 2"; every other model shows "Cube".
				if (model == MODEL.CUBE2)
					MachineModel.Content = MachineModelMessage + "Cube 2";
				else
					MachineModel.Content = MachineModelMessage + "Cube";
            }
        }




        public void SetPrintModeTitleStatus(PRINTFILL mode, MATERIAL material)
        {
			string PrintFillMessage;

            // Re-posts itself with both arguments when called off the UI thread; the label updates
            // later.
            if(!Dispatcher.CheckAccess()) 
            {
                DELEGATE_VoidDefaultPrintMode d = new DELEGATE_VoidDefaultPrintMode(this.SetPrintModeTitleStatus);
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, d, mode, material);
                return;
            }
            else
            {
				PrintFillMessage  = "Print Mode: ";

				// Any material other than PLA or ABS shows "PLA/ABS".
				if (material == MATERIAL.PLA)
					PrintFillMessage += "PLA";
				else if (material == MATERIAL.ABS)
					PrintFillMessage += "ABS";
				else
					PrintFillMessage += "PLA/ABS";


				// Builds the label from both values. For example, SemiHollow with ABS gives "Print
				// Mode: ABS Strong", and any mode other than AlmostHollow or SemiHollow shows
				// "Solid".
				if (mode == PRINTFILL.AlmostHollow)
					this.PrintMode.Content = PrintFillMessage + " Hollow";
				else if (mode == PRINTFILL.SemiHollow)
					this.PrintMode.Content = PrintFillMessage +" Strong";
				else
					this.PrintMode.Content = PrintFillMessage + " Solid";
            }
        }




        public void SetSupportsTitleStatus(bool onoff)
        {
            string SupportsMessage;

            // Same Dispatcher re-post as the other title setters before the supports label is set.
            if(!Dispatcher.CheckAccess()) 
            {
                DELEGATE_VoidBool d = new DELEGATE_VoidBool(this.SetSupportsTitleStatus);
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, d, onoff);
                return;
            }
            else
            {
				SupportsMessage  = "Supports: ";
				if (onoff == true)
					SupportsStatus.Content = SupportsMessage + "On";
				else
					SupportsStatus.Content = SupportsMessage + "Off";
            }
        }


        #endregion













	}
}
