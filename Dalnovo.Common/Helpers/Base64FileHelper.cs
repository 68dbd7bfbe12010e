using System.Text.RegularExpressions;

namespace Dalnovo.Common.Helpers;

/// <summary>
/// Reads files carried as text in the form <c>data:&lt;mime&gt;;base64,&lt;payload&gt;</c>.
/// </summary>
public static partial class Base64FileHelper
{
    private static readonly Dictionary<string, string> ExtensionsBySubtype = new()
    {
        ["jpeg"] = ".jpg", ["svg+xml"] = ".svg", ["mpeg"] = ".mp3", ["plain"] = ".txt", ["x-icon"] = ".ico",
        ["vnd.microsoft.icon"] = ".ico", ["quicktime"] = ".mov", ["x-zip-compressed"] = ".zip",
    };

    public static bool IsDataUrl(string? text) => DataUrlRegex().IsMatch(text?.Trim() ?? string.Empty);

    public static (string Extension, byte[] Bytes) ExtractData(string text)
    {
        var match = DataUrlRegex().Match(text.Trim());
        if (!match.Success)
            throw new FormatException("Not a base64 data URL");

        var subtype = match.Groups["subtype"].Value.ToLowerInvariant();
        var extension = subtype.Length == 0 ? ".bin"
            : ExtensionsBySubtype.TryGetValue(subtype, out var known) ? known : "." + subtype;
        var payload = string.Concat(match.Groups["payload"].Value.Where(c => !char.IsWhiteSpace(c)));

        return (extension, Convert.FromBase64String(payload));
    }

    [GeneratedRegex(@"^data:(?:[\w.+-]+/(?<subtype>[\w.+-]+))?(?:;[\w.+-]+=[^;,]*)*;base64,(?<payload>[A-Za-z0-9+/\s]+={0,2})$")]
    private static partial Regex DataUrlRegex();
}
