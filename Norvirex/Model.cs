using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace Norvirex
{
    /// <summary>
    /// One part on the platform: its STL triangles, the transforms not yet built into them, its
    /// extents and the print settings it carries. Transforms are kept as a list of matrices whose
    /// product is CurrentMatrix (the latest one acts last); ApplyModelMatrix builds that product
    /// into the triangles and ResetMatrixList then clears the list.
    /// </summary>
    public class Model
    {
        public float IN_MM = 25.4f;                  //Conversion factor for inches to milimeters.

        // The mesh as read from the STL file (80 header bytes, triangle count, triangles).
        public int m_NumberOfTriangles = 0;
        public Triangle[] m_Triangles = new Triangle[0];
        public byte[] m_header = new byte[80];

        private int m_ModelID;
        private MODEL_TYPE m_ModelType;
        private List<ModelMatrix> m_MatrixList = new List<ModelMatrix>();
        private ModelMatrix m_CurrentMatrix = new ModelMatrix();
        private float[] m_MinExtents = new float[3];
        private float[] m_MaxExtents = new float[3];
        private ArrayList m_DRMList = new ArrayList();

        // Slack allowed by RangeChecktoPlatform for float rounding at the platform edges.
        private const float RANGE_TOLERANCE = 0.001f;

        // Files
        public string ModelName = "";
        public string ModelNameOnly = "";
        public string ModelWorkName = "";
        public string sliFileName = "";
        public string sliMessageFileName = "";
        public string crgFileName = "";

        // Display and state
        public float[] ModelColor;
        public float[] ModelSelectColor = new float[] { 1.0f, 1.0f, 0.0f, 1.0f };   // the selection yellow
        public uint StartDisplayList = 0;
        public uint EndDisplayList = 0;
        public bool Selected = false;
        public bool CreationFile = false;
        public bool ModifiedState = false;
        public bool ModifiedExtentState = false;
        public Units ModelUnits = Units.MM;
        public double Progress = 0.0;               // percent of the current read or write

        // Orientation and scale as shown in the Orient and Scale dialog
        public float Scale = 1.0f;
        public float RotateX = 0.0f;
        public float RotateY = 0.0f;
        public float RotateZ = 0.0f;
        public float TranslateX = 0.0f;
        public float TranslateY = 0.0f;
        public float unitScale = 1.0f;              // factor applied to convert the file's units

        // Print settings carried per model
        public bool OverrideConfigurationParams = false;
        public bool CreateRaft = true;
        public bool CreateSupports = true;
        public bool RandomizeBoundaries = false;
        public bool NewComp = false;
        public bool NewRetraction = false;
        public float LayerThickness;
        public float SupportAngle = 30.0f;
        public int MultipleBorders = 1;
        public float MultipleBorderOffset = 0.4f;
        public int NumberOfSkins = 2;
        public float LineWidthCompensation = 0.0f;
        public float HatchRetraction = 0.0f;
        public float FillRetraction = 0.0f;
        public float FillSpacing = 0.0f;
        public float FillMinimum = 0.0f;
        public float FillDownSpacing = 0.0f;
        public float FillDownAngle = 0.0f;

        /// <summary>
        /// The colour is kept with an alpha of 1, as OpenGL materials take four values.
        /// </summary>
        public Model(float[] color, float layerThickness, MODEL_TYPE type, int id)
        {
            ModelColor = new float[] { color[0], color[1], color[2], 1.0f };
            LayerThickness = layerThickness;
            m_ModelType = type;
            m_ModelID = id;
        }

        public int ModelID
        {
            get { return m_ModelID; }
        }

        public MODEL_TYPE ModelType
        {
            get { return m_ModelType; }
        }

        public Triangle[] Triangles
        {
            get { return m_Triangles; }
        }

        public int count
        {
            get { return m_NumberOfTriangles; }
        }

        // Support generation writes these beside the work file before slicing begins.
        public string CTLFileName
        {
            get { return Path.ChangeExtension(ModelWorkName, ".ctl"); }
        }

        public string ODFFileName
        {
            get { return Path.ChangeExtension(ModelWorkName, ".odf"); }
        }

        public ModelMatrix CurrentMatrix
        {
            get { return m_CurrentMatrix; }
        }

        #region Extents

        public float[] MinExtents { get { return m_MinExtents; } }
        public float[] MaxExtents { get { return m_MaxExtents; } }
        public float MinExtentX { get { return m_MinExtents[0]; } }
        public float MinExtentY { get { return m_MinExtents[1]; } }
        public float MinExtentZ { get { return m_MinExtents[2]; } }
        public float MaxExtentX { get { return m_MaxExtents[0]; } }
        public float MaxExtentY { get { return m_MaxExtents[1]; } }
        public float MaxExtentZ { get { return m_MaxExtents[2]; } }
        public float ExtentX { get { return m_MaxExtents[0] - m_MinExtents[0]; } }
        public float ExtentY { get { return m_MaxExtents[1] - m_MinExtents[1]; } }
        public float ExtentZ { get { return m_MaxExtents[2] - m_MinExtents[2]; } }
        public float CenterX { get { return (m_MaxExtents[0] + m_MinExtents[0]) / 2.0f; } }
        public float CenterY { get { return (m_MaxExtents[1] + m_MinExtents[1]) / 2.0f; } }
        public float CenterZ { get { return (m_MaxExtents[2] + m_MinExtents[2]) / 2.0f; } }

        /// <summary>
        /// Enclosed volume of the placed mesh: the sum of the signed tetrahedra each triangle forms
        /// with the origin. Only a closed mesh gives a meaningful value.
        /// </summary>
        public float Volume
        {
            get
            {
                double volume = 0.0;
                float[] p0 = new float[3], p1 = new float[3], p2 = new float[3];
                for (int i = 0; i < m_NumberOfTriangles; i++)
                {
                    TransformedVertex(m_Triangles[i].Vertices[0], p0);
                    TransformedVertex(m_Triangles[i].Vertices[1], p1);
                    TransformedVertex(m_Triangles[i].Vertices[2], p2);
                    volume += (double)p0[0] * (p1[1] * p2[2] - p1[2] * p2[1])
                            - (double)p0[1] * (p1[0] * p2[2] - p1[2] * p2[0])
                            + (double)p0[2] * (p1[0] * p2[1] - p1[1] * p2[0]);
                }
                return (float)Math.Abs(volume / 6.0);
            }
        }

        /// <summary>
        /// Extents of the triangles as placed by CurrentMatrix. A model without triangles gets
        /// zero extents.
        /// </summary>
        public void ComputeExtents()
        {
            float[] p = new float[3];
            for (int k = 0; k < 3; k++)
            {
                m_MinExtents[k] = (m_NumberOfTriangles > 0) ? float.MaxValue : 0.0f;
                m_MaxExtents[k] = (m_NumberOfTriangles > 0) ? -float.MaxValue : 0.0f;
            }
            for (int i = 0; i < m_NumberOfTriangles; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    TransformedVertex(m_Triangles[i].Vertices[j], p);
                    for (int k = 0; k < 3; k++)
                    {
                        if (p[k] < m_MinExtents[k])
                            m_MinExtents[k] = p[k];
                        if (p[k] > m_MaxExtents[k])
                            m_MaxExtents[k] = p[k];
                    }
                }
            }
        }

        /// <summary>
        /// The platform runs from 0 to platformExtents on each axis. Returns 0 when the model lies
        /// inside it, 2 when the model is larger than the platform (scale then receives the factor
        /// that makes it fit), and 1 when it fits but lies outside the platform extents.
        /// </summary>
        public int RangeChecktoPlatform(float[] platformExtents, ref float scale)
        {
            ComputeExtents();
            float fitScale = 1.0f;
            bool tooLarge = false;
            for (int k = 0; k < 3; k++)
            {
                float size = m_MaxExtents[k] - m_MinExtents[k];
                if (size > platformExtents[k] + RANGE_TOLERANCE)
                {
                    tooLarge = true;
                    fitScale = Math.Min(fitScale, platformExtents[k] / size);
                }
            }
            if (tooLarge)
            {
                scale = fitScale;
                return 2;
            }
            for (int k = 0; k < 3; k++)
            {
                if (m_MinExtents[k] < -RANGE_TOLERANCE || m_MaxExtents[k] > platformExtents[k] + RANGE_TOLERANCE)
                    return 1;
            }
            return 0;
        }

        #endregion // Extents

        #region Transforms

        public void RelativeTranslate(double x, double y)
        {
            RelativeTranslate(x, y, 0.0);
        }

        /// <summary>
        /// Adds a move; the extents move with it.
        /// </summary>
        public void RelativeTranslate(double x, double y, double z)
        {
            ModelMatrix m = new ModelMatrix();
            m.matrixData[0, 3] = x;
            m.matrixData[1, 3] = y;
            m.matrixData[2, 3] = z;
            AddMatrix(m);
            m_MinExtents[0] += (float)x; m_MaxExtents[0] += (float)x;
            m_MinExtents[1] += (float)y; m_MaxExtents[1] += (float)y;
            m_MinExtents[2] += (float)z; m_MaxExtents[2] += (float)z;
        }

        /// <summary>
        /// Moves the model so that its minimum extents corner lands on (x, y, z). It uses the
        /// extents as they stand, so callers compute them first.
        /// </summary>
        public void AbsoluteTranslate(double x, double y, double z)
        {
            RelativeTranslate(x - m_MinExtents[0], y - m_MinExtents[1], z - m_MinExtents[2]);
        }

        /// <summary>
        /// Scales each axis about the centre of the model's base (X and Y centre, lowest Z), so a
        /// part standing on the platform stays on it.
        /// </summary>
        public void XYZScaleParts(double sx, double sy, double sz)
        {
            ComputeExtents();
            double[] s = { sx, sy, sz };
            double[] pivot = { CenterX, CenterY, m_MinExtents[2] };
            ModelMatrix m = new ModelMatrix();
            for (int k = 0; k < 3; k++)
            {
                m.matrixData[k, k] = s[k];
                m.matrixData[k, 3] = pivot[k] - s[k] * pivot[k];
            }
            AddMatrix(m);
            ComputeExtents();
        }

        /// <summary>
        /// Rotates by the given degrees about X, then Y, then Z. The pivot is the extents centre,
        /// each coordinate multiplied by its factor (1, 1, 1 is the centre itself).
        /// </summary>
        public void RotateAboutExtentsCenter(double rotX, double rotY, double rotZ, double factorX, double factorY, double factorZ)
        {
            ComputeExtents();
            double[] pivot = { CenterX * factorX, CenterY * factorY, CenterZ * factorZ };
            ModelMatrix r = AxisRotation(2, rotZ) * AxisRotation(1, rotY) * AxisRotation(0, rotX);
            for (int k = 0; k < 3; k++)
            {
                r.matrixData[k, 3] = pivot[k] - (r.matrixData[k, 0] * pivot[0] + r.matrixData[k, 1] * pivot[1] + r.matrixData[k, 2] * pivot[2]);
            }
            AddMatrix(r);
            ComputeExtents();
        }

        /// <summary>
        /// Builds CurrentMatrix into the triangles and recomputes their normals. The matrix list is
        /// left as it is; callers clear it with ResetMatrixList.
        /// </summary>
        public void ApplyModelMatrix()
        {
            for (int i = 0; i < m_NumberOfTriangles; i++)
            {
                m_Triangles[i] = TransformedTriangle(m_Triangles[i]);
            }
        }

        /// <summary>
        /// Drops every transform not yet built into the triangles.
        /// </summary>
        public void ResetMatrixList()
        {
            m_MatrixList.Clear();
            m_CurrentMatrix = new ModelMatrix();
            ComputeExtents();
        }

        /// <summary>
        /// Drops the last transform added, e.g. the shrink scaling applied for a print.
        /// </summary>
        public void RemoveMatrixTail()
        {
            if (m_MatrixList.Count == 0)
                return;
            m_MatrixList.RemoveAt(m_MatrixList.Count - 1);
            m_CurrentMatrix = new ModelMatrix();
            foreach (ModelMatrix m in m_MatrixList)
                m_CurrentMatrix = m * m_CurrentMatrix;
            ComputeExtents();
        }

        private void AddMatrix(ModelMatrix m)
        {
            m_MatrixList.Add(m);
            m_CurrentMatrix = m * m_CurrentMatrix;
            ModifiedState = true;
            ModifiedExtentState = true;
        }

        private static ModelMatrix AxisRotation(int axis, double degrees)
        {
            ModelMatrix m = new ModelMatrix();
            double a = degrees * Math.PI / 180.0;
            int i = (axis + 1) % 3, j = (axis + 2) % 3;
            m.matrixData[i, i] = Math.Cos(a);
            m.matrixData[i, j] = -Math.Sin(a);
            m.matrixData[j, i] = Math.Sin(a);
            m.matrixData[j, j] = Math.Cos(a);
            return m;
        }

        private void TransformedVertex(Vertex v, float[] result)
        {
            m_CurrentMatrix.GetTransformedVertex(new float[] { v.x, v.y, v.z }, result);
        }

        /// <summary>
        /// A copy of t placed by CurrentMatrix, with its normal recomputed.
        /// </summary>
        private Triangle TransformedTriangle(Triangle t)
        {
            Triangle placed = new Triangle(t);
            float[] p = new float[3];
            for (int j = 0; j < 3; j++)
            {
                TransformedVertex(placed.Vertices[j], p);
                placed.Vertices[j] = new Vertex(p[0], p[1], p[2]);
            }
            placed.normal = placed.find_normal();
            return placed;
        }

        #endregion // Transforms

        #region Files

        /// <summary>
        /// Reads an ASCII or binary STL file. A file whose size matches the binary layout is read
        /// as binary; otherwise one that starts with "solid" is read as ASCII. Returns "OK" or the
        /// error's message; the model is changed only on success.
        /// </summary>
        public string ReadSTL(string fileName)
        {
            try
            {
                Progress = 0.0;
                byte[] data = File.ReadAllBytes(fileName);
                bool binary = (data.Length >= 84) && (84 + 50L * BitConverter.ToUInt32(data, 80) == data.Length);
                if (!binary && Encoding.ASCII.GetString(data, 0, Math.Min(data.Length, 512)).TrimStart().StartsWith("solid", StringComparison.OrdinalIgnoreCase))
                    return ReadAsciiSTL(Encoding.ASCII.GetString(data));
                MemoryStream stream = new MemoryStream(data);
                return ReadBinarySTL(ref stream);
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }

        /// <summary>
        /// Reads one binary STL (80-byte header, triangle count, 50 bytes per triangle) from the
        /// stream's position and leaves the stream just after it, so several can follow each other.
        /// </summary>
        public string ReadBinarySTL(ref MemoryStream stream)
        {
            try
            {
                Progress = 0.0;
                byte[] head = new byte[84];
                if (stream.Read(head, 0, 84) < 84)
                    throw new InvalidDataException("The STL data ends inside its header.");
                uint number = BitConverter.ToUInt32(head, 80);
                if (number == 0)
                    throw new InvalidDataException("The STL data holds no triangles.");
                if (number > (stream.Length - stream.Position) / 50)
                    throw new InvalidDataException("The STL data ends before its " + number + " triangles.");
                byte[] body = new byte[number * 50];
                stream.Read(body, 0, body.Length);
                Triangle[] triangles = new Triangle[number];
                for (int i = 0; i < number; i++)
                {
                    int o = i * 50;
                    triangles[i].normal = new Vertex(BitConverter.ToSingle(body, o), BitConverter.ToSingle(body, o + 4), BitConverter.ToSingle(body, o + 8));
                    triangles[i].Vertices = new Vertex[3];
                    for (int j = 0; j < 3; j++)
                    {
                        int v = o + 12 + j * 12;
                        triangles[i].Vertices[j] = new Vertex(BitConverter.ToSingle(body, v), BitConverter.ToSingle(body, v + 4), BitConverter.ToSingle(body, v + 8));
                    }
                    triangles[i].attribute = BitConverter.ToUInt16(body, o + 48);
                    Progress = (double)i / number * 100.0;
                }
                Array.Copy(head, m_header, 80);
                SetTriangles(triangles);
                return "OK";
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }

        /// <summary>
        /// Parses "facet normal ... outer loop vertex x3 endloop endfacet" records; the header stays
        /// zeros.
        /// </summary>
        private string ReadAsciiSTL(string text)
        {
            List<Triangle> triangles = new List<Triangle>();
            string[] words = text.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            Triangle t = new Triangle();
            t.Vertices = new Vertex[3];
            int vertices = 0;
            for (int w = 0; w < words.Length; w++)
            {
                string word = words[w].ToLowerInvariant();
                if (word == "facet")
                {
                    t = new Triangle();
                    t.Vertices = new Vertex[3];
                    vertices = 0;
                }
                else if (word == "normal" || word == "vertex")
                {
                    if (w + 3 >= words.Length || (word == "vertex" && vertices == 3))
                        throw new InvalidDataException("Malformed ASCII STL near word " + (w + 1) + ".");
                    Vertex v = new Vertex(ParseFloat(words[w + 1]), ParseFloat(words[w + 2]), ParseFloat(words[w + 3]));
                    w += 3;
                    if (word == "normal")
                        t.normal = v;
                    else
                        t.Vertices[vertices++] = v;
                }
                else if (word == "endfacet")
                {
                    if (vertices != 3)
                        throw new InvalidDataException("An ASCII STL facet has " + vertices + " vertices instead of 3.");
                    triangles.Add(t);
                }
                Progress = (double)w / words.Length * 100.0;
            }
            if (triangles.Count == 0)
                throw new InvalidDataException("The STL file holds no triangles.");
            m_header = new byte[80];
            SetTriangles(triangles.ToArray());
            return "OK";
        }

        private static float ParseFloat(string word)
        {
            float value;
            if (!float.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                throw new InvalidDataException("\"" + word + "\" is not a number.");
            return value;
        }

        private void SetTriangles(Triangle[] triangles)
        {
            m_Triangles = triangles;
            m_NumberOfTriangles = triangles.Length;
            ResetMatrixList();
            Progress = 100.0;
        }

        /// <summary>
        /// Writes the model as a binary STL with CurrentMatrix applied and the normals recomputed.
        /// Returns "OK" or the error's message.
        /// </summary>
        public string WriteSTL(string fileName)
        {
            try
            {
                Progress = 0.0;
                using (BinaryWriter bw = new BinaryWriter(File.Open(fileName, FileMode.Create)))
                {
                    bw.Write(m_header, 0, 80);
                    bw.Write(m_NumberOfTriangles);
                    for (int i = 0; i < m_NumberOfTriangles; i++)
                    {
                        Triangle t = TransformedTriangle(m_Triangles[i]);
                        bw.Write(t.normal.x); bw.Write(t.normal.y); bw.Write(t.normal.z);
                        for (int j = 0; j < 3; j++)
                        {
                            bw.Write(t.Vertices[j].x); bw.Write(t.Vertices[j].y); bw.Write(t.Vertices[j].z);
                        }
                        bw.Write(t.attribute);
                        Progress = (double)i / m_NumberOfTriangles * 100.0;
                    }
                }
                ModifiedState = false;
                ModifiedExtentState = false;
                return "OK";
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }

        /// <summary>
        /// Names the slicer's files after workName (".crg" parameters, ".sli" slices, ".msg"
        /// messages) and writes the parameter file as key=value lines from this model's slice
        /// settings. Returns "OK" or the error's message.
        /// </summary>
        public string CreateSliceParamsFile(string workName, MODEL_TYPE type)
        {
            crgFileName = Path.ChangeExtension(workName, ".crg");
            sliFileName = Path.ChangeExtension(workName, ".sli");
            sliMessageFileName = Path.ChangeExtension(workName, ".msg");
            CultureInfo ci = CultureInfo.InvariantCulture;
            try
            {
                using (StreamWriter sw = new StreamWriter(crgFileName, false, Encoding.ASCII))
                {
                    sw.WriteLine("input=" + workName);
                    sw.WriteLine("output=" + sliFileName);
                    sw.WriteLine("messages=" + sliMessageFileName);
                    sw.WriteLine("type=" + type);
                    sw.WriteLine("units=" + ModelUnits);
                    sw.WriteLine("unit_scale=" + unitScale.ToString(ci));
                    sw.WriteLine("layer_thickness=" + LayerThickness.ToString(ci));
                    sw.WriteLine("raft=" + CreateRaft);
                    sw.WriteLine("supports=" + CreateSupports);
                    sw.WriteLine("support_angle=" + SupportAngle.ToString(ci));
                    sw.WriteLine("boundaries=" + MultipleBorders);
                    sw.WriteLine("offset=" + MultipleBorderOffset.ToString(ci));
                    sw.WriteLine("numberOfSkins=" + NumberOfSkins);
                    sw.WriteLine("compensation=" + LineWidthCompensation.ToString(ci));
                    sw.WriteLine("randomize=" + RandomizeBoundaries);
                    sw.WriteLine("new_comp=" + NewComp);
                    sw.WriteLine("retraction=" + NewRetraction);
                    sw.WriteLine("hatch_retraction=" + HatchRetraction.ToString(ci));
                    sw.WriteLine("fill_retraction=" + FillRetraction.ToString(ci));
                    sw.WriteLine("fill_spacing=" + FillSpacing.ToString(ci));
                    sw.WriteLine("fill_minimum=" + FillMinimum.ToString(ci));
                    sw.WriteLine("fill_down_spacing=" + FillDownSpacing.ToString(ci));
                    sw.WriteLine("fill_down_angle=" + FillDownAngle.ToString(ci));
                }
                return "OK";
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }

        #endregion // Files

        #region DRM

        /// <summary>
        /// DRM keys read with the model from a .creation file.
        /// </summary>
        public void AddDRM(string key)
        {
            m_DRMList.Add(key);
        }

        public int GetDRMCount()
        {
            return m_DRMList.Count;
        }

        #endregion // DRM
    }
}
