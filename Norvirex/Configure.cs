/*
 * Holds the application's settings as a tree of plain objects and stores them as
 * Blowfish-enciphered XML in the user's application data folder. Config gathers a ConfigGlobal,
 * three ConfigMaterial instances and a PrintMode, and XmlSerializer walks their public fields and
 * read/write properties, so each such member is written. Save serializes to memory, zero-pads to a
 * multiple of 8 bytes, enciphers, then appends the pad count as a 4-byte integer; Load reverses
 * those steps in the same order. A failure inside Load's try block yields a freshly constructed
 * Config carrying the field initializer defaults instead of an exception.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using System.Windows;


using BlowFishCSharp;

namespace Norvirex
{     
    /// <summary>
    /// Application-wide preferences, each kept in a private field behind a get/set pair with no
    /// validation, so values come back from Config.Load exactly as stored and the initializers
    /// below are the defaults whenever no file is read.
    /// </summary>
    public class ConfigGlobal
    {
        /// <summary>
        /// XmlSerializer writes this public field, and the one below, under its own name as well as
        /// through the property that wraps it.
        /// </summary>
        public NorvirexColor m_ModelColor = new NorvirexColor(0, 204, 255);
        public NorvirexColor m_BkgrndColor = new NorvirexColor(201, 211, 226);
        /// <summary>
        /// SupportAngleDeg and SupportAngle are independent fields; nothing here keeps the degree
        /// value in step with the enum, though the defaults of 30 and High match PrintMode's
        /// HIGH_SUPPORT_ANGLE of 30.
        /// </summary>
        private int m_SupportAngleDeg = 30;
        private SUPPORTANGLE m_SupportAngle = SUPPORTANGLE.High;
        private int m_GridSize = 10;
        /// <summary>
        /// All three build extents share one default, and their setters accept any float, including
        /// zero or negative values.
        /// </summary>
        private float m_BuildExtentX = 5.5f;
        private float m_BuildExtentY = 5.5f;
        private float m_BuildExtentZ = 5.5f;
        private String m_HelpPDFFileName  = "Cube User Guide.pdf";
        private Boolean m_CreateRaft = true;
        private Boolean m_CreateSupports = true;
        private Boolean m_NewComp = true;
        private PRINTFILL m_PrintFill = PRINTFILL.SemiHollow;
        private Units m_DefaultUnits = Units.MM;
        private Boolean m_NorvirexCleanUp = true;
        /// <summary>
        /// Both network values start empty and are stored in the same enciphered file as every
        /// other setting.
        /// </summary>
        private String m_NetworkName = "";
        private String m_NetworkKey = "";
        private MODEL m_Model = MODEL.CUBE2;
        /// <summary>
        /// Without an initializer this starts at the MATERIAL enum's zero value, and it keeps that
        /// value when a stored file has no element for it.
        /// </summary>
        private MATERIAL m_Material;        
        
        /// <summary>
        /// Each property below is a plain pass-through with no range checks; because the fields are
        /// private, XmlSerializer uses these property names, not the m_ names, as XML element
        /// names.
        /// </summary>
        public MODEL Model
        {
            get { return m_Model; }
            set { m_Model = value; }
        }

        public MATERIAL Material
        {
            get { return m_Material; }
            set { m_Material = value; }
        }
        
        public String NetworkName
        {
            get { return m_NetworkName; }
            set { m_NetworkName = value; }
        }

        public String NetworkKey
        {
            get { return m_NetworkKey; }
            set { m_NetworkKey = value; }
        }

        public Boolean NewComp
        {
            get { return m_NewComp; }
            set { m_NewComp = value; }
        }
        
        public NorvirexColor ModelColor
        {
            get { return m_ModelColor; }
            set { m_ModelColor = value; }   
        }

        public NorvirexColor BkgrndColor
        {
            get { return m_BkgrndColor; }
            set { m_BkgrndColor = value; }
        }

        public Units DefaultUnits
        {
            get { return m_DefaultUnits; }
            set { m_DefaultUnits = value; }
        }

        public Boolean NorvirexCleanUp
        {
            get { return m_NorvirexCleanUp; }
            set { m_NorvirexCleanUp = value; }
        }

        public PRINTFILL PrintFill
        {
            get { return m_PrintFill; }
            set { m_PrintFill = value; }
        }

        public Boolean CreateSupports
        {
            get { return m_CreateSupports; }
            set { m_CreateSupports = value; }
        }


        public Boolean CreateRaft
        {
            get { return m_CreateRaft; }
            set { m_CreateRaft = value; }
        }


        public String HelpPDFFileName
        {
            get { return m_HelpPDFFileName; }
            set { m_HelpPDFFileName = value; }
        }

        public float BuildExtentX
        {
            get { return m_BuildExtentX; }
            set { m_BuildExtentX = value; }
        }

        public float BuildExtentY
        {
            get { return m_BuildExtentY; }
            set { m_BuildExtentY = value; }
        }

        public float BuildExtentZ
        {
            get { return m_BuildExtentZ; }
            set { m_BuildExtentZ = value; }
        }

        public SUPPORTANGLE SupportAngle
        {
            get { return m_SupportAngle; }
            set { m_SupportAngle = value; }
        }

        public int SupportAngleDeg
        {
            get { return m_SupportAngleDeg; }
            set { m_SupportAngleDeg = value; }
        }

        public int GridSize
        {
            get { return m_GridSize; }
            set { m_GridSize = value; }
        }

        /// <summary>
        /// XmlSerializer needs this public parameterless constructor; the field initializers run
        /// before its empty body, which is how the defaults exist on both a fresh object and a
        /// deserialized one.
        /// </summary>
        public ConfigGlobal()
        {

        }
    }
    /// <summary>
    /// Slicing, motion and temperature parameters for the current print mode, each a stored default
    /// with a pass-through property; values are not cross-checked, so for example the three support
    /// angles or the three shell counts can be set out of their low-to-high order.
    /// </summary>
    public class PrintMode
    {

        private float m_ShrinkFactorX = 1.02f;
        private float m_ShrinkFactorY = 1.02f;
        private float m_ShrinkFactorZ = 1.04f;
        private int m_MultipleBoundaries = 1;              /* how many offset boundaries should we produce */
        private double m_MultipleBoundersOffset = 0.75;    /* their offset distance */
           
        private int m_CUBE_MIN_LAYER_TIME = 13;
        private int m_CUBE_INITIAL_DWELL_TIME = 30;
        private float m_CUBE_JUMP_SPEED = 5000;
        private float m_CUBE_DRAW_BORDER_SPEED = 1100;
        private float m_CUBE_DRAW_SUPPORT_SPEED = 1500;
        private float m_CUBE_DRAW_HATCH_SPEED = 1100;
        private float m_CUBE_DRAW_FILL_SPEED = 1100;
        private float m_CUBE_DRAW_RAFT_SPEED = 500;
        private float m_CUBE_DRAW_RAFT_PLATFORM_SPEED = 450;
        private float m_CUBE_DRAW_RAFT_PART_SPEED = 1000;
        private float m_CUBE_DRAW_SHORT_SPEED = 750;
        private float m_CUBE_DRAW_NO_RAFT_FIRSTLAYER_BORDER_SPEED = 450;
        private float m_CUBE_DRAW_NO_RAFT_FIRSTLAYER_FILL_SPEED = 750;
        private float m_CUBE_DRAW_NO_RAFT_FIRSTLAYER_SUPPORT_SPEED = 350;
        private float m_CUBE_DRAW_NO_RAFT_FIRSTLAYER_TEMP = 230;

        private float m_CUBE_DRAW_NO_RAFT_FIRSTLAYER_BORDER_EXTRUDER_RPM = 24;
        private float m_CUBE_DRAW_NO_RAFT_FIRSTLAYER_FILL_EXTRUDER_RPM = 35;
        

        public float CUBE_DRAW_NO_RAFT_FIRSTLAYER_TEMP
        {
            get { return m_CUBE_DRAW_NO_RAFT_FIRSTLAYER_TEMP; }
            set { m_CUBE_DRAW_NO_RAFT_FIRSTLAYER_TEMP = value; }
        }

        public float CUBE_DRAW_NO_RAFT_FIRSTLAYER_BORDER_EXTRUDER_RPM
        {
            get { return m_CUBE_DRAW_NO_RAFT_FIRSTLAYER_BORDER_EXTRUDER_RPM; }
            set { m_CUBE_DRAW_NO_RAFT_FIRSTLAYER_BORDER_EXTRUDER_RPM = value; }
        }

		public float CUBE_DRAW_NO_RAFT_FIRSTLAYER_FILL_EXTRUDER_RPM
        {
            get { return m_CUBE_DRAW_NO_RAFT_FIRSTLAYER_FILL_EXTRUDER_RPM; }
            set { m_CUBE_DRAW_NO_RAFT_FIRSTLAYER_FILL_EXTRUDER_RPM = value; }
        }


        /// <summary>
        /// The two extruder build temperatures are ints, while the first-layer temperature above is
        /// a float.
        /// </summary>
        private int m_CUBE_EXTRUDER_1_BUILD_TEMP = 270;
        private int m_CUBE_EXTRUDER_2_BUILD_TEMP = 10;

        /// <summary>
        /// Six of these eight extruder speeds default to 20; border is 24 and hatch is 4.
        /// </summary>
        private float m_CUBE_DRAW_BORDER_EXTRUDER_SPEED = 24;
        private float m_CUBE_DRAW_SUPPORT_EXTRUDER_SPEED = 20;
        private float m_CUBE_DRAW_HATCH_EXTRUDER_SPEED = 4;
        private float m_CUBE_DRAW_FILL_EXTRUDER_SPEED = 20;
        private float m_CUBE_DRAW_RAFT_EXTRUDER_SPEED = 20;
        private float m_CUBE_DRAW_RAFT_PLATFORM_EXTRUDER_SPEED = 20;
        private float m_CUBE_DRAW_RAFT_PART_EXTRUDER_SPEED = 20;
        private float m_CUBE_DRAW_SHORT_EXTRUDER_SPEED = 20;

        private float m_CUBE_LAYER_THICKNESS = 0.2f;
        private float m_CUBE_FILL_SPACING = 0.5f;         /* fill spacing for all parts of the model */
        private float m_CUBE_FILL_DOWN_SPACING = 0.5f;    /* fill spacing for region that need fill down */
        private float m_CUBE_MIN_FILL_VECTOR = 1.5f;      /* if fill vector is shorter than this, don't do a fill */

        private int m_LOW_SUPPORT_ANGLE = 10;              /* low support angle */
        private int m_MEDIUM_SUPPORT_ANGLE = 20;           /* medium support angle */
        private int m_HIGH_SUPPORT_ANGLE = 30;             /* high support angle */

        private int m_CUBE_THIN_SHELL = 1;                 /* thin shell = just border */
        private int m_CUBE_MEDIUM_SHELL = 2;               /* medium shell = border + 1 */
        private int m_CUBE_THICK_SHELL = 3;                /* thick shell = border + 2 */

        private float m_CUBE_LOW_HATCH = 8.0f;             /* low infill setting */
        private float m_CUBE_MEDIUM_HATCH = 3.0f;          /* medium infill setting */
        private float m_CUBE_HIGH_HATCH = 2.0f;            /* high infill setting */

        private float m_CUBE_AUTO_PLACE_XSPACING = 0.25f;
        private float m_CUBE_AUTO_PLACE_YSPACING = 0.25f;

        private float m_CUBE_FILL_RETRACTION = 0.2f;      /* how far to retract at end of fill */
        private float m_CUBE_HATCH_RETRACTION = 0.4f;     /* how far to retract after outlines and hatching */
        private Boolean m_CUBE_NEW_RETRACTION = true;

        /// <summary>
        /// No initializers here: the fill-down angle starts at 0 and OutsideShell at its enum's
        /// zero value unless a stored file supplies them.
        /// </summary>
        private float m_CUBE_FILL_DOWN_ANGLE;
        private OUTSIDESHELL m_OutsideShell;
        private float m_LineWidthCompensation = 0.35f;
        private Boolean m_RandomizePolylists = false;

        private Boolean m_RemoveOverhangRegions = true;
        private double m_OverhangRegionThresholdMM = 2.0;

        private int m_numberOfSkins = 2;
        
        private int m_QuickLayerMaxTime = 13;
        private int m_QuickLayerTemperature = 245;
        private int m_QuickLayerDwellTime = 3;

        private String m_SupportStyleFile = "FineABS_norvirex.srg";
        /// <summary>
        /// Exposed as QuickLayerPartFanOn, so the XML element carries that name rather than one
        /// matching the field.
        /// </summary>
        private Boolean m_QuickLayerFanOn = true;
        private int m_PartFanOnLayer = 0;


        public Boolean QuickLayerPartFanOn
        {
            get { return m_QuickLayerFanOn; }
            set { m_QuickLayerFanOn = value; }
        }

        public int PartFanOnLayer
        {
            get { return m_PartFanOnLayer; }
            set { m_PartFanOnLayer = value; }
        }

        public float ShrinkFactorX
        {
            get { return m_ShrinkFactorX; }
            set { m_ShrinkFactorX = value; }
        }

        public float ShrinkFactorY
        {
            get { return m_ShrinkFactorY; }
            set { m_ShrinkFactorY = value; }
        }

        public float ShrinkFactorZ
        {
            get { return m_ShrinkFactorZ; }
            set { m_ShrinkFactorZ = value; }
        }

        public int QuickLayerMaxTime
        {
            get { return m_QuickLayerMaxTime; }
            set { m_QuickLayerMaxTime = value; }
        }

        public int QuickLayerTemperature
        {
            get { return m_QuickLayerTemperature; }
            set { m_QuickLayerTemperature = value; }
        }

        public int QuickLayerDwellTime
        {
            get { return m_QuickLayerDwellTime; }
            set { m_QuickLayerDwellTime = value; }
        }

        public int NumberOfSkins
        {
            get { return m_numberOfSkins; }
            set { m_numberOfSkins = value; }
        }

        public Boolean RemoveOverhangRegions
        {
            get { return m_RemoveOverhangRegions; }
            set { m_RemoveOverhangRegions = value; }
        }

        public double OverhangRegionThresholdMM
        {
            get { return m_OverhangRegionThresholdMM; }
            set { m_OverhangRegionThresholdMM = value; }
        }

        public float CUBE_DRAW_NO_RAFT_FIRSTLAYER_BORDER_SPEED
        {
            get { return m_CUBE_DRAW_NO_RAFT_FIRSTLAYER_BORDER_SPEED; }
            set { m_CUBE_DRAW_NO_RAFT_FIRSTLAYER_BORDER_SPEED = value; }
        }

        public float CUBE_DRAW_NO_RAFT_FIRSTLAYER_FILL_SPEED
        {
            get { return m_CUBE_DRAW_NO_RAFT_FIRSTLAYER_FILL_SPEED; }
            set { m_CUBE_DRAW_NO_RAFT_FIRSTLAYER_FILL_SPEED = value; }
        }

        public float CUBE_DRAW_NO_RAFT_FIRSTLAYER_SUPPORT_SPEED
        {
            get { return m_CUBE_DRAW_NO_RAFT_FIRSTLAYER_SUPPORT_SPEED; }
            set { m_CUBE_DRAW_NO_RAFT_FIRSTLAYER_SUPPORT_SPEED = value; }
        }

        public int CUBE_INITIAL_DWELL_TIME
        {
            get { return m_CUBE_INITIAL_DWELL_TIME; }
            set { m_CUBE_INITIAL_DWELL_TIME = value; }
        }

        public float CUBE_HATCH_RETRACTION
        {
            get { return m_CUBE_HATCH_RETRACTION; }
            set { m_CUBE_HATCH_RETRACTION = value; }
        }

        public float CUBE_FILL_RETRACTION
        {
            get { return m_CUBE_FILL_RETRACTION; }
            set { m_CUBE_FILL_RETRACTION = value; }
        }

        public Boolean CUBE_NEW_RETRACTION
        {
            get { return m_CUBE_NEW_RETRACTION; }
            set { m_CUBE_NEW_RETRACTION = value; }
        }

        public float CUBE_AUTO_PLACE_XSPACING
        {
            get { return m_CUBE_AUTO_PLACE_XSPACING; }
            set { m_CUBE_AUTO_PLACE_XSPACING = value; }
        }

        public float CUBE_AUTO_PLACE_YSPACING
        {
            get { return m_CUBE_AUTO_PLACE_YSPACING; }
            set { m_CUBE_AUTO_PLACE_YSPACING = value; }
        }

        public int CUBE_THIN_SHELL
        {
            get { return m_CUBE_THIN_SHELL; }
            set { m_CUBE_THIN_SHELL = value; }
        }

        public int CUBE_MEDIUM_SHELL
        {
            get { return m_CUBE_MEDIUM_SHELL; }
            set { m_CUBE_MEDIUM_SHELL = value; }
        }

        public int CUBE_THICK_SHELL
        {
            get { return m_CUBE_THICK_SHELL; }
            set { m_CUBE_THICK_SHELL = value; }
        }

        public float CUBE_LOW_HATCH
        {
            get { return m_CUBE_LOW_HATCH; }
            set { m_CUBE_LOW_HATCH = value; }
        }

        public float CUBE_MEDIUM_HATCH
        {
            get { return m_CUBE_MEDIUM_HATCH; }
            set { m_CUBE_MEDIUM_HATCH = value; }
        }

        public float CUBE_HIGH_HATCH
        {
            get { return m_CUBE_HIGH_HATCH; }
            set { m_CUBE_HIGH_HATCH = value; }
        }
        
        public int LOW_SUPPORT_ANGLE
        {
            get { return m_LOW_SUPPORT_ANGLE; }
            set { m_LOW_SUPPORT_ANGLE = value; }
        }

        public int MEDIUM_SUPPORT_ANGLE
        {
            get { return m_MEDIUM_SUPPORT_ANGLE; }
            set { m_MEDIUM_SUPPORT_ANGLE = value; }
        }

        public int HIGH_SUPPORT_ANGLE
        {
            get { return m_HIGH_SUPPORT_ANGLE; }
            set { m_HIGH_SUPPORT_ANGLE = value; }
        }


        public int CUBE_MIN_LAYER_TIME
        {
            get { return m_CUBE_MIN_LAYER_TIME; }
            set { m_CUBE_MIN_LAYER_TIME = value; }
        }

        public float CUBE_JUMP_SPEED
        {
            get { return m_CUBE_JUMP_SPEED; }
            set { m_CUBE_JUMP_SPEED = value; }
        }
        
        public float CUBE_DRAW_BORDER_SPEED
        {
            get { return m_CUBE_DRAW_BORDER_SPEED; }
            set { m_CUBE_DRAW_BORDER_SPEED = value; }
        }

        public float CUBE_DRAW_SUPPORT_SPEED
        {
            get { return m_CUBE_DRAW_SUPPORT_SPEED; }
            set { m_CUBE_DRAW_SUPPORT_SPEED = value; }
        }
        
        public float CUBE_DRAW_HATCH_SPEED
        {
            get { return m_CUBE_DRAW_HATCH_SPEED; }
            set { m_CUBE_DRAW_HATCH_SPEED = value; }
        }

        public float CUBE_DRAW_FILL_SPEED
        {
            get { return m_CUBE_DRAW_FILL_SPEED; }
            set { m_CUBE_DRAW_FILL_SPEED = value; }
        }

        public float CUBE_DRAW_RAFT_SPEED
        {
            get { return m_CUBE_DRAW_RAFT_SPEED; }
            set { m_CUBE_DRAW_RAFT_SPEED = value; }
        }

        public float CUBE_DRAW_RAFT_PLATFORM_SPEED
        {
            get { return m_CUBE_DRAW_RAFT_PLATFORM_SPEED; }
            set { m_CUBE_DRAW_RAFT_PLATFORM_SPEED = value; }
        }

        public float CUBE_DRAW_RAFT_PART_SPEED
        {
            get { return m_CUBE_DRAW_RAFT_PART_SPEED; }
            set { m_CUBE_DRAW_RAFT_PART_SPEED = value; }
        }
        
        public float CUBE_DRAW_SHORT_SPEED
        {
            get { return m_CUBE_DRAW_SHORT_SPEED; }
            set { m_CUBE_DRAW_SHORT_SPEED = value; }
        }

        public int CUBE_EXTRUDER_1_BUILD_TEMP
        {
            get { return m_CUBE_EXTRUDER_1_BUILD_TEMP; }
            set { m_CUBE_EXTRUDER_1_BUILD_TEMP = value; }

        }

        public int CUBE_EXTRUDER_2_BUILD_TEMP
        {
            get { return m_CUBE_EXTRUDER_2_BUILD_TEMP; }
            set { m_CUBE_EXTRUDER_2_BUILD_TEMP = value; }

        }

        public float CUBE_DRAW_BORDER_EXTRUDER_SPEED
        {
            get { return m_CUBE_DRAW_BORDER_EXTRUDER_SPEED; }
            set { m_CUBE_DRAW_BORDER_EXTRUDER_SPEED = value; }
        }

        public float CUBE_DRAW_SUPPORT_EXTRUDER_SPEED
        {
            get { return m_CUBE_DRAW_SUPPORT_EXTRUDER_SPEED; }
            set { m_CUBE_DRAW_SUPPORT_EXTRUDER_SPEED = value; }
        }

        public float CUBE_DRAW_HATCH_EXTRUDER_SPEED
        {
            get { return m_CUBE_DRAW_HATCH_EXTRUDER_SPEED; }
            set { m_CUBE_DRAW_HATCH_EXTRUDER_SPEED = value; }
        }

        public float CUBE_DRAW_FILL_EXTRUDER_SPEED
        {
            get { return m_CUBE_DRAW_FILL_EXTRUDER_SPEED; }
            set { m_CUBE_DRAW_FILL_EXTRUDER_SPEED = value; }
        }

        public float CUBE_DRAW_RAFT_EXTRUDER_SPEED
        {
            get { return m_CUBE_DRAW_RAFT_EXTRUDER_SPEED; }
            set { m_CUBE_DRAW_RAFT_EXTRUDER_SPEED = value; }
        }

        public float CUBE_DRAW_RAFT_PLATFORM_EXTRUDER_SPEED
        {
            get { return m_CUBE_DRAW_RAFT_PLATFORM_EXTRUDER_SPEED; }
            set { m_CUBE_DRAW_RAFT_PLATFORM_EXTRUDER_SPEED = value; }
        }

        public float CUBE_DRAW_RAFT_PART_EXTRUDER_SPEED
        {
            get { return m_CUBE_DRAW_RAFT_PART_EXTRUDER_SPEED; }
            set { m_CUBE_DRAW_RAFT_PART_EXTRUDER_SPEED = value; }
        }

        public float CUBE_DRAW_SHORT_EXTRUDER_SPEED
        {
            get { return m_CUBE_DRAW_SHORT_EXTRUDER_SPEED; }
            set { m_CUBE_DRAW_SHORT_EXTRUDER_SPEED = value; }
        }

        public float CUBE_LAYER_THICKNESS
        {
            get { return m_CUBE_LAYER_THICKNESS; }
            set { m_CUBE_LAYER_THICKNESS = value; }
        }

        public float CUBE_FILL_DOWN_ANGLE
        {
            get { return m_CUBE_FILL_DOWN_ANGLE; }
            set { m_CUBE_FILL_DOWN_ANGLE = value; }
        }

        public float CUBE_FILL_DOWN_SPACING
        {
            get { return m_CUBE_FILL_DOWN_SPACING; }
            set { m_CUBE_FILL_DOWN_SPACING = value; }
        }

        public float CUBE_FILL_SPACING
        {
            get { return m_CUBE_FILL_SPACING; }
            set { m_CUBE_FILL_SPACING = value; }
        }

        public float CUBE_MIN_FILL_VECTOR
        {
            get { return m_CUBE_MIN_FILL_VECTOR; }
            set { m_CUBE_MIN_FILL_VECTOR = value; }
        }

        public double MultipleBoundersOffset
        {
            get { return m_MultipleBoundersOffset; }
            set { m_MultipleBoundersOffset = value; }
        }

        public int MultipleBoundaries
        {
            get { return m_MultipleBoundaries; }
            set { m_MultipleBoundaries = value; }
        }

        public OUTSIDESHELL OutsideShell
        {
            get { return m_OutsideShell; }
            set { m_OutsideShell = value; }
        }

        public float LineWidthCompensation
        {
            get { return m_LineWidthCompensation; }
            set { m_LineWidthCompensation = value; }
        }

        public Boolean RandomizePolylists
        {
            get { return m_RandomizePolylists; }
            set { m_RandomizePolylists = value; }
        }

        public String SupportStyleFile
        {
            get { return m_SupportStyleFile; }
            set { m_SupportStyleFile = value; }
        }
    }

    /// <summary>
    /// Root object that XmlSerializer writes and reads; each of its five public fields is created
    /// with a default instance here, and deserialization replaces whichever ones the file contains
    /// with newly built objects.
    /// </summary>
    public class Config
    {

        public ConfigGlobal global = new ConfigGlobal();
        public ConfigMaterial ABS = new ConfigMaterial();
        public ConfigMaterial PLA = new ConfigMaterial();
        public ConfigMaterial ABS_CUBE = new ConfigMaterial();
        public PrintMode CurrentPrintMode = new PrintMode();

        /// <summary>
        /// Vertex codes of a .cube file, as SetVectorColor gets them from CompleteReadCube: the code
        /// with its move flag (128) taken off. Code 2 is never drawn, so none of these is 2.
        /// </summary>
        public static class GLSupport
        {
            public const int VERTEX_STANDARD = 0;
            public const int VERTEX_SUPPORT = 1;
            public const int ADAPTIVE_LIFT = 3;
            public const int ADAPTIVE_PRINT = 4;
            public const int VECTRA_SUPPORT = 5;
            public const int VECTRA_PRINT = 6;
            public const int ADAPTIVE_ACCEL = 7;
            public const int VECTRA_STANDARD = 8;
            public const int HIGH_SPEED = 9;
            public const int ADAPTIVE_RAPID = 10;
            public const int VERTEX_COLOR = 11;
            public const int VERTEX_COLOR_SEC = 12;
            public const int CURRENT_POSITION = 13;
            public const int APPROACH = 14;
            public const int LIFT = 15;
        }

        /// <summary>
        /// Returns true only when the file write completes; key and cipher setup run before the
        /// try, so a failure there propagates instead of returning false.
        /// </summary>
        public virtual Boolean Save()
        {
            String path;
            String fileName = "Configuration.xml";
            // Must match the string in Load exactly, or the deciphered bytes will not be the
            // serialized XML and Load falls back to defaults.
            String szMCode = "A6HS^~([YkCz>nUF`DO9sbvw2=TZ#RiXh~G";

            // ms receives the serialized text; msConv builds the copy that gets padded, since the
            // padding is appended after ms has been read out.
            MemoryStream  ms = new MemoryStream();
            MemoryStream  msConv = new MemoryStream();


            // UnScrambleKey's result is ASCII-encoded to form the cipher key bytes.
            byte[] KeyBytes = System.Text.Encoding.ASCII.GetBytes(Blowfish.UnScrambleKey(szMCode));
            Blowfish Bf = new Blowfish(KeyBytes);

            try
            {
                // Path is built the same way as in Load; File.Open below does not create the
                // folder, so a missing folder ends in the catch and a false return.
                path = GetAssemblyPath();                              
                path = path + "\\" + fileName;

                // A StreamWriter on a stream defaults to UTF-8, the encoding Load reads back with.
                StreamWriter sw = new System.IO.StreamWriter(ms);
                // Using the runtime type makes the serializer write that type's members.
                System.Xml.Serialization.XmlSerializer xs = new System.Xml.Serialization.XmlSerializer(this.GetType());

                xs.Serialize(sw, this);

                // get the serialized bytes
                byte[] outBuf = ms.ToArray();
                // Closing the writer also closes ms, which is why outBuf is taken before this
                // line.
                sw.Close();

                // Copying into msConv lets the zero padding be appended without altering outBuf.
                msConv.Write(outBuf, 0, outBuf.Length);

                // we need to make sure that we're doing blocks of 8 bytes for Blowfish encryption.
                int nPad = outBuf.Length & 7;                            // whats the modulo 8 of the blocksize
                byte[] pad = new byte[] { 0x0 };
                // For 1003 serialized bytes, 1003 & 7 is 3, so 5 zero bytes are written, giving
                // 1008, and nPad becomes 5; when the length is already a multiple of 8, nothing is
                // added and nPad stays 0.
                if (nPad > 0)
                {
                    for (int i = 0; i < 8 - nPad; i++)
                    {
                        msConv.Write(pad, 0, 1);
                    }
                    // From here nPad counts the bytes added, the number Load strips after
                    // deciphering, rather than the remainder.
                    nPad = 8 - nPad;
                }

                outBuf = msConv.ToArray();
                msConv.Close();

                // Runs over the whole padded buffer, whose length is now a multiple of 8.
                Bf.Encipher(outBuf, outBuf.Length);

                // BitConverter yields the int in machine byte order, and Load decodes it with
                // BitConverter as well, so both sides must run with the same endianness.
                byte[] nPadBytes = BitConverter.GetBytes(nPad);


                // FileMode.Create truncates any existing file; the layout is the enciphered body
                // followed by the 4-byte pad count, so the 1003-byte example is stored as 1008 + 4
                // = 1012 bytes.
                using (BinaryWriter bw = new BinaryWriter(System.IO.File.Open(path, FileMode.Create)))
                {
                    bw.Write(outBuf, 0, outBuf.Length);

                    bw.Write(nPadBytes, 0, 4);

                    bw.Close();
                }


            }
            catch
            {
                // Any failure in building the path, serializing or writing is reported only as
                // false; the exception itself is dropped.
                return false;
            }
            return true;
        }

        /// <summary>
        /// Static factory that returns either the deserialized file contents or a new default
        /// Config, so callers need no separate first-run path.
        /// </summary>
        public static Config Load()
        {

            MemoryStream ms = new MemoryStream();
            System.Type configType = typeof(Config);
            String fileName = "Configuration.xml";
            System.Xml.Serialization.XmlSerializer xs = new System.Xml.Serialization.XmlSerializer(configType);
            // Same string as in Save; both sides must derive the same key for the round trip to
            // work.
            String szMCode = "A6HS^~([YkCz>nUF`DO9sbvw2=TZ#RiXh~G";

            byte[] KeyBytes = System.Text.Encoding.ASCII.GetBytes(Blowfish.UnScrambleKey(szMCode));
            Blowfish Bf = new Blowfish(KeyBytes);

            Config c;
            try
            {

                String path;

                path = GetAssemblyPath();
                path = path + "\\" + fileName;

                using (FileStream fs = new FileStream(path,
                    System.IO.FileMode.Open,
                    System.IO.FileAccess.Read))
                {
                    // The last 4 bytes hold the pad count, so only Length - 4 bytes are the
                    // enciphered body; a file shorter than 4 bytes makes the array size negative,
                    // which throws and lands in the catch.
                    byte[] fileBytes = new byte[fs.Length-4];
                    int fileBytesToRead = (int)fs.Length-4;
                    int numBytesRead = 0;
                    while (fileBytesToRead > 0)
                    {
                        // Read may return anything from 0 to fileBytesToRead.
                        int n = fs.Read(fileBytes, numBytesRead, fileBytesToRead);
                        // Break when the end of the file is reached.
                        if (n == 0)
                            break;
                        numBytesRead += n;
                        fileBytesToRead -= n;
                    }

                    byte[] nPadBytes= new byte[4];
                    // Picks up the 4-byte pad count that Save appended after the enciphered body.
                    fs.Read(nPadBytes, 0, 4);
                    int nPad = BitConverter.ToInt32(nPadBytes, 0);

                    fs.Close();

                    // Deciphers the body in one call; in the 1012-byte example, 1008 bytes are
                    // deciphered.
                    Bf.Decipher(fileBytes, fileBytes.Length);

                    // Drops the zero padding, so 1008 - 5 leaves the original 1003 XML bytes; a
                    // pad count larger than the body makes the count negative, which throws into
                    // the catch.
                    ms.Write(fileBytes, 0, fileBytes.Length-nPad);
                    // Rewinds so the reader starts at the first XML byte instead of at the end,
                    // where Write left the position.
                    ms.Seek(0, System.IO.SeekOrigin.Begin);

                    System.IO.StreamReader sr =
                        new System.IO.StreamReader(ms, System.Text.Encoding.UTF8);
                    
                    // Members absent from the file keep their initializer defaults, because
                    // XmlSerializer constructs each object before filling in the elements it
                    // finds.
                    c = (Config)xs.Deserialize(sr);
                    sr.Close();
                }
            }
            catch (Exception e)
            {
                e.ToString();
                // Any failure, including a missing file, a bad trailer or bytes that do not parse
                // as XML after deciphering, falls back to a Config built through its parameterless
                // constructor with every field initializer default.
                c = (Config)configType.GetConstructor(Type.EmptyTypes).Invoke(null);
            }
            return c;
        }

        /// <summary>
        /// Despite its name, returns the current user's roaming application data folder plus a
        /// fixed subfolder, not the assembly's location; Save and Load both append the file name to
        /// it with a backslash.
        /// </summary>
        public static String GetAssemblyPath()
        {
            
            return System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + "\\Cube";

        }
    }
}
