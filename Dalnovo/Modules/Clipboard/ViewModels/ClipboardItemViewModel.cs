using Avalonia.Media;
using Avalonia.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;
using Dalnovo.Modules.Clipboard.Models;
using Dalnovo.Modules.Clipboard.Services.Caching;

namespace Dalnovo.Modules.Clipboard.ViewModels;

/// <summary>
/// Base of the history cards: the entry, its header (source app, time) and footer (content type, metadata).
/// Subclasses fill their card when Data is assigned.
/// </summary>
public abstract partial class ClipboardItemViewModel(IMemoryCachingService memoryCachingService) : ObservableObject
{
    private static readonly Color DefaultHeaderColor = Color.Parse("#30FFFFFF");

    [ObservableProperty]
    private ClipboardData? _data;

    [ObservableProperty]
    private string? _contentType;

    [ObservableProperty]
    private string? _metadataText;

    [ObservableProperty]
    private string? _appName;

    [ObservableProperty]
    private DateTime _timestamp;

    [ObservableProperty]
    private Bitmap? _appIcon;

    [ObservableProperty]
    private Color _headerColor = DefaultHeaderColor;

    partial void OnDataChanged(ClipboardData? value)
    {
        AppName = value?.AppName;
        Timestamp = value?.Timestamp.ToLocalTime() ?? default;
        if (value?.AppId is { } appId)
            _ = LoadAppAsync(appId);
    }

    /// <summary>
    /// Icon and colour come from the app cache; an app that was never cached keeps the defaults.
    /// </summary>
    private async Task LoadAppAsync(string appId)
    {
        try
        {
            var app = await memoryCachingService.GetAppDataAsync(appId);
            if (app is not null && Color.TryParse(app.Color, out var color))
                HeaderColor = color;

            AppIcon = await memoryCachingService.GetAppBitmapAsync(appId);
        }
        catch (Exception)
        {
            // not cached
        }
    }
}
