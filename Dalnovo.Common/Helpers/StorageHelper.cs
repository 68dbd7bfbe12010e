namespace Dalnovo.Common.Helpers;

public static class StorageHelper
{
    /// <summary>
    /// The program's per-user data folder, created on demand.
    /// </summary>
    public static string GetAppDataPath()
    {
        var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create), "Dalnovo");
        Directory.CreateDirectory(path);
        return path;
    }
}
