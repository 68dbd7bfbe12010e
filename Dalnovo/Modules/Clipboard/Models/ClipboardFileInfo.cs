using System;
using System.IO;
using Dalnovo.Common.Helpers;
using Dalnovo.Modules.Clipboard.Services.Caching;
using DeviceId;

namespace Dalnovo.Modules.Clipboard.Models
{
    /// <summary>
    /// One file or folder in a clipboard entry. Equality is decided by Hash alone.
    /// </summary>
    public class ClipboardFileInfo
        : IEquatable<ClipboardFileInfo>
    {
        public string Id { get; }
        public string Hash { get; }
        public string CacheId { get; }
        public bool IsFolder { get; }
        public bool IsVirtual { get; }
        public string OriginalName { get; }
        public string OriginalPath { get; }
        public string CachedTypeIconPath { get; }
        public string CachedPath { get; }
        public string Extension { get; }
        public long SizeBytes { get; }
        public string FormattedSize => TextFormatHelper.FormatFileSize(SizeBytes);

        public ClipboardFileInfo(string cacheId, bool isFolder, bool isVirtual, string extension, string originalName, string originalPath, long sizeBytes, string? id = null, string? hash = null)
        {
            // The Id is the machine-name text followed by a 32-character GUID with no dashes. It
            // is built only when none is given, as for new entries not loaded from the database.
            Id = id ?? $"{new DeviceIdBuilder().AddMachineName()}_{Guid.NewGuid():N}";
            CacheId = cacheId;
            IsFolder = isFolder;
            IsVirtual = isVirtual;
            OriginalName = originalName;
            OriginalPath = originalPath;
            Extension = extension;
            SizeBytes = sizeBytes;
            CachedTypeIconPath = Cache.GetTypeIconPath(extension);
            // This must match the path CacheFileAsync writes to: the cache root, then cacheId,
            // then originalName.
            CachedPath = Path.Combine(Cache.GetFileCachePath(), cacheId, originalName);
            // A stored hash is reused as is. It is recomputed only for new instances.
            Hash = hash ?? ComputeHash(this);
        }

        #region HASH

        public bool Equals(ClipboardFileInfo? other)
        {
            if (other is null) return false;
            if (ReferenceEquals(this, other)) return true;

            return Hash == other.Hash;
        }

        public override bool Equals(object? obj)
        {
            return Equals(obj as ClipboardFileInfo);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(Hash);
        }

        public static bool operator ==(ClipboardFileInfo left, ClipboardFileInfo right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(ClipboardFileInfo left, ClipboardFileInfo right)
        {
            return !Equals(left, right);
        }

        /// <summary>
        /// HashCode.Combine is randomly seeded per process, so the result is not stable across
        /// runs. A persisted hash therefore stays equal only for objects loaded with that hash.
        /// </summary>
        private static string ComputeHash(ClipboardFileInfo file)
        {
            // The result is formatted as 8 uppercase hex digits of the 32-bit value. Negative
            // values print in two's complement, for example -1 gives "FFFFFFFF".
            return HashCode.Combine
            (
                file.OriginalName,
                file.OriginalPath,
                file.SizeBytes,
                file.IsFolder,
                file.IsVirtual
            ).ToString("X8");
        }

        #endregion
    }
}
