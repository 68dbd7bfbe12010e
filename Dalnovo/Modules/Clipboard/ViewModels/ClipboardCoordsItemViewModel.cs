/*
 * Builds the display fields for a clipboard entry holding coordinate text. When Data changes, it
 * fills a trimmed preview, a fixed type label and a character-count caption.
 */
namespace Dalnovo.Modules.Clipboard.ViewModels;

using Dalnovo.Common.Helpers;
using Dalnovo.Modules.Clipboard.Models;
using Dalnovo.Modules.Clipboard.Services.Caching;
using CommunityToolkit.Mvvm.ComponentModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;

public partial class ClipboardCoordsItemViewModel(IMemoryCachingService memoryCachingService) : ClipboardItemViewModel(memoryCachingService)
{
    [ObservableProperty]
    private string _contentPreview;

    protected override void OnPropertyChanged(PropertyChangedEventArgs e)
    {
        base.OnPropertyChanged(e);

        // Base runs first so the change is still announced. The assignments below raise their own
        // property changes, which re-enter here and stop at this guard.
        if (e.PropertyName != nameof(Data) || Data is not ClipboardData data)
        {
            return;
        }

        var textData = (ClipboardTextData)data;

        // Keeps at most the first 500 characters and then trims them. Null content becomes an
        // empty preview. The length check reads ContentLength rather than the string itself.
        ContentPreview = ((textData.ContentLength > 500 ? textData.Content?[..500] : textData.Content) ?? string.Empty).Trim();
        ContentType = "Coordinates";
        MetadataText = TextFormatHelper.FormatCharacterCount(textData.ContentLength);
    }
}
