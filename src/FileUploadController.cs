/*
 * Exposes Web API actions over document records: queries of uploads and block details, multipart
 * upload handlers that save one metadata row per posted file, a listing that loads compressed file
 * content from Redis, and a soft delete that flags a block detail. One Entity Framework context
 * and one Redis connection are created per controller instance, shared by every action and private
 * helper, and released in Dispose. The upload actions read files from the current HttpContext
 * request and store the URI returned by UploadDocuments.GetDocumentorfileUri in the saved rows.
 * Helpers that look up by user id convert the int to a string because those tables hold UserId as
 * text.
 */
using Application.Dal.DataModel;
using DMS.Security;
using DMS.Security.HelperMethords;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Web;
using System.Web.Http;
using System.Web.Http.Description;

namespace DMS.API.Controllers
{
    public class FileUploadController : ApiController
    {
        private JALNOZAEntities db = new JALNOZAEntities();
        /// <summary>
        /// Connects to Redis on localhost as soon as the controller is constructed; GetDocuments
        /// reads file payloads through this connection.
        /// </summary>
        StackExchange.Redis.ConnectionMultiplexer rediscon = StackExchange.Redis.ConnectionMultiplexer.Connect("localhost");

        public IQueryable<DocumentUpload> GetUploadedFiles()
        {
            // Returns the whole set unfiltered as IQueryable, so no query runs until the result is
            // enumerated.
            return db.DocumentUploads;
        }

        public HttpResponseMessage PostUplodedDocsByFolderId([FromUri(Name = "id")] string id)
        {
            // Convert.ToInt32 throws FormatException for a non-numeric id, so such a request fails
            // before any query runs; a null id gives 0.
            int folderId = Convert.ToInt32(id);
            // FolderId is compared as a string, and the anonymous projection limits the response
            // to these five columns.
            var detail = db.BlockDetails.Where(x => x.FolderId == id).Select(x => new { x.Id, x.DocumentType, x.DocumentName, x.FileId, x.FolderId}).ToList();

            return Request.CreateResponse(HttpStatusCode.OK, detail);
        }


        private object Getfilename(string fileplanName)
        {
            return db.FilePlans.Where(c => c.FileId == fileplanName).Select(c => c.FileplanName).FirstOrDefault();
        }

        public HttpResponseMessage PostUplodedDocsByFolderIdforSearch([FromUri(Name = "id")] string searchtext)
        {
            // A row matches if the search text is a substring of any of the six text columns;
            // under Entity Framework, Contains becomes a SQL LIKE test.
            var detail = db.DocumentUploads.Where(x => ((x.FileplanName.Contains(searchtext) || (x.FolderName.Contains(searchtext)) || (x.Filename.Contains(searchtext))|| (x.Keyword.Contains(searchtext)) || (x.Filetype.Contains(searchtext)) || (x.Filesize.Contains(searchtext))))).Select(x => new { ID=x.ID,Length=x.Length, x.Filesize, x.Filetype, x.Filename,FileplanName=x.FileplanName,x.FolderName}).ToList();
            return Request.CreateResponse(HttpStatusCode.OK, detail);
        }
        [ResponseType(typeof(FolderView))]
        public HttpResponseMessage GetUplodedDocsByFolderId([FromUri(Name = "id")] int id)
        {

            // FolderName holds the folder id as text, so route id 12 matches rows whose FolderName
            // is "12".
            string folderid=Convert.ToString(id);
            List<DocumentUpload> detail = db.DocumentUploads.Where(c => c.FolderName == folderid).ToList();
            return Request.CreateResponse(HttpStatusCode.OK, detail);
        }

