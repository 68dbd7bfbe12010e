using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Dalnovo.Modules.Clipboard.Models;
using Dalnovo.Modules.Settings.Services;
using Newtonsoft.Json;

namespace Dalnovo.Modules.Clipboard.Services.Caching
{
    /// <summary>
    /// Caches clipboard payloads, images and source-app data on disk under the file cache path.
    /// Write failures are swallowed, so callers get no error when a cache file is missing.
    /// </summary>
    public class FileCachingService(ISettingsService settingsService) : IFileCachingService
    {
        private ISettingsService _settingsService = settingsService;
        /// <summary>
        /// Buffer size shared by every FileStream this class opens for async copies.
        /// </summary>
        private const int BufferSize = 81920; // 80KB buffer

        #region CACHE METHODS
        /// <summary>
        /// Skips the capture while an existing file at this path is younger than
        /// cachePersistenceLength. An older file is overwritten.
        /// </summary>
        public void CacheImage(string cacheOnPath, Func<Bitmap?> nativeFunc, TimeSpan cachePersistenceLength)
        {
            if (File.Exists(cacheOnPath))
            {
                var fileInfo = new FileInfo(cacheOnPath);
                // For example, a persistence of 7 days at 12:00 UTC gives a cutoff of 12:00 UTC
                // seven days earlier. A file created after that is kept as is.
                var cutoffDate = DateTime.UtcNow.Add(-cachePersistenceLength);
                if (fileInfo.CreationTimeUtc >= cutoffDate)
                    return;
            }

            // The delegate runs only when the cache is missing or stale, so any costly native
            // capture is avoided on a fresh hit.
            var bitmap = nativeFunc.Invoke();
            if (bitmap == null)
                return;

            try
            {
                // FileMode.Create truncates a stale file rather than appending to it.
                using var fileStream = new FileStream(cacheOnPath, FileMode.Create);
                bitmap.Save(fileStream);
            }
            catch (Exception)
            {
            }
        } 

        /// <summary>
        /// Icon and JSON data are refreshed together. The capture is skipped if either file is
        /// still fresh, so one stale file can persist beside one fresh one.
        /// </summary>
        public void CacheApp(string iconCachedOnPath, string dataCachedOnPath, string appId, string appName, Func<(Bitmap icon, Color color)?> nativeFunc, TimeSpan cachePersistenceLength) 
        {
            // If either file is missing, both are rewritten.
            if (File.Exists(iconCachedOnPath) && File.Exists(dataCachedOnPath))
            {
                FileInfo iconFile = new FileInfo(iconCachedOnPath);
                FileInfo dataFile = new FileInfo(dataCachedOnPath);
                DateTime cutoffDate = DateTime.UtcNow.Add(-cachePersistenceLength);

                if (iconFile.CreationTimeUtc >= cutoffDate || dataFile.CreationTimeUtc >= cutoffDate)
                    return;
            }

            var result = nativeFunc();

            if (result == null)
                return;

            try
            {
                var bitmap = result.Value.icon;
                var color = result.Value.color;

                // The icon is written before the JSON. If serialization or the text write throws,
                // the icon stays on disk without its data file, and the next call rewrites both.
                using var iconStream = new FileStream(iconCachedOnPath, FileMode.Create);

                bitmap.Save(iconStream);

                // Alpha is dropped, so the colour is stored as "#RRGGBB". For example, R=255,
                // G=128, B=0 gives "#FF8000".
                var data = JsonConvert.SerializeObject(new CachedApp()
                {
                    Id = appId,
                    Name = appName,
                    Color = $"#{color.R:X2}{color.G:X2}{color.B:X2}"
                });

                File.WriteAllText(dataCachedOnPath, data);
            }
            catch (Exception)
            {
            }
        }
        #endregion

