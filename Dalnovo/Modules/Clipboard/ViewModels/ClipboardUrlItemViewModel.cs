namespace Dalnovo.Modules.Clipboard.ViewModels;

using Dalnovo.Modules.Clipboard.Models;
using Dalnovo.Modules.Clipboard.Services.Caching;
using CommunityToolkit.Mvvm.ComponentModel;
using System.ComponentModel;
using System.IO;

public partial class ClipboardUrlItemViewModel(IMemoryCachingService memoryCachingService) : ClipboardItemViewModel(memoryCachingService)
{
    /// <summary>
    /// Path of the cached preview image; ClipboardViewModel sets it once a new URL's preview is downloaded.
    /// </summary>
    [ObservableProperty]
    private string? _imagePreview;

    [ObservableProperty]
    private string? _title;

    [ObservableProperty]
    private string? _description;

    protected override void OnPropertyChanged(PropertyChangedEventArgs e)
    {
        base.OnPropertyChanged(e);

        if (e.PropertyName != nameof(Data) || Data is not ClipboardUrlData urlData)
        {
            return;
        }

        Title = string.IsNullOrWhiteSpace(urlData.MetaTitle) ? urlData.Url : urlData.MetaTitle;
        Description = string.IsNullOrWhiteSpace(urlData.MetaDescription) ? urlData.Url : urlData.MetaDescription;
        // A stored entry shows the preview cached when it was captured.
        if (File.Exists(urlData.PreviewImageCachedPath))
            ImagePreview = urlData.PreviewImageCachedPath;

        ContentType = "URL";
        MetadataText = Uri.TryCreate(urlData.Url, UriKind.Absolute, out var uri) ? uri.Host : urlData.Url;
    }
}
