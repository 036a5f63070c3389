/*
 * Builds a Platform from a Config with a 6 × 5 × 4 build extent and checks three things.
 * SetWorkingVolume scales the extent by the unit factor. ComputeAllTheExtents boxes all loaded
 * models and widens the working volume to the platform plus anything outside it.
 * CubeFileMaterialName puts a material name in place of the file extension.
 */
using System.IO;
using Norvirex;
using Xunit;

public class PlatformTests
{
    // A platform of 6 x 5 x 4 inches.
    static Platform New(Units units)
    {
        var c = new Config();
        c.global.BuildExtentX = 6;
        c.global.BuildExtentY = 5;
        c.global.BuildExtentZ = 4;
        c.global.DefaultUnits = units;
        return new Platform(c);
    }

    static Model Triangle(string vertices)
    {
        string p = Path.Combine(Path.GetTempPath(), "NorvirexPlatformTests.stl");
        // The commas split the argument into the three vertex entries of a single facet.
        File.WriteAllText(p, "solid t facet normal 0 0 1 outer loop vertex " + vertices.Replace(",", " vertex ") + " endloop endfacet endsolid");
        var m = new Model(new float[3], 0.2f, MODEL_TYPE.STL, 1);
        Assert.Equal("OK", m.ReadSTL(p));
        return m;
    }

    static void AssertBox(float[] v, float x, float y, float z)
    {
        // Exact float equality, so the expected values must be exactly representable results.
        Assert.Equal(new[] { x, y, z }, v);
    }

    [Theory, InlineData(Units.Inch, 1f), InlineData(Units.MM, 25.4f)]
    public void SetWorkingVolume_TakesTheBuildExtentInInchesOrMillimetres(Units units, float f)
    {
        // Starting from the other unit means SetWorkingVolume has to apply the unit it is given
        // and not the one already in the config.
        Platform p = New(units == Units.MM ? Units.Inch : Units.MM);
        p.SetWorkingVolume(units);
        Assert.Equal(f, p.UnitFactor);
        AssertBox(p.PlatformExtents, 6 * f, 5 * f, 4 * f);
        AssertBox(p.WithWorkVolumeMin, 0, 0, 0);
        AssertBox(p.WithWorkVolumeMax, 6 * f, 5 * f, 4 * f);
    }

    [Fact]
    public void ComputeAllTheExtents_CoversAllModelsAndWidensTheVolumeForPartsOffThePlatform()
    {
        Platform p = New(Units.Inch);
        p.ModelList.Add(Triangle("1 1 0, 2 1 0, 1 2 1"));
        p.ModelList.Add(Triangle("-1 3 0, 0 4 0, -1 4 5"));
        p.ComputeAllTheExtents();
        AssertBox(p.AllPartsMin, -1, 1, 0);
        AssertBox(p.AllPartsMax, 2, 4, 5);
        // The parts span x −1..2, y 1..4 and z 0..5, so the centre is (0.5, 2.5, 2.5).
        AssertBox(p.AllPartsCenter, 0.5f, 2.5f, 2.5f);
        AssertBox(p.WithWorkVolumeMin, -1, 0, 0);
        // The union with the platform box (0..6, 0..5, 0..4) widens x down to −1 and z up to 5.
        AssertBox(p.WithWorkVolumeMax, 6, 5, 5);
        AssertBox(p.WithWorkVolumeCenter, 2.5f, 2.5f, 2.5f);

        p.ModelList.Clear();
        p.ComputeAllTheExtents();
        // With no models, the parts box collapses to zero and the working volume falls back to the
        // platform itself.
        AssertBox(p.AllPartsMin, 0, 0, 0);
        AssertBox(p.AllPartsMax, 0, 0, 0);
        AssertBox(p.WithWorkVolumeMin, 0, 0, 0);
        AssertBox(p.WithWorkVolumeMax, 6, 5, 4);
        AssertBox(p.WithWorkVolumeCenter, 3, 2.5f, 2);
    }

    /// <summary>
    /// Type 0 gives ABS and 1 gives PLA. Only the last extension is dropped, and a name without one
    /// is kept whole.
    /// </summary>
    [Theory, InlineData("part.stl", 0, "partABS.cube"), InlineData("my.part.stl", 1, "my.partPLA.cube"), InlineData("part", 0, "partABS.cube")]
    public void CubeFileMaterialName_ReplacesTheExtensionByTheMaterial(string name, int type, string expected)
    {
        Assert.Equal(expected, New(Units.MM).CubeFileMaterialName(name, type));
    }
}
