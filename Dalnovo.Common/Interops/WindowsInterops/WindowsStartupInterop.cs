using System.Runtime.InteropServices;
using System.Text;

namespace Dalnovo.Common.Interops.WindowsInterops;

/// <summary>
/// Launch at startup through the HKCU ...\CurrentVersion\Run value, with advapi32's registry functions.
/// </summary>
public class WindowsStartupInterop : IStartupInterop
{
    private const string RunKey = @"Software\Microsoft\Windows\CurrentVersion\Run";
    private const string ValueName = "Dalnovo";
    private static readonly nint HKEY_CURRENT_USER = unchecked((int)0x80000001);
    private const int KEY_QUERY_VALUE = 0x0001;
    private const int KEY_SET_VALUE = 0x0002;
    private const uint REG_SZ = 1;

    [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
    private static extern int RegOpenKeyEx(nint hKey, string subKey, int options, int samDesired, out nint result);

    [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
    private static extern int RegQueryValueEx(nint hKey, string valueName, nint reserved, out uint type, byte[]? data, ref uint dataSize);

    [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
    private static extern int RegSetValueEx(nint hKey, string valueName, int reserved, uint type, byte[] data, uint dataSize);

    [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
    private static extern int RegDeleteValue(nint hKey, string valueName);

    [DllImport("advapi32.dll")]
    private static extern int RegCloseKey(nint hKey);

    public bool IsAutorunEnabled() => WithRunKey(KEY_QUERY_VALUE, key =>
    {
        uint size = 0;
        return RegQueryValueEx(key, ValueName, 0, out _, null, ref size) == 0;
    });

    public void AutorunOnStartupEnable() => WithRunKey(KEY_SET_VALUE, key =>
    {
        var data = Encoding.Unicode.GetBytes($"\"{Environment.ProcessPath}\"\0");
        return RegSetValueEx(key, ValueName, 0, REG_SZ, data, (uint)data.Length) == 0;
    });

    public void AutorunOnStartupDisable() => WithRunKey(KEY_SET_VALUE, key => RegDeleteValue(key, ValueName) == 0);

    private static bool WithRunKey(int access, Func<nint, bool> action)
    {
        if (RegOpenKeyEx(HKEY_CURRENT_USER, RunKey, 0, access, out var key) != 0)
            return false;

        try
        {
            return action(key);
        }
        finally
        {
            RegCloseKey(key);
        }
    }
}
