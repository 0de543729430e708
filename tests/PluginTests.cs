/*
 * Tests the plug-in by running Host.exe under mono in a fresh temporary folder holding copies of
 * the host, the template and the plug-in DLL, then comparing the text the host prints and its exit
 * code. EditTemplate dates the template relative to the built library, so a test must call Run
 * once to build the library before calling EditTemplate. The cases show that the library is built
 * on first load, is rebuilt only from a newer template, and is reused when the template is gone.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

// Each case runs the stand-in host in a fresh folder, since the static constructor runs once per process.
public class PluginTests : IDisposable
{
    const string Library = "851a007a40d3460b926f72ad0458f17c_Proxy.dll";
    const string Template = "ProxyDllTemplate.tpl";
    /// <summary>
    /// Each of the four host calls prints one line, in call order.
    /// </summary>
    const string Calls =
        "GetLogicalNames: RStO12_Tafel_4_Zeile_1_V2020 851a007a40d3460b926f72ad0458f17c 13.0.613.0\n" +
        "GetInputParameters: RStO12_Tafel_4_Zeile_1_V2020 851a007a40d3460b926f72ad0458f17c 13.0.613.0\n" +
        "GetOutputParameters: RStO12_Tafel_4_Zeile_1_V2020 851a007a40d3460b926f72ad0458f17c 13.0.613.0\n" +
        "Draw: RStO12_Tafel_4_Zeile_1_V2020 851a007a40d3460b926f72ad0458f17c 13.0.613.0\n";

    readonly string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

    public PluginTests()
    {
        Directory.CreateDirectory(dir);
        foreach (var file in new[] { "Host.exe", Template, "RStO12_Tafel_4_Zeile_1_V2020.dll" })
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file), Path.Combine(dir, file));
    }

    public void Dispose() => Directory.Delete(dir, true);

    string Run(int exitCode = 0)
    {
        var start = new ProcessStartInfo("mono", "Host.exe RStO12_Tafel_4_Zeile_1_V2020.dll")
        {
            WorkingDirectory = dir, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true
        };
        using (var host = Process.Start(start))
        {
            // Reading stderr asynchronously while stdout is drained keeps the child from blocking
            // if one pipe fills.
            var errors = host.StandardError.ReadToEndAsync();
            var output = host.StandardOutput.ReadToEnd();
            host.WaitForExit();
            Assert.True(exitCode == host.ExitCode, output + errors.Result);
            return output + errors.Result;
        }
    }

    /// <summary>
    /// A null edit swaps the version placeholder for "edited", so output from a rebuilt library
    /// differs from Calls.
    /// </summary>
    void EditTemplate(string edit, int minutesAfterLibrary)
    {
        var template = Path.Combine(dir, Template);
        File.WriteAllText(template, edit ?? File.ReadAllText(template).Replace("%Version_Proxy%", "edited"));
        File.SetLastWriteTime(template, File.GetLastWriteTime(Path.Combine(dir, Library)).AddMinutes(minutesAfterLibrary));
    }

    [Fact]
    public void FirstLoadBuildsTheLibraryAndTheFourCallsReachIt()
    {
        Assert.Equal(Calls, Run());
        Assert.True(File.Exists(Path.Combine(dir, Library)));
    }

    [Fact]
    public void OnlyATemplateNewerThanTheLibraryRebuildsIt()
    {
        Run();
        // A template one minute older than the library must leave the old build in use.
        EditTemplate(null, -1);
        Assert.Equal(Calls, Run());
        EditTemplate(null, 1);
        Assert.Equal(Calls.Replace("13.0.613.0", "edited"), Run());
    }

    [Fact]
    public void ABuiltLibraryIsUsedWhenTheTemplateIsGone()
    {
        Run();
        File.Delete(Path.Combine(dir, Template));
        Assert.Equal(Calls, Run());
    }

    [Fact]
    public void MissingLibraryAndTemplateOrABrokenTemplateFailTheRun()
    {
        Run();
        EditTemplate("not C#", 1);
        Assert.Contains("Failed to compile assembly from source!", Run(1));
        // A failed compile leaves no library behind, so the next run finds neither file.
        Assert.False(File.Exists(Path.Combine(dir, Library)));
        File.Delete(Path.Combine(dir, Template));
        Assert.Contains("TypeInitializationException", Run(1));
    }
}
