/*
 * Holds one complete set of slicing and printing parameters: shrink factors, motion and extruder
 * speeds, temperatures, layer and fill geometry, support angles, shell and hatch levels,
 * retraction and quick-layer settings. Every field is private with a plain get/set property, so
 * XmlSerializer persists each value under its property name. Nothing is validated or derived on
 * assignment. Config and ConfigMaterial each create their own instances, so editing one mode
 * leaves the others untouched.
 */
namespace Norvirex
{
    public class PrintMode
    {
        /// <summary>
        /// These are the starting values for every instance. XmlSerializer builds a new PrintMode
        /// before filling in elements, so a setting absent from a saved file keeps the value given
        /// here.
        /// </summary>
        private float m_ShrinkFactorX = 1.02F;
        private float m_ShrinkFactorY = 1.02F;
        /// <summary>
        /// Z starts at 1.04 while X and Y start at 1.02; the three axes are stored and set
        /// independently.
        /// </summary>
        private float m_ShrinkFactorZ = 1.04F;
        private int m_MultipleBoundaries = 1;
        /// <summary>
        /// Stored as a double, while the neighbouring shrink factors are floats.
        /// </summary>
        private double m_MultipleBoundersOffset = 0.75;
        /// <summary>
        /// Shares its default of 13 with m_QuickLayerMaxTime, but the two are separate fields and
        /// change separately.
        /// </summary>
        private int m_CUBE_MIN_LAYER_TIME = 13;
        private int m_CUBE_INITIAL_DWELL_TIME = 30;
        private float m_CUBE_JUMP_SPEED = 5000F;
        private float m_CUBE_DRAW_BORDER_SPEED = 1100F;
        private float m_CUBE_DRAW_SUPPORT_SPEED = 1500F;
        private float m_CUBE_DRAW_HATCH_SPEED = 1100F;
        private float m_CUBE_DRAW_FILL_SPEED = 1100F;
        private float m_CUBE_DRAW_RAFT_SPEED = 500F;
        private float m_CUBE_DRAW_RAFT_PLATFORM_SPEED = 450F;
        private float m_CUBE_DRAW_RAFT_PART_SPEED = 1000F;
        private float m_CUBE_DRAW_SHORT_SPEED = 750F;
        private float m_CUBE_DRAW_NO_RAFT_FIRSTLAYER_BORDER_SPEED = 450F;
        private float m_CUBE_DRAW_NO_RAFT_FIRSTLAYER_FILL_SPEED = 750F;
        private float m_CUBE_DRAW_NO_RAFT_FIRSTLAYER_SUPPORT_SPEED = 350F;
        private float m_CUBE_DRAW_NO_RAFT_FIRSTLAYER_TEMP = 230F;
        private float m_CUBE_DRAW_NO_RAFT_FIRSTLAYER_BORDER_EXTRUDER_RPM = 24F;
        private float m_CUBE_DRAW_NO_RAFT_FIRSTLAYER_FILL_EXTRUDER_RPM = 35F;
        /// <summary>
        /// 0x10E is 270; the second extruder's default is 10. Both are ints, while the first-layer
        /// temperature above is a float.
        /// </summary>
        private int m_CUBE_EXTRUDER_1_BUILD_TEMP = 0x10E;
        private int m_CUBE_EXTRUDER_2_BUILD_TEMP = 10;
        private float m_CUBE_DRAW_BORDER_EXTRUDER_SPEED = 24F;
        private float m_CUBE_DRAW_SUPPORT_EXTRUDER_SPEED = 20F;
        /// <summary>
        /// The hatch extruder speed starts at 4, while the other extruder speeds start at 20, or 24
        /// for the border.
        /// </summary>
        private float m_CUBE_DRAW_HATCH_EXTRUDER_SPEED = 4F;
        private float m_CUBE_DRAW_FILL_EXTRUDER_SPEED = 20F;
        private float m_CUBE_DRAW_RAFT_EXTRUDER_SPEED = 20F;
        private float m_CUBE_DRAW_RAFT_PLATFORM_EXTRUDER_SPEED = 20F;
        private float m_CUBE_DRAW_RAFT_PART_EXTRUDER_SPEED = 20F;
        private float m_CUBE_DRAW_SHORT_EXTRUDER_SPEED = 20F;
        private float m_CUBE_LAYER_THICKNESS = 0.2F;
        /// <summary>
        /// This field has no initializer, so the fill-down angle starts at 0 unless a saved file
        /// supplies one.
        /// </summary>
        private float m_CUBE_FILL_DOWN_ANGLE;
        private float m_CUBE_FILL_SPACING = 0.5F;
        private float m_CUBE_FILL_DOWN_SPACING = 0.5F;
        private float m_CUBE_MIN_FILL_VECTOR = 1.5F;
        /// <summary>
        /// The three support angles default to 10, 20 and 0x1e = 30. The class does not require
        /// them to stay in ascending order.
        /// </summary>
        private int m_LOW_SUPPORT_ANGLE = 10;
        private int m_MEDIUM_SUPPORT_ANGLE = 20;
        private int m_HIGH_SUPPORT_ANGLE = 0x1e;
        /// <summary>
        /// The shell counts 1, 2 and 3 and the hatch values 8, 3 and 2 are independent fields; no
        /// code here chooses among them.
        /// </summary>
        private int m_CUBE_THIN_SHELL = 1;
        private int m_CUBE_MEDIUM_SHELL = 2;
        private int m_CUBE_THICK_SHELL = 3;
        private float m_CUBE_LOW_HATCH = 8F;
        private float m_CUBE_MEDIUM_HATCH = 3F;
        private float m_CUBE_HIGH_HATCH = 2F;
        private float m_CUBE_AUTO_PLACE_XSPACING = 0.25F;
        private float m_CUBE_AUTO_PLACE_YSPACING = 0.25F;
        private float m_CUBE_FILL_RETRACTION = 0.2F;
        private float m_CUBE_HATCH_RETRACTION = 0.4F;
        private bool m_CUBE_NEW_RETRACTION = true;
        /// <summary>
        /// This field starts as the OUTSIDESHELL member whose value is 0. Likewise,
        /// m_RandomizePolylists starts false and m_PartFanOnLayer starts at 0, since none of the
        /// three has an initializer.
        /// </summary>
        private OUTSIDESHELL m_OutsideShell;
        private bool m_RemoveOverhangRegions = true;
        private double m_OverhangRegionThresholdMM = 2.0;
        private int m_numberOfSkins = 2;
        private int m_QuickLayerMaxTime = 13;
        /// <summary>
        /// 0xf5 is 245.
        /// </summary>
        private int m_QuickLayerTemperature = 0xf5;
        private int m_QuickLayerDwellTime = 3;
        private float m_LineWidthCompensation = 0.35F;
        private string m_SupportStyleFile = "FineABS_norvirex.srg";

