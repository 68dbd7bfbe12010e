/*
 * Keeps a newest-first list of clipboard entries for the UI. It loads the list a page at a time
 * from the data cache and adds entries as the clipboard service reports changes. New content
 * (text, URL, files, image, or base64 data URL) is mapped to a specialized item view model from
 * the service provider, and its bytes or files are cached and its record persisted before it is
 * inserted at the top. Page loads, trimming and new insertions share the pagination fields, so
 * every trim points the next cursor at the last row kept. List changes are posted to the Avalonia
 * UI thread, and InitializeAsync must run before change events arrive, with CleanupAsync or
 * DisposeAsync undoing the subscription.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Threading;
using AvaloniaEdit.Utils;
using Dalnovo.Common.Helpers;
using Dalnovo.Common.Services;
using Dalnovo.Modules.Clipboard.Models;
using Dalnovo.Modules.Clipboard.Services;
using Dalnovo.Modules.Clipboard.Services.Caching;
using Dalnovo.Modules.Clipboard.Services.WebMetadata;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Dalnovo.Modules.Clipboard.ViewModels;

/// <summary>
/// Main view model for clipboard manager
/// </summary>
public partial class ClipboardViewModel : ObservableObject, IAsyncDisposable
{
    /// <summary>
    /// Serves both as the number of rows asked for per page load and as the cap the list is cut
    /// back to when a new entry or ClearHistoryItems pushes it past that size.
    /// </summary>
    private const int PageSize = 50;

    // Dependencies
    private readonly IServiceProvider _serviceProvider;
    private readonly IClipboardService _clipboard;
    /// <summary>
    /// The data caching service queries and persists entry records, while the file caching service
    /// stores raw bytes and files under an entry's CacheId.
    /// </summary>
    private readonly IDataCachingService _dataCachingService;
    private readonly IFileCachingService _fileCachingService;
    /// <summary>
    /// These two services are used only for URL entries: fetching page metadata, downloading a
    /// preview image, or making a screenshot when none is found.
    /// </summary>
    private readonly IWebMetadataService _webMetadataService;
    private readonly IDalnovoApiService _dalnovoApiService;
    
    /// <summary>
    /// Set in the finally block of DisposeAsync so its teardown runs once even if CleanupAsync
    /// throws.
    /// </summary>
    private bool _disposed;

    /// <summary>
    /// Index 0 is the newest entry, and all changes to this collection are made on the UI thread
    /// through Dispatcher.UIThread.Post.
    /// </summary>
    public ObservableCollection<ClipboardItemViewModel> ClipboardHistory { get; } = [];

    /// <summary>
    /// AddNewItem reads this to decide whether the selection should follow a new row inserted at
    /// the top.
    /// </summary>
    [ObservableProperty] private int _selectedIndex;
    [ObservableProperty] private ClipboardItemViewModel? _selectedItem;

    /// <summary>
    /// Replaced on every search text change after the previous one is cancelled; LoadItems captures
    /// its token when the load starts.
    /// </summary>
    private CancellationTokenSource? _searchCancellationTokenSource;
    /// <summary>
    /// One-shot debounce timer: created disarmed, armed for 500 ms by OnSearchTextChanged, and its
    /// callback starts a clearing reload.
    /// </summary>
    private readonly Timer _searchTimer;
    private bool _paginationHasMore = true;
    private string? _previousCursor;
    /// <summary>
    /// Cursor handed to GetItemsAsync for the next page; it is null after a forced reload, so that
    /// request carries no cursor.
    /// </summary>
    private string? _nextCursor;

    [ObservableProperty]
    private string? _searchText;

    /// <summary>
    /// Constructor
    /// </summary>
    public ClipboardViewModel(
        IServiceProvider serviceProvider,
        IClipboardService clipboard,
        IDataCachingService dataCachingService,
        IFileCachingService fileCachingService,
        IWebMetadataService webMetadataService,
        IDalnovoApiService dalnovoApiService)
    {
        _serviceProvider = serviceProvider;
        _clipboard = clipboard;
        _dataCachingService = dataCachingService;
        _fileCachingService = fileCachingService;
        _webMetadataService = webMetadataService;
        _dalnovoApiService = dalnovoApiService;

        // Due time and period are both Infinite, so nothing fires until OnSearchTextChanged calls
        // Change; the returned task is not awaited, and the load's list updates reach the UI
        // thread through Post.
        _searchTimer = new Timer(_ => LoadItems(true).ConfigureAwait(true), null, Timeout.Infinite, Timeout.Infinite);
    }

    public async Task InitializeAsync()
    {
        // Skips everything when monitoring is already running, so the initial page is not loaded
        // twice and the handler is not attached a second time.
        if (_clipboard.IsMonitoring)
            return;

        try
        {
            // A failed first page does not stop monitoring from starting below; a non-forced load
            // keeps the current cursor and appends.
            await LoadItems(false);
        }
        catch (Exception)
        {
            // ignored
        }

        try
        {
            // The handler is attached before monitoring starts so a change raised right after
            // start is not missed.
            _clipboard.ClipboardChanged += OnClipboardChanged;
            await _clipboard.StartMonitoringAsync();
        }
        catch (Exception)
        {
            // ignored
        }
    }

    public async Task CleanupAsync()
    {
        // Does nothing unless monitoring is active, mirroring the guard in InitializeAsync.
        if (!_clipboard.IsMonitoring)
            return;

        try
        {
            _clipboard.ClipboardChanged -= OnClipboardChanged;
            await _clipboard.StopMonitoringAsync();
        }
        catch (Exception)
        {
            // ignored
        }
    }
    
    /// <summary>
    /// Asynchronously disposes the view model, ensuring monitoring is stopped and event handlers are removed.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        // Ensure disposal is only run once
        if (_disposed)
            return;

        // Cleanup failures are swallowed; the finally block still disposes the timer and the
        // search token source.
        try
        {
            // Unsubscribe events and stop monitoring
            await CleanupAsync();
        }
        catch (Exception)
        {
            // ignored
        }
        finally
        {
            _disposed = true;
            // Disposing the timer stops a pending debounced reload from firing, and cancelling the
            // token then ends a search load that is still running.
            await _searchTimer.DisposeAsync();
            _searchCancellationTokenSource?.Cancel();
            _searchCancellationTokenSource?.Dispose();
        }
    }

    [RelayCommand]
    private void ClearHistoryItems()
    {
        // The list is trimmed back to the first page, and a further page load continues after the
        // last row kept.
        if (ClipboardHistory.Count <= PageSize)
            return;

        // Example: with 130 rows, 80 are removed from the end and the 50 newest remain; with 50 or
        // fewer the method returned above and nothing changes.
        while (ClipboardHistory.Count > PageSize)
            ClipboardHistory.RemoveAt(ClipboardHistory.Count - 1);

        _paginationHasMore = true;
        // The cursor is built from the timestamp and Id of the last kept row, so every row is
        // expected to carry Data.
        _nextCursor = DataCachingService.CreateCursor(ClipboardHistory[^1].Data!.Timestamp, ClipboardHistory[^1].Data!.Id);
    }

    [RelayCommand]
    private async Task LoadItems(bool? forceClear = false)
    {
        var searchQuery = SearchText;
        // Without any search so far this is CancellationToken.None, which can never be cancelled.
        var cancellationToken = _searchCancellationTokenSource?.Token ?? CancellationToken.None;

        try
        {
            if (cancellationToken.IsCancellationRequested)
                return;

            // The parameter is a nullable bool, so only an explicit true clears; false and null
            // both append the next page.
            if (forceClear == true)
            {
                _paginationHasMore = true;
                _previousCursor = null;
                _nextCursor = null;

                // The clear and the later AddRange are both posted at default priority, so on the
                // UI thread the clear runs before the new page is added.
                Dispatcher.UIThread.Post(ClipboardHistory.Clear);
            }

            // Once a page reports no more rows, further loads stop here until a forced reload,
            // ClearHistoryItems or AddNewItem sets the flag back to true.
            if (!_paginationHasMore)
                return;

            // The query text was read when the load started, so a later edit does not change this
            // request; it cancels the token instead.
            var items = await LoadItemsAsync(searchQuery, cancellationToken);

            // The sequence from LoadItemsAsync is lazy, so ResolveViewModel runs on the UI thread
            // while AddRange enumerates it.
            Dispatcher.UIThread.Post(() => ClipboardHistory.AddRange(items));
        }
        catch (OperationCanceledException)
        {
            // Ignore cancellation
        }
    }

    private async Task<IEnumerable<ClipboardItemViewModel>> LoadItemsAsync(string? searchQuery,
        CancellationToken cancellationToken)
    {
        // Builds a contains-pattern for SQL LIKE, e.g. "  Foo " becomes "%foo%"; whitespace-only
        // text becomes "%%", which matches any non-null column.
        if (!string.IsNullOrEmpty(searchQuery))
            searchQuery = $"%{searchQuery.ToLower().Trim()}%";

        // With no search the filter is null and pages come back by Timestamp descending; with a
        // search a record matches when its app name, text, URL, URL title or description, or any
        // file's name, extension or path contains the pattern. Each column is lowered and trimmed
        // inside the query.
        var result = await _dataCachingService.GetItemsAsync(
            _nextCursor,
            null,
            PageSize,
            string.IsNullOrEmpty(searchQuery) ? null : x =>
                x.Where(entity =>
                    // General content checks across all types (lower bound)
                    (entity.AppName != null && EF.Functions.Like(entity.AppName.ToLower().Trim(), searchQuery)) ||

                    // Text data checks (lower bound)
                    (entity.HasText && entity.Text != null && EF.Functions.Like(entity.Text.ToLower().Trim(), searchQuery)) ||

                    // URL data checks (lower bound)
                    (entity.HasUrl && (
                        (entity.Url != null && EF.Functions.Like(entity.Url.ToLower().Trim(), searchQuery)) ||
                        (entity.UrlMetaTitle != null && EF.Functions.Like(entity.UrlMetaTitle.ToLower().Trim(), searchQuery)) ||
                        (entity.UrlMetaDescription != null && EF.Functions.Like(entity.UrlMetaDescription.ToLower().Trim(), searchQuery))
                    )) ||

                    // File data checks (lower bound)
                    (entity.HasFiles && entity.Files.Any(f =>
                        EF.Functions.Like(f.OriginalName.ToLower().Trim(), searchQuery) ||
                        EF.Functions.Like(f.Extension.ToLower().Trim(), searchQuery) ||
                        (f.OriginalPath != null && EF.Functions.Like(f.OriginalPath.ToLower().Trim(), searchQuery))
                    ))
                ),
            x => x.OrderByDescending(entity => entity.Timestamp),
            cancellationToken);

        // The result overwrites the shared pagination state that ClearHistoryItems and AddNewItem
        // also change.
        _paginationHasMore = result.HasMore;
        _previousCursor = result.PreviousCursor;
        _nextCursor = result.NextCursor;

        // Records whose type has no item view model come back null and are dropped, so a page can
        // hold fewer than PageSize rows.
        return result.Items
            .Select(ResolveViewModel)
            .Where(x => x is not null)!;
    }

    [RelayCommand]
    private async Task HandlePick()
    {
        if (SelectedItem?.Data == null)
            return;

        // If the service then raises ClipboardChanged for this content, the hash lookup in
        // OnClipboardChanged finds the stored record and moves its row to the top.
        await _clipboard.SetClipboardDataAsync(SelectedItem.Data);
    }

    /// <summary>
    /// async void event handler; every exception is caught inside, so none escapes to the code
    /// raising the event.
    /// </summary>
    private async void OnClipboardChanged(object? sender, ClipboardChangedEventArgs e)
    {
        try
        {
            // Deduplicates by content hash: when a record with the same Hash exists, nothing is
            // cached or persisted again.
            var existingData = await _dataCachingService.GetItemByAsync(x => x.Hash == e.Data.Hash);
            if (existingData != null)
            {
                Dispatcher.UIThread.Post(() =>
                {
                    // The row is found by comparing its Data with the stored record; if that
                    // record is not among the loaded rows, a new view model is built and inserted
                    // at the top below.
                    var existingViewModel = ClipboardHistory.FirstOrDefault(x => x.Data == existingData);
                    if (existingViewModel is not null)
                    {
                        // Move up existing item
                        ClipboardHistory.Move(ClipboardHistory.IndexOf(existingViewModel), 0);

                        // Select and mark as selected
                        SelectedItem = existingViewModel;
                        // Unlike AddNewItem, a repeated entry is always selected after moving to
                        // the top.
                        SelectedIndex = 0;
                        return;
                    }

                    // Create a view model from the entity
                    var viewModel = ResolveViewModel(existingData);
                    if (viewModel is null) return;

                    AddNewItem(viewModel);
                });

                // Return here because there's no need for further processing
                return;
            }

            // New content is cached and persisted before its row is shown; a failure there is
            // caught below and the row is never added.
            var resolvedViewModel = await ResolveAndCacheViewModel(e.Data);
            if (resolvedViewModel is null)
                return;

            Dispatcher.UIThread.Post(() => AddNewItem(resolvedViewModel));
        }
        catch (Exception)
        {
            // Content that can't be read, cached or stored is left out; capture goes on with the
            // next change.
        }
    }

    /// <summary>
    /// Maps stored text, URL and file records to view models; any other type yields null.
    /// </summary>
    private ClipboardItemViewModel? ResolveViewModel(ClipboardData clipboardData)
    {
        return clipboardData switch
        {
            ClipboardTextData textData => MakeTextViewModel(textData),
            ClipboardUrlData urlData => MakeUrlViewModel(urlData),
            ClipboardFileData fileData => MakeFileViewModel(fileData),
            _ => null
        };
    }

    /// <summary>
    /// Checks for virtual data first, so a base64 data URL or an image becomes a cached file entry
    /// rather than text. Content that matches no branch returns null.
    /// </summary>
    private async Task<ClipboardItemViewModel?> ResolveAndCacheViewModel(ClipboardData clipboardData)
    {
        ClipboardItemViewModel? viewModel = null;

        // This is a 'virtual' clipboard data (images, or base64 encoded)
        if (ResolveVirtualPart(clipboardData) is var virtualPart && virtualPart.HasValue)
        {
            var (fileExtension, fileBytes) = virtualPart.Value;

            // Name is "clipboard_" followed by the local time as yyyyMMdd_HHmmss and the
            // extension, such as ".png".
            var fileName = $"clipboard_{DateTime.Now:yyyyMMdd_HHmmss}{fileExtension}";

            // Save the file bytes to cache
            await _fileCachingService.CacheBytesAsync(clipboardData.CacheId, fileName, fileBytes);

            viewModel = MakeVirtualFileViewModel(clipboardData, fileName, fileBytes, fileExtension);

            // Mark as cached and save to the database
            if (viewModel.Data is ClipboardFileData virtualFileData)
            {
                // The flag is already true when the record is handed to PersistFileItem, and the
                // entry is stored as a file record, not as the original text or image.
                virtualFileData.IsCached = true;
                await _dataCachingService.PersistFileItem(virtualFileData);
            }

            return viewModel;
        }

        if (clipboardData is ClipboardTextData textData)
        {
            // A URL copy becomes a ClipboardUrlData carrying the text entry's Id, Hash, CacheId
            // and Timestamp, so later copies of the same text still match by hash.
            if (TextPatternHelper.IsUrl(textData.Content))
            {
                // >>> Cache URL metadata/screenshot to retrieve it later even after the URL goes down
                var metadata =
                    await _webMetadataService.GetMetadataAsync(textData.Content);

                var urlData = new ClipboardUrlData(
                    textData.AppId,
                    textData.AppName,
                    textData.Content,
                    metadata.Title,
                    metadata.Description,
                    textData.Id,
                    textData.Hash,
                    textData.CacheId,
                    textData.Timestamp);

                var urlViewModel = MakeUrlViewModel(urlData);
                viewModel = urlViewModel;

                // Save URL item to database
                await _dataCachingService.PersistUrlItem(urlData);

                // Download preview image in background
                _ = Task.Run(async () =>
                {
                    byte[]? screenshotBytes = null;

                    if (!string.IsNullOrEmpty(metadata.ImageUrl)) // Image URL found (maybe for preview image)
                        screenshotBytes = await _webMetadataService.DownloadImageAsync(metadata.ImageUrl);

                    if (screenshotBytes is null) // Still no screenshot found, we make one
                        screenshotBytes =
                            await _dalnovoApiService.TakeUrlScreenshotAsync(textData.Content, "desktop", "thumbnail");

                    if (screenshotBytes is null) // No screenshot found or made
                        return;

                    // The preview is stored under the text entry's CacheId; ImagePreview is then
                    // set through the dispatcher because this code runs on a thread-pool thread.
                    await _fileCachingService.CacheBytesAsync(
                        textData.CacheId,
                        urlData.PreviewImageCachedName,
                        screenshotBytes);

                    // Update the UI with the new screenshot
                    Dispatcher.UIThread.Post(() => urlViewModel.ImagePreview = urlData.PreviewImageCachedPath);
                });
            }
            else
            {
                viewModel = MakeTextViewModel(textData);

                // Save text item to database
                await _dataCachingService.PersistTextItem(textData);
            }

            // Mark as cached in both cases
            textData.IsCached = true;
        }
        else if (clipboardData is ClipboardFileData fileData) // Normal files
        {
            viewModel = MakeFileViewModel(fileData);

            // Files are copied into the cache before the record is persisted, and IsCached is set
            // only after both succeed; an exception leaves it false and is caught by
            // OnClipboardChanged.
            await _fileCachingService.CacheFilesAsync(clipboardData.CacheId, fileData.Files);
            await _dataCachingService.PersistFileItem(fileData);

            // Mark as cached
            fileData.IsCached = true;
        }

        return viewModel;
    }

    /// <summary>
    /// Tries to get the 'virtual' part of the clipboard data.<br/>
    /// For example, clipboard PNG data that got encoded as Base64 text, like: <c>data:image/png;base64,...</c><br/>
    /// Or clipboard image data that should be converted to PNG and saved as a file.
    /// </summary>
    private (string FileExtension, byte[] FileBytes)? ResolveVirtualPart(ClipboardData clipboardData)
    {
        // Only text whose format is Unknown and which is a data URL counts as a virtual file; text
        // with a recognized format stays text.
        if (clipboardData is ClipboardTextData { Format: ETextFormat.Unknown } textData &&
            Base64FileHelper.IsDataUrl(textData.Content))
        {
            // Extract the file bytes from the Base64 data URL
            var fileData = Base64FileHelper.ExtractData(textData.Content);
            return (fileData.Extension, fileData.Bytes);
        }

        if (clipboardData is ClipboardImageData imageData)
        {
            // Convert image data to PNG bytes
            using var ms = new MemoryStream();
            // When Image is null nothing is written, and the result is ".png" with an empty byte
            // array.
            imageData.Image?.Save(ms);
            return (".png", ms.ToArray());
        }

        return null;
    }

    private ClipboardItemViewModel MakeVirtualFileViewModel(ClipboardData basicData, string fileName,
        byte[] fileBytes, string fileExtension)
    {
        // The category comes from the extension alone, and any category without its own case falls
        // back to the document view model.
        ClipboardItemViewModel viewModel = FileCategorizationHelper.GetFileCategory(fileExtension) switch
        {
            FileCategory.Image => _serviceProvider.GetRequiredService<ClipboardImageItemViewModel>(),
            FileCategory.Video => _serviceProvider.GetRequiredService<ClipboardVideoItemViewModel>(),
            FileCategory.Audio => _serviceProvider.GetRequiredService<ClipboardAudioItemViewModel>(),
            FileCategory.Archive => _serviceProvider.GetRequiredService<ClipboardArchiveItemViewModel>(),
            FileCategory.Document => _serviceProvider.GetRequiredService<ClipboardDocumentItemViewModel>(),
            _ => _serviceProvider.GetRequiredService<ClipboardDocumentItemViewModel>()
        };

        // Wraps the bytes as a record with a single file entry sized fileBytes.Length, keeping the
        // source entry's Id, CacheId, Hash and Timestamp.
        viewModel.Data = new ClipboardFileData(basicData.AppId, basicData.AppName, [
            new ClipboardFileInfo(
                basicData.CacheId, false, true, fileExtension,
                fileName, null, fileBytes.Length, null, null)
        ], basicData.Id, basicData.CacheId, basicData.Hash, basicData.Timestamp);

        return viewModel;
    }

    private ClipboardUrlItemViewModel MakeUrlViewModel(ClipboardUrlData urlData)
    {
        var viewModel = _serviceProvider.GetRequiredService<ClipboardUrlItemViewModel>();
        viewModel.Data = urlData;

        return viewModel;
    }

    private ClipboardItemViewModel MakeTextViewModel(ClipboardTextData textData)
    {
        // Patterns are tried in order (coordinates, hex color, likely code, then plain text), and
        // the first match wins.
        ClipboardItemViewModel viewModel = TextPatternHelper.IsCoordinates(textData.Content)
            ? _serviceProvider.GetRequiredService<ClipboardCoordsItemViewModel>()
            : TextPatternHelper.IsHexColor(textData.Content)
                ? _serviceProvider.GetRequiredService<ClipboardHexColorItemViewModel>()
                : TextPatternHelper.IsLikelyCode(textData.Content)
                    ? _serviceProvider.GetRequiredService<ClipboardCodeItemViewModel>()
                    : _serviceProvider.GetRequiredService<ClipboardTextItemViewModel>();

        viewModel.Data = textData;
        return viewModel;
    }

    private ClipboardItemViewModel MakeFileViewModel(ClipboardFileData fileData)
    {
        ClipboardItemViewModel viewModel;

        // Exactly one file picks a folder view model or a category view model; zero or several
        // files use the multi-file view model.
        if (fileData.FilesCount == 1)
        {
            var firstFile = fileData.Files.First();

            if (firstFile.IsFolder)
                viewModel = _serviceProvider.GetRequiredService<ClipboardFolderItemViewModel>();
            else
                viewModel = FileCategorizationHelper.GetFileCategory(firstFile.Extension) switch
                {
                    FileCategory.Image => _serviceProvider.GetRequiredService<ClipboardImageItemViewModel>(),
                    FileCategory.Video => _serviceProvider.GetRequiredService<ClipboardVideoItemViewModel>(),
                    FileCategory.Audio => _serviceProvider.GetRequiredService<ClipboardAudioItemViewModel>(),
                    FileCategory.Document => _serviceProvider.GetRequiredService<ClipboardDocumentItemViewModel>(),
                    FileCategory.Archive => _serviceProvider.GetRequiredService<ClipboardArchiveItemViewModel>(),
                    FileCategory.Code => _serviceProvider.GetRequiredService<ClipboardDocumentItemViewModel>(),
                    _ => _serviceProvider.GetRequiredService<ClipboardDocumentItemViewModel>()
                };
        }
        else
        {
            viewModel = _serviceProvider.GetRequiredService<ClipboardFilesItemViewModel>();
        }

        viewModel.Data = fileData;

        return viewModel;
    }

    private void AddNewItem(ClipboardItemViewModel viewModel)
    {
        // Read before the insert, so the selection follows the new row only when the top row was
        // selected before it.
        var needToSelect = SelectedIndex == 0;

        // Add to history
        ClipboardHistory.Insert(0, viewModel);

        if (needToSelect)
        {
            SelectedItem = viewModel;
            SelectedIndex = 0;
        }

        // Check limit
        if (ClipboardHistory.Count <= PageSize)
            return;

        // Example: a 51st row removes the oldest; the next cursor then points at the new 50th row,
        // so the next page load brings the removed row back.
        ClipboardHistory.RemoveAt(ClipboardHistory.Count - 1);

        // The removed row comes back with the next page load, which continues after the last row
        // kept.
        _paginationHasMore = true;
        _nextCursor = DataCachingService.CreateCursor(ClipboardHistory[^1].Data!.Timestamp, ClipboardHistory[^1].Data!.Id);
    }

    // When SearchText changes, reset and trigger a debounced load
    partial void OnSearchTextChanged(string? value)
    {
        // Cancelling stops an in-flight search load, and re-arming the timer on each change
        // restarts the 500 ms delay, so a reload starts only after typing pauses.
        _searchCancellationTokenSource?.Cancel();
        _searchCancellationTokenSource = new CancellationTokenSource();
        _searchTimer.Change(500, Timeout.Infinite); // trigger LoadItems
    }
} // class ClipboardViewModel
