using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace iTaxMinimumSumsUpdate.Tests;

public class UpdateTests
{
    private const string registry_variable = @"HKEY_LOCAL_MACHINE\SOFTWARE\TORDALOR\Winsert\SetupIniPath";
    /// <summary>
    /// Climbs four folders up from the test binaries to reach the stubs folder.
    /// </summary>
    private static readonly string stubs = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../stubs"));
    private static readonly string sample = File.ReadAllText(Path.Combine(stubs, "iTaxMinimumSums.ini"));

    /// <summary>
    /// A stand-in install in a new folder: the sample ini and the core DLL stand-in of that version.
    /// </summary>
    private static string Install(string version)
    {
        string install_dir = Directory.CreateTempSubdirectory().FullName;
        File.WriteAllText(Path.Combine(install_dir, "iTaxMinimumSums.ini"), sample);
        File.Copy(Path.Combine(stubs, "bin", version, "Winsert.Core.dll"), Path.Combine(install_dir, "Winsert.Core.dll"));
        return install_dir;
    }

    private static (int ExitCode, string Output, string Error) Run(string? install_dir)
    {
        ProcessStartInfo start = new("dotnet", Path.Combine(AppContext.BaseDirectory, "iTaxMinimumSumsUpdate.dll"))
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
        // Null leaves the variable unset, so the updater sees no install.
        if (install_dir != null)
            start.Environment[registry_variable] = Path.Combine(install_dir, "setup.ini");

        using Process process = Process.Start(start)!;
        string output = process.StandardOutput.ReadToEnd();
        string error = process.StandardError.ReadToEnd();
        process.WaitForExit();
        return (process.ExitCode, output, error);
    }

    [Fact]
    public void Update_writes_the_new_sums_and_keeps_a_backup()
    {
        string install_dir = Install("2.4.67");

        var (exit_code, output, _) = Run(install_dir);

        Assert.Equal(0, exit_code);
        Assert.Equal("0", output.Trim());
        // Expected ini after the update, compared in full, line endings included.
        Assert.Equal("[MinimumSums]\n2024=25000\n2025=20000\n2026=10000\n2027=5000\n2028=5000\n"
            + "[NewMinimum]\nFromDate=2026-06-01\nMinimum=5000\n",
            File.ReadAllText(Path.Combine(install_dir, "iTaxMinimumSums.ini")));
        // Assert.Single fails on zero or several matches and returns the only backup, which must
        // equal the original sample.
        string backup = Assert.Single(Directory.GetFiles(install_dir, "iTaxMinimumSums.back-*.ini"));
        Assert.Equal(sample, File.ReadAllText(backup));
    }

    [Fact]
    public void Update_refuses_without_an_install_or_below_the_lowest_version()
    {
        var (exit_code, _, error) = Run(null);
        Assert.NotEqual(0, exit_code);
        Assert.Contains("not installed", error);

        // A refused update must leave the ini unchanged and create no backup.
        string install_dir = Install("2.4.66");
        (exit_code, _, error) = Run(install_dir);
        Assert.NotEqual(0, exit_code);
        Assert.Contains("too low", error);
        Assert.Equal(sample, File.ReadAllText(Path.Combine(install_dir, "iTaxMinimumSums.ini")));
        Assert.Empty(Directory.GetFiles(install_dir, "iTaxMinimumSums.back-*.ini"));
    }
}
