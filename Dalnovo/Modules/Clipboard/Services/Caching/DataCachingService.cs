/*
 * Stores clipboard entries in the database through an EF Core context and reads them back as
 * ClipboardData models. The Persist methods map text, URL and file models onto one item entity
 * with a flag for each kind, and Transform turns an entity back into a model by checking those
 * flags. GetItemsAsync pages items newest first with keyset cursors built from Timestamp and Id;
 * CreateCursor writes these cursors, ParseCursor reads them, and GetPreviousCursorAsync decides
 * whether a backward cursor is offered. Settings are read on each page and cleanup call to decide
 * whether rows older than the cutoff are hidden or deleted.
 */
using Dalnovo.Modules.Clipboard.Database;
using Dalnovo.Modules.Clipboard.Models;
using Dalnovo.Modules.Settings.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Query;
using System.Linq.Expressions;

namespace Dalnovo.Modules.Clipboard.Services.Caching
{
    public class DataCachingService : IDataCachingService
    {
        private readonly ISettingsService _settingsService;
        private readonly ClipboardDbContext _context;
        private const int DefaultPageSize = 50;
        /// <summary>
        /// Upper bound used by GetItemsAsync's clamp; a request for 500 items yields pages of 200.
        /// </summary>
        private const int MaxPageSize = 200;

        public DataCachingService(ISettingsService settingsService, ClipboardDbContext context)
        {
            _settingsService = settingsService;
            _context = context;
        }

        /// <summary>
        /// Runs one UPDATE statement in the database without loading entities, so tracked entities
        /// in this context keep their old values. Returns true when at least one row matched the
        /// predicate.
        /// </summary>
        public async Task<bool> UpdateItemsAsync(Expression<Func<ClipboardItemEntity, bool>> predicate, Expression<Func<SetPropertyCalls<ClipboardItemEntity>, SetPropertyCalls<ClipboardItemEntity>>> setPropertyCalls, CancellationToken cancellationToken = default)
        {
            var updatedRows = await _context.Items.Where(predicate).ExecuteUpdateAsync(setPropertyCalls, cancellationToken);
            return updatedRows > 0;
        }

        /// <summary>
        /// Inserts only when no row has the same Id; a duplicate Id returns quietly without
        /// updating the stored row. Only the text columns are filled and HasText marks the kind for
        /// Transform.
        /// </summary>
        public async Task PersistTextItem(ClipboardTextData textData)
        {
            var itemExists = await _context.Items.AnyAsync(x => x.Id == textData.Id);
            if (itemExists)
            {
                return;
            }

            var newItem = new ClipboardItemEntity
            {
                Id = textData.Id,
                CacheId = textData.CacheId,
                Hash = textData.Hash,
                Timestamp = textData.Timestamp,
                AppId = textData.AppId,
                AppName = textData.AppName,
                HasText = true,
                RichText = textData.RichContent,
                Text = textData.Content,
                TextLength = textData.ContentLength,
                TextFormat = textData.Format
            };

            _context.Items.Add(newItem);

            await _context.SaveChangesAsync();
        }

        /// <summary>
        /// Same insert-if-absent rule as PersistTextItem, filling only the URL columns and setting
        /// HasUrl.
        /// </summary>
        public async Task PersistUrlItem(ClipboardUrlData urlData)
        {
            var itemExists = await _context.Items.AnyAsync(x => x.Id == urlData.Id);
            if (itemExists)
            {
                return;
            }

            var newItem = new ClipboardItemEntity
            {
                Id = urlData.Id,
                CacheId = urlData.CacheId,
                Hash = urlData.Hash,
                Timestamp = urlData.Timestamp,
                AppId = urlData.AppId,
                AppName = urlData.AppName,
                HasUrl = true,
                Url = urlData.Url,
                UrlMetaTitle = urlData.MetaTitle,
                UrlMetaDescription = urlData.MetaDescription
            };

            _context.Items.Add(newItem);

            await _context.SaveChangesAsync();
        }