        /// <summary>
        /// The getter and setter pass straight through, so any float, including zero or a negative
        /// value, is stored as given.
        /// </summary>
        public float CUBE_DRAW_NO_RAFT_FIRSTLAYER_BORDER_EXTRUDER_RPM
        {
            get { return this.m_CUBE_DRAW_NO_RAFT_FIRSTLAYER_BORDER_EXTRUDER_RPM; }
            set { this.m_CUBE_DRAW_NO_RAFT_FIRSTLAYER_BORDER_EXTRUDER_RPM = value; }
        }

        public float CUBE_DRAW_NO_RAFT_FIRSTLAYER_FILL_EXTRUDER_RPM
        {
            get { return this.m_CUBE_DRAW_NO_RAFT_FIRSTLAYER_FILL_EXTRUDER_RPM; }
            set { this.m_CUBE_DRAW_NO_RAFT_FIRSTLAYER_FILL_EXTRUDER_RPM = value; }
        }

        private bool m_RandomizePolylists;

        private bool m_QuickLayerFanOn = true;

        private int m_PartFanOnLayer;
        public float ShrinkFactorX
        {
            get { return this.m_ShrinkFactorX; }
            set { this.m_ShrinkFactorX = value; }
        }

        public float ShrinkFactorY
        {
            get { return this.m_ShrinkFactorY; }
            set { this.m_ShrinkFactorY = value; }
        }

