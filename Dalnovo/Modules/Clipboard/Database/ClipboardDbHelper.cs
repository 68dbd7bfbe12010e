using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Dalnovo.Common.Helpers;
using Microsoft.Data.Sqlite;

namespace Dalnovo.Modules.Clipboard.Database
{
    /// <summary>
    /// Builds the database location and connection string from the app data folder.
    /// </summary>
    public static class ClipboardDbHelper
    {
        private static string DbPath => Path.Combine(StorageHelper.GetAppDataPath(), "clipboard.db");
        /// <summary>
        /// The password is rebuilt on every access by GenerateUnicorn. The builder quotes it, since it holds
        /// quote and control characters.
        /// </summary>
        public static string DbConnectionString =>
            new SqliteConnectionStringBuilder { DataSource = DbPath, Password = GenerateUnicorn() }.ToString();
        public static string GenerateUnicorn()
        {
            // placeholder key material
            byte[] encryptedSoul = new byte[]
            {
                0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
                0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
                0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
                0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
                0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
                0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
                0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
                0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00
            };

            // A fixed seed gives the same sequence on every run of a given runtime, so the same
            // password comes out each time.
            var seed = new System.Random(42);
            var protectionKey = new List<byte>();
                
            // Only even indices are read. A 64-byte array yields 32 key bytes, and odd bytes are
            // ignored.
            for (int i = 0; i < encryptedSoul.Length; i += 2) // Every other byte is our key
            {
                // Next(1, 256) returns 1 to 255, so the mask byte is never zero.
                var keyByte = (byte)seed.Next(1, 256);
                protectionKey.Add((byte)(encryptedSoul[i] ^ keyByte));
            }

            // Bytes that are not valid UTF-8 decode to replacement characters. Any change to the
            // array changes the password, and an existing database then cannot be opened.
            var unicorn = Encoding.UTF8.GetString(protectionKey.ToArray());
            return unicorn;
        }
    }
}
