/*
 * Fills audio display fields when Data changes, using only the first file of the
 * ClipboardFileData. It sets the virtual flag, cached icon, name and folder, a fixed "Audio"
 * content type and an upper-case extension label.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using Dalnovo.Modules.Clipboard.Models;
using Dalnovo.Modules.Clipboard.Services.Caching;

namespace Dalnovo.Modules.Clipboard.ViewModels;

public partial class ClipboardAudioItemViewModel(IMemoryCachingService memoryCachingService)
    : ClipboardItemViewModel(memoryCachingService)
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

        // Setting the generated properties below raises more change events through this override,
        // but their names never match Data, so this block does not run again.
        if (e.PropertyName == nameof(Data) && Data != null)
        {
            // Throws if Data is not file data or holds no files.
            var fileInfo = ((ClipboardFileData)Data).Files.First();
            
            IsVirtual = fileInfo.IsVirtual;
            FileTypeIcon = fileInfo.CachedTypeIconPath;
            // FileName and FolderPath are left unchanged for virtual files.
            if (!IsVirtual)
            {
                FileName = fileInfo.OriginalName;
                FolderPath = Path.GetDirectoryName(fileInfo.OriginalPath);
            }
            
            ContentType = "Audio";
            
            MetadataText = fileInfo.Extension.TrimStart('.').ToUpper();
        }
    }
}
