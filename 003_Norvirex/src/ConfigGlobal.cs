/*
 * Holds the application-wide settings as one branch of the Config tree. Nearly every value lives
 * in a private field behind a plain get/set property; XmlSerializer ignores private fields, so
 * those public properties are what get persisted. On load the serializer constructs this object
 * first, so any element missing from the file keeps the initializer value shown here.
 */
namespace Norvirex
{
    public class ConfigGlobal
    {
        /// <summary>
        /// This field is public, so XmlSerializer writes it in addition to the ModelColor property
        /// that reads and writes it.
        /// </summary>
        public NorvirexColor m_ModelColor = new NorvirexColor(0, 0xcc, 0xff);
        public NorvirexColor m_BkgrndColor = new NorvirexColor(0xc9, 0xd3, 0xe2);
        /// <summary>
        /// 0x1e is 30. No code here keeps this number and SupportAngle in step; setting one leaves
        /// the other unchanged.
        /// </summary>
        private int m_SupportAngleDeg = 0x1e;
        private SUPPORTANGLE m_SupportAngle = SUPPORTANGLE.High;
        private int m_GridSize = 10;
        /// <summary>
        /// The three build extents start equal at 5.5. Nothing here rejects zero or negative
        /// values.
        /// </summary>
        private float m_BuildExtentX = 5.5F;
        private float m_BuildExtentY = 5.5F;
        private float m_BuildExtentZ = 5.5F;
        private string m_HelpPDFFileName = "Cube User Guide.pdf";
        private bool m_CreateRaft = true;
        private bool m_CreateSupports = true;
        private bool m_NewComp = true;
        private PRINTFILL m_PrintFill = PRINTFILL.SemiHollow;
        private bool m_NorvirexCleanUp = true;
        /// <summary>
        /// NetworkName and NetworkKey start empty and are written to disk as part of the XML that
        /// Config.Save enciphers.
        /// </summary>
        private string m_NetworkName = "";
        private string m_NetworkKey = "";
        private MODEL m_Model = MODEL.CUBE2;
        /// <summary>
        /// This field has no initializer, so Material starts as the MATERIAL member whose value is
        /// 0 unless a saved file sets it.
        /// </summary>
        private MATERIAL m_Material;

        public MODEL Model
        {
            get { return this.m_Model; }
            set { this.m_Model = value; }
        }

        public MATERIAL Material
        {
            get { return this.m_Material; }
            set { this.m_Material = value; }
        }

        public string NetworkName
        {
            get { return this.m_NetworkName; }
            set { this.m_NetworkName = value; }
        }

        public string NetworkKey
        {
            get { return this.m_NetworkKey; }
            set { this.m_NetworkKey = value; }
        }

        public bool NewComp
        {
            get { return this.m_NewComp; }
            set { this.m_NewComp = value; }
        }

        public NorvirexColor ModelColor
        {
            get { return this.m_ModelColor; }
            set { this.m_ModelColor = value; }
        }

        public NorvirexColor BkgrndColor
        {
            get { return this.m_BkgrndColor; }
            set { this.m_BkgrndColor = value; }
        }

        /// <summary>
        /// Backed by m_DefaultUnits, which is declared at the end of the class; its MM default is
        /// applied like the other initializers.
        /// </summary>
        public Units DefaultUnits
        {
            get { return this.m_DefaultUnits; }
            set { this.m_DefaultUnits = value; }
        }

        public bool NorvirexCleanUp
        {
            get { return this.m_NorvirexCleanUp; }
            set { this.m_NorvirexCleanUp = value; }
        }

        public PRINTFILL PrintFill
        {
            get { return this.m_PrintFill; }
            set { this.m_PrintFill = value; }
        }

        public bool CreateSupports
        {
            get { return this.m_CreateSupports; }
            set { this.m_CreateSupports = value; }
        }

        public bool CreateRaft
        {
            get { return this.m_CreateRaft; }
            set { this.m_CreateRaft = value; }
        }

        public string HelpPDFFileName
        {
            get { return this.m_HelpPDFFileName; }
            set { this.m_HelpPDFFileName = value; }
        }

        public float BuildExtentX
        {
            get { return this.m_BuildExtentX; }
            set { this.m_BuildExtentX = value; }
        }

        public float BuildExtentY
        {
            get { return this.m_BuildExtentY; }
            set { this.m_BuildExtentY = value; }
        }

        public float BuildExtentZ
        {
            get { return this.m_BuildExtentZ; }
            set { this.m_BuildExtentZ = value; }
        }

        public SUPPORTANGLE SupportAngle
        {
            get { return this.m_SupportAngle; }
            set { this.m_SupportAngle = value; }
        }

        public int SupportAngleDeg
        {
            get { return this.m_SupportAngleDeg; }
            set { this.m_SupportAngleDeg = value; }
        }

        public int GridSize
        {
            get { return this.m_GridSize; }
            set { this.m_GridSize = value; }
        }

        private Units m_DefaultUnits = Units.MM;
    }
}
