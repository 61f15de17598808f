/*
 * Exposes read endpoints that rebuild stored document blocks into flat Returndetails records. Each
 * BlockDetails row holds a payload that is decompressed, decrypted and parsed as a Chain. That
 * Chain's Data is decrypted again and parsed as a hashdetail. The block id inside it is used to
 * reload the row and its FilePlans entry, and the file body is read from Redis under the row's
 * file key. GetInwardDocumentById returns every block of one file plan, and GetKhatha returns the
 * first block of one folder. The entity context and the Redis connection are per-controller
 * fields, released together in Dispose.
 */
using StackExchange.Redis;
using Application.Dal;
using Application.Dal.DataModel;
using DMS.API.Controllers.Block;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using Newtonsoft.Json;
using DMS.API.Gzip;

using System.Security.Cryptography;
using System.Text;
using DMS.API.BlockChain;


namespace DMS.API.Controllers
{
    public class InwardDataproviderController : ApiController
    {
        /// <summary>
        /// Entity context behind both actions and GetfileName, so every query in one request goes
        /// through this one instance.
        /// </summary>
        BSDMSEntities entities = new BSDMSEntities();
        /// <summary>
        /// Opens a connection to the local Redis server when the controller is created. Both
        /// actions read file bodies through it, and Dispose closes it.
        /// </summary>
        ConnectionMultiplexer rediscon = ConnectionMultiplexer.Connect("localhost");


        /// <summary>
        /// Returns one Returndetails for each BlockDetails row whose FileId equals the numeric id,
        /// in query order. The id is parsed with Convert.ToInt32, so "42" selects FileId 42, a null
        /// id selects 0, and a non-numeric id throws FormatException.
        /// </summary>
        public IHttpActionResult GetInwardDocumentById(string id)
        {
            IDatabase redisdb = rediscon.GetDatabase();
            List<Returndetails> mycollection = new List<Returndetails>();
            // Set again inside the loop for each block before it is copied into that block's
            // record.
            bool? IsViewable = null;
            Chain chain = new Chain();
            int fileId = Convert.ToInt32(id);
            // ToList runs the query once, so the loop below can issue further queries on the same
            // context while it iterates.
            var blocks = entities.BlockDetails.Where(c => c.FileId == fileId).ToList();

            if (blocks != null)
            {
                // With no matching rows the loop is skipped and Ok returns an empty list.
                foreach (var bb in blocks)
                {

                    // Unwraps the stored payload in this order: decompress bb.Data, decrypt the
                    // result, then parse the JSON as a Chain.
                    chain = JsonConvert.DeserializeObject<Chain>(GenerateHash1.SymmetricDecrypt(Compression.Decompress(bb.Data)));
                    // Chain.Data is itself encrypted. Decrypting it gives the JSON of a
                    // hashdetail, whose fields supply most of the record.
                    string datas = GenerateHash1.SymmetricDecrypt(chain.Data);
                    hashdetail blockdetail = JsonConvert.DeserializeObject<hashdetail>(datas);

                    // Reloads the block row by the BlockId found inside the decrypted payload, and
                    // from it the FilePlans row for its FileId. The member accesses below assume
                    // both rows exist.
                    var fileinfo = entities.BlockDetails.Where(c => c.BlockId == blockdetail.BlockId).FirstOrDefault();

                    var fileext = entities.FilePlans.Where(c => c.ID == fileinfo.FileId).FirstOrDefault();

                    var fileplanId = fileext.ID.ToString();


                    var rootFolders = entities.FolderViews.Where(c => c.FileplanName == fileplanId && c.ParentId == 0).ToList();

                    // Only PNG and JPEG content types mark the record viewable. Any other type,
                    // e.g. application/pdf, leaves IsEnabled null rather than false.
                    switch (blockdetail.DocumentType)
                    {
                        case "image/png":
                            IsViewable = true;
                            break;
                        case "image/jpeg":
                            IsViewable = true;
                            break;
                        case "image/jpg":
                            IsViewable = true;
                            break;
                        default:
                            IsViewable = null;
                            break;

                    }
                    // Reads the file body from Redis under the key in the row's file column,
                    // gzip-decompresses it, and below decodes the bytes as UTF-8 text.
                    byte[] file = Gzip.ByteCompress.Decompress(redisdb.StringGet(bb.file));
                    System.Text.Encoding enc = System.Text.Encoding.UTF8;
                    // Merges three sources: hashdetail fields, the BlockDetails row (hashes,
                    // nonce, difficulty, folder) and the FilePlans row. Data carries chain.Data
                    // still encrypted, not the decrypted datas. FileName comes from GetfileName on
                    // the same FilePlans id as fileext, so it matches FilePlanName. A null
                    // CreatedOn becomes DateTime.MinValue through Convert.ToDateTime.
                    var det = new Returndetails()
                    {
                        BlockId = blockdetail.BlockId,
                        Blocks = blockdetail.Blocks,
                        ChainId = blockdetail.ChainId,
                        date = blockdetail.date,
                        DocumentName = blockdetail.DocumentName,
                        DocumentType = blockdetail.DocumentType,
                        DocumentSize = blockdetail.DocumentSize,
                        Id = blockdetail.Id,

                        IsEnabled = IsViewable,
                        UserID = blockdetail.UserID,
                        Data = chain.Data,
                        PreviousHash = fileinfo.PreviousHash,
                        file = new string(enc.GetChars(file)),
                        Hash = fileinfo.Hash,
                        FileName = GetfileName(fileinfo.FileId),
                        FolderName = fileinfo.FolderId,
                        Nonce = fileinfo.Nonce,
                        Difficulty = fileinfo.Difficulty,
                        TimeRequired = fileinfo.TimeRequired,

                        FilePlanName = fileext.FileplanName,
                        FilePlanType = fileext.FileplanType,
                        Section = fileext.Section,
                        Subject = fileext.Subject,
                        FileRefID = fileext.FileReferenceId,
                        Year = fileext.Year,
                        CreatedOn = Convert.ToDateTime(fileext.CreatedOn),
                        Department = fileext.Department,
                        Description = fileext.Description,
                        UserName = fileinfo.UserName
                    };
                    mycollection.Add(det);
                }
                return Ok(mycollection);
            }
            return Ok();

        }