        /// <summary>
        /// Same insert-if-absent rule, but each file becomes a child entity whose ItemId points at
        /// the parent Id, so one SaveChangesAsync writes the item and all its files.
        /// </summary>
        public async Task PersistFileItem(ClipboardFileData fileData)
        {
            var itemExists = await _context.Items.AnyAsync(x => x.Id == fileData.Id);
            if (itemExists)
            {
                return;
            }

            var newItem = new ClipboardItemEntity
            {
                Id = fileData.Id,
                CacheId = fileData.CacheId,
                Hash = fileData.Hash,
                Timestamp = fileData.Timestamp,
                AppId = fileData.AppId,
                AppName = fileData.AppName,
                HasFiles = true,
                Files = fileData.Files.Select(fileInfo => new ClipboardItemFileEntity
                {
                    Id = fileInfo.Id,
                    CacheId = fileInfo.CacheId,
                    Hash = fileInfo.Hash,
                    IsVirtual = fileInfo.IsVirtual,
                    IsFolder = fileInfo.IsFolder,
                    OriginalName = fileInfo.OriginalName,
                    OriginalPath = fileInfo.OriginalPath,
                    Extension = fileInfo.Extension,
                    ItemId = fileData.Id,
                    SizeBytes = fileInfo.SizeBytes
                }).ToList(),
                FilesCount = fileData.FilesCount
            };

            _context.Items.Add(newItem);

            await _context.SaveChangesAsync();
        }

        /// <summary>
        /// Checks by content hash rather than Id. The Persist methods themselves only check Id.
        /// </summary>
        public async Task<bool> AnyItemByHashAsync(string hash, CancellationToken cancellationToken = default)
        {
            return await _context.Items.AnyAsync(x => x.Hash == hash, cancellationToken);
        }

        /// <summary>
        /// Files are included so file items come back complete, and no tracking is used because the
        /// result is only converted, never saved. Returns null when nothing matches.
        /// </summary>
        public async Task<ClipboardData?> GetItemByAsync(Expression<Func<ClipboardItemEntity, bool>> predicate, CancellationToken cancellationToken = default)
        {
            var entity = await _context.Items
                .Include(x => x.Files)
                .AsNoTracking()
                .FirstOrDefaultAsync(predicate, cancellationToken);

            if (entity == null)
            {
                return null;
            }

            return Transform(entity);
        }

