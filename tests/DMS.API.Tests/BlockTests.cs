/*
 * Drives a running node over HTTP with xUnit. Rows are seeded straight into its database through
 * Node.Sql and Node.SeedBlock, and the JSON answers of the file, upload, search and inward
 * endpoints are then checked. Each test uses its own block numbers and user ids (81xx with user
 * 81, 82xx with user 82, and so on), so rows left behind by one test don't turn up in another
 * test's answers, and no cleanup runs between tests.
 */
using System;
using System.Linq;
using System.Net;
using Xunit;

namespace DMS.API.Tests
{
    // Blocks are written by another part of the system; these jobs read them, change their status and search them.
    public class BlockTests
    {
        [Fact]
        public void DocumentsAreTheUsersBlocksOfTheFilePlanOnePerFolder()
        {
            // FilePlan 8100 supplies the name 'Village 8100' that each document carries, while its
            // folders name the plan by its ID as text, '8100'.
            Node.Sql("INSERT INTO FilePlan (ID, FileplanName) VALUES (8100, 'Village 8100')");
            // The value Node.Sql gives for this INSERT is used as the new folder's id and passed
            // to SeedBlock as the folder.
            long deeds = (long)Node.Sql("INSERT INTO FolderView (FileplanName, FolderName, UserId) VALUES ('8100', 'Deeds', 81)");
            long maps = (long)Node.Sql("INSERT INTO FolderView (FileplanName, FolderName, UserId) VALUES ('8100', 'Maps', 81)");
            // A folder of user 82 in the same plan with no blocks; nothing from it may appear in
            // user 81's answer.
            Node.Sql("INSERT INTO FolderView (FileplanName, FolderName, UserId) VALUES ('8100', 'Theirs', 82)");
            // Only the first block gets an explicit date, so that CreatedOn can be checked exactly
            // against it.
            Node.SeedBlock(8101, 81, 8100, deeds, "deed one", "first deed", date: new DateTime(2026, 3, 4, 5, 6, 7));
            // A second block in the Deeds folder: with one document per folder, the answer expects
            // only "deed one".
            Node.SeedBlock(8102, 81, 8100, deeds, "deed two", "second deed");
            Node.SeedBlock(8103, 81, 8100, maps, "map", "the map");
            // A block of user 82 placed in user 81's Deeds folder; it must be left out.
            Node.SeedBlock(8104, 82, 8100, deeds, "not theirs", "other user");

            var documents = Node.Json("POST", "api/File/Documents", new { FileplanName = "8100", UserId = 81 });
            Assert.Equal(new[] { "deed one first deed Village 8100", "map the map Village 8100" },
                documents.Select(d => d["DocumentName"] + " " + d["file"] + " " + d["FileName"]));
            Assert.Equal(new DateTime(2026, 3, 4, 5, 6, 7), (DateTime)documents[0]["CreatedOn"]);
        }

        [Fact]
        public void ChangeStatusDeletesAndRestores()
        {
            long id = Node.SeedBlock(8201, 82, 8200, 1, "status", "content");
            // Status false answers the "Deleted" message and leaves IsEnabled true in the row.
            // Status true answers "Restored" and sets it back to false. An unknown Id such as
            // 999999 answers a message, not an error status.
            Assert.Equal("Deleted SucessFully!!!", (string)Node.Json("POST", "api/File/ChangeStatus", new { Id = id, Status = false }));
            Assert.Equal(true, Node.Sql("SELECT IsEnabled FROM BlockDetail WHERE Id = @p0", id));
            Assert.Equal("Restored SucessFully!!!", (string)Node.Json("POST", "api/File/ChangeStatus", new { Id = id, Status = true }));
            Assert.Equal(false, Node.Sql("SELECT IsEnabled FROM BlockDetail WHERE Id = @p0", id));
            Assert.Equal("File Does not Exist", (string)Node.Json("POST", "api/File/ChangeStatus", new { Id = 999999, Status = false }));
        }

        [Fact]
        public void GetDocumentsAnswersTheUsersLiveDocumentsNewestFirst()
        {
            Node.SeedBlock(8301, 83, 8300, 1, "older", "old content", type: "image/png");
            // A block seeded as deleted must be missing from the answer.
            Node.SeedBlock(8302, 83, 8300, 1, "deleted", "gone", deleted: true);
            Node.SeedBlock(8303, 83, 8300, 2, "newer", "new content");
            var documents = Node.Json("GET", "api/FileUpload/GetDocuments/83");
            // Newest first. In the joined strings IsEnabled shows as empty for "newer" and as True
            // for "older", which was seeded with type image/png.
            Assert.Equal(new[] { "newer new content ", "older old content True" }, documents.Select(d => d["DocumentName"] + " " + d["file"] + " " + d["IsEnabled"]));
        }

