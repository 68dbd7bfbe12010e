/*
 * Loads and saves the settings as JSON in a file under the app data path, and keeps the last
 * loaded or saved instance in memory so later reads skip the disk. The sync and async methods
 * share that cache and behave alike. Read and write errors are swallowed: a failed load falls back
 * to defaults, and a failed save leaves the cache unchanged.
 */
using Dalnovo.Modules.Settings.Models;
using Dalnovo.Common.Helpers;
using Newtonsoft.Json;

namespace Dalnovo.Modules.Settings.Services;

public class SettingsService : ISettingsService
{
    private readonly string _settingsFilePath = Path.Combine(StorageHelper.GetAppDataPath(), "settings.json");

    private SettingsData? _cachedSettings;

    public SettingsData GetSettings()
    {
        // The cached instance itself is returned, so any change a caller makes to it is seen by
        // every later read, even before saving.
        if (_cachedSettings != null)
            return _cachedSettings;

        try
        {
            if (File.Exists(_settingsFilePath))
            {
                var json = File.ReadAllText(_settingsFilePath);
                _cachedSettings = JsonConvert.DeserializeObject<SettingsData>(json);
            }
        }
        catch
        {
            // Ignore errors when loading settings
        }

        // Covers a missing file, a read or parse error, and JSON that deserializes to null.
        _cachedSettings ??= new SettingsData();
        return _cachedSettings;
    }

    public async Task<SettingsData> GetSettingsAsync()
    {
        if (_cachedSettings != null)
            return _cachedSettings;

        try
        {
            if (File.Exists(_settingsFilePath))
            {
                var json = await File.ReadAllTextAsync(_settingsFilePath);
                _cachedSettings = JsonConvert.DeserializeObject<SettingsData>(json);
            }
        }
        catch
        {
            // Ignore errors when loading settings
        }

        _cachedSettings ??= new SettingsData();
        return _cachedSettings;
    }

    public void SaveSettings(SettingsData settings)
    {
        settings.UpdatedAt = DateTime.UtcNow;

        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_settingsFilePath)!);

            var json = JsonConvert.SerializeObject(settings);
            File.WriteAllText(_settingsFilePath, json);
            // The cache is updated only after the write succeeds, so a failed save keeps returning
            // the previous settings.
            _cachedSettings = settings;
        }
        catch
        {
            // Ignore errors when saving settings
        }
    }

    public async Task SaveSettingsAsync(SettingsData settings)
    {
        settings.UpdatedAt = DateTime.UtcNow;

        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_settingsFilePath)!);

            var json = JsonConvert.SerializeObject(settings);
            await File.WriteAllTextAsync(_settingsFilePath, json);
            _cachedSettings = settings;
        }
        catch
        {
            // Ignore errors when saving settings
        }
    }
}