        public float ShrinkFactorZ
        {
            get { return this.m_ShrinkFactorZ; }
            set { this.m_ShrinkFactorZ = value; }
        }

        /// <summary>
        /// QuickLayerMaxTime and CUBE_MIN_LAYER_TIME both default to 13, but they are separate
        /// properties; changing one leaves the other at its stored value.
        /// </summary>
        public int QuickLayerMaxTime
        {
            get { return this.m_QuickLayerMaxTime; }
            set { this.m_QuickLayerMaxTime = value; }
        }

        public int QuickLayerTemperature
        {
            get { return this.m_QuickLayerTemperature; }
            set { this.m_QuickLayerTemperature = value; }
        }

        public int QuickLayerDwellTime
        {
            get { return this.m_QuickLayerDwellTime; }
            set { this.m_QuickLayerDwellTime = value; }
        }

        /// <summary>
        /// The XML element takes the property's name, NumberOfSkins, not the field's lower-case
        /// spelling.
        /// </summary>
        public int NumberOfSkins
        {
            get { return this.m_numberOfSkins; }
            set { this.m_numberOfSkins = value; }
        }

        public bool RemoveOverhangRegions
        {
            get { return this.m_RemoveOverhangRegions; }
            set { this.m_RemoveOverhangRegions = value; }
        }

        /// <summary>
        /// Stored as a double, like MultipleBoundersOffset, while most other measures in this class
        /// are floats.
        /// </summary>
        public double OverhangRegionThresholdMM
        {
            get { return this.m_OverhangRegionThresholdMM; }
            set { this.m_OverhangRegionThresholdMM = value; }
        }

        public float CUBE_DRAW_NO_RAFT_FIRSTLAYER_BORDER_SPEED
        {
            get { return this.m_CUBE_DRAW_NO_RAFT_FIRSTLAYER_BORDER_SPEED; }
            set { this.m_CUBE_DRAW_NO_RAFT_FIRSTLAYER_BORDER_SPEED = value; }
        }

        public float CUBE_DRAW_NO_RAFT_FIRSTLAYER_FILL_SPEED
        {
            get { return this.m_CUBE_DRAW_NO_RAFT_FIRSTLAYER_FILL_SPEED; }
            set { this.m_CUBE_DRAW_NO_RAFT_FIRSTLAYER_FILL_SPEED = value; }
        }

        public float CUBE_DRAW_NO_RAFT_FIRSTLAYER_SUPPORT_SPEED
        {
            get { return this.m_CUBE_DRAW_NO_RAFT_FIRSTLAYER_SUPPORT_SPEED; }
            set { this.m_CUBE_DRAW_NO_RAFT_FIRSTLAYER_SUPPORT_SPEED = value; }
        }

        public float CUBE_DRAW_NO_RAFT_FIRSTLAYER_TEMP
        {
            get { return this.m_CUBE_DRAW_NO_RAFT_FIRSTLAYER_TEMP; }
            set { this.m_CUBE_DRAW_NO_RAFT_FIRSTLAYER_TEMP = value; }
        }

        public int CUBE_INITIAL_DWELL_TIME
        {
            get { return this.m_CUBE_INITIAL_DWELL_TIME; }
            set { this.m_CUBE_INITIAL_DWELL_TIME = value; }
        }

