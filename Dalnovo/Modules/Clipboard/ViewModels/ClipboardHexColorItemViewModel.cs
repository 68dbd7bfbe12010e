/*
 * Turns clipboard text holding a hex color into a swatch brush and captions. The text is
 * normalized so it always starts with '#' before it is parsed.
 */
namespace Dalnovo.Modules.Clipboard.ViewModels;

using Avalonia.Media;
using Dalnovo.Modules.Clipboard.Models;
using Dalnovo.Modules.Clipboard.Services.Caching;
using CommunityToolkit.Mvvm.ComponentModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;

public partial class ClipboardHexColorItemViewModel(IMemoryCachingService memoryCachingService) : ClipboardItemViewModel(memoryCachingService)
{
    [ObservableProperty]
    private string _hexColorText;

    [ObservableProperty]
    private SolidColorBrush _colorBrush;

    protected override void OnPropertyChanged(PropertyChangedEventArgs e)
    {
        base.OnPropertyChanged(e);

        if (e.PropertyName != nameof(Data) || Data is not ClipboardData data)
        {
            return;
        }

        var content = ((ClipboardTextData)data).Content;

        // Trimming and adding the '#' give Color.Parse its expected form. For example, " ff8800"
        // becomes "#ff8800".
        content = content.Trim();
        if (!content.StartsWith('#'))
        {
            content = '#' + content;
        }

        // Only the displayed text is uppercased ("#FF8800"). The brush and MetadataText use the
        // normalized text in its original case.
        HexColorText = content.ToUpper();
        ColorBrush = new SolidColorBrush(Color.Parse(content));
        ContentType = "Hex Color";
        MetadataText = content;
    }
}
