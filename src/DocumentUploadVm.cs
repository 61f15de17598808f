/*
 * Holds the values for one document upload: file plan and folder, file and document names, size,
 * type, length, file and folder ids, and keywords.
 */
using System.Web;

namespace DMS.API.Controllers
{
    public class DocumentUploadVm
    {
        public int ID { get; set; }
        public string FileplanName { get; set; }
        public string FolderName { get; set; }
        public string Filename { get; set; }
        public string Docname { get; set; }
        public string Filesize { get; set; }
        public string Filetype { get; set; }
        public string Length { get; set; }
        public int FileId { get; set; }
        public string FolderId { get; set; }
        public string Keyword { get; set; }
    }
}
