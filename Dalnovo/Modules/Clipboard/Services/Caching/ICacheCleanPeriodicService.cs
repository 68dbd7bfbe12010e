namespace Dalnovo.Modules.Clipboard.Services.Caching
{
    public interface ICacheCleanPeriodicService
    {
        void StartScheduler();
        void StopScheduler();
    }
}
