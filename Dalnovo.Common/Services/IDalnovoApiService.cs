namespace Dalnovo.Common.Services;

public interface IDalnovoApiService
{
    /// <summary>
    /// PNG bytes of the page at url, or null when the server gives none.
    /// </summary>
    Task<byte[]?> TakeUrlScreenshotAsync(string url, string device, string size);
}
