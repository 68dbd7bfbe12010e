namespace Dalnovo.Modules.Clipboard.Services.WebMetadata
{
    public record WebMetadata(string? Title, string? Description, string? ImageUrl);

    public interface IWebMetadataService
    {
        Task<WebMetadata> GetMetadataAsync(string url);
        Task<byte[]?> DownloadImageAsync(string url);
    }
}
