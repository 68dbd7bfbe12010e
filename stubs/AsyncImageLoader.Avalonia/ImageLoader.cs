// Stand-in for AsyncImageLoader.Avalonia (the package is not served here): the attached properties
// ImageLoader.Source on Image and ImageBrushLoader.Source on ImageBrush. Each loads a bitmap in the background
// from the string it is given, a local path, an avares:// resource or an http(s) address, and sets it.
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using Avalonia.Threading;

namespace AsyncImageLoader;

public static class ImageLoader
{
    private static readonly HttpClient HttpClient = new() { Timeout = TimeSpan.FromSeconds(30) };

    public static readonly AttachedProperty<string?> SourceProperty =
        AvaloniaProperty.RegisterAttached<Image, string?>("Source", typeof(ImageLoader));

    static ImageLoader()
    {
        SourceProperty.Changed.AddClassHandler<Image>((image, e) =>
            _ = LoadInto(e.NewValue as string, bitmap => image.Source = bitmap, () => GetSource(image)));
    }

    public static string? GetSource(Image element) => element.GetValue(SourceProperty);

    public static void SetSource(Image element, string? value) => element.SetValue(SourceProperty, value);

    /// <summary>
    /// Loads the bitmap and hands it on, unless the source changed meanwhile. A source that can't be read
    /// gives no image.
    /// </summary>
    internal static async Task LoadInto(string? source, Action<Bitmap?> apply, Func<string?> currentSource)
    {
        var bitmap = await Task.Run(() => LoadAsync(source));
        await Dispatcher.UIThread.InvokeAsync(() =>
        {
            if (currentSource() == source)
                apply(bitmap);
        });
    }

    public static async Task<Bitmap?> LoadAsync(string? source)
    {
        if (string.IsNullOrWhiteSpace(source))
            return null;

        try
        {
            if (source.StartsWith("http://") || source.StartsWith("https://"))
            {
                var bytes = await HttpClient.GetByteArrayAsync(source);
                return new Bitmap(new MemoryStream(bytes));
            }

            if (source.StartsWith("avares://"))
                return new Bitmap(AssetLoader.Open(new Uri(source)));

            var path = source.StartsWith("file://") ? new Uri(source).LocalPath : source;
            return File.Exists(path) ? new Bitmap(path) : null;
        }
        catch (Exception)
        {
            return null;
        }
    }
}

public static class ImageBrushLoader
{
    public static readonly AttachedProperty<string?> SourceProperty =
        AvaloniaProperty.RegisterAttached<ImageBrush, string?>("Source", typeof(ImageBrushLoader));

    static ImageBrushLoader()
    {
        SourceProperty.Changed.AddClassHandler<ImageBrush>((brush, e) =>
            _ = ImageLoader.LoadInto(e.NewValue as string, bitmap => brush.Source = bitmap, () => GetSource(brush)));
    }

    public static string? GetSource(ImageBrush element) => element.GetValue(SourceProperty);

    public static void SetSource(ImageBrush element, string? value) => element.SetValue(SourceProperty, value);
}
