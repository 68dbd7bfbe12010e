using System.Globalization;
using System.Text.RegularExpressions;

namespace Dalnovo.Common.Helpers;

public static partial class TextPatternHelper
{
    /// <summary>
    /// A single absolute http or https address with no spaces.
    /// </summary>
    public static bool IsUrl(string? text)
    {
        var trimmed = text?.Trim();
        if (string.IsNullOrEmpty(trimmed) || trimmed.Any(char.IsWhiteSpace))
            return false;

        return Uri.TryCreate(trimmed, UriKind.Absolute, out var uri)
               && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)
               && !string.IsNullOrEmpty(uri.Host);
    }

    /// <summary>
    /// A decimal "latitude, longitude" pair within range, such as "48.8584, 2.2945".
    /// </summary>
    public static bool IsCoordinates(string? text)
    {
        var match = CoordinatesRegex().Match(text ?? string.Empty);
        if (!match.Success)
            return false;

        var latitude = double.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture);
        var longitude = double.Parse(match.Groups[2].Value, CultureInfo.InvariantCulture);
        return Math.Abs(latitude) <= 90 && Math.Abs(longitude) <= 180;
    }

    /// <summary>
    /// "#rgb", "#rrggbb", "#rrggbbaa", or six hex digits without the '#', such as "ff8800".
    /// </summary>
    public static bool IsHexColor(string? text) => HexColorRegex().IsMatch(text?.Trim() ?? string.Empty);

    /// <summary>
    /// Counts typical code features (statement endings, braces, keywords, operators); two or more make it
    /// code.
    /// </summary>
    public static bool IsLikelyCode(string? text)
    {
        if (string.IsNullOrWhiteSpace(text))
            return false;

        var score = text.Split('\n').Sum(line => CodeLineRegex().IsMatch(line) ? 1 : 0);
        return score >= 2;
    }

    [GeneratedRegex(@"^\s*([-+]?\d{1,3}\.\d+)\s*,\s*([-+]?\d{1,3}\.\d+)\s*$")]
    private static partial Regex CoordinatesRegex();

    [GeneratedRegex(@"^(#([0-9a-fA-F]{3}|[0-9a-fA-F]{6}|[0-9a-fA-F]{8})|[0-9a-fA-F]{6})$")]
    private static partial Regex HexColorRegex();

    [GeneratedRegex(@"(;\s*$|[{}]\s*$|^\s*(public|private|protected|class|def|function|import|from|using|return|var|let|const|if|for|while|#include|package|fn|func)\b|=>|==|\)\s*\{)")]
    private static partial Regex CodeLineRegex();
}
