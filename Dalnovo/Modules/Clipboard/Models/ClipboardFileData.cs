using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Dalnovo.Modules.Clipboard.Models
{
    public class ClipboardFileData : ClipboardData
    {
        public List<ClipboardFileInfo> Files { get; }
        public readonly int FilesCount;

        public ClipboardFileData(string? appId, string? appName, List<ClipboardFileInfo> files, string? id = null, string? cacheId = null, string? hash = null, DateTime? timestamp = null)
            : base(appId, appName, id, hash ?? ComputeHash(files), cacheId, timestamp)
        {
            Files = files;
            FilesCount = files.Count;
        }

        #region HASH
        /// <summary>
        /// The hash is independent of file order: the per-file hashes are sorted before being
        /// joined.
        /// </summary>
        private static string ComputeHash(List<ClipboardFileInfo> files)
        {
            // An empty list gives an empty hash, so all empty file entries compare equal.
            if (files.Count == 0)
                return string.Empty;

            try
            {
                // For example, files hashed "B2" and "A1" are joined as "A1|B2" before SHA-256.
                var hashes = files.OrderBy(f => f.Hash).Select(x => x.Hash);
                var combinedHash = string.Join('|', hashes);

                if (string.IsNullOrEmpty(combinedHash))
                    return string.Empty;

                return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(combinedHash)));
            }
            catch
            {
                return string.Empty;
            }
        }
        #endregion
    }
}
