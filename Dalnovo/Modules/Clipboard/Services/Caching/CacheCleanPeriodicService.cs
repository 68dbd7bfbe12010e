using Microsoft.Extensions.Logging;

namespace Dalnovo.Modules.Clipboard.Services.Caching
{
    /// <summary>
    /// Deletes history rows and cached files past the retention cutoff: once when started, then every hour.
    /// </summary>
    public class CacheCleanPeriodicService(
        IDataCachingService dataCachingService,
        IFileCachingService fileCachingService,
        ILogger<CacheCleanPeriodicService> logger) : ICacheCleanPeriodicService
    {
        private static readonly TimeSpan Period = TimeSpan.FromHours(1);
        private Timer? _timer;

        public void StartScheduler()
        {
            _timer ??= new Timer(_ => CleanAsync().ConfigureAwait(false), null, TimeSpan.Zero, Period);
        }

        public void StopScheduler()
        {
            _timer?.Dispose();
            _timer = null;
        }

        private async Task CleanAsync()
        {
            try
            {
                var rows = await dataCachingService.CleanupAsync();
                var files = await fileCachingService.CleanupCacheAsync();
                logger.LogInformation("Cache cleanup removed {Rows} rows and {Files} files", rows, files);
            }
            catch (Exception e)
            {
                logger.LogWarning(e, "Cache cleanup failed");
            }
        }
    }
}
