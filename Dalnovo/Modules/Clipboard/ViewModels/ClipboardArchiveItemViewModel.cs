/*
 * Fills archive display fields from the item's file data each time a change for Data is raised.
 * The base handler runs first, then the first file in the list supplies the virtual flag, cached
 * icon path, name, folder and an extension label, and ContentType is fixed to "Archive".
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Dalnovo.Modules.Clipboard.Models;
using Dalnovo.Modules.Clipboard.Services.Caching;
using Dalnovo.Modules.Clipboard.ViewModels;
using System;
using System.ComponentModel;
using System.Linq;
using System.IO;

namespace Dalnovo.Modules.Clipboard.ViewModels;

public partial class ClipboardArchiveItemViewModel(IMemoryCachingService memoryCachingService) : ClipboardItemViewModel(memoryCachingService)
{
    [ObservableProperty]
    private bool _isVirtual;
    
    [ObservableProperty]
    private string? _fileTypeIcon;
    
    [ObservableProperty]
    private string? _fileName;
    
    [ObservableProperty]
    private string? _folderPath;

    protected override void OnPropertyChanged(PropertyChangedEventArgs e)
    {
        base.OnPropertyChanged(e);

        if (e.PropertyName == nameof(Data) && Data is not null)
        {
            // The cast assumes Data is a ClipboardFileData, and First throws if Files is empty;
            // any files after the first are ignored.
            var fileInfo = ((ClipboardFileData)Data).Files.First();
            
            IsVirtual = fileInfo.IsVirtual;
            FileTypeIcon = fileInfo.CachedTypeIconPath;
            // A virtual file gets no name or folder, so FileName and FolderPath keep whatever they
            // held before.
            if (!IsVirtual)
            {
                FileName = fileInfo.OriginalName;
                FolderPath = Path.GetDirectoryName(fileInfo.OriginalPath);
            }
            
            ContentType = "Archive";
            // Strips every leading dot before upper-casing, so ".zip" becomes "ZIP".
            MetadataText = fileInfo.Extension.TrimStart('.').ToUpper();
        }
    }
}
