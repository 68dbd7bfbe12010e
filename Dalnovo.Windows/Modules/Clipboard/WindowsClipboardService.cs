using System.Diagnostics;
using System.Runtime.InteropServices;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Dalnovo.Common.Helpers;
using Dalnovo.Modules.Clipboard.Models;
using Dalnovo.Modules.Clipboard.Services;
using Dalnovo.Modules.Clipboard.Services.Caching;

namespace Dalnovo.Windows.Modules.Clipboard;

/// <summary>
/// The Windows clipboard over NativeClipboard: polls the clipboard sequence number, reads new content (files,
/// else an image, else text with its rich formats) with its source app, and writes entries back.
/// </summary>
public class WindowsClipboardService(IFileCachingService fileCachingService) : IClipboardService
{
    private static readonly TimeSpan PollInterval = TimeSpan.FromMilliseconds(250);
    private static readonly TimeSpan IconPersistence = TimeSpan.FromDays(7);

    [DllImport("user32.dll")]
    private static extern uint GetClipboardSequenceNumber();

    [DllImport("user32.dll")]
    private static extern IntPtr GetClipboardOwner();

    [DllImport("user32.dll")]
    private static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint processId);

    private CancellationTokenSource? _monitoring;
    private uint _lastSequence;

    public bool IsMonitoring => _monitoring is not null;

    public event EventHandler<ClipboardChangedEventArgs>? ClipboardChanged;

    public Task StartMonitoringAsync()
    {
        if (_monitoring is not null)
            return Task.CompletedTask;

        _monitoring = new CancellationTokenSource();
        _lastSequence = GetClipboardSequenceNumber();
        _ = PollAsync(_monitoring.Token);
        return Task.CompletedTask;
    }

    public Task StopMonitoringAsync()
    {
        _monitoring?.Cancel();
        _monitoring = null;
        return Task.CompletedTask;
    }

    private async Task PollAsync(CancellationToken token)
    {
        while (!token.IsCancellationRequested)
        {
            try
            {
                await Task.Delay(PollInterval, token);
            }
            catch (OperationCanceledException)
            {
                return;
            }

            var sequence = GetClipboardSequenceNumber();
            if (sequence == _lastSequence)
                continue;

            // While another program holds the clipboard open, the change is read at the next poll.
            if (!NativeClipboard.AcquireClipboard())
                continue;

            ClipboardData? data;
            try
            {
                _lastSequence = GetClipboardSequenceNumber();
                data = ReadClipboard();
            }
            finally
            {
                NativeClipboard.SafeCloseClipboard();
            }

            if (data is not null)
                ClipboardChanged?.Invoke(this, new ClipboardChangedEventArgs(data));
        }
    }

    private ClipboardData? ReadClipboard()
    {
        var (appId, appName, appPath) = GetOwnerApp();
        if (appId is not null)
            fileCachingService.CacheApp(Cache.GetAppIconPath(appId), Cache.GetAppDataPath(appId), appId, appName!,
                () => ExtractIcon(appPath), IconPersistence);

        var paths = NativeClipboard.GetFiles();
        if (paths.Count > 0)
        {
            var cacheId = Guid.NewGuid().ToString("N");
            var files = paths.Select(path => ToFileInfo(cacheId, path)).ToList();
            return new ClipboardFileData(appId, appName, files, cacheId: cacheId);
        }

        var (image, format, size) = NativeClipboard.GetImage();
        if (image is not null)
            return new ClipboardImageData(appId, appName, image, format, size);

        var texts = NativeClipboard.GetAllRichTextFormats();
        if (!texts.TryGetValue(ETextFormat.Plain, out var plain))
            return null;

        // Text without a rich format has no known format; the view model looks into such text for data URLs.
        var richFormat = texts.ContainsKey(ETextFormat.Rtf) ? ETextFormat.Rtf
            : texts.ContainsKey(ETextFormat.Html) ? ETextFormat.Html : ETextFormat.Unknown;
        return new ClipboardTextData(appId, appName, texts.GetValueOrDefault(richFormat), plain, richFormat);
    }

    private ClipboardFileInfo ToFileInfo(string cacheId, string path)
    {
        var isFolder = Directory.Exists(path);
        var extension = isFolder ? string.Empty : Path.GetExtension(path);
        if (!isFolder && extension.Length > 0)
            fileCachingService.CacheImage(Cache.GetTypeIconPath(extension), () => ExtractIcon(path)?.Icon, IconPersistence);

        var name = Path.GetFileName(path.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
        var size = isFolder ? 0 : new FileInfo(path).Length;
        return new ClipboardFileInfo(cacheId, isFolder, false, extension, name, path, size);
    }

    /// <summary>
    /// The process that owns the clipboard content: its name as the app id, its description as the app name.
    /// </summary>
    private static (string? Id, string? Name, string? Path) GetOwnerApp()
    {
        try
        {
            var owner = GetClipboardOwner();
            if (owner == IntPtr.Zero || GetWindowThreadProcessId(owner, out var processId) == 0)
                return (null, null, null);

            using var process = Process.GetProcessById((int)processId);
            var path = process.MainModule?.FileName;
            var description = process.MainModule?.FileVersionInfo.FileDescription;
            return (process.ProcessName.ToLowerInvariant(),
                string.IsNullOrWhiteSpace(description) ? process.ProcessName : description, path);
        }
        catch (Exception)
        {
            return (null, null, null);
        }
    }

    /// <summary>
    /// The icon Windows shows for a file or program, with its average colour; none elsewhere.
    /// </summary>
    private static (Bitmap Icon, Color Color)? ExtractIcon(string? path)
    {
        if (!OperatingSystem.IsWindows() || string.IsNullOrEmpty(path))
            return null;

        try
        {
            using var icon = System.Drawing.Icon.ExtractAssociatedIcon(path);
            if (icon is null)
                return null;

            using var bitmap = icon.ToBitmap();
            long red = 0, green = 0, blue = 0, count = 0;
            for (var x = 0; x < bitmap.Width; x++)
            for (var y = 0; y < bitmap.Height; y++)
            {
                var pixel = bitmap.GetPixel(x, y);
                if (pixel.A < 128) continue;
                (red, green, blue, count) = (red + pixel.R, green + pixel.G, blue + pixel.B, count + 1);
            }

            using var stream = new MemoryStream();
            bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
            stream.Position = 0;
            var color = count == 0 ? Colors.Gray : Color.FromRgb((byte)(red / count), (byte)(green / count), (byte)(blue / count));
            return (new Bitmap(stream), color);
        }
        catch (Exception)
        {
            return null;
        }
    }

    public Task SetClipboardDataAsync(ClipboardData data) => Task.Run(async () =>
    {
        for (var attempt = 0; !NativeClipboard.AcquireClipboard(); attempt++)
        {
            if (attempt == 10) return;
            await Task.Delay(50);
        }

        try
        {
            switch (data)
            {
                case ClipboardTextData text:
                    var formats = new Dictionary<ETextFormat, string> { [ETextFormat.Plain] = text.Content };
                    if (text.Format is ETextFormat.Rtf or ETextFormat.Html && !string.IsNullOrEmpty(text.RichContent))
                        formats[text.Format] = text.RichContent;
                    NativeClipboard.SetAllRichTextFormats(formats);
                    break;
                case ClipboardUrlData url:
                    NativeClipboard.SetAllRichTextFormats(new Dictionary<ETextFormat, string> { [ETextFormat.Plain] = url.Url });
                    break;
                // A captured image lives on as its cached file and goes back as an image.
                case ClipboardFileData { FilesCount: 1 } file when file.Files[0].IsVirtual &&
                                                                   FileCategorizationHelper.IsPreviewableImage(file.Files[0].Extension):
                    using (var bitmap = new Bitmap(file.Files[0].CachedPath))
                        NativeClipboard.SetImage(bitmap);
                    break;
                // Files go back from where they were copied, or from the cache when they are gone.
                case ClipboardFileData files:
                    NativeClipboard.SetFiles(files.Files
                        .Select(f => File.Exists(f.OriginalPath) || Directory.Exists(f.OriginalPath) ? f.OriginalPath : f.CachedPath)
                        .ToArray());
                    break;
                case ClipboardImageData { Image: not null } image:
                    NativeClipboard.SetImage(image.Image);
                    break;
            }
        }
        finally
        {
            NativeClipboard.SafeCloseClipboard();
        }
    });
}