        public float CUBE_HATCH_RETRACTION
        {
            get { return this.m_CUBE_HATCH_RETRACTION; }
            set { this.m_CUBE_HATCH_RETRACTION = value; }
        }

        public float CUBE_FILL_RETRACTION
        {
            get { return this.m_CUBE_FILL_RETRACTION; }
            set { this.m_CUBE_FILL_RETRACTION = value; }
        }

        /// <summary>
        /// This boolean sits beside the two float retraction amounts (0.2 for fill, 0.4 for hatch);
        /// the class does not link them.
        /// </summary>
        public bool CUBE_NEW_RETRACTION
        {
            get { return this.m_CUBE_NEW_RETRACTION; }
            set { this.m_CUBE_NEW_RETRACTION = value; }
        }

        public float CUBE_AUTO_PLACE_XSPACING
        {
            get { return this.m_CUBE_AUTO_PLACE_XSPACING; }
            set { this.m_CUBE_AUTO_PLACE_XSPACING = value; }
        }

        public float CUBE_AUTO_PLACE_YSPACING
        {
            get { return this.m_CUBE_AUTO_PLACE_YSPACING; }
            set { this.m_CUBE_AUTO_PLACE_YSPACING = value; }
        }

        public int CUBE_THIN_SHELL
        {
            get { return this.m_CUBE_THIN_SHELL; }
            set { this.m_CUBE_THIN_SHELL = value; }
        }

        public int CUBE_MEDIUM_SHELL
        {
            get { return this.m_CUBE_MEDIUM_SHELL; }
            set { this.m_CUBE_MEDIUM_SHELL = value; }
        }

        public int CUBE_THICK_SHELL
        {
            get { return this.m_CUBE_THICK_SHELL; }
            set { this.m_CUBE_THICK_SHELL = value; }
        }

        public float CUBE_LOW_HATCH
        {
            get { return this.m_CUBE_LOW_HATCH; }
            set { this.m_CUBE_LOW_HATCH = value; }
        }

        public float CUBE_MEDIUM_HATCH
        {
            get { return this.m_CUBE_MEDIUM_HATCH; }
            set { this.m_CUBE_MEDIUM_HATCH = value; }
        }

        public float CUBE_HIGH_HATCH
        {
            get { return this.m_CUBE_HIGH_HATCH; }
            set { this.m_CUBE_HIGH_HATCH = value; }
        }

        /// <summary>
        /// The support angles are plain ints; no setter rejects values out of order or out of any
        /// range.
        /// </summary>
        public int LOW_SUPPORT_ANGLE
        {
            get { return this.m_LOW_SUPPORT_ANGLE; }
            set { this.m_LOW_SUPPORT_ANGLE = value; }
        }

        public int MEDIUM_SUPPORT_ANGLE
        {
            get { return this.m_MEDIUM_SUPPORT_ANGLE; }
            set { this.m_MEDIUM_SUPPORT_ANGLE = value; }
        }

        public int HIGH_SUPPORT_ANGLE
        {
            get { return this.m_HIGH_SUPPORT_ANGLE; }
            set { this.m_HIGH_SUPPORT_ANGLE = value; }
        }

        public int CUBE_MIN_LAYER_TIME
        {
            get { return this.m_CUBE_MIN_LAYER_TIME; }
            set { this.m_CUBE_MIN_LAYER_TIME = value; }
        }

        public float CUBE_JUMP_SPEED
        {
            get { return this.m_CUBE_JUMP_SPEED; }
            set { this.m_CUBE_JUMP_SPEED = value; }
        }

        public float CUBE_DRAW_BORDER_SPEED
        {
            get { return this.m_CUBE_DRAW_BORDER_SPEED; }
            set { this.m_CUBE_DRAW_BORDER_SPEED = value; }
        }

        public float CUBE_DRAW_SUPPORT_SPEED
        {
            get { return this.m_CUBE_DRAW_SUPPORT_SPEED; }
            set { this.m_CUBE_DRAW_SUPPORT_SPEED = value; }
        }