        [Fact]
        public void DeleteFileMarksTheBlockDeleted()
        {
            long id = Node.SeedBlock(8401, 84, 8400, 1, "to delete", "content");
            // DeleteFile answers the block with IsEnabled true, after which the user's list is
            // empty; an unknown id answers 404.
            Assert.True((bool)Node.Json("DELETE", "api/FileUpload/DeleteFile/" + id)["IsEnabled"]);
            Assert.Empty(Node.Json("GET", "api/FileUpload/GetDocuments/84"));
            Assert.Equal(HttpStatusCode.NotFound, Node.Send("DELETE", "api/FileUpload/DeleteFile/999999").StatusCode);
        }

        [Fact]
        public void BlocksOfAFolderAreListed()
        {
            // The fourth SeedBlock argument is the folder id, as the Deeds and Maps ids in the
            // first test show; only folder 8550's block is expected.
            Node.SeedBlock(8501, 85, 8500, 8550, "in folder", "content");
            Node.SeedBlock(8502, 85, 8500, 8551, "elsewhere", "content");
            var blocks = Node.Json("POST", "api/FileUpload/PostUplodedDocsByFolderId/8550");
            Assert.Equal(new[] { "in folder" }, blocks.Select(b => (string)b["DocumentName"]));
        }

        [Fact]
        public void SearchFindsTheUsersFoldersAndLiveDocuments()
        {
            // Land records and Taxes belong to user 86 and Land to user 87, so the search must
            // filter folders by user as well as by name.
            Node.Sql("INSERT INTO FolderMaster (FolderName, UserId) VALUES ('Land records', 86), ('Taxes', 86), ('Land', 87)");
            Node.SeedBlock(8601, 86, 8600, 1, "land deed", "deed text", type: "image/png");
            Node.SeedBlock(8602, 86, 8600, 1, "land map", "map", deleted: true);
            Node.SeedBlock(8603, 87, 8600, 1, "land of another", "other");

            // "AND" finds "Land records" and "land deed", so the match ignores case. Taxes lacks
            // the text, Land and "land of another" belong to user 87, and "land map" is deleted.
            var found = Node.Json("POST", "api/Search/PostSearch", new { Value = "AND", UserId = 86 });
            Assert.Equal(new[] { "Land records" }, found["Folders"].Select(f => (string)f["FolderName"]));
            var document = found["Documents"].Single();
            Assert.Equal(new object[] { "land deed", "deed text", true }, new object[] { (string)document["DocumentName"], (string)document["file"], (bool?)document["IsEnabled"] });

            // An empty Value must match nothing, even though every name contains the empty string.
            var none = Node.Json("POST", "api/Search/PostSearch", new { Value = "", UserId = 86 });
            Assert.Empty(none["Folders"]);
            Assert.Empty(none["Documents"]);
        }

        [Fact]
        public void RequestsReleaseTheirRedisConnections()
        {
            // The number of Redis clients before the requests, taken as the baseline.
            int clients = Node.RedisClients();
            for (int i = 0; i < 5; i++)
            {
                Node.Json("POST", "api/Search/PostSearch", new { Value = "nothing", UserId = 89 });
                Node.Json("GET", "api/InwardDataprovider/GetKhatha/8999");
            }
            // Ten requests are made. If each one kept its connection, the count would grow by ten,
            // so the test allows at most four more clients than the baseline.
            Assert.InRange(Node.RedisClients(), 0, clients + 4);
        }

        [Fact]
        public void InwardDocumentsCarryTheirFilePlan()
        {
            // Plan 8700 supplies the FilePlanName and FileRefID that each inward document answers;
            // CreatedOn is given as text.
            Node.Sql("INSERT INTO FilePlan (ID, FileplanName, FileReferenceId, CreatedOn) VALUES (8700, 'Ward 8700', 'REF-8700', '2026-01-02 00:00:00')");
            Node.SeedBlock(8701, 88, 8700, 8750, "first", "one");
            Node.SeedBlock(8702, 88, 8700, 8751, "second", "two");

            // The id in the path is the FilePlan's ID, and both of its blocks come back in seeding
            // order.
            var documents = Node.Json("GET", "api/InwardDataprovider/GetInwardDocumentById/8700");
            Assert.Equal(new[] { "first one Ward 8700 REF-8700", "second two Ward 8700 REF-8700" },
                documents.Select(d => d["DocumentName"] + " " + d["file"] + " " + d["FilePlanName"] + " " + d["FileRefID"]));

            // GetKhatha takes a folder id: 8751 is the second block's folder. Folder 8799 has no
            // block and answers JSON null rather than 404.
            var khatha = Node.Json("GET", "api/InwardDataprovider/GetKhatha/8751");
            Assert.Equal("second Ward 8700", khatha["DocumentName"] + " " + khatha["FilePlanName"]);
            Assert.Null(Node.Json("GET", "api/InwardDataprovider/GetKhatha/8799"));
        }
    }
}
