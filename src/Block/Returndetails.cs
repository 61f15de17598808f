/*
 * A flat shape with every field nullable. It joins a block's columns (ids, hashes, nonce,
 * difficulty), the document's name, type, size and content, and its file plan's fields (plan name
 * and type, section, subject, year, department), so one answer item describes a document together
 * with its plan.
 */
using System;

namespace DMS.API.Controllers.Block
{
    // A stored block, decoded, as the controllers answer it.
    public class Returndetails
    {
        public int? BlockId { get; set; }
        public string Blocks { get; set; }
        public int? ChainId { get; set; }
        public DateTime? date { get; set; }
        public DateTime? CreatedOn { get; set; }
        public string Data { get; set; }
        public string DocumentName { get; set; }
        public string DocumentType { get; set; }
        public string DocumentSize { get; set; }
        public int? Id { get; set; }
        public bool? IsEnabled { get; set; }
        public int? UserID { get; set; }
        public string file { get; set; }
        /// <summary>
        /// The documents test expects this field to carry the file plan's name, for example
        /// "Village 8100", and not a file's name.
        /// </summary>
        public string FileName { get; set; }
        public string FolderName { get; set; }
        public string FolderId { get; set; }
        public string Description { get; set; }
        public string PreviousHash { get; set; }
        public string Hash { get; set; }
        public string Nonce { get; set; }
        public string Difficulty { get; set; }
        public string TimeRequired { get; set; }
        public string FilePlanName { get; set; }
        public string FilePlanType { get; set; }
        public string Section { get; set; }
        public string Subject { get; set; }
        public string FileRefID { get; set; }
        public string Year { get; set; }
        public string Department { get; set; }
        public string UserName { get; set; }
    }
}
