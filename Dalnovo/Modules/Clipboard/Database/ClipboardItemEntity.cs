using System;
using System.Collections.Generic;
using Dalnovo.Modules.Clipboard.Models;

namespace Dalnovo.Modules.Clipboard.Database
{
    /// <summary>
    /// Flattened row for all clipboard kinds. The Has* flags tell which groups of columns are
    /// filled.
    /// </summary>
    public class ClipboardItemEntity
    {
        public required string Id { get; set; }
        public required string Hash { get; set; }
        public string CacheId { get; set; }
        /// <summary>
        /// Defaults to UTC, matching the UTC conversion in ClipboardDbContext.
        /// </summary>
        public DateTime Timestamp { get; set; } = DateTime.UtcNow;

        public string? AppId { get; set; }
        public string? AppName { get; set; }

        // text
        public bool HasText { get; set; }
        public string? RichText { get; set; }
        public string? Text { get; set; }
        /// <summary>
        /// Kept as a separate column so it can be filtered through its index without loading Text.
        /// </summary>
        public int TextLength { get; set; }
        public ETextFormat TextFormat { get; set; }
        
        // url
        public bool HasUrl { get; set; }
        public string? Url { get; set; }
        public string? UrlMetaTitle { get; set; }
        public string? UrlMetaDescription { get; set; }

        // files
        public bool HasFiles { get; set; }
        public List<ClipboardItemFileEntity> Files { get; set; } = [];
        /// <summary>
        /// Stored separately from Files so the count is known without loading the child rows.
        /// </summary>
        public int FilesCount { get; set; }
    }
}
