namespace Dalnovo.Modules.Clipboard.Services.Caching
{
    /// <summary>
    /// The source app's data as cached beside its icon; Color is "#RRGGBB".
    /// </summary>
    public class CachedApp
    {
        public string Id { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
        public string Color { get; set; } = string.Empty;
    }
}
