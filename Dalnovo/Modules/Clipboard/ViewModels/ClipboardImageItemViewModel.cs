/*
 * Fills the display fields for a clipboard entry holding one image file. It reads the first file
 * entry and decides from its extension whether a preview can be shown. It points the preview at
 * the cached copy and sets icon, name, folder and layout span. Name and folder are read only for
 * non-virtual files.
 */
namespace Dalnovo.Modules.Clipboard.ViewModels;

using Dalnovo.Common.Helpers;
using Dalnovo.Modules.Clipboard.Models;
using Dalnovo.Modules.Clipboard.Services.Caching;
using CommunityToolkit.Mvvm.ComponentModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;

public partial class ClipboardImageItemViewModel(IMemoryCachingService memoryCachingService) : ClipboardItemViewModel(memoryCachingService)
{
    [ObservableProperty]
    private bool _isVirtual;

    [ObservableProperty]
    private int _isVirtualToRowSpan;

    [ObservableProperty]
    private bool _isPreviewable;

    [ObservableProperty]
    private string _imagePreview;

    [ObservableProperty]
    private string _fileTypeIcon;

    [ObservableProperty]
    private string _fileName;

    [ObservableProperty]
    private string _folderPath;

    protected override void OnPropertyChanged(PropertyChangedEventArgs e)
    {
        base.OnPropertyChanged(e);

        if (e.PropertyName != nameof(Data) || Data is not ClipboardData data)
        {
            return;
        }

        var itemInfo = ((ClipboardFileData)data).Files.First();

        // Previewability depends only on the extension, checked by the helper.
        IsPreviewable = FileCategorizationHelper.IsPreviewableImage(itemInfo.Extension);
        IsVirtual = itemInfo.IsVirtual;
        // The span is 2 when the item is virtual and 1 otherwise, giving the view an integer it
        // can bind directly.
        IsVirtualToRowSpan = itemInfo.IsVirtual ? 2 : 1;
        FileTypeIcon = itemInfo.CachedTypeIconPath;
        // The preview path is the cached copy, not the file's original location.
        ImagePreview = itemInfo.CachedPath;
        // For a virtual image, FileName and FolderPath keep the values they already held.
        if (!IsVirtual)
        {
            FileName = itemInfo.OriginalName;
            FolderPath = Path.GetDirectoryName(itemInfo.OriginalPath);
        }

        ContentType = "Image";
        MetadataText = itemInfo.Extension.TrimStart('.').ToUpper();
    }
}
