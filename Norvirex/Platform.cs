using System;
using System.Collections;

namespace Norvirex
{   
    public class Platform
    {        
        /// <summary>
        /// Replaces the extension with ABS.cube when type is 0 and with PLA.cube for any other
        /// type. For example, "part.stl" with type 0 gives "partABS.cube", and "part" gives the same.
        /// </summary>
        public string CubeFileMaterialName(string filename, int type)
        {
            string outfile = System.IO.Path.ChangeExtension(filename, null);
            if (type == 0)
                outfile += "ABS.cube";
            else
                outfile += "PLA.cube";
            return outfile;
        }
      
        /// <summary>
        /// This sentinel is larger than any extent, so the first model's values always replace the
        /// starting min and max.
        /// </summary>
        const float TD_INFINIT = 1E30f;
        public float[] PlatformExtents { get { return m_PlatformExtents; } }
        public float UnitFactor
        {
        	get { return m_UnitFactor; }
        	set { m_UnitFactor = value; }
        }
        /// <summary>
        /// Config build extents are treated as inches: MM multiplies them by 25.4, and any other
        /// unit uses 1. For example, BuildExtentX 10 gives 254 in MM. The minimum is the origin, so
        /// each center is half the extent.
        /// </summary>
        public void SetWorkingVolume(Units units)
        {
            if (units == Units.MM)
            {
                UnitFactor = IN_MM;
            }
            else
                UnitFactor = 1.0f;
        	m_PlatformExtents[0] = m_Config.global.BuildExtentX * UnitFactor;
            m_PlatformExtents[1] = m_Config.global.BuildExtentY * UnitFactor;
            m_PlatformExtents[2] = m_Config.global.BuildExtentZ * UnitFactor;

            m_WorkVolumeMin[0] = 0.0f;
            m_WorkVolumeMin[1] = 0.0f;
            m_WorkVolumeMin[2] = 0.0f;
            m_WorkVolumeMax[0] = m_Config.global.BuildExtentX * UnitFactor;
            m_WorkVolumeMax[1] = m_Config.global.BuildExtentY * UnitFactor;
            m_WorkVolumeMax[2] = m_Config.global.BuildExtentZ * UnitFactor;
            m_WorkVolumeCenter[0] = (m_WorkVolumeMax[0] + m_WorkVolumeMin[0]) / 2.0f;
            m_WorkVolumeCenter[1] = (m_WorkVolumeMax[1] + m_WorkVolumeMin[1]) / 2.0f;
            m_WorkVolumeCenter[2] = (m_WorkVolumeMax[2] + m_WorkVolumeMin[2]) / 2.0f;
            // WithWorkVolume starts equal to the platform box and is widened only by
            // ComputeAllTheExtents.
            m_WithWorkVolumeMin[0] = m_WorkVolumeMin[0];
            m_WithWorkVolumeMin[1] = m_WorkVolumeMin[1];
            m_WithWorkVolumeMin[2] = m_WorkVolumeMin[2];
            m_WithWorkVolumeMax[0] = m_WorkVolumeMax[0];
            m_WithWorkVolumeMax[1] = m_WorkVolumeMax[1];
            m_WithWorkVolumeMax[2] = m_WorkVolumeMax[2];
            
        }
        private float[] m_WorkVolumeMin = new float[3];
        private float[] m_WorkVolumeMax = new float[3];
        private float[] m_WorkVolumeCenter = new float[3];
        private float[] m_WithWorkVolumeMin = new float[3];
        private float[] m_WithWorkVolumeMax = new float[3];       
        public float[] m_PlatformExtents= new float[3];        
        private float[] m_AllPartsCenter= new float[3];        
        private float[] m_WithWorkVolumeCenter= new float[3];
        public float[] m_AllPartsMin= new float[3];
        public float[] m_AllPartsMax= new float[3];

        public float IN_MM = 25.4f;                  //Conversion factor for inches to milimeters.        
        private float m_UnitFactor = 1.0f;              //unit for measurement
        public ArrayList ModelList = new ArrayList(); // List of Model's added to the workspace.
        public ArrayList NumbersList = new ArrayList(); // List of CorrectionNumber sets from the file.
       

