/*
 * Fills the display fields for a clipboard entry holding a single folder. It reads the first file
 * entry of the data for its virtual flag, icon, name and parent path.
 */
namespace Dalnovo.Modules.Clipboard.ViewModels;

using Dalnovo.Modules.Clipboard.Models;
using Dalnovo.Modules.Clipboard.Services.Caching;
using CommunityToolkit.Mvvm.ComponentModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;

public partial class ClipboardFolderItemViewModel(IMemoryCachingService memoryCachingService) : ClipboardItemViewModel(memoryCachingService)
{
    [ObservableProperty]
    private bool _isVirtual;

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

        // Needs at least one entry in Files and Data of type ClipboardFileData. Otherwise First or
        // the cast throws.
        var itemInfo = ((ClipboardFileData)data).Files.First();

        IsVirtual = itemInfo.IsVirtual;
        FileTypeIcon = itemInfo.CachedTypeIconPath;
        // A virtual entry leaves FileName and FolderPath at their earlier values.
        if (!IsVirtual)
        {
            FileName = itemInfo.OriginalName;
            FolderPath = Path.GetDirectoryName(itemInfo.OriginalPath);
        }

        // Unlike the document and image views, this sets no MetadataText, so that caption stays as
        // it was.
        ContentType = "Folder";
    }
}
