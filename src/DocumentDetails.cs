/*
 * Holds one document's owner, file name, size, type, description and URL, with every field but ID
 * kept as a string.
 */
using System.Web;

namespace DMS.API.Controllers
{
    public class DocumentDetails
    {
        public int ID { get; set; }
        public string CustomerID { get; set; }
        public string FileName { get; set; }
        public string FileSize { get; set; }
        public string FileType { get; set; }
        public string Description { get; set; }
        public string DocumentUrl { get; set; }
    }
}
