/*
 * Runs the CubePrinterForm window end to end inside the test process. Each test feeds a norvirex
 * link to the form, pumps the message loop until label1 shows an expected text, and then checks
 * files in the temp folder and in the Cube folder under application data. Private members are
 * reached by reflection. A 100 ms timer closes message boxes and fills in the save dialog, and
 * some tests start CubePrinter.exe as a printer process. Models come from file URLs or a local
 * HttpListener, and each build file is checked through the options line the converter writes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using CubePrinterForm;
using Xunit;

// Drives Form1 as Program.Main starts it, on a display (run under xvfb-run -a, with MONO_IOMAP=all).
// Form1 reads Environment.GetCommandLineArgs() in its constructor; the runner's own arguments there
// give "Data count is less than 4" and stop the form, so each test puts it back in its first state and
// hands its link to SplitArgs before the first timer tick. Message boxes and the save dialog are
// answered by a timer.
public class CubePrinterFormTests : IDisposable
{
    static readonly string Here = Path.GetDirectoryName(typeof(CubePrinterFormTests).Assembly.Location);
    static readonly string CubeDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Cube");
    /// <summary>
    /// A single facet whose vertices span 10 by 20 by 5, the smallest valid ASCII STL.
    /// </summary>
    const string Stl = "solid t\nfacet normal 0 0 1\nouter loop\nvertex 0 0 0\nvertex 10 0 0\nvertex 0 20 5\nendloop\nendfacet\nendsolid t\n";

    /// <summary>
    /// Each test gets its own folder for the model, the printer's stored files and saveAs; Dispose
    /// deletes it.
    /// </summary>
    readonly string tmp = Path.Combine(Path.GetTempPath(), "cpf-" + Guid.NewGuid().ToString("N"));
    readonly List<string> messages = new List<string>();
    readonly System.Windows.Forms.Timer answer = new System.Windows.Forms.Timer { Interval = 100 };
    readonly Form1 form;
    Process printer;
    string saveAs, proposed;

    public CubePrinterFormTests()
    {
        Directory.CreateDirectory(tmp);
        File.WriteAllText(Path.Combine(tmp, "model.stl"), Stl);
        // The timer starts before the form is built, so the message box raised by the
        // constructor's argument check is answered too.
        answer.Tick += Answer;
        answer.Start();
        form = new Form1();
        // Drops that constructor message so each test sees only its own.
        messages.Clear();
    }

    public void Dispose()
    {
        if (printer != null && !printer.HasExited)
        {
            printer.Kill();
            printer.WaitForExit();
        }
        answer.Stop();
        form.Dispose();
        Directory.Delete(tmp, true);
    }

    /// <summary>
    /// Reads a non-public instance field declared on the object's runtime type; a wrong name makes
    /// GetField return null and the call fails with NullReferenceException.
    /// </summary>
    static T Get<T>(object o, string name) => (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);

    string Label => Get<Label>(form, "label1").Text;

    void SplitArgs(string[] args)
    {
        // Setting WEB_FILE_TRANSFER_SETUP first undoes the state the constructor's failed argument
        // check left behind.
        FieldInfo state = typeof(Form1).GetField("CurrentState", BindingFlags.NonPublic | BindingFlags.Instance);
        state.SetValue(form, Enum.Parse(state.FieldType, "WEB_FILE_TRANSFER_SETUP"));
        typeof(Form1).GetMethod("SplitArgs", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { args });
    }

    void Start(string link)
    {
        // Index 0 plays the program path, as in GetCommandLineArgs, and the link is
        // percent-escaped like the raw form used in BadLink_ShowsMessage.
        SplitArgs(new[] { "CubePrinterForm.exe", Uri.EscapeDataString(link) });
        form.Show();
    }

    /// <summary>
    /// Pumps the WinForms message loop on this thread so the form's timer ticks, callbacks and
    /// dialogs run, and stops once label1 matches or the time is up; the assert then reports the
    /// last text seen.
    /// </summary>
    void Pump(string label, int seconds = 30)
    {
        DateTime end = DateTime.Now.AddSeconds(seconds);
        while (Label != label && DateTime.Now < end)
        {
            Application.DoEvents();
            Thread.Sleep(10);
        }
        Assert.Equal(label, Label);
    }

    void Click(string button) => Get<Button>(form, button).PerformClick();

    // Closes message boxes (keeping their text) and fills in the save dialog with saveAs.
    void Answer(object sender, EventArgs e)
    {
        // ToList takes a copy first, because closing a form changes Application.OpenForms during
        // the loop.
        foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f != form).ToList())
        {
            // A form with a private msgbox_text field is treated as a message box, and its text is
            // kept for the asserts.
            FieldInfo text = f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
            if (text != null)
            {
                messages.Add((string)text.GetValue(f));
                f.Close();
                continue;
            }
            List<Control> all = new List<Control>();
            // The list grows while it is walked: index -1 adds the form's own controls and each
            // later index adds that control's children, which gives every control in the tree.
            for (int i = -1; i < all.Count; i++)
            {
                all.AddRange((i < 0 ? f : all[i]).Controls.Cast<Control>());
            }
            // The save dialog is recognised by a name box ending in .cube and a Save button; the
            // name it proposed is kept for the test to check.
            ComboBox name = all.OfType<ComboBox>().FirstOrDefault(c => c.Text.EndsWith(".cube"));
            Button save = all.OfType<Button>().FirstOrDefault(b => b.Text == "Save");
            if (name != null && save != null)
            {
                proposed = name.Text;
                name.Text = saveAs;
                save.PerformClick();
            }
        }
    }

    void StartPrinter(string name)
    {
        printer = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(Here, "CubePrinter.exe") + "\" -name " + name + " -type 1 -material 0 -folder \"" + tmp + "\"")
        {
            UseShellExecute = false,
            RedirectStandardOutput = true
        });
        // Blocks until the printer's first output line, which must contain "listening", so that
        // discovery can find it.
        Assert.Contains("listening", printer.StandardOutput.ReadLine());
    }

    [Fact]
    public void Link_DownloadsModelUnderItsFileName()
    {
        // file_name carries a folder part, yet the model is expected in the Cube folder under its
        // last segment only.
        Start("norvirex:url=file://" + tmp + "/model.stl|raft=true|support=false|unit=millimeters|file_name=sub/part.stl");
        Pump("Download Successful", 10);
        string part = Path.Combine(CubeDir, "part.stl");
        Assert.Equal(Stl, File.ReadAllText(part));
        File.Delete(part);
    }

    [Fact]
    public void Print_ReadsPrinterSettingsAndSendsCubeFile()
    {
        StartPrinter("TestCube");
        byte[] stl = File.ReadAllBytes(Path.Combine(tmp, "model.stl"));
        HttpListener http = new HttpListener();
        http.Prefixes.Add("http://127.0.0.1:18765/");
        http.Start();
        // A single BeginGetContext serves exactly one request with the STL bytes.
        http.BeginGetContext(ar =>
        {
            HttpListenerContext c = http.EndGetContext(ar);
            c.Response.OutputStream.Write(stl, 0, stl.Length);
            c.Response.Close();
        }, null);
        Start("norvirex:url=http://127.0.0.1:18765/model.stl|raft=false|support=true|unit=inches");
        Pump("Select Cube and Press Print");
        http.Stop();
        ListView list = Get<ListView>(form, "listView1");
        Assert.Equal("127.0.0.1\nTestCube", list.Items.Cast<ListViewItem>().Single().Text);
        list.Items[0].Selected = true;
        Click("PrintButton");
        Pump("File Transfer Successful");

        // The printer stores the file only when the Fletcher-16 checksum matched.
        string stored = Directory.GetFiles(tmp, "Norvirex__*.cube").Single();
        // The stored name ends in 14 digits between "Norvirex__" and ".cube".
        Assert.Matches(@"Norvirex__\d{14}\.cube$", stored);
        // -i and -s come from unit=inches and support=true, and -r is absent because raft=false.
        Assert.Contains("options: -i -s -cube1 -strong -abs\n", File.ReadAllText(stored));
        // The printer's stored copy must match the build file left in the Cube folder.
        Assert.Equal(File.ReadAllText(stored), File.ReadAllText(Path.Combine(CubeDir, Path.GetFileName(stored))));
        File.Delete(Path.Combine(CubeDir, Path.GetFileName(stored)));
    }

    [Fact]
    public void Save_WithoutPrinter_BuildsWithChosenModelAndMovesFile()
    {
        saveAs = Path.Combine(tmp, "saved.cube");
        Start("norvirex:url=file://" + tmp + "/model.stl|raft=true|support=false|unit=millimeters|file_name=part.stl");
        Pump("Cube not discovered", 15);
        // Checking cubeButton picks the printer model used for the build.
        Get<RadioButton>(form, "cubeButton").Checked = true;
        Click("saveButton");
        Pump("Save Successful");
        Assert.Equal("part.cube", proposed);
        Assert.Contains("options: -r -cube1 -strong -abs\n", File.ReadAllText(saveAs));
        // The built file is moved to saveAs, so no copy is left in the Cube folder.
        Assert.False(File.Exists(Path.Combine(CubeDir, "part.cube")));
    }

    [Fact]
    public void AdhocConnect_RestartsDiscovery()
    {
        Start("norvirex:url=file://" + tmp + "/model.stl|raft=true|support=false|unit=millimeters|file_name=part.stl");
        Pump("Cube not discovered", 15);
        StartPrinter("LateCube");
        Click("adhocButton");
        Pump("Select Cube and Press Print");
        Assert.Equal("127.0.0.1\nLateCube", Get<ListView>(form, "listView1").Items[0].Text);
        File.Delete(Path.Combine(CubeDir, "part.stl"));
    }

    [Theory]
    [InlineData("cubeit.exe")]
    [InlineData("missing.exe")]
    public void Save_UnreadableModelOrNoConverter_EndsAtPrepareError(string converter)
    {
        File.WriteAllText(Path.Combine(tmp, "model.stl"), "not a model");
        Start("norvirex:url=file://" + tmp + "/model.stl|raft=true|support=false|unit=millimeters|file_name=bad.stl");
        Pump("Cube not discovered", 15);
        // With cubeit.exe the converter stays where it is and the unreadable model makes it fail;
        // with missing.exe there is no converter to run. The finally block puts the name back even
        // when Pump fails.
        File.Move(Path.Combine(Here, "cubeit.exe"), Path.Combine(Here, converter));
        try
        {
            Click("saveButton");
            Pump("Prepare Error");
        }
        finally
        {
            File.Move(Path.Combine(Here, converter), Path.Combine(Here, "cubeit.exe"));
        }
        // A failed prepare must not leave the downloaded model in the Cube folder.
        Assert.False(File.Exists(Path.Combine(CubeDir, "bad.stl")));
    }

    [Theory]
    [InlineData(new string[0], "No Parameter found")]
    [InlineData(new[] { "CubePrinterForm.exe", "norvirex%3Aurl%3Dfile%3A%2F%2F%2Fx.stl%7Craft%3Dtrue%7C%7Cunit%3Dinches" }, "Data count is less than 4.")]
    public void BadLink_ShowsMessage(string[] args, string message)
    {
        SplitArgs(args);
        // and nothing follows: no download starts on the next ticks
        DateTime end = DateTime.Now.AddSeconds(2);
        while (DateTime.Now < end)
        {
            Application.DoEvents();
            Thread.Sleep(10);
        }
        // Exactly one message box may appear.
        Assert.StartsWith(message, messages.Single());
    }

    // An empty address fails outside the web request itself.
    [Theory]
    [InlineData("http://127.0.0.1:1/model.stl")]
    [InlineData("")]
    public void UnreachableOrEmptyUrl_EndsAtDownloadError(string url)
    {
        // Port 1 on loopback normally has no listener, so the request fails.
        Start("norvirex:url=" + url + "|raft=true|support=false|unit=millimeters");
        Pump("Download Error", 10);
        Assert.StartsWith("Exception Message :", messages.Single());
    }
}
