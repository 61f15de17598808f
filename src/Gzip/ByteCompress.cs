/*
 * Undoes Base64-then-GZip encoding: it decodes the Base64 text, inflates it through a GZipStream
 * and returns the raw bytes, which Compression.Decompress then reads as UTF-8 text.
 */
using System;
using System.IO;
using System.IO.Compression;

namespace DMS.API.Gzip
{
    public static class ByteCompress
    {
        // Base64 of GZip data back to its bytes.
        public static byte[] Decompress(string compressedText)
        {
            using (var input = new GZipStream(new MemoryStream(Convert.FromBase64String(compressedText)), CompressionMode.Decompress))
            using (var output = new MemoryStream())
            {
                input.CopyTo(output);
                return output.ToArray();
            }
        }
    }
}
