namespace Dalnovo.Common.Helpers;

public static class TextFormatHelper
{
    private static readonly string[] SizeUnits = ["B", "KB", "MB", "GB", "TB"];

    /// <summary>
    /// For example 512 gives "512 B" and 1536 gives "1.5 KB".
    /// </summary>
    public static string FormatFileSize(long bytes)
    {
        double size = bytes;
        var unit = 0;
        while (size >= 1024 && unit < SizeUnits.Length - 1)
        {
            size /= 1024;
            unit++;
        }

        return unit == 0 ? $"{bytes} B" : $"{size:0.#} {SizeUnits[unit]}";
    }

    public static string FormatCharacterCount(int count) =>
        count == 1 ? "1 character" : $"{count:N0} characters";

    public static string FormatFileCount(int count) =>
        count == 1 ? "1 file" : $"{count:N0} files";

    /// <summary>
    /// Expands tabs to four spaces, drops blank lines at both ends and removes the indentation that all
    /// non-blank lines share.
    /// </summary>
    public static string NormalizeIndentation(string text)
    {
        var lines = text.Replace("\r\n", "\n").Replace("\t", "    ").Split('\n').ToList();
        lines = lines.Select(l => l.TrimEnd()).SkipWhile(string.IsNullOrWhiteSpace).ToList();
        while (lines.Count > 0 && string.IsNullOrWhiteSpace(lines[^1]))
            lines.RemoveAt(lines.Count - 1);

        var indent = lines.Where(l => l.Length > 0).Select(l => l.Length - l.TrimStart().Length)
            .DefaultIfEmpty(0).Min();
        return string.Join('\n', lines.Select(l => l.Length >= indent ? l[indent..] : l));
    }
}
