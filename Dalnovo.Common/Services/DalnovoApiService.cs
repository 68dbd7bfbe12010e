namespace Dalnovo.Common.Services;

/// <summary>
/// Client of the program's API server.
/// </summary>
public class DalnovoApiService : IDalnovoApiService
{
    private static string ApiAddress => Environment.GetEnvironmentVariable("DALNOVO_API_URL") ?? "https://api.example/v1";

    private readonly HttpClient _httpClient = new() { Timeout = TimeSpan.FromSeconds(30) };

    public async Task<byte[]?> TakeUrlScreenshotAsync(string url, string device, string size)
    {
        try
        {
            var address = $"{ApiAddress}/screenshot?url={Uri.EscapeDataString(url)}" +
                          $"&device={Uri.EscapeDataString(device)}&size={Uri.EscapeDataString(size)}";
            using var response = await _httpClient.GetAsync(address);
            if (!response.IsSuccessStatusCode)
                return null;

            var bytes = await response.Content.ReadAsByteArrayAsync();
            return bytes.Length > 0 ? bytes : null;
        }
        catch (Exception)
        {
            return null;
        }
    }
}
