/*
 * Rewrites the Winsert minimum-sums settings file and checks the result, reporting the outcome
 * through the process exit code. Main finds the install directory through Statics, refuses to run
 * below Winsert.Core 2.4.67, and then copies the settings file to a timestamped backup. The new
 * values are written with IniFile into a fresh temporary file, which then replaces the settings
 * file. The same IniFile is then pointed at the replaced file to read the values back.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;

namespace iTaxMinimumSumsUpdate;

internal class Program
{
    static void Main(string[] args)
    {
        Environment.ExitCode = -1;
        string winsert_dir = Statics.GetWinsertDirectory();
        if (!Directory.Exists(winsert_dir))
            throw new Exception("Winesrt is not installed!");
            
        FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(Path.Combine(winsert_dir, "Winsert.Core.dll"));
        // Versions compare part by part, so 2.4.66 is refused while 2.4.67 and 2.5.0 pass; only
        // the major, minor and build parts are used.
        if (new Version(versionInfo.ProductMajorPart, versionInfo.ProductMinorPart, versionInfo.ProductBuildPart) < new Version(2, 4, 67))
            throw new Exception("The currently installed version is too low!");

        string ini_path = Path.Combine(winsert_dir, "iTaxMinimumSums.ini");
        string backup_path = Path.ChangeExtension(ini_path, $".back-{DateTime.Now:yyyyMMddTHHmmss}.ini");
        string temp_path = Path.ChangeExtension(ini_path, $".tmp-{Random.Shared.NextInt64()}");

        File.Copy(ini_path, backup_path);

        Environment.ExitCode = -2;

        // Removing any leftover temp file means the replacement holds only the seven keys written
        // below, since the move overwrites the whole settings file.
        File.Delete(temp_path);

        IniFile ini_exe = new(temp_path);
        ini_exe.WriteValue("MinimumSums", "2024", "25000");
        ini_exe.WriteValue("MinimumSums", "2025", "20000");
        ini_exe.WriteValue("MinimumSums", "2026", "10000");
        ini_exe.WriteValue("MinimumSums", "2027", "5000");
        ini_exe.WriteValue("MinimumSums", "2028", "5000");
        ini_exe.WriteValue("NewMinimum", "FromDate", "2026-06-01");
        ini_exe.WriteValue("NewMinimum", "Minimum", "5000");

        File.Move(temp_path, ini_path, true);

        Environment.ExitCode = -3;
        ini_exe.Path = ini_path;

        int MinimumSums2026 = ini_exe.ReadInt32("MinimumSums", "2026", -1);
        int MinimumSums2027 = ini_exe.ReadInt32("MinimumSums", "2027", -1);
        string NewMinimum_FromDate = ini_exe.ReadValue("NewMinimum", "FromDate");
        int NewMinimum_Minimum = ini_exe.ReadInt32("NewMinimum", "Minimum", -1);

        // The exit code becomes 0 only when every checked value reads back exactly as written;
        // otherwise it stays -3.
        if (MinimumSums2026 == 10000 && MinimumSums2027 == 5000
            && NewMinimum_Minimum == 5000
            && DateTime.TryParseExact(NewMinimum_FromDate, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime dateTimeResult)
            && dateTimeResult.Year == 2026
            && dateTimeResult.Month == 6
            && dateTimeResult.Day == 1)
            Environment.ExitCode = 0;

        Console.WriteLine(Environment.ExitCode);
        Task.Delay(3000).Wait();
    }
}
