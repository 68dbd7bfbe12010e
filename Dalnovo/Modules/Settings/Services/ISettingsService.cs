using Dalnovo.Modules.Settings.Models;

namespace Dalnovo.Modules.Settings.Services;

public interface ISettingsService
{
    SettingsData GetSettings();
    Task<SettingsData> GetSettingsAsync();
    void SaveSettings(SettingsData settings);
    Task SaveSettingsAsync(SettingsData settings);
}
