using System;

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
