using Dalnovo.Modules.Clipboard.Database;
using Dalnovo.Modules.Clipboard.Models;
using Dalnovo.Modules.Clipboard.Services.Caching;
using Dalnovo.Modules.Clipboard.Services.WebMetadata;
using Dalnovo.Modules.Settings.Models;
using Dalnovo.Modules.Settings.Services;
using Microsoft.EntityFrameworkCore;

namespace Dalnovo.Tests;

public class DataLayerTests
{
    private static ClipboardDbContext NewContext()
    {
        var options = new DbContextOptionsBuilder<ClipboardDbContext>().UseSqlite(ClipboardDbHelper.DbConnectionString).Options;
        var context = new ClipboardDbContext(options);
        context.Database.Migrate();
        context.Items.ExecuteDelete();
        return context;
    }

    public static SettingsService SettingsWithRetention(int days)
    {
        var service = new SettingsService();
        service.SaveSettings(new SettingsData { HistoryRetentionDays = days });
        var reader = new SettingsService();
        reader.GetSettings();
        return reader;
    }

    [Fact]
    public async Task DataCaching_StoresTextUrlAndFiles_AndPagesWithCursors()
    {
        var service = new DataCachingService(SettingsWithRetention(30), NewContext());
        var now = DateTime.UtcNow;
        var file = Path.GetTempFileName();
        await File.WriteAllTextAsync(file, "hello");

        var text = new ClipboardTextData("notepad", "Notepad", "{\\rtf1 hi}", "hi", ETextFormat.Rtf, timestamp: now.AddMinutes(-3));
        var url = new ClipboardUrlData("browser", "Browser", "https://example.com", "Example", "An example", timestamp: now.AddMinutes(-2));
        var files = new ClipboardFileData("explorer", "Explorer",
            [new ClipboardFileInfo("c1", false, false, ".txt", "a.txt", file, 5)], timestamp: now.AddMinutes(-1));
        await service.PersistTextItem(text);
        await service.PersistUrlItem(url);
        await service.PersistFileItem(files);
        await service.PersistTextItem(text);

        var first = await service.GetItemsAsync(pageSize: 2);
        Assert.Equal([files.Id, url.Id], first.Items.Select(x => x.Id));
        Assert.True(first.HasMore);
        Assert.Null(first.PreviousCursor);

        var second = await service.GetItemsAsync(first.NextCursor, pageSize: 2);
        var storedText = Assert.IsType<ClipboardTextData>(Assert.Single(second.Items));
        Assert.Equal(("hi", "{\\rtf1 hi}", ETextFormat.Rtf, text.Hash), (storedText.Content, storedText.RichContent, storedText.Format, storedText.Hash));
        Assert.False(second.HasMore);
        Assert.Null(second.NextCursor);
        Assert.NotNull(second.PreviousCursor);

        // Back from the second page: the rows just before it, newest first, and forward again from there.
        var back = await service.GetItemsAsync(previousCursor: second.PreviousCursor, pageSize: 2);
        Assert.Equal([files.Id, url.Id], back.Items.Select(x => x.Id));
        Assert.Equal([text.Id], (await service.GetItemsAsync(back.NextCursor, pageSize: 2)).Items.Select(x => x.Id));
        Assert.Equal([url.Id], (await service.GetItemsAsync(previousCursor: second.PreviousCursor, pageSize: 1)).Items.Select(x => x.Id));

        var storedFiles = Assert.IsType<ClipboardFileData>(await service.GetItemByAsync(x => x.Hash == files.Hash));
        Assert.Equal(("a.txt", file, 1), (storedFiles.Files[0].OriginalName, storedFiles.Files[0].OriginalPath, storedFiles.FilesCount));
        var storedUrl = Assert.IsType<ClipboardUrlData>(await service.GetItemByAsync(x => x.Id == url.Id));
        Assert.Equal(("Example", "An example"), (storedUrl.MetaTitle, storedUrl.MetaDescription));
    }

    [Fact]
    public async Task FileCaching_CachesBytesAndFiles_AndCleansThem()
    {
        var service = new FileCachingService(SettingsWithRetention(30));
        var cacheId = Guid.NewGuid().ToString("N");
        var source = Path.GetTempFileName();
        await File.WriteAllTextAsync(source, "content");
        var fileInfo = new ClipboardFileInfo(cacheId, false, false, ".txt", "copied.txt", source, 7);
        var folderInfo = new ClipboardFileInfo(cacheId, true, false, "", "folder", Path.GetTempPath(), 0);

        await service.CacheBytesAsync(cacheId, "image.png", [1, 2, 3]);
        Assert.Equal(1, await service.CacheFilesAsync(cacheId, [fileInfo, folderInfo]));

        Assert.Equal([1, 2, 3], await File.ReadAllBytesAsync(Path.Combine(Cache.GetFileCachePath(), cacheId, "image.png")));
        Assert.Equal("content", await File.ReadAllTextAsync(fileInfo.CachedPath));

        Assert.Equal(0, await new FileCachingService(SettingsWithRetention(-1)).CleanupCacheAsync(true));
        Assert.Equal(0, await service.CleanupCacheAsync());
        Assert.True(await service.CleanupCacheAsync(ignoreCutoffDate: true) >= 2);
        Assert.False(Directory.Exists(Path.Combine(Cache.GetFileCachePath(), cacheId)));
    }

    [Fact]
    public async Task WebMetadata_ReadsTitleDescriptionAndImage_FromALocalPage()
    {
        using var server = new LocalHttpServer()
            .Add("/page", "<html><head><title>Plain &amp; title</title><meta content=\"A page\" name=\"description\">" +
                          "<meta property=\"og:image\" content=\"/img.png\"></head></html>")
            .Add("/og", "<head><title>T</title><meta property=\"og:title\" content=\"OG title\"></head>")
            .Add("/img.png", [9, 8, 7], "image/png");
        var service = new WebMetadataService();

        var page = await service.GetMetadataAsync(server.BaseAddress + "/page");
        Assert.Equal(("Plain & title", "A page", server.BaseAddress + "/img.png"), (page.Title, page.Description, page.ImageUrl));
        Assert.Equal("OG title", (await service.GetMetadataAsync(server.BaseAddress + "/og")).Title);
        Assert.Equal([9, 8, 7], await service.DownloadImageAsync(page.ImageUrl!));

        Assert.Equal(new WebMetadata(null, null, null), await service.GetMetadataAsync(server.BaseAddress + "/missing"));
        Assert.Null(await service.DownloadImageAsync(server.BaseAddress + "/missing"));
    }
}