        public Platform(Config Config)
        {
            //initializes all the platform aspects
            m_Config = Config;
            SetWorkingVolume(m_Config.global.DefaultUnits);
        }
        public float[] WithWorkVolumeCenter
        {
            get { return m_WithWorkVolumeCenter; }
        }
        public float[] AllPartsCenter
        {
            get { return m_AllPartsCenter; }
        }
        public float[] WithWorkVolumeMax
        {
            get { return m_WithWorkVolumeMax; }
        }
        public float[] WithWorkVolumeMin
        {
            get { return m_WithWorkVolumeMin; }
        }
        public float[] AllPartsMax
        {
            get { return m_AllPartsMax; }
        }
        public float[] AllPartsMin
        {
            get { return m_AllPartsMin; }
        }
        private Config m_Config = null;
        /// <summary>
        /// Reads m_PlatformExtents, so the unit set by SetWorkingVolume applies here. Model extents
        /// must be in that same unit.
        /// </summary>
        public void ComputeAllTheExtents()
        {
            /*extent m_AllPartsMin is computed considering all parts on platform
             * extent m_WorkVolume is the platform size
             * extent m_WithWorkVolumeMin is the work working volume and any models that may be larger
             * or below the working volume
             * extent m_WithWorkVolumeMax same as m_WithWorkVolumeMin but for the maximum value
             * center are the center of these boxes
             */
            if (ModelList.Count > 0) //First, get the size of the boxes
            {
                m_AllPartsMin[0] = m_AllPartsMin[1] = m_AllPartsMin[2] = TD_INFINIT;
                m_AllPartsMax[0] = m_AllPartsMax[1] = m_AllPartsMax[2] = -TD_INFINIT;
            }
            else
            {
                // With no models, the parts box collapses to the origin. This lies inside
                // 0..extent, so it never widens WithWorkVolume, and AllPartsCenter becomes 0.
                m_AllPartsMin[0] = m_AllPartsMin[1] = m_AllPartsMin[2] = 0.0f;
                m_AllPartsMax[0] = m_AllPartsMax[1] = m_AllPartsMax[2] = 0.0f;
            }
            //Compute overall extent of all the models
            foreach (Model M in ModelList)
            {
                for (int i = 0; i < 3; i++)
                {
                    if (M.MinExtents[i] < AllPartsMin[i])
                        AllPartsMin[i] = M.MinExtents[i];
                    if (M.MaxExtents[i] > AllPartsMax[i])
                        AllPartsMax[i] = M.MaxExtents[i];
                }
            }
            //set the working volume to the platform extents
            m_WorkVolumeMin[0] = 0.0f;
            m_WorkVolumeMin[1] = 0.0f;
            m_WorkVolumeMin[2] = 0.0f;
            m_WorkVolumeMax[0] = m_PlatformExtents[0];
            m_WorkVolumeMax[1] = m_PlatformExtents[1];
            m_WorkVolumeMax[2] = m_PlatformExtents[2];
            m_WorkVolumeCenter[0] = (m_WorkVolumeMax[0] + m_WorkVolumeMin[0]) / 2.0f;
            m_WorkVolumeCenter[1] = (m_WorkVolumeMax[1] + m_WorkVolumeMin[1]) / 2.0f;
            m_WorkVolumeCenter[2] = (m_WorkVolumeMax[2] + m_WorkVolumeMin[2]) / 2.0f;
            //The extent for the WithWorkVolume equals the working volume
            m_WithWorkVolumeMin[0] = m_WorkVolumeMin[0];
            m_WithWorkVolumeMin[1] = m_WorkVolumeMin[1];
            m_WithWorkVolumeMin[2] = m_WorkVolumeMin[2];
            m_WithWorkVolumeMax[0] = m_WorkVolumeMax[0];
            m_WithWorkVolumeMax[1] = m_WorkVolumeMax[1];
            m_WithWorkVolumeMax[2] = m_WorkVolumeMax[2];

            //if models are larger than platform then increase the extents for WithWorkVolume
            for (int i = 0; i < 3; i++)
            {
                // This grows the box to cover parts that are outside the platform. For example, a
                // platform X of 0..254 with parts at -10..300 gives a WithWorkVolume of -10..300.
                if (m_AllPartsMin[i] < m_WithWorkVolumeMin[i])
                    m_WithWorkVolumeMin[i] = m_AllPartsMin[i];
                if (m_AllPartsMax[i] > m_WithWorkVolumeMax[i])
                    m_WithWorkVolumeMax[i] = m_AllPartsMax[i];
            }
            for (int i = 0; i < 3; i++)
            {
                m_AllPartsCenter[i] = (m_AllPartsMin[i] + m_AllPartsMax[i]) / 2.0f;
                m_WithWorkVolumeCenter[i] = (m_WithWorkVolumeMax[i] + m_WithWorkVolumeMin[i]) / 2.0f;
            }
        }
    }
}
