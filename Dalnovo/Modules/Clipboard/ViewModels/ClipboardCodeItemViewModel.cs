/*
 * Builds a code preview and a character-count label from text data whenever Data changes, after
 * the base handler has run, and fixes the content type to "Code".
 */
using System.ComponentModel;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using Dalnovo.Common.Helpers;
using Dalnovo.Modules.Clipboard.Models;
using Microsoft.Extensions.DependencyInjection;
using Dalnovo.Modules.Clipboard.Services.Caching;

namespace Dalnovo.Modules.Clipboard.ViewModels;

public partial class ClipboardCodeItemViewModel(IMemoryCachingService memoryCachingService)
    : ClipboardItemViewModel(memoryCachingService)
{
    [ObservableProperty]
    private string? _codePreview;

    protected override void OnPropertyChanged(PropertyChangedEventArgs e)
    {
        base.OnPropertyChanged(e);

        if (e.PropertyName == nameof(Data) && Data != null)
        {
            // The cast throws if Data is not text data.
            var textData = (ClipboardTextData)Data;
            
            CodePreview = TextFormatHelper.NormalizeIndentation(textData.Content);
            
            ContentType = "Code";
            
            // The count comes from ContentLength, not from the preview, so it can differ from the
            // shown text's length.
            MetadataText = TextFormatHelper.FormatCharacterCount(textData.ContentLength);
        }
    }
}
