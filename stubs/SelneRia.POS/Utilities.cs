// Stand-in for the host POS program's compression and encryption helpers (SelneRia.POS.Core.Shared):
// the work is handed on to System.IO.Compression and System.Security.Cryptography.
using System;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;

namespace SelneRia.POS.Core.Shared.ZipArchive {
    public static class ZipArchive {
        /// <summary>GZip of the UTF-8 text, as Base64.</summary>
        public static string Compress(string text) {
            using (var output = new MemoryStream()) {
                using (var zip = new GZipStream(output, CompressionMode.Compress)) {
                    byte[] data = Encoding.UTF8.GetBytes(text ?? string.Empty);
                    zip.Write(data, 0, data.Length);
                }
                return Convert.ToBase64String(output.ToArray());
            }
        }

        public static string Decompress(string text) {
            using (var input = new GZipStream(new MemoryStream(Convert.FromBase64String(text)), CompressionMode.Decompress))
            using (var reader = new StreamReader(input, Encoding.UTF8)) {
                return reader.ReadToEnd();
            }
        }
    }
}

namespace SelneRia.POS.Core.Shared.Utilities {
    public static class Cryptographer {
        // The stand-in derives its AES key from a fixed phrase; the host program keeps its own.
        private static readonly byte[] salt = Encoding.UTF8.GetBytes("SelneRia.POS.Stand-in");

        private static Aes Create() {
            Aes aes = Aes.Create();
            using (var kdf = new Rfc2898DeriveBytes("journal", salt, 1000)) {
                aes.Key = kdf.GetBytes(32);
                aes.IV = kdf.GetBytes(16);
            }
            return aes;
        }

        public static string Encrypt(string text) {
            using (Aes aes = Create())
            using (ICryptoTransform enc = aes.CreateEncryptor()) {
                byte[] data = Encoding.UTF8.GetBytes(text ?? string.Empty);
                return Convert.ToBase64String(enc.TransformFinalBlock(data, 0, data.Length));
            }
        }

        public static string Decrypt(string text) {
            using (Aes aes = Create())
            using (ICryptoTransform dec = aes.CreateDecryptor()) {
                byte[] data = Convert.FromBase64String(text);
                return Encoding.UTF8.GetString(dec.TransformFinalBlock(data, 0, data.Length));
            }
        }
    }
}
