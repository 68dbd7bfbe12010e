using System;
using DeviceId;

namespace Dalnovo.Modules.Clipboard.Models
{
    /// <summary>
    /// Base for clipboard entries. Two entries are equal only when their content Hash values match;
    /// Id and Timestamp are ignored.
    /// </summary>
    public abstract class ClipboardData
        : IEquatable<ClipboardData>
    {
        public string Id { get; }
        public string CacheId { get; }
        public bool IsCached { get; set; }
        public string Hash { get; }
        public DateTime Timestamp { get; }
        public string? AppId { get; set; }
        public string? AppName { get; set; }

        /// <summary>
        /// New content gets a new Id (built as ClipboardFileInfo builds its own), CacheId and UTC Timestamp;
        /// content loaded from the database passes the stored ones.
        /// </summary>
        protected ClipboardData(string? appId, string? appName, string? id, string hash, string? cacheId, DateTime? timestamp)
        {
            Id = id ?? $"{new DeviceIdBuilder().AddMachineName()}_{Guid.NewGuid():N}";
            CacheId = cacheId ?? Guid.NewGuid().ToString("N");
            Hash = hash;
            Timestamp = timestamp ?? DateTime.UtcNow;
            AppId = appId;
            AppName = appName;
        }

        #region HASH

        public bool Equals(ClipboardData? other)
        {
            if (other is null) return false;
            if (ReferenceEquals(this, other)) return true;

            // Entries whose hash fell back to empty all compare equal to one another.
            return Hash == other.Hash;
        }

        public override bool Equals(object? obj)
        {
            return Equals(obj as ClipboardData);
        }

        public override int GetHashCode()
        {
            // Uses Hash only, consistent with Equals, so entries can serve as dictionary or set
            // keys.
            return HashCode.Combine(Hash);
        }

        public static bool operator ==(ClipboardData left, ClipboardData right)
        {
            // Calls the static object.Equals, which handles null operands before reaching
            // Equals(ClipboardData).
            return Equals(left, right);
        }

        public static bool operator !=(ClipboardData left, ClipboardData right)
        {
            return !Equals(left, right);
        }

        #endregion
    }
}
