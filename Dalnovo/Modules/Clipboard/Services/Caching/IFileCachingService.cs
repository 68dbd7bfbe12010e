using Avalonia.Media;
using Avalonia.Media.Imaging;
using Dalnovo.Modules.Clipboard.Models;

namespace Dalnovo.Modules.Clipboard.Services.Caching
{
    public interface IFileCachingService
    {
        void CacheImage(string cacheOnPath, Func<Bitmap?> nativeFunc, TimeSpan cachePersistenceLength);
        void CacheApp(string iconCachedOnPath, string dataCachedOnPath, string appId, string appName, Func<(Bitmap icon, Color color)?> nativeFunc, TimeSpan cachePersistenceLength);
        Task<int> CleanupCacheAsync(bool ignoreCutoffDate = false);
        Task CacheBytesAsync(string cacheId, string fileName, byte[] bytes);
        Task<int> CacheFilesAsync(string cacheId, IEnumerable<ClipboardFileInfo> files);
    }
}