        [HttpPost]
        public string UploadScanedCertificatesForClient([FromUri(Name = "id")] string id)
        {

            // The id route value carries comma-separated fields, and indexes 0, 1, 2, 3, 5, 6 and
            // 9 are read, so fewer than ten fields throws IndexOutOfRangeException. For example,
            // "7,3,pdf,Tax,x,kw,scan,a,b,44" gives fileNo "7", folderName "Tax", keyword "kw",
            // filetype "scan" and folderids "44".
            var values = id.Split(',');
            var fileNo = values[0];
            var folderId = values[1];
            var docextname = values[2];
            var folderName = values[3];
            var keyword = values[5];
            var filetype = values[6];
            var folderids = values[9];
            int fileCount = 0;
            

            var root = System.Web.Hosting.HostingEnvironment.MapPath("~/locker/");

            // Files come from HttpContext.Current rather than the Web API request message, so this
            // only works when hosted under ASP.NET.
            var fileList = System.Web.HttpContext.Current.Request.Files;
            // Each posted file gets its own DocumentUpload and FolderView row, and both are saved
            // before the next file is handled.
            for (int j = 0; j <= fileList.Count - 1; j++)
            {

                 var postedFile = fileList[j];

                string uri = UploadDocuments.GetDocumentorfileUri(postedFile);
                
                var getfile = postedFile.FileName.Split('\\');

                var random = new Random();
                var num = random.Next(1000, 100000).ToString();
                var newfolder = "Folder" + num;

                #region upload

            // fileNo fills both FileId and FileplanName, the route's filetype field goes into
            // Filename, and the posted MIME type goes into Filetype.
            DocumentUpload doc = new DocumentUpload
            {
                FolderId = folderids,
                FolderName = folderName,
            Keyword = keyword,
            FileId = fileNo,
            FileplanName = fileNo,
            Filename =filetype,
            Filesize = Convert.ToString(postedFile.ContentLength),
            Filetype = postedFile.ContentType,
            Length = uri
        };
        var folderViewModel= new FolderViewModelOne();
                folderViewModel.Description = keyword;
                // fileNo is parsed with Convert.ToInt32, so a non-numeric first field throws
                // FormatException before anything is added to the context.
                folderViewModel.FileplanName = Convert.ToInt32(fileNo);
                folderViewModel.FolderName = folderids;
                folderViewModel.ParentId = Convert.ToInt32(fileNo);
                folderViewModel.ParentGroup = 1;

                FolderView folderview = new FolderView
                {
                    Description = keyword,
            FileplanName = folderViewModel.FileplanName.ToString(),
            FolderName = folderViewModel.FolderName,
            ParentId = folderViewModel.ParentId,
            ParentGroup = folderViewModel.ParentGroup
        };
                // Adding the folder row here lets the single SaveChanges below commit the folder
                // and the document together.
                db.FolderViews.Add(folderview);
        
        #endregion upload

                db.DocumentUploads.Add(doc);
                db.SaveChanges();

            }
            if (fileCount > 0)
            {
                return (fileCount + " Files Uploaded Successfully" );
            }
            return "Files Uploaded Successfully";
        }




