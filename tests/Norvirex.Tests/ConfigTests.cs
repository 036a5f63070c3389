/*
 * Redirects XDG_CONFIG_HOME to a temporary folder around each test, so that Config.GetAssemblyPath
 * points there. One test checks that Config.Save writes a file without the plain text of the
 * settings and that Config.Load gives the changed values back. The other checks that a missing,
 * truncated or bit-flipped file makes Load fall back to the defaults. xUnit makes a new instance
 * per test, so the constructor and Dispose run around every test.
 */
using System;
using System.IO;
using System.Text;
using Norvirex;
using Xunit;

public class ConfigTests : IDisposable
{
    /// <summary>
    /// Per-test home folder; the constructor wipes it and Dispose deletes it.
    /// </summary>
    readonly string m_Home = Path.Combine(Path.GetTempPath(), "NorvirexConfigTests");
    /// <summary>
    /// Kept so Dispose can put back the caller's value, including null when it was unset.
    /// </summary>
    readonly string m_OldHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");

    // Mono takes ApplicationData from XDG_CONFIG_HOME, so the user's own configuration is never touched.
    public ConfigTests()
    {
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", m_Home);
        // A throwing constructor leaves no instance for xUnit to dispose, so Dispose is called by
        // hand first to restore the variable.
        if (!Config.GetAssemblyPath().StartsWith(m_Home))
        {
            Dispose();
            throw new InvalidOperationException("ApplicationData is not redirected: " + Config.GetAssemblyPath());
        }
        // Deletes leftovers from an earlier run, so every file read is one this test wrote.
        if (Directory.Exists(m_Home))
            Directory.Delete(m_Home, true);
        Directory.CreateDirectory(Path.Combine(m_Home, "Cube"));
    }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", m_OldHome);
        if (Directory.Exists(m_Home))
            Directory.Delete(m_Home, true);
    }

    /// <summary>
    /// Must match the path Save writes to, since the tests read and overwrite the raw bytes there.
    /// </summary>
    static string FileName => Config.GetAssemblyPath() + "\\Configuration.xml";

    [Fact]
    public void Save_ThenLoad_GivesBackTheChangedSettingsEnciphered()
    {
        var c = new Config();
        c.global.DefaultUnits = Units.Inch;
        c.global.Material = MATERIAL.PLA;
        c.global.BkgrndColor = new NorvirexColor(1, 2, 3);
        c.PLA.Solid.CUBE_LAYER_THICKNESS = 0.25f;
        c.CurrentPrintMode.SupportStyleFile = "x.srg";
        // Appending n letters from 0 to 7 changes the plaintext length through every remainder, so
        // each padding case goes through a Save and Load round trip.
        for (int n = 0; n < 8; n++)                 // every padding to the 8-byte Blowfish block
        {
            c.global.NetworkName = "cube" + new string('n', n);
            Assert.True(c.Save());
            // The raw file must not contain the network name as readable UTF-8.
            Assert.DoesNotContain("cube", Encoding.UTF8.GetString(File.ReadAllBytes(FileName)));
            Config b = Config.Load();
            Assert.Equal(c.global.NetworkName, b.global.NetworkName);
            Assert.Equal(Units.Inch, b.global.DefaultUnits);
            Assert.Equal(MATERIAL.PLA, b.global.Material);
            Assert.Equal(3, b.global.BkgrndColor.blue);
            Assert.Equal(0.25f, b.PLA.Solid.CUBE_LAYER_THICKNESS);
            Assert.Equal("x.srg", b.CurrentPrintMode.SupportStyleFile);
        }
    }

    [Theory, InlineData("missing"), InlineData("short"), InlineData("garbled")]
    public void Load_MissingOrDamagedFile_GivesTheDefaults(string damage)
    {
        var c = new Config();
        c.global.DefaultUnits = Units.Inch;
        c.ABS.Hollow.CUBE_LAYER_THICKNESS = 0.3f;
        Assert.True(c.Save());
        byte[] data = File.ReadAllBytes(FileName);
        // Flips bits in the ninth saved byte; only the "garbled" case writes these bytes back.
        data[8] ^= 0x55;
        if (damage == "missing")
            File.Delete(FileName);
        else if (damage == "short")
            File.WriteAllBytes(FileName, new byte[3]);
        else
            File.WriteAllBytes(FileName, data);
        Config d = Config.Load();
        // Units.MM and 0.2 are the values Load is expected to give when it cannot read the file,
        // not the Inch and 0.3 that were saved.
        Assert.Equal(Units.MM, d.global.DefaultUnits);
        Assert.Equal(0.2f, d.ABS.Hollow.CUBE_LAYER_THICKNESS);
    }
}
