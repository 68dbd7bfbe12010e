using Dalnovo.Modules.Clipboard.Models;

namespace Dalnovo.Modules.Clipboard.Services
{
    /// <summary>
    /// The platform's clipboard: raises ClipboardChanged for new content and writes entries back.
    /// </summary>
    public interface IClipboardService
    {
        bool IsMonitoring { get; }
        event EventHandler<ClipboardChangedEventArgs>? ClipboardChanged;
        Task StartMonitoringAsync();
        Task StopMonitoringAsync();
        Task SetClipboardDataAsync(ClipboardData data);
    }
}
