/*
 * Posts multipart forms to the upload endpoints of node 8080 and checks the stored uploads through
 * the API and by direct SQL. Form builds the request bodies, and the comma-separated route
 * arguments are traced into the stored fields.
 */
using System.Linq;
using System.Net.Http;
using System.Text;
using Xunit;

namespace DMS.API.Tests
{
    // Files posted as a browser form posts them.
    public class UploadTests
    {
        /// <summary>
        /// Each part uses the field name "file" and holds "content of " plus its file name, so each
        /// file's size and bytes are known in advance.
        /// </summary>
        static MultipartFormDataContent Form(params string[] files)
        {
            var form = new MultipartFormDataContent();
            foreach (string name in files)
            {
                var file = new ByteArrayContent(Encoding.UTF8.GetBytes("content of " + name));
                file.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("text/plain");
                form.Add(file, "file", name);
            }
            return form;
        }

        [Fact]
        public void ScannedCertificatesBecomeUploadsAndFolders()
        {
            // Position decides meaning: the first argument becomes FileplanName and FileId, the
            // fourth FolderName, the sixth Keyword, the seventh Filename and the tenth FolderId;
            // the x values are not checked.
            string answer = (string)Node.Json("POST", "api/FileUpload/UploadScanedCertificatesForClient/9100,x,x,Certificates,x,birth,scan,x,x,9150", Form("a.txt", "b.txt"));
            Assert.Equal("Files Uploaded Successfully", answer);
            var uploads = Node.Json("GET", "api/FileUpload/GetUploadedFiles").Where(u => (string)u["FileplanName"] == "9100").ToList();
            // Length holds each file's bytes as a base64 data URL, in posting order.
            Assert.Equal(new[] { "data:text/plain;base64,Y29udGVudCBvZiBhLnR4dA==", "data:text/plain;base64,Y29udGVudCBvZiBiLnR4dA==" }, uploads.Select(u => (string)u["Length"]));
            // Filesize 16 is "content of " (11 characters) plus "a.txt" or "b.txt" (5).
            Assert.All(uploads, u => Assert.Equal("Certificates birth scan 9150 9100 16", string.Join(" ", u["FolderName"], u["Keyword"], u["Filename"], u["FolderId"], u["FileId"], u["Filesize"])));
            Assert.Equal(2L, Node.Sql("SELECT COUNT(*) FROM FolderView WHERE FileplanName = '9100' AND FolderName = '9150' AND ParentId = 9100 AND ParentGroup = 1 AND Description = 'birth'"));
        }

        [Fact]
        public void UploadsAreFoundByFolderAndByText()
        {
            Node.Json("POST", "api/FileUpload/UploadScanedCertificatesForClient/9200,x,x,9201,x,zebrakey,scan,x,x,1", Form("c.txt"));
            // The route id is matched against the fourth argument, which is stored as FolderName.
            Assert.Equal(new[] { "zebrakey" }, Node.Json("GET", "api/FileUpload/GetUplodedDocsByFolderId/9201").Select(u => (string)u["Keyword"]));
            // Search matches part of the keyword, so "ebrake" finds "zebrakey".
            Assert.Equal(new[] { "9201" }, Node.Json("POST", "api/FileUpload/PostUplodedDocsByFolderIdforSearch/ebrake").Select(u => (string)u["FolderName"]));
            Assert.Empty(Node.Json("POST", "api/FileUpload/PostUplodedDocsByFolderIdforSearch/nothing-like-this"));
        }

        [Fact]
        public void ChatFilesBecomeTheUsersDocuments()
        {
            // The user's folder and file rows must exist first, because UploadChat copies their
            // ids and names into the UserDocument row; the last field is 1 once an upload date is
            // set.
            long folder = (long)Node.Sql("INSERT INTO UserFolderDetail (UserId, FolderName) VALUES ('93', 'Chats of 93')");
            long file = (long)Node.Sql("INSERT INTO UserFileDetail (UserId, FileName) VALUES ('93', 'chat-93.txt')");
            Assert.Equal("Files Uploaded Successfully", (string)Node.Json("POST", "api/FileUpload/UploadChat/93", Form("chat.txt")));
            Assert.Equal(string.Join("|", folder, "Chats of 93", file, "chat-93.txt", "data:text/plain;base64,Y29udGVudCBvZiBjaGF0LnR4dA==", 1),
                Node.Sql("SELECT FolderId || '|' || FolderName || '|' || FileId || '|' || FileName || '|' || ChatFile || '|' || (UplodedDate IS NOT NULL) FROM UserDocument WHERE UserId = 93"));
        }
    }
}