        public float CUBE_DRAW_HATCH_SPEED
        {
            get { return this.m_CUBE_DRAW_HATCH_SPEED; }
            set { this.m_CUBE_DRAW_HATCH_SPEED = value; }
        }

        public float CUBE_DRAW_FILL_SPEED
        {
            get { return this.m_CUBE_DRAW_FILL_SPEED; }
            set { this.m_CUBE_DRAW_FILL_SPEED = value; }
        }

        public float CUBE_DRAW_RAFT_SPEED
        {
            get { return this.m_CUBE_DRAW_RAFT_SPEED; }
            set { this.m_CUBE_DRAW_RAFT_SPEED = value; }
        }

        public float CUBE_DRAW_RAFT_PLATFORM_SPEED
        {
            get { return this.m_CUBE_DRAW_RAFT_PLATFORM_SPEED; }
            set { this.m_CUBE_DRAW_RAFT_PLATFORM_SPEED = value; }
        }

        public float CUBE_DRAW_RAFT_PART_SPEED
        {
            get { return this.m_CUBE_DRAW_RAFT_PART_SPEED; }
            set { this.m_CUBE_DRAW_RAFT_PART_SPEED = value; }
        }

        public float CUBE_DRAW_SHORT_SPEED
        {
            get { return this.m_CUBE_DRAW_SHORT_SPEED; }
            set { this.m_CUBE_DRAW_SHORT_SPEED = value; }
        }

        /// <summary>
        /// The setter accepts any int, including 0 or a negative value.
        /// </summary>
        public int CUBE_EXTRUDER_1_BUILD_TEMP
        {
            get { return this.m_CUBE_EXTRUDER_1_BUILD_TEMP; }
            set { this.m_CUBE_EXTRUDER_1_BUILD_TEMP = value; }
        }

        public int CUBE_EXTRUDER_2_BUILD_TEMP
        {
            get { return this.m_CUBE_EXTRUDER_2_BUILD_TEMP; }
            set { this.m_CUBE_EXTRUDER_2_BUILD_TEMP = value; }
        }

        public float CUBE_DRAW_BORDER_EXTRUDER_SPEED
        {
            get { return this.m_CUBE_DRAW_BORDER_EXTRUDER_SPEED; }
            set { this.m_CUBE_DRAW_BORDER_EXTRUDER_SPEED = value; }
        }

        public float CUBE_DRAW_SUPPORT_EXTRUDER_SPEED
        {
            get { return this.m_CUBE_DRAW_SUPPORT_EXTRUDER_SPEED; }
            set { this.m_CUBE_DRAW_SUPPORT_EXTRUDER_SPEED = value; }
        }

        public float CUBE_DRAW_HATCH_EXTRUDER_SPEED
        {
            get { return this.m_CUBE_DRAW_HATCH_EXTRUDER_SPEED; }
            set { this.m_CUBE_DRAW_HATCH_EXTRUDER_SPEED = value; }
        }

        public float CUBE_DRAW_FILL_EXTRUDER_SPEED
        {
            get { return this.m_CUBE_DRAW_FILL_EXTRUDER_SPEED; }
            set { this.m_CUBE_DRAW_FILL_EXTRUDER_SPEED = value; }
        }

        public float CUBE_DRAW_RAFT_EXTRUDER_SPEED
        {
            get { return this.m_CUBE_DRAW_RAFT_EXTRUDER_SPEED; }
            set { this.m_CUBE_DRAW_RAFT_EXTRUDER_SPEED = value; }
        }

        public float CUBE_DRAW_RAFT_PLATFORM_EXTRUDER_SPEED
        {
            get { return this.m_CUBE_DRAW_RAFT_PLATFORM_EXTRUDER_SPEED; }
            set { this.m_CUBE_DRAW_RAFT_PLATFORM_EXTRUDER_SPEED = value; }
        }

