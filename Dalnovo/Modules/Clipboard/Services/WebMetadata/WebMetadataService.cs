using System.Net;
using System.Text.RegularExpressions;

namespace Dalnovo.Modules.Clipboard.Services.WebMetadata
{
    /// <summary>
    /// Reads a page's title, description and preview image from its HTML head (title, meta description and
    /// the og: tags, which win). A page that can't be read gives empty metadata.
    /// </summary>
    public partial class WebMetadataService : IWebMetadataService
    {
        private readonly HttpClient _httpClient = new() { Timeout = TimeSpan.FromSeconds(15) };

        public async Task<WebMetadata> GetMetadataAsync(string url)
        {
            try
            {
                var html = await _httpClient.GetStringAsync(url);
                var meta = MetaTagRegex().Matches(html)
                    .Select(m => (Name: (m.Groups["n1"].Value + m.Groups["n2"].Value).ToLowerInvariant(),
                        Content: WebUtility.HtmlDecode(m.Groups["c1"].Value + m.Groups["c2"].Value).Trim()))
                    .Where(m => m.Content.Length > 0)
                    .GroupBy(m => m.Name)
                    .ToDictionary(g => g.Key, g => g.First().Content);
                var title = TitleRegex().Match(html) is { Success: true } t ? WebUtility.HtmlDecode(t.Groups[1].Value).Trim() : null;

                var image = meta.GetValueOrDefault("og:image");
                if (image is not null && Uri.TryCreate(new Uri(url), image, out var imageUri))
                    image = imageUri.ToString();

                return new WebMetadata(
                    meta.GetValueOrDefault("og:title") ?? NullIfEmpty(title),
                    meta.GetValueOrDefault("og:description") ?? meta.GetValueOrDefault("description"),
                    image);
            }
            catch (Exception)
            {
                return new WebMetadata(null, null, null);
            }
        }

        public async Task<byte[]?> DownloadImageAsync(string url)
        {
            try
            {
                var bytes = await _httpClient.GetByteArrayAsync(url);
                return bytes.Length > 0 ? bytes : null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static string? NullIfEmpty(string? text) => string.IsNullOrEmpty(text) ? null : text;

        [GeneratedRegex(@"<title[^>]*>([^<]*)</title>", RegexOptions.IgnoreCase)]
        private static partial Regex TitleRegex();

        // <meta name|property="..." content="..."> with the attributes in either order.
        [GeneratedRegex(@"<meta\s+(?:[^>]*?\s)?(?:(?:name|property)\s*=\s*[""'](?<n1>[^""']+)[""'][^>]*?\scontent\s*=\s*[""'](?<c1>[^""']*)[""']|content\s*=\s*[""'](?<c2>[^""']*)[""'][^>]*?\s(?:name|property)\s*=\s*[""'](?<n2>[^""']+)[""'])", RegexOptions.IgnoreCase)]
        private static partial Regex MetaTagRegex();
    }
}
