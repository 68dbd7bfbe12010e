using Velopack;

namespace Dalnovo.Modules.Settings.Services;

public interface IUpdateService
{
    Task<UpdateInfo?> CheckForUpdatesAsync();
    Task DownloadUpdateAsync(UpdateInfo update, Action<int>? progressAction = null, CancellationToken cancellationToken = default);
    void ApplyUpdate();
}