        /// <summary>
        /// Keyset pagination in newest-first order: a nextCursor moves to older rows, a
        /// previousCursor to newer ones, and nextCursor wins when both are given. A cursor that
        /// fails to parse is ignored, so the call returns the first page.
        /// </summary>
        public async Task<CursorPaginatedResult<ClipboardData>> GetItemsAsync(string? nextCursor = null, string? previousCursor = null, int pageSize = DefaultPageSize, Func<IQueryable<ClipboardItemEntity>, IQueryable<ClipboardItemEntity>>? filter = null, Func<IQueryable<ClipboardItemEntity>, IQueryable<ClipboardItemEntity>>? orderBy = null, CancellationToken cancellationToken = default)
        {
            // A page size of 0 or below becomes 1.
            pageSize = Math.Clamp(pageSize, 1, MaxPageSize);

            var settings = await _settingsService.GetSettingsAsync();
            // With cleanup enabled, rows at or before the cutoff are hidden here even if
            // CleanupAsync has not yet deleted them.
            var query = settings.EnableHistoryCleanup ? _context.Items.Where(x => x.Timestamp > settings.HistoryCutoffDate) : _context.Items;
            query = query.Include(x => x.Files).AsNoTracking();

            if (filter != null)
            {
                // The filter runs before the cursor conditions, so it narrows the rows that
                // cursors walk through.
                query = filter(query);
            }

            var isForward = true;

            if (!string.IsNullOrEmpty(nextCursor))
            {
                var (timestamp, id) = ParseCursor(nextCursor);

                if (timestamp.HasValue && !string.IsNullOrEmpty(id))
                {
                    // Rows strictly older than the cursor, with Id breaking ties between equal
                    // timestamps, so the cursor row itself is not repeated.
                    query = query.Where(x =>
                        x.Timestamp < timestamp.Value ||
                        (x.Timestamp == timestamp.Value && x.Id.CompareTo(id) < 0));
                }
            }
            else if (!string.IsNullOrEmpty(previousCursor))
            {
                var (timestamp, id) = ParseCursor(previousCursor);

                if (timestamp.HasValue && !string.IsNullOrEmpty(id))
                {
                    query = query.Where(x =>
                        x.Timestamp > timestamp.Value ||
                        (x.Timestamp == timestamp.Value && x.Id.CompareTo(id) > 0));

                    isForward = false;
                }
            }

            // A custom orderBy must agree with the Timestamp/Id comparisons above, or the cursors
            // will skip or repeat rows. A backward step orders ascending, so the rows nearest the
            // cursor come first.
            var orderedQuery = orderBy != null ? orderBy(query)
                : isForward ? query.OrderByDescending(x => x.Timestamp).ThenByDescending(x => x.Id)
                : query.OrderBy(x => x.Timestamp).ThenBy(x => x.Id);

            // One extra row is fetched only to learn whether more exist; with pageSize 50, a
            // result of 51 rows sets hasMore and the 51st is dropped.
            var items = await orderedQuery
                .Take(pageSize + 1)
                .ToListAsync(cancellationToken);

            var hasMore = items.Count > pageSize;

            if (hasMore)
            {
                // Drops the row farthest from the cursor; on a backward step this is still the
                // right row because the list is still in ascending order at this point.
                items.RemoveAt(pageSize);
            }

            if (!isForward)
            {
                // Restores newest-first order so both directions return pages in the same order.
                items.Reverse();
            }

            string? resultNextCursor = null;
            string? resultPreviousCursor = null;

            if (items.Count > 0)
            {
                var firstItem = items[0];
                var lastItem = items[^1];

                if (isForward)
                {
                    // A next cursor is given only when a further older row was seen.
                    if (hasMore)
                    {
                        resultNextCursor = CreateCursor(lastItem.Timestamp, lastItem.Id);
                    }

                    // The first page, reached without a cursor, gets no previous cursor; later
                    // forward pages ask the database whether any newer row exists.
                    if (!string.IsNullOrEmpty(nextCursor))
                    {
                        resultPreviousCursor = await GetPreviousCursorAsync(
                            firstItem.Timestamp,
                            firstItem.Id,
                            cancellationToken);
                    }
                }
                else
                {
                    // After a backward step the last item (after the reversal) marks where the
                    // next forward page starts, and the first where a further backward step does.
                    resultNextCursor = CreateCursor(lastItem.Timestamp, lastItem.Id);

                    // When fewer than pageSize + 1 newer rows existed, the page reaches the newest
                    // row and no further backward cursor is given.
                    if (hasMore)
                    {
                        resultPreviousCursor = CreateCursor(firstItem.Timestamp, firstItem.Id);
                    }
                }
            }

            // TotalCount is the number of items on this page, not in the whole table.
            return new CursorPaginatedResult<ClipboardData>
            {
                Items = TransformAll(items),
                NextCursor = resultNextCursor,
                PreviousCursor = resultPreviousCursor,
                HasMore = hasMore,
                PageSize = pageSize,
                TotalCount = items.Count
            };
        }

