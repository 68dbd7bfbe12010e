/*
 * Fills the display fields for a clipboard entry holding a single document file. It reads only the
 * first file of the file data, taking its icon, name, folder and extension. Name and folder are
 * read only when the file is not virtual.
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

public partial class ClipboardDocumentItemViewModel(IMemoryCachingService memoryCachingService) : ClipboardItemViewModel(memoryCachingService)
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

        // The guard stops the property changes raised below from re-entering the refresh. Only a
        // new Data gets past it.
        if (e.PropertyName != nameof(Data) || Data is not ClipboardData data)
        {
            return;
        }

        // First throws if the file list is empty. The cast throws if Data is some other
        // ClipboardData type.
        var itemInfo = ((ClipboardFileData)data).Files.First();

        IsVirtual = itemInfo.IsVirtual;
        FileTypeIcon = itemInfo.CachedTypeIconPath;
        // For a virtual file, FileName and FolderPath are left at whatever values they already
        // held.
        if (!IsVirtual)
        {
            FileName = itemInfo.OriginalName;
            FolderPath = Path.GetDirectoryName(itemInfo.OriginalPath);
        }

        ContentType = "Document";
        // Turns the extension into an uppercase caption without the dot: ".pdf" becomes "PDF".
        MetadataText = itemInfo.Extension.TrimStart('.').ToUpper();
    }
}
