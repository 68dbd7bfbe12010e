/*
 * Holds the user settings saved as JSON, each with a default used when no saved value exists, plus
 * two computed values for history cleanup that are kept out of the file.
 */
using Dalnovo.Modules.Clipboard.Windows;
using Newtonsoft.Json;
using SharpHook.Data;

namespace Dalnovo.Modules.Settings.Models;

[JsonObject]
public class SettingsData
{
    [JsonProperty]
    public DateTime UpdatedAt { get; set; } = DateTime.UtcNow;

    [JsonProperty]
    public WindowPositionMode ClipboardWindowPosition { get; set; } = WindowPositionMode.Bottom;

    public KeyCode[] ClipboardToggleShortcutKeys { get; set; } = [KeyCode.VcLeftMeta, KeyCode.VcLeftShift, KeyCode.VcV];

    [JsonProperty]
    public bool AlwaysCheckForUpdates { get; set; } = true;

    [JsonProperty]
    public bool AlwaysDownloadUpdates { get; set; } = true;

    [JsonProperty]
    public int HistoryRetentionDays { get; set; } = 30;

    /// <summary>
    /// A retention of -1 turns cleanup off; any other value turns it on.
    /// </summary>
    [JsonIgnore]
    public bool EnableHistoryCleanup => HistoryRetentionDays != -1;

    /// <summary>
    /// With 30 days, this gives the current UTC time minus 30 days.
    /// </summary>
    [JsonIgnore]
    public DateTime HistoryCutoffDate => DateTime.UtcNow.AddDays(-HistoryRetentionDays);
}