        #region CLEANUP
        /// <summary>
        /// Deletes top-level cache folders and files created before the settings cutoff, or all of
        /// them when ignoreCutoffDate is true. Returns how many files were removed.
        /// </summary>
        public async Task<int> CleanupCacheAsync(bool ignoreCutoffDate = false)
        {
            var settings = await _settingsService.GetSettingsAsync();

            // When cleanup is disabled, nothing is deleted, even with ignoreCutoffDate set.
            if (!settings.EnableHistoryCleanup)
                return 0;

            try
            {
                var cacheDir = new DirectoryInfo(Cache.GetFileCachePath());
                var cutoffDate = settings.HistoryCutoffDate;

                // Only direct children of the cache root are tested against the cutoff. A folder
                // is removed as a whole, whatever the age of its contents.
                var oldDirectories = cacheDir.GetDirectories()
                    .Where(d => ignoreCutoffDate || d.CreationTimeUtc < cutoffDate)
                    .ToList();

                var oldFiles = cacheDir.GetFiles()
                    .Where(f => ignoreCutoffDate || f.CreationTimeUtc < cutoffDate)
                    .ToList();

                var deletedCount = 0;
                // Deletion runs on the thread pool so the caller's thread is not blocked by disk
                // I/O. Each item has its own try, so one locked file does not stop the rest.
                await Task.Run(() => {
                    // Delete old directories and their contents
                    foreach (var dir in oldDirectories)
                    {
                        try
                        {
                            // Files are counted before the delete. If the delete then fails, they
                            // are still included in the returned count.
                            deletedCount += dir.GetFiles("*", SearchOption.AllDirectories).Length;
                            dir.Delete(recursive: true);
                        }
                        catch (Exception)
                        {
                        }
                    }

                    // Delete old files
                    foreach (var file in oldFiles)
                    {
                        try
                        {
                            file.Delete();
                            deletedCount++;
                        }
                        catch (Exception)
                        {
                        }
                    }
                });

                return deletedCount;
            }
            catch (Exception)
            {
                // A failure while listing the cache root, for example when it does not exist, is
                // reported as zero deletions.
                return 0;
            }
        }


        #endregion

        #region CACHE CLIPBOARD DATA
        /// <summary>
        /// Writes raw bytes into the entry's cache folder under fileName, replacing any file
        /// already there. Errors are swallowed.
        /// </summary>
        public async Task CacheBytesAsync(string cacheId, string fileName, byte[] bytes)
        {
            try
            {
                string cacheFolderPath = CreateUniqueCacheFolderPath(cacheId);
                string newPath = Path.Combine(cacheFolderPath, fileName);

                await using var sourceStream = new MemoryStream(bytes);
                await using var destinationStream = new FileStream(
                    newPath,
                    FileMode.Create,
                    FileAccess.Write,
                    FileShare.None,
                    FileCachingService.BufferSize,
                    useAsync: true
                );

                await sourceStream.CopyToAsync(destinationStream);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Copies each source file into one folder named by cacheId. Returns how many copies
        /// succeeded; a null list counts as zero.
        /// </summary>
        public async Task<int> CacheFilesAsync(string cacheId, IEnumerable<ClipboardFileInfo> files)
        {
            if (files == null)
                return 0;

            string cacheFolderPath = CreateUniqueCacheFolderPath(cacheId);
            int successCount = 0;
            foreach (var file in files)
            {
                // Files are copied one at a time, in order. A failed file does not stop the loop.
                if (await CacheFileAsync(cacheFolderPath, file))
                    successCount++;
            }

            return successCount;
        }

        /// <summary>
        /// Returns false for folders, for missing sources, and on any I/O error. Only regular files
        /// are copied.
        /// </summary>
        private static async Task<bool> CacheFileAsync(string cacheFolderPath, ClipboardFileInfo fileInfo)
        {
            try
            {
                if (fileInfo.IsFolder)
                    return false;

                if (string.IsNullOrEmpty(fileInfo.OriginalPath) || !File.Exists(fileInfo.OriginalPath))
                    return false;

                // The cached file keeps its original name, so two sources with the same name in
                // one entry overwrite each other.
                string cachedPath = Path.Combine(cacheFolderPath, fileInfo.OriginalName);

                // FileShare.Read lets other readers keep the source open while it is being copied.
                await using var sourceStream = new FileStream(
                    fileInfo.OriginalPath,
                    FileMode.Open,
                    FileAccess.Read,
                    FileShare.Read,
                    FileCachingService.BufferSize,
                    useAsync: true
                );

                await using var destinationStream = new FileStream(
                    cachedPath,
                    FileMode.Create,
                    FileAccess.Write,
                    FileShare.None,
                    FileCachingService.BufferSize,
                    useAsync: true
                );

                await sourceStream.CopyToAsync(destinationStream);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static string CreateUniqueCacheFolderPath(string cacheId)
        {
            // cached files are stored in a folder that relates to their clipboard entry identifier
            var folderPath = Path.Combine(Cache.GetFileCachePath(), cacheId);
            // CreateDirectory does nothing if the folder already exists, so repeat calls for one
            // cacheId share a folder.
            Directory.CreateDirectory(folderPath);
            return folderPath;
        }
        #endregion
    }
}
