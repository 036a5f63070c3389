/*
 * Writes one tetrahedron as binary and as ASCII STL into a temp folder and loads it through
 * Model.ReadSTL, which returns "OK" or an error text. The tests then check the triangle count,
 * extents and volume, and that a failed read keeps the triangles already loaded. They also check
 * that a binary read stops at the end of one body in a stream. Other tests follow the extents
 * through the model's matrix list, round-trip a transformed model through WriteSTL, and check the
 * platform range check and the slicer parameter file.
 */
using System.IO;
using System.Linq;
using System.Text;
using Norvirex;
using Xunit;

public class ModelTests
{
    // An outward-facing tetrahedron spanning (0,0,0)..(10,20,30); its volume is 1000.
    static readonly float[][] Faces =
    {
        new float[] { 0, 0, 0, 0, 20, 0, 10, 0, 0 },
        new float[] { 0, 0, 0, 10, 0, 0, 0, 0, 30 },
        new float[] { 0, 0, 0, 0, 0, 30, 0, 20, 0 },
        new float[] { 10, 0, 0, 0, 20, 0, 0, 0, 30 },
    };

    static string Tmp(string name)
    {
        string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "NorvirexModelTests")).FullName;
        return Path.Combine(dir, name);
    }

    /// <summary>
    /// Binary layout: an 80-byte header, an int count, then 50 bytes per facet (12 floats and a
    /// ushort), so 84 + 4 × 50 = 284 bytes.
    /// </summary>
    static byte[] Binary()
    {
        var s = new MemoryStream();
        var w = new BinaryWriter(s);
        w.Write(new byte[80]);
        w.Write(Faces.Length);
        foreach (float[] f in Faces)
        {
            // The three leading zeros are the facet normal, followed by the nine vertex
            // coordinates.
            w.Write(new float[3].Concat(f).SelectMany(System.BitConverter.GetBytes).ToArray());
            w.Write((ushort)0);
        }
        return s.ToArray();
    }

    static string Ascii()
    {
        var b = new StringBuilder("solid tet\n");
        foreach (float[] f in Faces)
            b.Append("facet normal 0 0 0\nouter loop\n")
             .Append(string.Concat(Enumerable.Range(0, 3).Select(i => $"vertex {f[3 * i]} {f[3 * i + 1]} {f[3 * i + 2]}\n")))
             .Append("endloop\nendfacet\n");
        return b.Append("endsolid tet\n").ToString();
    }

    static Model New() => new Model(new float[3], 0.2f, MODEL_TYPE.STL, 1);

    static Model Load(bool ascii = false)
    {
        string p = Tmp(ascii ? "tet_a.stl" : "tet_b.stl");
        if (ascii) File.WriteAllText(p, Ascii()); else File.WriteAllBytes(p, Binary());
        Model m = New();
        Assert.Equal("OK", m.ReadSTL(p));
        return m;
    }

    static void AssertExtents(Model m, params float[] e)
    {
        for (int k = 0; k < 3; k++)
        {
            Assert.Equal(e[k], m.MinExtents[k], 3);
            Assert.Equal(e[k + 3], m.MaxExtents[k], 3);
        }
    }

    [Theory, InlineData(true), InlineData(false)]
    public void ReadSTL_ReadsAsciiAndBinary(bool ascii)
    {
        Model m = Load(ascii);
        Assert.Equal(4, m.count);
        AssertExtents(m, 0, 0, 0, 10, 20, 30);
        Assert.Equal(1000f, m.Volume, 2);
    }

    [Theory]
    [InlineData("solid x facet normal 0 0 1 outer loop vertex 0 0 abc vertex 1 0 0 vertex 0 1 0 endloop endfacet endsolid")]
    [InlineData("solid x facet normal 0 0 1 outer loop vertex 0 0 0 vertex 1 0 0 endloop endfacet endsolid")]
    [InlineData("solid x endsolid")]
    [InlineData("not an stl")]
    public void ReadSTL_BadFileReturnsTheErrorAndKeepsTheModel(string text)
    {
        // A good model is loaded first, so the test can check that a failed read leaves its 4
        // triangles in place. The cases are a non-numeric coordinate, a facet with two vertices, a
        // solid without facets, and text with no solid keyword.
        Model m = Load();
        string p = Tmp("bad.stl");
        File.WriteAllText(p, text);
        string result = m.ReadSTL(p);
        Assert.NotEqual("OK", result);
        Assert.NotEmpty(result);
        Assert.Equal(4, m.count);
    }

    [Fact]
    public void ReadBinarySTL_ReadsOneBodyFromTheStreamAndRejectsATruncatedOne()
    {
        byte[] one = Binary();
        var s = new MemoryStream();
        s.Write(one, 0, one.Length);
        // A second copy, cut 10 bytes short, follows the first in the same stream.
        s.Write(one, 0, one.Length - 10);
        s.Position = 0;
        Model m = New();
        Assert.Equal("OK", m.ReadBinarySTL(ref s));
        // The first read must stop exactly after one body (284 bytes), which leaves the cut copy
        // for the second read to reject.
        Assert.Equal(one.Length, s.Position);
        Assert.NotEqual("OK", m.ReadBinarySTL(ref s));
    }

    [Fact]
    public void Transforms_MoveTheExtents()
    {
        Model m = Load();
        m.RelativeTranslate(5, -5);
        AssertExtents(m, 5, -5, 0, 15, 15, 30);
        m.XYZScaleParts(2, 2, 2);                   // about the base centre (10, 5, 0)
        // About (10,5,0): x gives 10 + 2(5 − 10) = 0 to 20, y gives 5 + 2(−5 − 5) = −15 to 25, z
        // gives 0 to 60.
        AssertExtents(m, 0, -15, 0, 20, 25, 60);
        m.RemoveMatrixTail();
        // Dropping the last matrix undoes only the scale, so the translated box comes back.
        AssertExtents(m, 5, -5, 0, 15, 15, 30);
        m.RotateAboutExtentsCenter(0, 0, 90, 1, 1, 1);
        // The 20 and 10 spans swap about the unchanged centre (10,5): x runs 0..20 and y runs
        // 0..10.
        AssertExtents(m, 0, 0, 0, 20, 10, 30);
        m.ApplyModelMatrix();
        m.ResetMatrixList();
        // Once the matrix is applied to the vertices, clearing the list no longer changes the
        // extents.
        AssertExtents(m, 0, 0, 0, 20, 10, 30);
        m.AbsoluteTranslate(1, 2, 3);
        AssertExtents(m, 1, 2, 3, 21, 12, 33);
        m.ResetMatrixList();
        // The reset discards only the absolute move, because the earlier rotation is already in
        // the vertices.
        AssertExtents(m, 0, 0, 0, 20, 10, 30);
    }

    [Fact]
    public void WriteSTL_ThenReadSTL_GivesTheTransformedTriangles()
    {
        Model m = Load();
        m.RotateAboutExtentsCenter(90, 0, 0, 1, 1, 1);
        m.RelativeTranslate(1, 2, 3);
        string p = Tmp("out.stl");
        Assert.Equal("OK", m.WriteSTL(p));
        Model back = New();
        Assert.Equal("OK", back.ReadSTL(p));
        // The file holds transformed vertices, so m's matrix is applied before the compare.
        m.ApplyModelMatrix();
        Assert.Equal(m.count, back.count);
        for (int i = 0; i < m.count; i++)
            for (int j = 0; j < 3; j++)
            {
                Assert.Equal(m.Triangles[i].Vertices[j].x, back.Triangles[i].Vertices[j].x, 4);
                Assert.Equal(m.Triangles[i].Vertices[j].y, back.Triangles[i].Vertices[j].y, 4);
                Assert.Equal(m.Triangles[i].Vertices[j].z, back.Triangles[i].Vertices[j].z, 4);
            }
        Assert.Equal(1f, back.Triangles[0].normal.y, 4);  // the bottom face now faces +Y
    }

    [Fact]
    public void RangeChecktoPlatform_InsideOutsideAndTooLarge()
    {
        Model m = Load();
        float scale = 1f;
        Assert.Equal(0, m.RangeChecktoPlatform(new float[] { 100, 100, 100 }, ref scale));
        m.RelativeTranslate(95, 0);
        // x now reaches 105 and exceeds 100, which gives 1 and leaves scale unchanged.
        Assert.Equal(1, m.RangeChecktoPlatform(new float[] { 100, 100, 100 }, ref scale));
        Assert.Equal(1f, scale);
        // 20 exceeds 15 and 30 exceeds 27, which gives 2; scale is the smaller ratio, min(15/20,
        // 27/30) = 0.75.
        Assert.Equal(2, m.RangeChecktoPlatform(new float[] { 100, 15, 27 }, ref scale));
        Assert.Equal(0.75f, scale, 4);
    }

    [Fact]
    public void CreateSliceParamsFile_NamesTheSlicerFilesAndWritesTheSettings()
    {
        Model m = New();
        m.LayerThickness = 0.25f;
        m.CreateRaft = false;
        string work = Tmp("part_norvirex.stl"), b = Tmp("part_norvirex");
        Assert.Equal("OK", m.CreateSliceParamsFile(work, MODEL_TYPE.STL_SUPPORTS));
        // The three slicer names replace ".stl" in the work file name with .crg, .sli and .msg.
        Assert.Equal(new[] { b + ".crg", b + ".sli", b + ".msg" }, new[] { m.crgFileName, m.sliFileName, m.sliMessageFileName });
        string[] lines = File.ReadAllLines(m.crgFileName);
        foreach (string l in new[] { "input=" + work, "output=" + b + ".sli", "messages=" + b + ".msg", "type=STL_SUPPORTS", "layer_thickness=0.25", "raft=False" })
            Assert.Contains(l, lines);
    }
}
