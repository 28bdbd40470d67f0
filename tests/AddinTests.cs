using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Xunit;
using PowerPointAddin = FILEminimizerPowerPointAddIn.AddinModule;
using WordAddin = FILEminimizerWordAddIn.AddinModule;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test registers both add-ins as their installer does, gets a program folder of its own that
// fmpath.cfg names, holding the FILEminimizer.exe stand-in, and starts the Office host stand-in.
public class AddinTests : IDisposable
{
    /// <summary>
    /// A fixed path outside the temporary folder, so Dispose leaves it in place; the constructor
    /// rewrites it for every test, which restores it after a test has deleted it.
    /// </summary>
    const string FmpathCfg = "/usr/share/FILEminimizer/fmpath.cfg";
    readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
    string ProgramFolder => folder + "/program/";
    string Received => ProgramFolder + "FILEminimizer.exe.copydata";

    public AddinTests()
    {
        Directory.CreateDirectory(ProgramFolder);
        File.Copy(Path.GetDirectoryName(typeof(WordAddin).Assembly.Location) + "/program/FILEminimizer.exe", ProgramFolder + "FILEminimizer.exe");
        Directory.CreateDirectory(Path.GetDirectoryName(FmpathCfg));
        File.WriteAllText(FmpathCfg, ProgramFolder + "\n");
        WordAddin.AddinRegister(typeof(WordAddin));
        PowerPointAddin.AddinRegister(typeof(PowerPointAddin));
    }

    public void Dispose() => Directory.Delete(folder, true);

    /// <summary>
    /// Returns all that Main printed, and restores the console in finally even when Main throws;
    /// Main's exit code is not checked.
    /// </summary>
    static string Run(params string[] args)
    {
        var console = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        try { OfficeHost.Program.Main(args); }
        finally { Console.SetOut(console); }
        return output.ToString();
    }

    // A document last written long ago, so that a save shows in its time stamp.
    string Document(string name)
    {
        var path = Path.Combine(folder, name);
        File.WriteAllText(path, "content of " + name);
        // AssertSaved needs a stamp later than 2001, so only a write made after this one can pass
        // it, since any write sets the stamp to the present.
        File.SetLastWriteTimeUtc(path, new DateTime(2000, 1, 1));
        return path;
    }

    static void AssertSaved(string path)
    {
        Assert.True(File.GetLastWriteTimeUtc(path) > new DateTime(2001, 1, 1));
        Assert.Equal("content of " + Path.GetFileName(path), File.ReadAllText(path));
    }

    [Fact]
    public void RegasmRegistersAndUnregistersTheAddinForItsHost()
    {
        var assembly = typeof(WordAddin).Assembly.Location;
        // Unregistering first proves that a Word start loads nothing before registration; the last
        // check shows the Word add-in is not loaded for PowerPoint.
        Run("regasm", "/u", assembly);
        Assert.DoesNotContain("loaded add-in", Run("Word"));
        Run("regasm", assembly);
        Assert.Contains("loaded add-in FILEminimizerWordAdd-In.AddinModule", Run("Word"), StringComparison.OrdinalIgnoreCase);
        Assert.DoesNotContain("FILEminimizerWordAdd-In", Run("PowerPoint"), StringComparison.OrdinalIgnoreCase);
    }

    [Theory]
    [InlineData("Word", true)]
    [InlineData("Word", false)]
    [InlineData("PowerPoint", true)]
    [InlineData("PowerPoint", false)]
    public void LoadPicksTheRibbonIconByFmsuiteCfg(string host, bool suite)
    {
        // Only the file's presence matters here, as it is written empty; the host prints the
        // chosen ribbon image as "image" followed by the image list key.
        if (suite)
            File.WriteAllText(ProgramFolder + "fmsuite.cfg", "");
        Assert.Contains("image " + (suite ? "fmsuite-app-icon.ico" : "mainicon.ico"), Run(host));
    }

    [Theory]
    [InlineData("Word", "report.docx")]
    [InlineData("PowerPoint", "deck.pptx")]
    public void WithoutFmpathCfgTheAddinLoadsAndItsButtonDoesNothing(string host, string name)
    {
        File.Delete(FmpathCfg);
        var path = Document(name);
        var output = Run(host, path, "--press", "ribbon");
        Assert.Contains("loaded add-in", output);
        Assert.Contains("open: " + path, output);
        Assert.False(File.Exists(Received));
    }

    [Theory]
    [InlineData("Word", "report.docx", "ribbon")]
    [InlineData("Word", "report.docx", "commandbar")]
    [InlineData("PowerPoint", "deck.pptx", "ribbon")]
    public void PressSavesAndClosesTheDocumentAndSendsItsPath(string host, string name, string button)
    {
        var path = Document(name);
        Assert.Contains("open: (none)", Run(host, path, "--press", button));
        AssertSaved(path);
        Assert.Equal(Encoding.Default.GetBytes(path), File.ReadAllBytes(Received));
    }

    [Theory]
    [InlineData("Word", "résumé.docx")]
    [InlineData("PowerPoint", "présentation.pptx")]
    public void EncodingTxtNamesTheCodePageOfThePath(string host, string name)
    {
        File.WriteAllText(ProgramFolder + "encoding.txt", "windows-1252\n");
        var path = Document(name);
        Run(host, path, "--press", "ribbon");
        // Windows-1252 writes é as the single byte 0xE9, where UTF-8 needs two bytes, so the bytes
        // received show which code page was used.
        Assert.Equal(Encoding.GetEncoding(1252).GetBytes(path), File.ReadAllBytes(Received));
    }

    [Theory]
    [InlineData("Word", "report.docx")]
    [InlineData("PowerPoint", "deck.pptx")]
    public async Task WithoutFILEminimizerExeTheDocumentIsSavedAndStaysOpenAndNothingSent(string host, string name)
    {
        File.Delete(ProgramFolder + "FILEminimizer.exe");
        var path = Document(name);
        // The press runs on another task, so a press that never returns fails the test after ten
        // seconds instead of stalling the run.
        var run = Task.Run(() => Run(host, path, "--press", "ribbon"));
        Assert.Same(run, await Task.WhenAny(run, Task.Delay(TimeSpan.FromSeconds(10))));
        Assert.Contains("open: " + path, await run);
        AssertSaved(path);
        Assert.False(File.Exists(Received));
    }

    [Fact]
    public void PowerPointPressSetsTheCultureToTheUILanguage()
    {
        var (culture, uiCulture) = (CultureInfo.CurrentCulture, CultureInfo.CurrentUICulture);
        try
        {
            CultureInfo.CurrentUICulture = new CultureInfo("fr-FR");
            Run("PowerPoint", Document("deck.pptx"), "--press", "ribbon");
            Assert.Equal("fr-FR", CultureInfo.CurrentCulture.Name);
        }
        finally
        {
            (CultureInfo.CurrentCulture, CultureInfo.CurrentUICulture) = (culture, uiCulture);
        }
    }

    [Theory]
    [InlineData("report.docx", "note.eml", "hidden")]
    [InlineData("note.eml", "report.docx", "visible")]
    public void WordHidesThePopupWhileAnEmailIsActive(string first, string last, string state)
    {
        // The last document opened is the active one, so with note.eml last the email kind hides
        // the popup, and with report.docx last it stays visible.
        Assert.Contains("CommandBarPopup \"FILEminimizer\" " + state, Run("Word", Document(first), Document(last)));
    }
}