        private int GetFileId(string fid)
        {
           // Matches on FileplanName and parses that same value; with no match FirstOrDefault
           // yields null, which Convert.ToInt32 turns into 0.
           var fileid= Convert.ToInt32(db.FolderViews.Where(c => c.FileplanName == fid).Select(c => c.FileplanName).FirstOrDefault());
            return fileid;
        }
        [HttpPost]
        public string UploadChat([FromUri(Name = "id")] string id)
        {
            // userId must be numeric, and each file's row takes its folder and file details from
            // that user's first UserFolderDetails and UserFileDetails rows.
            var userId = Convert.ToInt32(id);
            int fileCount = 0;
            var root = System.Web.Hosting.HostingEnvironment.MapPath("~/locker/");
            var fileList = System.Web.HttpContext.Current.Request.Files;
            for (int j = 0; j <= fileList.Count - 1; j++)
            {
                var postedFile = fileList[j];
                string uri = UploadDocuments.GetDocumentorfileUri(postedFile);
                var getfile = (postedFile.FileName.Split('\\')).Last();

                // Each of the four helpers runs its own query, so every posted file costs four
                // lookups plus one save.
                UserDocument userDocument = new Application.Dal.DataModel.UserDocument
                {
                    UserId=userId,
                    FolderId=GetFoldeID(userId),
                    FolderName=GetNameofFolder(userId),
                    FileId= GetFileID(userId),
                    FileName=GetFILEName(userId),
                    ChatFile= uri,
                    UplodedDate = DateTime.Now

                };
                db.UserDocuments.Add(userDocument);
                db.SaveChanges();
                
            }
            if(fileCount> 0)
            {
               return fileCount + " Files Uploaded Successfully";
            }
            return "Files Uploaded Successfully";
        }
        public IHttpActionResult GetDocuments(String id)
        {
            var csid = Convert.ToInt32(id);
            bool? value = true;
            // Keeps the user's block details that have a file key and whose IsEnabled is not true
            // (null or false both pass), newest Id first. DeleteFile sets that flag, which hides
            // the row here.
            List<Application.Dal.DataModel.BlockDetail> details = db.BlockDetails.Where(c => c.file != null && c.UserID == csid && c.IsEnabled != true).OrderByDescending(c => c.Id).ToList();
            List<Block.Returndetails> vvm = new List<Block.Returndetails>();
            var database = rediscon.GetDatabase();
            for (int i = 0; i < details.Count; i++)
            {
                // The returned IsEnabled is true only for image/png documents and null for every
                // other type; it is reset on each pass.
                value = true;
                if (details[i].DocumentType != "image/png")
                {
                    value = null;
                }
                Encoding encoding = Encoding.UTF8;
                // The block's file column is used as a Redis key, and the stored value is
                // decompressed with Gzip.ByteCompress and then decoded as UTF-8 text.
                byte[] bytes = Gzip.ByteCompress.Decompress( database.StringGet(details[i].file));
                Block.Returndetails dr = new Block.Returndetails
                {
                    BlockId = details[i].BlockId,
                    Blocks = details[i].Data,
                    ChainId = details[i].ChainId,
                    DocumentName = details[i].DocumentName,
                    DocumentType = details[i].DocumentType,
                    Id = details[i].Id,
                    IsEnabled = value,
                    UserID = details[i].UserID,
                    file = encoding.GetString(bytes),
                    FileName = GetfileName(details[i].FileId),
                    FolderName = details[i].FolderId,
                    Description = details[i].Description,
                };
                vvm.Add(dr);
            }
            return Ok(vvm);
        }
        private string GetFILEName(int userid)
        {
            string uid = Convert.ToString(userid);
            // Takes the first matching row with no ordering, so if a user has several rows the
            // database decides which one is returned; no row gives null.
            var fileName = db.UserFileDetails.Where(c => c.UserId == uid).Select(c => c.FileName).FirstOrDefault();
            return fileName;
        }
        private int? GetFileID(int userid)
        {
            string uid = Convert.ToString(userid);
            var fileId = db.UserFileDetails.Where(c => c.UserId == uid).Select(c => c.Id).FirstOrDefault();
            return fileId;
        }
        private string GetNameofFolder(int userid)
        {
            string uid = Convert.ToString(userid);
            var folderName = db.UserFolderDetails.Where(c => c.UserId == uid).Select(c => c.FolderName).FirstOrDefault();
            return folderName;
        }
        private int? GetFoldeID(int userid)
        {
            string uid = Convert.ToString(userid);
            var folderId = db.UserFolderDetails.Where(c => c.UserId == uid).Select(c => c.Id).FirstOrDefault();
            return folderId;
        }
        private String GetfileId(string fileReferenceId)
        {
            return db.FilePlans.Where(c => c.FileReferenceId == fileReferenceId).Select(c => c.ID).FirstOrDefault().ToString();
        }
        private string CreateFolderIfNotExist(string fileReferenceId, string folderName)
        {
            // With no plan for the reference, FirstOrDefault gives 0, and folders are then
            // searched under plan "0".
            int fileidd = db.FilePlans.Where(c => c.FileReferenceId == fileReferenceId).Select(c => c.ID).FirstOrDefault();
            string idd = Convert.ToString(fileidd);
            var folders = db.FolderViews.Where(c => c.FileplanName == idd).ToList();
            var folderid = "";
            foreach (var p in folders)
            {
                // The match is a substring test, so asking for "Tax" reuses an existing folder
                // named "Tax2023".
                if (p.FolderName.Contains(folderName))
                {
                    folderid = p.ID.ToString();
                    break;
                }
            }
            if(folderid == "")
            {
                FolderView folder2 = new Application.Dal.DataModel.FolderView
                {
                    Description = folderName,
                    FileplanName= Convert.ToString(fileidd),
                    FolderName=folderName
                };
                db.FolderViews.Add(folder2);
                // The save must come before reading ID, because Entity Framework fills in the
                // generated key only on SaveChanges.
                db.SaveChanges();
                folderid = folder2.ID.ToString();
            }
            return folderid;
        }
        