        /// <summary>
        /// Returns one Returndetails for the first BlockDetails row whose FolderId string equals
        /// id, built the same way as in GetInwardDocumentById. When no row matches it returns an
        /// empty Ok. The string is compared as given, so "7" and "07" are different folders.
        /// </summary>
        public IHttpActionResult GetKhatha(string id)
        {
            IDatabase redisdb = rediscon.GetDatabase();
            List<Returndetails> mycollection = new List<Returndetails>();
            bool? IsViewable = null;
            Chain chain = new Chain();
            // The id must still parse as an integer, because Convert.ToInt32 runs first and throws
            // FormatException otherwise.
            int folderId = Convert.ToInt32(id);
            var t = entities.BlockDetails.Where(c => c.FolderId == id).FirstOrDefault();
            if (t != null)
            {
                // Same unwrap sequence as the list action: decompress, decrypt, parse the Chain,
                // then decrypt Chain.Data into a hashdetail.
                chain = JsonConvert.DeserializeObject<Chain>(GenerateHash1.SymmetricDecrypt(Compression.Decompress(t.Data)));
                string datas = GenerateHash1.SymmetricDecrypt(chain.Data);
                hashdetail blockdetail = JsonConvert.DeserializeObject<hashdetail>(datas);
                var fileinfo = entities.BlockDetails.Where(c => c.BlockId == blockdetail.BlockId).FirstOrDefault();

                var fileext = entities.FilePlans.Where(c => c.ID == fileinfo.FileId).FirstOrDefault();

                var fileplanId = fileext.ID.ToString();


                var rootFolders = entities.FolderViews.Where(c => c.FileplanName == fileplanId && c.ParentId == 0).ToList();



                // Same viewability rule: PNG or JPEG gives true, anything else null.
                switch (blockdetail.DocumentType)
                {
                    case "image/png":
                        IsViewable = true;
                        break;
                    case "image/jpeg":
                        IsViewable = true;
                        break;
                    case "image/jpg":
                        IsViewable = true;
                        break;
                    default:
                        IsViewable = null;
                        break;

                }
                // Reads the file body from Redis under this row's key; it is decompressed here and
                // decoded as UTF-8 below.
                byte[] file = Gzip.ByteCompress.Decompress(redisdb.StringGet(t.file));
                System.Text.Encoding enc = System.Text.Encoding.UTF8;
                var det = new Returndetails()
                {
                    BlockId = blockdetail.BlockId,
                    Blocks = blockdetail.Blocks,
                    ChainId = blockdetail.ChainId,
                    date = blockdetail.date,
                    DocumentName = blockdetail.DocumentName,
                    DocumentType = blockdetail.DocumentType,
                    DocumentSize = blockdetail.DocumentSize,
                    Id = blockdetail.Id,
                    IsEnabled = IsViewable,
                    UserID = blockdetail.UserID,
                    Data = chain.Data,
                    PreviousHash = fileinfo.PreviousHash,
                    file = new string(enc.GetChars(file)),
                    Hash = fileinfo.Hash,
                    FileName = GetfileName(fileinfo.FileId),
                    FolderName = fileinfo.FolderId,
                    Nonce = fileinfo.Nonce,
                    Difficulty = fileinfo.Difficulty,
                    TimeRequired = fileinfo.TimeRequired,

                    FilePlanName = fileext.FileplanName,
                    FilePlanType = fileext.FileplanType,
                    Section = fileext.Section,
                    Subject = fileext.Subject,
                    FileRefID = fileext.FileReferenceId,
                    Year = fileext.Year,
                    CreatedOn = Convert.ToDateTime(fileext.CreatedOn),
                    Department = fileext.Department,
                    Description = fileext.Description,
                    UserName = fileinfo.UserName
                };
                return Ok(det);

            }
            return Ok();


        }



        /// <summary>
        /// Looks up a FolderViews name by id and returns null when no folder has that id.
        /// </summary>
        private string GetFolderName(int? folderId)
        {
            return (from c in entities.FolderViews where c.ID == folderId select c.FolderName).
                FirstOrDefault<string>();
        }
        /// <summary>
        /// Returns the FileplanName of the FilePlans row with this id, or null when none matches.
        /// Both actions use it to fill FileName.
        /// </summary>
        private string GetfileName(int? fileId)
        {
            return (from c in entities.FilePlans where c.ID == fileId select c.FileplanName).
                FirstOrDefault<string>();
        }
        /// <summary>
        /// On explicit disposal, releases the entity context and closes the Redis connection, then
        /// lets the base class clean up.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                entities.Dispose();
                rediscon.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
