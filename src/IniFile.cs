using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace iTaxMinimumSumsUpdate;

/// <summary>
/// Wraps the Windows profile-string API for one INI file; every call reopens the file at Path, so
/// Path may be changed between calls.
/// </summary>
public class IniFile
{
    private string path;

    public IniFile(string INIPath)
    {
        path = INIPath;
    }

    public string Path
    {
        get { return path; }
        set { path = value; }
    }

    public void WriteValue(string Section, string Key, string Value)
    {
        string clean_value = Value == null ? string.Empty : Value;

        // A value wrapped in quotes would have them stripped by the profile API on read, so a
        // backslash is put before a leading and a trailing quote and ReadValue removes it again.
        if (clean_value.StartsWith("\""))
            clean_value = clean_value.Insert(0, "\\"); // Support to store values with leading or trailing given double quotation marks.

        if (clean_value.EndsWith("\""))
            clean_value = clean_value.Insert(clean_value.Length - 1, "\\"); // Support to store values with leading or trailing given double quotation marks.

        // The API returns zero on failure; one retry after a short pause, then an exception.
        if (WritePrivateProfileString(Section, Key, clean_value, this.Path) == 0)
        {
            Sleep(2);   // Host may deferr access, so we sleep a short time, then try again.
            if (WritePrivateProfileString(Section, Key, clean_value, this.Path) == 0)
                throw new Exception("Cannot write to file '" + this.Path + "'.");
        }
    }

    /// <summary>
    /// A missing key or file yields an empty string, since the default passed is empty. Values
    /// longer than the 2048-character buffer come back truncated.
    /// </summary>
    public string ReadValue(string Section, string Key)
    {
        StringBuilder RetVal = new StringBuilder(2048);

        GetPrivateProfileString(Section, Key, "", RetVal, 2048, this.Path);

        string result = RetVal.ToString();

        if(result.StartsWith("\\\""))
            result = result.Remove(0, 1);  // Support to store values with leading or trailing given double quotation marks.

        if (result.EndsWith("\\\""))
            result = result.Remove(result.Length - 2, 1);  // Support to store values with leading or trailing given double quotation marks.

        return result;
    }

    /// <summary>
    /// Empty, non-numeric or out-of-range text returns Default, so a caller cannot tell a stored
    /// Default from a missing key.
    /// </summary>
    public int ReadInt32(string Section, string Key, int Default = 0)
    {
        if (int.TryParse(this.ReadValue(Section, Key), out int result))
            return result;

        return Default;
    }

    /// <summary>
    /// Busy-waits on the wall clock, holding the thread and a core for the whole interval.
    /// </summary>
    private static void Sleep(double seconds)
    {
        DateTime ts = DateTime.Now;
        bool Done = true;
        while (Done)
        {
            if ((DateTime.Now - ts).TotalSeconds > seconds)
                Done = false;
        }
    }

    [DllImport("KERNEL32.DLL", EntryPoint = "WritePrivateProfileStringW",
        ExactSpelling = true, CharSet = CharSet.Unicode,
        SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    private static extern int WritePrivateProfileString(string section,
        string key, string val, string filePath);

    [DllImport("KERNEL32.DLL", EntryPoint = "GetPrivateProfileStringW",
        ExactSpelling = true, CharSet = CharSet.Unicode,
        SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    private static extern int GetPrivateProfileString(string section,
        string key, string def, StringBuilder retVal,
        int size, string filePath);
}
