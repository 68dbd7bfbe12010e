/*
 * Stores one file record per row, keyed by Id and tied to its owning item through the ItemId
 * string.
 */
using System.ComponentModel.DataAnnotations;
using JetBrains.Annotations;

namespace Dalnovo.Modules.Clipboard.Database;

[UsedImplicitly]
public class ClipboardItemFileEntity
{
    /// <summary>
    /// Key makes Id the primary key, and required forces every object initializer to set it.
    /// </summary>
    [Key] public required string Id { get; set; }

    public required string Hash { get; set; }
    public required string CacheId { get; set; }
    public bool IsVirtual { get; set; } = false;
    public bool IsFolder { get; set; } = false;

    public required string OriginalName { get; set; }
    /// <summary>
    /// The only nullable text field, so a record may lack a path.
    /// </summary>
    public string? OriginalPath { get; set; }
    public required string Extension { get; set; }
    public long SizeBytes { get; set; }

    #region Navigation

    public required string ItemId { get; set; }

    #endregion
}
