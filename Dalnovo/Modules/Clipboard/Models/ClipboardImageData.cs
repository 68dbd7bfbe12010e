using System;
using System.IO;
using System.Security.Cryptography;
using Avalonia.Media.Imaging;

namespace Dalnovo.Modules.Clipboard.Models
{
    public class ClipboardImageData : ClipboardData
    {
        public Bitmap? Image { get; }
        public string Format { get; }
        public int Width => Image?.PixelSize.Width ?? 0;
        public int Height => Image?.PixelSize.Height ?? 0;
        public long SizeBytes { get; }

        public ClipboardImageData(string? appId, string? appName, Bitmap? image, string format, long sizeBytes, string? id = null, string? hash = null, string? cacheId = null, DateTime? timestamp = null)
            : base(appId, appName, id, hash ?? ComputeHash(image), cacheId, timestamp)
        {
            Image = image;
            Format = format;
            SizeBytes = sizeBytes;
        }

        #region HASH

        /// <summary>
        /// The hash covers the re-encoded bitmap as Save writes it, not the original clipboard
        /// bytes.
        /// </summary>
        private static string ComputeHash(Bitmap? image)
        {
            if (image is null)
                return string.Empty;

            try
            {
                using var memoryStream = new MemoryStream();
                image.Save(memoryStream);

                // Rewind after Save; otherwise ComputeHash would read from the end of the stream
                // and hash zero bytes.
                memoryStream.Position = 0;
                
                using var sha256 = SHA256.Create();
                
                return Convert.ToHexString(sha256.ComputeHash(memoryStream));
            }
            catch
            {
                // A null image or a failed encode gives an empty hash, and all such images compare
                // equal.
                return string.Empty;
            }
        }

        #endregion
    }
}
