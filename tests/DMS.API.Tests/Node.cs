using System;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DMS.API.Tests
{
    // Calls the running nodes as a client does, and stores what another part of the system would store.
    public static class Node
    {
        public const string Main = "http://127.0.0.1:8080/bsdmsapi/";
        public const string Peer = "http://127.0.0.1:8081/bsdmsapi/";
        public static readonly string Root = FindRoot(AppDomain.CurrentDomain.BaseDirectory);
        static readonly HttpClient Client = new HttpClient();

        static string FindRoot(string dir) =>
            File.Exists(Path.Combine(dir, "src", "Web.config")) ? dir : FindRoot(Path.GetDirectoryName(dir.TrimEnd('/')));

        public static HttpResponseMessage Send(string method, string url, object body = null)
        {
            var request = new HttpRequestMessage(new HttpMethod(method), url.StartsWith("http") ? url : Main + url);
            if (body != null)
                request.Content = body as HttpContent ?? new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            return Client.SendAsync(request).Result;
        }

        // The answer's JSON; fails the test unless the answer is a success.
        public static JToken Json(string method, string url, object body = null)
        {
            var response = Send(method, url, body);
            string text = response.Content.ReadAsStringAsync().Result;
            Assert.True(response.IsSuccessStatusCode, url + ": " + (int)response.StatusCode + " " + text);
            return text == "" ? null : JToken.Parse(text);
        }

        // Runs parameterised SQL (@p0, @p1, ...) on the database of node 8080: the first column of
        // the first row, or the new row's id for an INSERT.
        public static object Sql(string sql, params object[] values)
        {
            using (var db = new SQLiteConnection("Data Source=" + Path.Combine(Root, "src", "App_Data", "BSDMS.db") + ";FailIfMissing=True"))
            {
                db.Open();
                using (var command = new SQLiteCommand(sql, db))
                {
                    for (int i = 0; i < values.Length; i++)
                        command.Parameters.AddWithValue("@p" + i, values[i]);
                    return command.ExecuteScalar() ?? db.LastInsertRowId;
                }
            }
        }

        // A block as the part of the system that writes them stores it: the BlockDetail row, whose Data
        // is the compressed, encrypted chain holding the encrypted block details, and the content in Redis.
        public static long SeedBlock(int blockId, int userId, int fileId, object folderId, string name, string content,
            bool deleted = false, string type = "application/pdf", DateTime date = default(DateTime))
        {
            var details = new { BlockId = blockId, Blocks = "block" + blockId, ChainId = 1, date, DocumentName = name, DocumentType = type, DocumentSize = content.Length.ToString(), Id = blockId, UserID = userId };
            string data = Gzip(Encrypt(JsonConvert.SerializeObject(new { Data = Encrypt(JsonConvert.SerializeObject(details)) })));
            string key = "document:" + blockId;
            RedisCli("SET " + key + " " + Gzip(content));
            return (long)Sql("INSERT INTO BlockDetail (BlockId, ChainId, Data, DocumentName, DocumentType, FileId, FolderId, file, UserID, IsEnabled, Hash, UserName) " +
                "VALUES (@p0, 1, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10)",
                blockId, data, name, type, fileId, folderId.ToString(), key, userId, deleted, "hash" + blockId, "user" + userId);
        }

        // How many clients Redis has connected now.
        public static int RedisClients() =>
            int.Parse(Regex.Match(RedisCli("INFO clients"), @"connected_clients:(\d+)").Groups[1].Value);

        // What redis-cli prints for the given arguments.
        static string RedisCli(string arguments) =>
            Process.Start(new ProcessStartInfo("redis-cli", arguments) { UseShellExecute = false, RedirectStandardOutput = true }).StandardOutput.ReadToEnd();

        static string Gzip(string text)
        {
            var compressed = new MemoryStream();
            using (var gzip = new GZipStream(compressed, CompressionMode.Compress))
            {
                byte[] bytes = Encoding.UTF8.GetBytes(text);
                gzip.Write(bytes, 0, bytes.Length);
            }
            return Convert.ToBase64String(compressed.ToArray());
        }

        static string Encrypt(string text)
        {
            string key = XDocument.Load(Path.Combine(Root, "src", "Web.config")).Descendants("add")
                .First(e => (string)e.Attribute("key") == "BlockCipherKey").Attribute("value").Value;
            using (var aes = Aes.Create())
            {
                aes.Key = Convert.FromBase64String(key);
                byte[] plain = Encoding.UTF8.GetBytes(text);
                byte[] cipher = aes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length);
                return Convert.ToBase64String(aes.IV.Concat(cipher).ToArray());
            }
        }
    }
}
