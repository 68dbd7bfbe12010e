/*
 * Builds the summary for a clipboard entry holding several files. When Data changes, it chooses up
 * to five entries to list, sets an overflow caption for the rest, and sets a file-count caption.
 */
namespace Dalnovo.Modules.Clipboard.ViewModels;

using Dalnovo.Common.Helpers;
using Dalnovo.Modules.Clipboard.Models;
using Dalnovo.Modules.Clipboard.Services.Caching;
using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

public partial class ClipboardFilesItemViewModel(IMemoryCachingService memoryCachingService) : ClipboardItemViewModel(memoryCachingService)
{
    [ObservableProperty]
    private bool _moreAreHidden;

    [ObservableProperty]
    private string _moreText;

    [ObservableProperty]
    private IEnumerable<ClipboardFileInfo> _files = [];

    protected override void OnPropertyChanged(PropertyChangedEventArgs e)
    {
        base.OnPropertyChanged(e);

        if (e.PropertyName != nameof(Data) || Data is not ClipboardData data)
        {
            return;
        }

        var fileData = (ClipboardFileData)data;

        // Ordering by IsFolder descending puts folders before files. Take(5) keeps the first five.
        // The query is deferred, so it runs when the view enumerates Files.
        Files = fileData.Files.OrderByDescending(x => x.IsFolder).Take(5);
        // Uses FilesCount rather than the list itself. For example, with 8 files MoreAreHidden is
        // true and MoreText reads "+ 3 more".
        MoreAreHidden = fileData.FilesCount > 5;
        MoreText = $"+ {fileData.FilesCount - 5} more";

        ContentType = "Files";
        MetadataText = TextFormatHelper.FormatFileCount(fileData.FilesCount);
    }
}
