namespace Dalnovo.Common.Helpers;

public enum FileCategory
{
    Other,
    Image,
    Video,
    Audio,
    Document,
    Archive,
    Code
}

public static class FileCategorizationHelper
{
    private static readonly Dictionary<string, FileCategory> Categories = new[]
    {
        (FileCategory.Image, "png jpg jpeg gif bmp webp tif tiff ico svg heic raw psd"),
        (FileCategory.Video, "mp4 mkv avi mov wmv webm flv m4v mpg mpeg 3gp"),
        (FileCategory.Audio, "mp3 wav flac aac ogg m4a wma opus aiff mid midi"),
        (FileCategory.Document, "pdf doc docx xls xlsx ppt pptx odt ods odp txt rtf md csv epub pages"),
        (FileCategory.Archive, "zip rar 7z tar gz tgz bz2 xz iso cab dmg"),
        (FileCategory.Code, "cs js ts jsx tsx py java c cpp h hpp go rs rb php swift kt sh ps1 json xml html css sql yaml yml axaml xaml"),
    }.SelectMany(c => c.Item2.Split(' ').Select(e => (e, c.Item1))).ToDictionary(x => x.e, x => x.Item2);

    private static readonly HashSet<string> PreviewableImages = ["png", "jpg", "jpeg", "gif", "bmp", "webp", "ico"];

    /// <summary>
    /// The extension may be given with or without its dot, in any case.
    /// </summary>
    public static FileCategory GetFileCategory(string? extension) =>
        Categories.GetValueOrDefault(Normalize(extension), FileCategory.Other);

    public static bool IsPreviewableImage(string? extension) => PreviewableImages.Contains(Normalize(extension));

    private static string Normalize(string? extension) => (extension ?? string.Empty).TrimStart('.').ToLowerInvariant();
}
