using System;
using System.Security.Cryptography;
using System.Text;

namespace Dalnovo.Modules.Clipboard.Models
{
    public class ClipboardTextData : ClipboardData
    {
        public ETextFormat Format { get; }
        public string RichContent { get; }
        public string Content { get; }
        public int ContentLength => Content.Length;

        public ClipboardTextData(string? appId, string? appName, string? richContent, string content, ETextFormat format, string? id = null, string? hash = null, string? cacheId = null, DateTime? timestamp = null)
            : base(appId, appName, id, hash ?? ComputeHash(richContent ?? string.Empty, content), cacheId, timestamp)
        {
            RichContent = richContent;
            Content = content;
            Format = format;
        }

        #region HASH

        /// <summary>
        /// Plain content is preferred. Rich content is hashed only when the plain text is blank or
        /// whitespace.
        /// </summary>
        private static string ComputeHash(string richContent, string content)
        {
            var hashedText = string.IsNullOrWhiteSpace(content) ? richContent : content;

            // Both empty gives an empty hash, so such entries compare equal.
            if (string.IsNullOrEmpty(hashedText))
                return string.Empty;

            try
            {
                return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(hashedText)));
            }
            catch
            {
                return string.Empty;
            }
        }

        #endregion
    }
}
