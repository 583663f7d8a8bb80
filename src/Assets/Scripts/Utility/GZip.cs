using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace Assets.Scripts.Utility
{
    /// <summary>
    /// Text packed for transfer: the UTF-8 bytes of a string, gzip-compressed, as base64.
    /// </summary>
    public static class GZip
    {
        public static string GZipCompressString(string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text ?? "");
            using (MemoryStream output = new MemoryStream())
            {
                using (GZipStream gzip = new GZipStream(output, CompressionMode.Compress))
                {
                    gzip.Write(bytes, 0, bytes.Length);
                }
                return Convert.ToBase64String(output.ToArray());
            }
        }

        /// <summary>
        /// Throws FormatException or InvalidDataException when the text is not base64 of gzip data.
        /// </summary>
        public static string GZipDecompressString(string compressed)
        {
            if (string.IsNullOrEmpty(compressed))
                return "";
            byte[] bytes = Convert.FromBase64String(compressed);
            using (GZipStream gzip = new GZipStream(new MemoryStream(bytes), CompressionMode.Decompress))
            using (StreamReader reader = new StreamReader(gzip, Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
