/*
 * Finds the Winsert installation directory from the SetupIniPath registry value, looked up first
 * under the HKLM software key and then under Wow6432Node; the directory part of that settings path
 * is taken as the install directory.
 */
using Microsoft.Win32;
using System.IO;

namespace iTaxMinimumSumsUpdate;

internal static class Statics
{
    private static string GetWinsertSettingsPath()
    {
        string reg_setup_ini_path = "";
        try
        {
            if (Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\TORDALOR\Winsert", "SetupIniPath", null) != null)
                reg_setup_ini_path = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\TORDALOR\Winsert", "SetupIniPath", null)!.ToString()!;

            // The Wow6432Node key is tried only when the first lookup gave nothing, and any
            // registry error is swallowed, leaving an empty string.
            if (reg_setup_ini_path == null || reg_setup_ini_path == "")
                if (Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\TORDALOR\Winsert", "SetupIniPath", null) != null)
                    reg_setup_ini_path = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\TORDALOR\Winsert", "SetupIniPath", null)!.ToString()!;

            if (reg_setup_ini_path == null || reg_setup_ini_path == "")
                reg_setup_ini_path = string.Empty;

        }
        catch
        {

        }

        return reg_setup_ini_path;
    }

    public static string GetWinsertDirectory()
    {
        return Path.GetDirectoryName(GetWinsertSettingsPath())!;
    }


}
