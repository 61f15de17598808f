/*
 * Searches a user's folders and documents by a text fragment. Folder matches come straight from
 * FolderMasters; document matches come from BlockDetails, whose stored Data is decompressed and
 * decrypted to reach the block's metadata, and whose file content is fetched from a local Redis
 * server and decompressed. Both lists go back together in one SearchResult.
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
using System.Text;
using System.Threading.Tasks;
using System.Web.Http;

namespace DMS.API.Controllers
{
    public class SearchController : ApiController
    {
       private BSDMSEntities db = new BSDMSEntities();
      /// <summary>
      /// Connects to Redis on localhost when the controller is constructed, and is closed in
      /// Dispose.
      /// </summary>
      private  ConnectionMultiplexer rediscon = ConnectionMultiplexer.Connect("localhost");
        public async Task<IHttpActionResult> PostSearch(SearchVM svm)
        {
            List<Returndetails> documents = new List<Returndetails>();
            List<FolderMaster> folders = new List<FolderMaster>();
            
            // An empty search value skips all queries and returns two empty lists.
            if(svm.Value !="")
            {
                   
                folders = await Task.Run(() => db.FolderMasters.Where(c => c.FolderName.Contains(svm.Value) && c.UserId == svm.UserId).ToList());
                var folderstatus = true;
                Chain element = new Chain();
                // Only rows whose IsEnabled is not true are returned; folderstatus holds the true
                // being compared against.
                var p = await Task.Run(() => db.BlockDetails.Where(c => c.DocumentName.Contains(svm.Value) && c.UserID == svm.UserId && c.IsEnabled != folderstatus).ToList());
                if (p != null)
                {
                    for (int i = 0; i < p.Count; i++)
                    {
                        // Two layers: the stored Data decompresses and decrypts to a Chain, and
                        // the Chain's own Data decrypts again to the hashdetail with the block's
                        // metadata.
                        string chainJson = GenerateHash1.SymmetricDecrypt(BlockChain.Compression.Decompress(p[i].Data));
                        element = JsonConvert.DeserializeObject<Chain>(chainJson);
                        string blockJson = GenerateHash1.SymmetricDecrypt(element.Data);
                        hashdetail he = JsonConvert.DeserializeObject<hashdetail>(blockJson);
                        // Reloads the row by the BlockId read from the decrypted metadata, to get
                        // its hash, nonce and other stored fields.
                        var entity = await Task.Run(() => db.BlockDetails.Where(c => c.BlockId == he.BlockId).FirstOrDefault());
                        bool? status=null;
                        // The status sent back as IsEnabled marks image documents: true for PNG
                        // and JPEG types, null for every other type.
                        switch (he.DocumentType)
                        {                           
                            case "image/png":
                                status = true;
                                break;
                            case "image/jpeg":
                                status = true;
                                break;
                            case "image/jpg":
                                status = true;
                                break;
                            default:
                                status = null;
                                break;
                        }
                        Encoding enc = Encoding.UTF8;
                        // The Redis key is the row's file value; the bytes are decompressed and
                        // then decoded as UTF-8 text.
                        var valueBytes = rediscon.GetDatabase().StringGet(p[i].file);
                        var val = ByteCompress.Decompress(valueBytes);

                        // Data carries the Chain's inner field, still encrypted, while the other
                        // fields come from the decrypted metadata or the reloaded row.
                        var rd = new Returndetails()
                        {                           
                            BlockId = he.BlockId,
                            Blocks = he.Blocks,
                            ChainId = he.ChainId,
                            date = he.date,
                            DocumentName = he.DocumentName,
                            DocumentType = he.DocumentType,
                            DocumentSize = he.DocumentSize,
                            Id = entity.Id,
                            IsEnabled = status,
                            UserID = he.UserID,
                            Data = element.Data,
                            PreviousHash = entity.PreviousHash,
                            file = new string(enc.GetChars(val)),
                            Hash = entity.Hash,
                            FileName = GetfileName(entity.FileId),
                            FolderName=null,
                            Nonce = entity.Nonce,
                            Difficulty = entity.Difficulty,
                            TimeRequired = entity.TimeRequired,
                            FolderId = p[i].FolderId
                        };
                        documents.Add(rd);
                    }

                }

            }
            SearchResult SR = new SearchResult()
            {
                Folders = folders,
                Documents=documents
            };
            return Ok(SR);
        }
        /// <summary>
        /// Returns the file plan name for the given id, or null when no plan matches.
        /// </summary>
        private string GetfileName(int? fileId)
        {
            var values = db.FilePlans.Where(c => c.ID == fileId).Select(c => c.FileplanName).FirstOrDefault();
            return values;

        }
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                db.Dispose();
                rediscon.Dispose();
            }
            base.Dispose(disposing);
        }


    }
    /// <summary>
    /// Reply of PostSearch: the matched folders and the matched documents.
    /// </summary>
    public class SearchResult
    {
        public List<FolderMaster> Folders { get; set; }
        public List<Returndetails> Documents { get; set; }
    }
}