        private string GetFolderNameForServer(string id)
        {
            int folderid = Convert.ToInt32(id);
            // Looks up a folder by its own ID, while GetFolderName below returns the first folder
            // whose ParentId equals the id.
            return db.FolderViews.Where(c => c.ID == folderid).Select(c => c.FolderName).FirstOrDefault(); ;
        }
        private string GetFolderName(string id)
        {
            int folderid = Convert.ToInt32(id);
            return db.FolderViews.Where(c => c.ParentId == folderid).Select(c => c.FolderName).FirstOrDefault(); ;
        }
        private String GetFileNameForServer(String fileReferenceId)
        {
            return db.FilePlans.Where(c => c.FileReferenceId == fileReferenceId).Select(c => c.FileplanName).FirstOrDefault();
        }

        private string GetFileName(string id)
        {
            int fileid = Convert.ToInt32(id);
            // Returns the plan's FileReferenceId, not its name, for the numeric ID.
            return db.FilePlans.Where(c => c.ID == fileid).Select(c => c.FileReferenceId).FirstOrDefault();
        }

        private string GetFolderNames(int? folderId)
        {
            return db.FolderViews.Where(c => c.ID == folderId).Select(c => c.FolderName).FirstOrDefault();
        }
        private string GetfileName(int? fileId)
        {
            return db.FilePlans.Where(c => c.ID == fileId).Select(c => c.FileplanName).FirstOrDefault();
        }

        [ResponseType(typeof(DocumentUpload))]
        public IHttpActionResult DeleteFile(int id)
        {
            // Find checks entities already tracked by the context before querying the database.
            BlockDetail detail = db.BlockDetails.Find(id);
            if (detail == null)
            {
                return  NotFound();
            }
            // Deletion is a soft flag: the row stays, and GetDocuments filters it out by
            // IsEnabled.
            detail.IsEnabled = true;
            // Marking the entry Modified makes SaveChanges write every column of the row, not only
            // IsEnabled.
            db.Entry(detail).State = System.Data.Entity.EntityState.Modified;
            db.SaveChanges();
            return Ok(detail);
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Both the context and the Redis connection belong to this controller instance, so
                // both are released together here.
                db.Dispose();
                rediscon.Dispose();
            }
            base.Dispose(disposing);
        }
    }
    /// <summary>
    /// Holds folder values during upload with FileplanName as int?; it is turned back into a string
    /// when the FolderView row is built.
    /// </summary>
    public class FolderViewModelOne
    {
        public int ID { get; set; }
        public int? FileplanName { get; set; }
        public string FolderName { get; set; }
        public string Description { get; set; }
        public int? ParentId { get; set; }
        public int? ParentGroup { get; set; }
    }

}
