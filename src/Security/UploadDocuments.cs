/*
 * Turns an uploaded file into a data URI by reading the whole upload into memory and
 * Base64-encoding it, which makes the text about four thirds the file's size.
 */
using System;
using System.IO;
using System.Web;

namespace DMS.Security.HelperMethords
{
    public static class UploadDocuments
    {
        // The posted file as a data URI: data:<content type>;base64,<content>.
        public static string GetDocumentorfileUri(HttpPostedFile postedFile)
        {
            using (var content = new MemoryStream())
            {
                // CopyTo starts at the stream's current position, so if the stream has already
                // been read, only the remainder is encoded.
                postedFile.InputStream.CopyTo(content);
                return "data:" + postedFile.ContentType + ";base64," + Convert.ToBase64String(content.ToArray());
            }
        }
    }
}
