// Stand-in for the Windows registry (Microsoft.Win32.Registry), compiled into the program only off
// Windows: a value is the environment variable named after the key, a backslash and the value name.
using System;

namespace Microsoft.Win32;

internal static class Registry
{
    public static object? GetValue(string keyName, string? valueName, object? defaultValue)
    {
        return Environment.GetEnvironmentVariable(keyName + "\\" + valueName) ?? defaultValue;
    }
}
