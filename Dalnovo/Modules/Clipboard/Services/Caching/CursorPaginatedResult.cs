namespace Dalnovo.Modules.Clipboard.Services.Caching
{
    public class CursorPaginatedResult<T>
    {
        public IEnumerable<T> Items { get; init; } = [];
        public string? NextCursor { get; init; }
        public string? PreviousCursor { get; init; }
        public bool HasMore { get; init; }
        public int PageSize { get; init; }
        public int TotalCount { get; init; }
    }
}
