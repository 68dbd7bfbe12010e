using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Dalnovo.Modules.Clipboard.Services.Caching;

namespace Dalnovo.Modules.Clipboard.Models
{
    public class ClipboardUrlData : ClipboardData
    {
        public string Url { get; }
        public string? MetaTitle { get; }
        public string? MetaDescription { get; }
        /// <summary>
        /// Fixed name inside the entry's cache folder, so each entry holds at most one preview
        /// image.
        /// </summary>
        public string PreviewImageCachedName => "url_preview.png";
        public ClipboardUrlData(string? appId, string? appName, string url, string? metaTitle, string? metaDescription, string? id = null, string? hash = null, string? cacheId = null, DateTime? timestamp = null)
            : base(appId, appName, id, hash ?? ComputeHash(url), cacheId, timestamp)
        {
            Url = url;
            MetaTitle = metaTitle;
            MetaDescription = metaDescription;
        }

        public string PreviewImageCachedPath => Path.Combine(Cache.GetFileCachePath(), CacheId, PreviewImageCachedName);

        #region HASH

        /// <summary>
        /// The URL is hashed exactly as given, so "a.com" and "a.com/" are different entries.
        /// </summary>
        private static string ComputeHash(string url)
        {
            try
            {
                return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(url)));
            }
            catch
            {
                return string.Empty;
            }
        }

        #endregion
    }
}
