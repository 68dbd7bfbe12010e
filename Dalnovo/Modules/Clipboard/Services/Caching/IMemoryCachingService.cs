using Avalonia.Media.Imaging;

namespace Dalnovo.Modules.Clipboard.Services.Caching
{
    public interface IMemoryCachingService
    {
        Task<CachedApp?> GetAppDataAsync(string appId);
        Task<Bitmap?> GetAppBitmapAsync(string appId);
        Task<Bitmap?> GetBitmapAsync(string filePath);
    }
}
