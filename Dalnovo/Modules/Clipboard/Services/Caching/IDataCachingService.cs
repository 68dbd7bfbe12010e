using System.Linq.Expressions;
using Dalnovo.Modules.Clipboard.Database;
using Dalnovo.Modules.Clipboard.Models;
using Microsoft.EntityFrameworkCore.Query;

namespace Dalnovo.Modules.Clipboard.Services.Caching
{
    public interface IDataCachingService
    {
        Task<bool> UpdateItemsAsync(Expression<Func<ClipboardItemEntity, bool>> predicate, Expression<Func<SetPropertyCalls<ClipboardItemEntity>, SetPropertyCalls<ClipboardItemEntity>>> setPropertyCalls, CancellationToken cancellationToken = default);
        Task PersistTextItem(ClipboardTextData textData);
        Task PersistUrlItem(ClipboardUrlData urlData);
        Task PersistFileItem(ClipboardFileData fileData);
        Task<bool> AnyItemByHashAsync(string hash, CancellationToken cancellationToken = default);
        Task<ClipboardData?> GetItemByAsync(Expression<Func<ClipboardItemEntity, bool>> predicate, CancellationToken cancellationToken = default);
        Task<CursorPaginatedResult<ClipboardData>> GetItemsAsync(string? nextCursor = null, string? previousCursor = null, int pageSize = 50, Func<IQueryable<ClipboardItemEntity>, IQueryable<ClipboardItemEntity>>? filter = null, Func<IQueryable<ClipboardItemEntity>, IQueryable<ClipboardItemEntity>>? orderBy = null, CancellationToken cancellationToken = default);
        Task<int> CleanupAsync(bool ignoreCutoffDate = false);
    }
}
