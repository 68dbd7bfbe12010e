using System;
using System.IO;
using System.Threading.Tasks;
using Avalonia.Media.Imaging;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;

namespace Dalnovo.Modules.Clipboard.Services.Caching
{
    /// <summary>
    /// Read-through memory cache over files on disk. App data and icons are kept in separate
    /// caches, so each has its own size budget.
    /// </summary>
    public class MemoryCachingService : IMemoryCachingService
    {
        /// <summary>
        /// SizeLimit is counted in the units given to each entry's Size. Here that is a byte
        /// length, so 1024*1024*100 = 104,857,600 bytes.
        /// </summary>
        private readonly IMemoryCache _appsCache = new MemoryCache(
            new MemoryCacheOptions
            {
                SizeLimit = 1024 * 1024 * 100 // 100MB
            }
        );

        /// <summary>
        /// 100*4*1024*1024 = 419,430,400 bytes of raw image file data.
        /// </summary>
        private readonly IMemoryCache _iconsCache = new MemoryCache(
            new MemoryCacheOptions
            {
                SizeLimit = 100 * 4 * 1024 * 1024 // 400MB
            }
        );

        #region CacheApp
        public async Task<CachedApp?> GetAppDataAsync(string appId)
        {
            // The key is the file path, so the disk file is read once and then served from memory
            // until the entry expires.
            var bytes = await GetAsync(_appsCache, Cache.GetAppDataPath(appId));
            if (bytes == null)
                return null;

            return JsonConvert.DeserializeObject<CachedApp>(System.Text.Encoding.UTF8.GetString(bytes));
        }

        public async Task<Bitmap?> GetAppBitmapAsync(string appId)
        {
            return await GetBitmapAsync(Cache.GetAppIconPath(appId));
        }
        #endregion

        #region CacheItem
        public async Task<Bitmap?> GetBitmapAsync(string filePath)
        {
            var bytes = await GetAsync(_iconsCache, filePath);
            if (bytes == null)
                return null;

            await using var stream = new MemoryStream(bytes);
            // A new Bitmap is decoded on every call, even on a cache hit. Only the raw bytes are
            // cached.
            return new Bitmap(stream);
        }
        #endregion

        #region Cache Methods

        /// <summary>
        /// A missing file is not caught here: the read throws and the exception reaches the caller.
        /// </summary>
        private static async Task<byte[]?> GetAsync(IMemoryCache cache, string filePath)
        {
            if (cache.TryGetValue(filePath, out byte[]? cachedBytes))
                return cachedBytes;

            // Concurrent misses on the same path may each read the file. The last Set wins.
            return await SetCache(cache, filePath);
        }

        private static async Task<byte[]?> SetCache(IMemoryCache cache, string filePath)
        {
            var bytes = await File.ReadAllBytesAsync(filePath);
            // Set returns the stored bytes, so the caller gets the same array the cache holds.
            return cache.Set(filePath, bytes, GetCacheOptions(bytes.Length));
        }

        private static MemoryCacheEntryOptions GetCacheOptions(int size)
        {
            // Size is required because both caches set a SizeLimit. An entry without a Size would
            // make Set throw.
            return new MemoryCacheEntryOptions()
            {
                Size = size,
                SlidingExpiration = TimeSpan.FromMinutes(30),
                Priority = CacheItemPriority.Normal
            };
        }

        #endregion
    }
}
