namespace Dalnovo.Modules.Clipboard.ViewModels;

using Dalnovo.Common.Helpers;
using Dalnovo.Modules.Clipboard.Models;
using Dalnovo.Modules.Clipboard.Services.Caching;
using CommunityToolkit.Mvvm.ComponentModel;
using System.ComponentModel;

public partial class ClipboardTextItemViewModel(IMemoryCachingService memoryCachingService) : ClipboardItemViewModel(memoryCachingService)
{
    [ObservableProperty]
    private string _contentPreview = string.Empty;

    protected override void OnPropertyChanged(PropertyChangedEventArgs e)
    {
        base.OnPropertyChanged(e);

        if (e.PropertyName != nameof(Data) || Data is not ClipboardTextData textData)
        {
            return;
        }

        ContentPreview = (textData.ContentLength > 500 ? textData.Content[..500] : textData.Content).Trim();
        ContentType = "Text";
        MetadataText = TextFormatHelper.FormatCharacterCount(textData.ContentLength);
    }
}