        public float CUBE_DRAW_RAFT_PART_EXTRUDER_SPEED
        {
            get { return this.m_CUBE_DRAW_RAFT_PART_EXTRUDER_SPEED; }
            set { this.m_CUBE_DRAW_RAFT_PART_EXTRUDER_SPEED = value; }
        }

        public float CUBE_DRAW_SHORT_EXTRUDER_SPEED
        {
            get { return this.m_CUBE_DRAW_SHORT_EXTRUDER_SPEED; }
            set { this.m_CUBE_DRAW_SHORT_EXTRUDER_SPEED = value; }
        }

        /// <summary>
        /// Defaults to 0.2. A saved 0 would be restored as 0, because no setter validates its
        /// input.
        /// </summary>
        public float CUBE_LAYER_THICKNESS
        {
            get { return this.m_CUBE_LAYER_THICKNESS; }
            set { this.m_CUBE_LAYER_THICKNESS = value; }
        }

        public float CUBE_FILL_DOWN_ANGLE
        {
            get { return this.m_CUBE_FILL_DOWN_ANGLE; }
            set { this.m_CUBE_FILL_DOWN_ANGLE = value; }
        }

        public float CUBE_FILL_DOWN_SPACING
        {
            get { return this.m_CUBE_FILL_DOWN_SPACING; }
            set { this.m_CUBE_FILL_DOWN_SPACING = value; }
        }

        public float CUBE_FILL_SPACING
        {
            get { return this.m_CUBE_FILL_SPACING; }
            set { this.m_CUBE_FILL_SPACING = value; }
        }

        public float CUBE_MIN_FILL_VECTOR
        {
            get { return this.m_CUBE_MIN_FILL_VECTOR; }
            set { this.m_CUBE_MIN_FILL_VECTOR = value; }
        }

        /// <summary>
        /// The property keeps the field's spelling, Bounders, and that is the element name written
        /// and read. Renaming it would stop existing files from restoring the value.
        /// </summary>
        public double MultipleBoundersOffset
        {
            get { return this.m_MultipleBoundersOffset; }
            set { this.m_MultipleBoundersOffset = value; }
        }

        public int MultipleBoundaries
        {
            get { return this.m_MultipleBoundaries; }
            set { this.m_MultipleBoundaries = value; }
        }

        /// <summary>
        /// XmlSerializer writes the enum member's name, so renaming an OUTSIDESHELL member breaks
        /// reading files saved with the old name.
        /// </summary>
        public OUTSIDESHELL OutsideShell
        {
            get { return this.m_OutsideShell; }
            set { this.m_OutsideShell = value; }
        }

        public float LineWidthCompensation
        {
            get { return this.m_LineWidthCompensation; }
            set { this.m_LineWidthCompensation = value; }
        }

        /// <summary>
        /// Holds only a file name, defaulting to FineABS_norvirex.srg. No path is added and the
        /// file is not opened here.
        /// </summary>
        public string SupportStyleFile
        {
            get { return this.m_SupportStyleFile; }
            set { this.m_SupportStyleFile = value; }
        }

        public bool RandomizePolylists
        {
            get { return this.m_RandomizePolylists; }
            set { this.m_RandomizePolylists = value; }
        }

        /// <summary>
        /// Backed by m_QuickLayerFanOn, but its XML element is named QuickLayerPartFanOn after this
        /// property. It defaults to true.
        /// </summary>
        public bool QuickLayerPartFanOn
        {
            get { return this.m_QuickLayerFanOn; }
            set { this.m_QuickLayerFanOn = value; }
        }

        /// <summary>
        /// Starts at 0 because its field has no initializer.
        /// </summary>
        public int PartFanOnLayer
        {
            get { return this.m_PartFanOnLayer; }
            set { this.m_PartFanOnLayer = value; }
        }
    }
}
