using System;
using System.Configuration;
using System.Security.Cryptography;
using System.Text;

namespace DMS.API.BlockChain
{
    // A link of the chain, as stored (compressed and encrypted) in BlockDetail.Data.
    public class Chain
    {
        public string Data { get; set; }
    }

    // The details of a block, as stored (encrypted) in Chain.Data.
    public class hashdetail
    {
        public int? BlockId { get; set; }
        public string Blocks { get; set; }
        public int? ChainId { get; set; }
        public DateTime date { get; set; }
        public string DocumentName { get; set; }
        public string DocumentType { get; set; }
        public string DocumentSize { get; set; }
        public int Id { get; set; }
        public int? UserID { get; set; }
    }

    public static class GenerateHash1
    {
        // Base64 of a 16-byte IV followed by the AES-CBC cipher text of UTF-8 text, under the
        // 256-bit key that the setting BlockCipherKey holds in Base64.
        public static string SymmetricDecrypt(string cipherText)
        {
            byte[] data = Convert.FromBase64String(cipherText);
            using (var aes = Aes.Create())
            {
                byte[] iv = new byte[16];
                Array.Copy(data, iv, iv.Length);
                byte[] key = Convert.FromBase64String(ConfigurationManager.AppSettings["BlockCipherKey"]);
                using (var decryptor = aes.CreateDecryptor(key, iv))
                {
                    return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, iv.Length, data.Length - iv.Length));
                }
            }
        }
    }

    public static class Compression
    {
        // Base64 of GZip data back to UTF-8 text.
        public static string Decompress(string compressedText)
        {
            return Encoding.UTF8.GetString(Gzip.ByteCompress.Decompress(compressedText));
        }
    }
}
