/*
 * Serves stored documents, toggles their enabled flag, and relays a user list taken from a
 * separate user service. Document metadata lives in BlockDetails rows, while file content lives in
 * Redis under the key held in each row's file column. Documents joins the two. For each folder of
 * a file plan, it finds the user's block, decrypts its chain data to read the creation date, and
 * pulls and decompresses the content from Redis. The database context and the Redis connection are
 * created with the controller and released together in Dispose.
 */
using Application.Dal.DataModel;
using DMS.API.BlockChain;
using DMS.API.Controllers.Block;
using DMS.API.Gzip;
using DMS.DAL.ViewModel;
using Newtonsoft.Json;
using StackExchange.Redis;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Web;
using System.Web.Http;

namespace DMS.API.Controllers
{
    public class FileController : ApiController
    {
        private BSDMSEntities db = new BSDMSEntities();
        /// <summary>
        /// A new Redis connection is opened each time the controller is constructed.
        /// </summary>
        ConnectionMultiplexer redis = ConnectionMultiplexer.Connect("localhost");

        public IHttpActionResult GetUser()
        {

            // Method for getting the User list 

            HttpClient client = new HttpClient();
            client.BaseAddress = new Uri("http://services.example/bcsusrmapi/");
            FileData data = new FileData();
            client.DefaultRequestHeaders.Accept.Clear();
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            string url = "api/AuManagement/PostAllUser/";
            // Posts an empty FileData to the user service and relays its list of users unchanged;
            // both .Result calls block until the reply arrives.
            var results = client.PostAsJsonAsync<FileData>(url, data).Result.Content.ReadAsStringAsync().Result;
            List<A_U_Management> status = JsonConvert.DeserializeObject<List<A_U_Management>>(results);
            return Ok(status);
        }

        public IHttpActionResult Documents(FileInfo id)
        {
            int file = Convert.ToInt32(id.FileplanName);
            // Folders are matched on both plan name and user, so other users' folders under the
            // same plan are not returned.
            List<FolderView> Posting = db.FolderViews.Where(c => c.FileplanName == id.FileplanName && c.UserId == id.UserId).ToList();
            var chain = new Chain();
            List<Returndetails> list = new List<Returndetails>();
            for (int j = 0; j < Posting.Count; j++)
            {
                // Convert.ToInt32 throws on a plan name that is not a number, which ends the whole
                // request; a null name becomes 0.
                int fileid = Convert.ToInt32(Posting[j].FileplanName);
                int folderid = Posting[j].ID;
                // FolderId is stored as text, so the folder's integer ID is converted to a string
                // for the match. Only the first block per folder is used, and blocks with no file
                // key are skipped.
                BlockDetail Result = db.BlockDetails.Where(c => c.file != null && c.UserID == id.UserId && c.FileId == fileid && c.FolderId == folderid.ToString()).FirstOrDefault();
               
                if (Result != null)
                {
                    IDatabase cach = redis.GetDatabase();
                    // Data is decompressed and then decrypted, giving JSON for a Chain; that
                    // Chain's own Data is decrypted again to reach the hashdetail holding the
                    // date.
                    var DecryptKey = GenerateHash1.SymmetricDecrypt(Compression.Decompress(Result.Data));
                    Chain body = JsonConvert.DeserializeObject<Chain>(DecryptKey);

                    var decryptblock = GenerateHash1.SymmetricDecrypt(body.Data);
                    hashdetail blocks = JsonConvert.DeserializeObject<hashdetail>(decryptblock);
                    Encoding enc = Encoding.UTF8;
                    // Content is read from Redis by the key in Result.file, decompressed here and
                    // decoded as UTF-8 below.
                    var bytecompress = ByteCompress.Decompress(cach.StringGet(Result.file));
                    Returndetails ret = new Returndetails()
                    {
                        BlockId = Result.BlockId,
                        Blocks = Result.Data,
                        ChainId = Result.ChainId,
                        DocumentName = Result.DocumentName,
                        DocumentType = Result.DocumentType,
                        Id = Result.Id,
                        IsEnabled = Result.IsEnabled,
                        UserID = Result.UserID,
                        file = new string(enc.GetChars(bytecompress)),
                        FileName = GetfileName(Result.FileId),
                        FolderName = Result.FolderId,
                        Description = Result.Description,
                        CreatedOn = blocks.date,

                    };
                    list.Add(ret);

                }
            }
            return Ok(list);

        }

        public IHttpActionResult ChangeStatus(FileStatus fi)
        {
            BlockDetail details = db.BlockDetails.Where(c => c.Id == fi.Id).FirstOrDefault();
            if (details != null)
            {
                // IsEnabled is set to the opposite of the requested Status and saved.
                if (fi.Status == true)
                {
                    details.IsEnabled = false;
                    db.Entry(details).State = System.Data.Entity.EntityState.Modified;
                    db.SaveChanges();
                    return Ok("Restored SucessFully!!!");
                }
                else
                {
                    details.IsEnabled = true;
                    db.Entry(details).State = System.Data.Entity.EntityState.Modified;
                    db.SaveChanges();
                    return Ok("Deleted SucessFully!!!");
                }
            }
            else
            {
                // A missing Id still answers 200, with a message instead of NotFound.
                return Ok("File Does not Exist");
            }
        }

        private string GetFolderNames(int? folderId)
        {
            var name = db.FolderViews.Where(c => c.ID == folderId).Select(c => c.FolderName).FirstOrDefault();
            return name;
        }
        private string GetfileName(int? fileId)
        {
            // Returns the plan's name, or null when no plan has that ID.
            var name = db.FilePlans.Where(c => c.ID == fileId).Select(c => c.FileplanName).FirstOrDefault();
            return name;
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                db.Dispose();
                // The Redis connection is closed together with the context, so it belongs to this
                // controller alone.
                redis.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
