/*
 * Starts the built assembly under mono as a child process in a fresh temporary folder, drives it
 * by arguments and, in module mode, by lines on standard input, and checks its log, workspace
 * cache and module file. The last two tests instead construct AppForm in the test process through
 * Load, which replaces Utils.WorkspaceSettings before each construction.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Oscill8.Gui;
using Xunit;

// o8gui.exe runs under mono on DISPLAY, its local application data in a temporary folder.
public class StartTests : IDisposable
{
    /// <summary>
    /// Z has amount 0, so it is listed normally but dropped when PosSVs is set.
    /// </summary>
    const string Model = "<sbml xmlns='http://www.sbml.org/sbml/level2/version4'><model id='m1'>" +
        "<listOfSpecies><species id='X' initialConcentration='1.5'/><species id='Z' initialAmount='0'/>" +
        "</listOfSpecies></model></sbml>";
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own folder, which Dispose
    /// deletes.
    /// </summary>
    readonly string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
    Process process;

    public StartTests()
    {
        Directory.CreateDirectory(dir);
        File.WriteAllText(Path.Combine(dir, "model.xml"), Model);
        // AppForm logs through Utils.Log, so Load needs a logger in this process; a verbosity
        // above 0 makes it write.
        Utils.Log = new Logger(5, Path.Combine(dir, "form.log"));
    }

    public void Dispose()
    {
        // A GUI run never exits by itself, so it is killed before its folder is deleted.
        if (process != null && !process.HasExited)
            process.Kill();
        Directory.Delete(dir, true);
    }

    Process Run(string args)
    {
        var info = new ProcessStartInfo("mono", "\"" + typeof(Utils).Assembly.Location + "\" " + args)
        {
            UseShellExecute = false, WorkingDirectory = dir,
            RedirectStandardInput = true, RedirectStandardOutput = true
        };
        // Mono takes local application data from this variable, so the module file lands under
        // dir/SBW.
        info.EnvironmentVariables["XDG_DATA_HOME"] = dir;
        return process = Process.Start(info);
    }

    /// <summary>
    /// Empty when no log file matches.
    /// </summary>
    string Log() => string.Concat(Directory.GetFiles(dir, "oscill8_*.log").Select(File.ReadAllText));

    static void WaitFor(Func<bool> done)
    {
        // Polls up to 600 times at 100 ms, about a minute; the final assert fails the test on
        // timeout.
        for (int i = 0; i < 600 && !done(); i++)
            Thread.Sleep(100);
        Assert.True(done());
    }

    [Fact]
    public void StartsLogsAndLoadsModel()
    {
        Run("model.xml");
        WaitFor(() => Log().Contains("2 state variables loaded"));
        Assert.Contains("starting o8gui", Log());
        Assert.Contains(Environment.OSVersion.ToString(), Log());
        Assert.True(File.Exists(Path.Combine(dir, "wscache", "m1.xml")));
        Assert.True(Directory.Exists(Path.Combine(Utils.Oscill8Directory, "log")));
    }

    [Fact]
    public void VerboseZeroSilencesLog()
    {
        Assert.True(Run("-m missing.xml -v 0").WaitForExit(60000));
        Assert.Single(Directory.GetFiles(dir, "oscill8_*.log"));
        Assert.Equal("", Log());
    }

    [Fact]
    public void AbsoluteDirectoryHoldsWorkspace()
    {
        string workspace = Path.Combine(dir, "abs", "ws");
        Run("model.xml -d " + workspace);
        WaitFor(() => File.Exists(Path.Combine(workspace, "m1.xml")));
    }

    [Fact]
    public void RegisterWritesModuleFile()
    {
        Assert.True(Run("-sbw").WaitForExit(60000));
        Assert.Equal(0, process.ExitCode);
        string module = File.ReadAllText(Path.Combine(dir, "SBW", "Oscill8 GUI.module"));
        Assert.Contains("service: StartGUI\n  displayName: Oscill8 GUI\n  category: Analysis", module);
        Assert.Contains("method: doAnalysis\n    help: Starts Oscill8", module);
        Assert.EndsWith("-sbwmodule\n", module);
    }

    string Reply(string call)
    {
        process.StandardInput.WriteLine(call);
        // Each call runs on its own thread in the module, so replies stay in step only because
        // every call waits for its reply before the next is sent.
        var line = process.StandardOutput.ReadLineAsync();
        Assert.True(line.Wait(60000));
        return line.Result;
    }

    [Fact]
    public void ServesDoAnalysisUntilInputEnds()
    {
        Run("-sbwmodule");
        Assert.StartsWith("error: unknown method", Reply("StartGUI nope model.xml"));
        Assert.StartsWith("done", Reply("StartGUI doAnalysis model.xml"));
        Assert.True(File.Exists(Path.Combine(dir, "wscache", "m1.xml")));
        // End of input ends the module's read loop, and the process is then expected to exit.
        process.StandardInput.Close();
        Assert.True(process.WaitForExit(60000));
        Assert.Contains("returning from doAnalysis", Log());
    }

    string[] Load(string model, bool overwrite = false, bool posSVs = false)
    {
        string file = Path.Combine(dir, "model.xml");
        File.WriteAllText(file, model);
        Utils.WorkspaceSettings = new Utils.Workspace
        {
            InputFile = file, Directory = Path.Combine(dir, "ws"), Overwrite = overwrite, PosSVs = posSVs
        };
        // The constructor loads the input file synchronously; Controls[0] is the list box, the
        // only control added.
        using (var form = new AppForm(new string[0]))
            return ((ListBox)form.Controls[0]).Items.Cast<string>().ToArray();
    }

    [Fact]
    public void AppFormCachesWorkspaceUnlessOverwrite()
    {
        // The first load writes ws/m1.xml; the second, with 7 in place of 1.5, still shows 1.5
        // from the cache; only Overwrite replaces it.
        Assert.Equal(new[] { "X = 1.5", "Z = 0" }, Load(Model));
        Assert.True(File.Exists(Path.Combine(dir, "ws", "m1.xml")));
        Assert.Equal(new[] { "X = 1.5", "Z = 0" }, Load(Model.Replace("1.5", "7")));
        Assert.Equal(new[] { "X = 7", "Z = 0" }, Load(Model.Replace("1.5", "7"), overwrite: true));
    }

    [Fact]
    public void PosSVsListsOnlyPositiveSpecies()
    {
        Assert.Equal(new[] { "X = 1.5" }, Load(Model, posSVs: true));
    }
}
