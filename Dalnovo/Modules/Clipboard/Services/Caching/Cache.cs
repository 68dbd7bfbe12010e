using Dalnovo.Common.Helpers;

namespace Dalnovo.Modules.Clipboard.Services.Caching
{
    /// <summary>
    /// Cache locations under the app data folder. Entry files live under the file cache path, which cleanup
    /// empties; type icons and app data are kept apart from it.
    /// </summary>
    public static class Cache
    {
        public static string GetFileCachePath() => Folder("cache");

        public static string GetTypeIconPath(string extension) =>
            Path.Combine(Folder("type-icons"), $"{extension.TrimStart('.').ToLowerInvariant()}.png");

        public static string GetAppDataPath(string appId) => Path.Combine(Folder("apps"), $"{appId}.json");

        public static string GetAppIconPath(string appId) => Path.Combine(Folder("apps"), $"{appId}.png");

        private static string Folder(string name)
        {
            var path = Path.Combine(StorageHelper.GetAppDataPath(), name);
            Directory.CreateDirectory(path);
            return path;
        }
    }
}