        /// <summary>
        /// Returns 0 without deleting when cleanup is disabled, even if ignoreCutoffDate is true.
        /// With ignoreCutoffDate true, the condition matches every row, so all items are deleted in
        /// one statement.
        /// </summary>
        public async Task<int> CleanupAsync(bool ignoreCutoffDate = false)
        {
            var settings = await _settingsService.GetSettingsAsync();

            if (!settings.EnableHistoryCleanup)
            {
                return 0;
            }

            try
            {
                var deletedCount = await _context.Items
                    .Where(x => ignoreCutoffDate || x.Timestamp < settings.HistoryCutoffDate)
                    .ExecuteDeleteAsync();

                return deletedCount;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Reads the format written by CreateCursor. Splitting at the first underscore only keeps
        /// Ids that contain underscores whole, as "T_a_b" yields the timestamp T and the Id "a_b".
        /// Any malformed cursor yields two nulls, which GetItemsAsync treats as no cursor.
        /// </summary>
        private static (DateTime? timestamp, string? id) ParseCursor(string cursor)
        {
            if (string.IsNullOrEmpty(cursor))
            {
                return (null, null);
            }

            var parts = cursor.Split('_', 2);
            // RoundtripKind keeps the DateTimeKind written by the "O" format, so the parsed value
            // compares equal to the stored timestamp.
            if (parts.Length != 2 || !DateTime.TryParse(parts[0], null, System.Globalization.DateTimeStyles.RoundtripKind, out var timestamp))
            {
                return (null, null);
            }

            return (timestamp, parts[1]);
        }

        /// <summary>
        /// The round-trip "O" format keeps full tick precision; losing precision would make the
        /// equal-timestamp tie check miss the cursor row.
        /// </summary>
        public static string CreateCursor(DateTime timestamp, string id)
        {
            return $"{timestamp:O}_{id}";
        }

        private async Task<string?> GetPreviousCursorAsync(
            DateTime timestamp,
            string id,
            CancellationToken cancellationToken)
        {
            // The cursor is the page's first item itself, since a backward step takes the rows
            // strictly newer than its cursor. Returns null when no row is newer, that is when the
            // page already starts at the newest row.
            var hasNewerItem = await _context.Items.AsNoTracking()
                .AnyAsync(x => (x.Timestamp > timestamp || (x.Timestamp == timestamp && x.Id.CompareTo(id) > 0)), cancellationToken);

            return hasNewerItem ? CreateCursor(timestamp, id) : null;
        }

        private IEnumerable<ClipboardData> TransformAll(IEnumerable<ClipboardItemEntity> entities)
        {
            // Lazy projection: each entity is converted when the result is enumerated, not here.
            return entities.Select(Transform);
        }

        /// <summary>
        /// The flags are checked in order, text first, then URL; any entity with neither flag is
        /// treated as a file item. Every result is marked IsCached because it came from the
        /// database.
        /// </summary>
        private static ClipboardData Transform(ClipboardItemEntity entity)
        {
            if (entity.HasText)
            {
                // A null stored text becomes an empty string.
                return new ClipboardTextData(entity.AppId, entity.AppName, entity.RichText, entity.Text ?? string.Empty, entity.TextFormat, entity.Id, entity.Hash, entity.CacheId, entity.Timestamp)
                {
                    IsCached = true,
                };
            }
            if (entity.HasUrl)
            {
                // A null stored URL becomes an empty string.
                return new ClipboardUrlData(entity.AppId, entity.AppName, entity.Url ?? string.Empty, entity.UrlMetaTitle, entity.UrlMetaDescription, entity.Id, entity.Hash, entity.CacheId, entity.Timestamp)
                {
                    IsCached = true,
                };
            }
            else
            {
                // Builds the file list from the included Files collection, so a file entity loaded
                // without Include would come back with no files.
                return new ClipboardFileData(entity.AppId, entity.AppName, entity.Files.Select(file => new ClipboardFileInfo(file.CacheId, file.IsFolder, file.IsVirtual, file.Extension, file.OriginalName, file.OriginalPath, file.SizeBytes, file.Id, file.Hash)).ToList(), entity.Id, entity.CacheId, entity.Hash, entity.Timestamp)
                {
                    IsCached = true,
                };
            }
        }
    }
}
