using System;
using System.Diagnostics;
using System.IO;
using Xunit;

// Each test starts the built installer as a user would, with its data folder pointed at a new
// temporary folder.
public sealed class InstallerTests : IDisposable
{
    // The tests' output folder mirrors the installer's: <project>/bin/<configuration>/<framework>.
    private static readonly string Installer = Path.Combine(
        AppContext.BaseDirectory.Replace(Path.Combine("tests", "bin"), Path.Combine("src", "bin")),
        "FenvivioLedgerInstaller");

    private readonly DirectoryInfo dataHome = Directory.CreateTempSubdirectory();

    private string AppDir => Path.Combine(dataHome.FullName, "Programs", "Fenvivio Ledger", "Fenvivio Ledger Windows");

    public void Dispose()
    {
        dataHome.Delete(true);
    }

    private (int ExitCode, string Output, string Error) Run(params string[] args)
    {
        var start = new ProcessStartInfo(Installer)
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true
        };
        foreach (var arg in args)
        {
            start.ArgumentList.Add(arg);
        }
        start.Environment["XDG_DATA_HOME"] = dataHome.FullName;
        using var process = Process.Start(start)!;
        var error = process.StandardError.ReadToEndAsync();
        // A started app inherits standard output, so this also waits for its line.
        var output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return (process.ExitCode, output, error.Result);
    }

    [Fact]
    public void QuietInstallsWithoutStarting()
    {
        var result = Run("/quiet");

        Assert.Equal(0, result.ExitCode);
        Assert.True(File.Exists(Path.Combine(AppDir, "Fenvivio Ledger.exe")));
        Assert.Equal("", result.Output);
    }

    [Fact]
    public void SecondInstallRemovesOldAppFolder()
    {
        Assert.Equal(0, Run("/q").ExitCode);
        var stale = Path.Combine(AppDir, "stale.txt");
        File.WriteAllText(stale, "left by an earlier install");

        Assert.Equal(0, Run("/q").ExitCode);
        Assert.False(File.Exists(stale));
    }

    [Fact]
    public void InstallWithoutSwitchStartsApp()
    {
        var result = Run();

        Assert.Equal(0, result.ExitCode);
        Assert.Equal("Fenvivio Ledger started in " + AppDir + "\n", result.Output);
    }

    [Fact]
    public void FailureIsReportedUnlessQuiet()
    {
        // A file where the Programs folder belongs keeps the install folder from being made.
        File.WriteAllText(Path.Combine(dataHome.FullName, "Programs"), "");

        var loud = Run();
        Assert.Equal(1, loud.ExitCode);
        Assert.Contains("Fenvivio Ledger could not be installed.", loud.Error);

        var quiet = Run("/S");
        Assert.Equal(1, quiet.ExitCode);
        Assert.Equal("", quiet.Error);
    }
}
