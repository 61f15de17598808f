/*
 * Checks the home page and the create, read, update and delete endpoints for document types, plan
 * types and the four numbered master tables. It also checks the katha folder list and the user
 * list. Every call goes over HTTP to Node.Main, and Node.Peer is queried as well to confirm that
 * master changes made on the main node also show on the peer. The theory runs one script against
 * four controllers, differing only in table, name column, number column and offset.
 */
using System.IO;
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DMS.API.Tests
{
    public class MasterDataTests
    {
        [Fact]
        public void HomePageShowsItsView()
        {
            // Node.Main is the node's base address, so the default MVC route sends this request to
            // Home/Index.
            var response = Node.Send("GET", Node.Main);
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Contains("<h1>Home Page</h1>", response.Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void DocumentTypesAreListedCreatedUpdatedAndDeleted()
        {
            // The POST answer isn't used. The new ID is found by listing and picking "Sale deed",
            // so that name must not already exist among the document types.
            Node.Json("POST", "api/DocumentType/PostDocumentTypeMaster", new { DocumentTypeName = "Sale deed", IsGlobal = true, Preservation = "10" });
            int id = (int)Node.Json("GET", "api/DocumentType/GetDocumentTypeMasters").Single(t => (string)t["DocumentTypeName"] == "Sale deed")["ID"];
            Node.Json("PUT", "api/DocumentType/PutDocumentTypeMaster", new { ID = id, DocumentTypeName = "Gift deed", Preservation = "20" });
            var changed = Node.Json("GET", "api/DocumentType/GetDocumentTypeMaster/" + id);
            Assert.Equal("Gift deed", (string)changed["DocumentTypeName"]);
            Assert.Equal("20", (string)changed["Preservation"]);
            Node.Json("DELETE", "api/DocumentType/DeleteDocumentTypeMaster/" + id);
            // After the delete, reading the type answers 404, and so does deleting it again.
            Assert.Equal(HttpStatusCode.NotFound, Node.Send("GET", "api/DocumentType/GetDocumentTypeMaster/" + id).StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, Node.Send("DELETE", "api/DocumentType/DeleteDocumentTypeMaster/" + id).StatusCode);
        }

        [Fact]
        public void PlanTypesAreListedCreatedUpdatedAndDeleted()
        {
            // Unlike the document-type POST, this one answers the created row, so its Id can be
            // read directly.
            int id = (int)Node.Json("POST", "api/PlansTypeMasters/PostPlansTypeMaster", new { Period = "12", Price = 999.5, Type = "Gold", StorageCapacity = "10GB" })["Id"];
            Node.Json("PUT", "api/PlansTypeMasters/PutPlansTypeMaster", new { Id = id, Period = "6", Price = 499, Type = "Silver", StorageCapacity = "5GB" });
            var changed = Node.Json("GET", "api/PlansTypeMasters/GetPlansTypeMaster/" + id);
            Assert.Equal(new object[] { "6", 499m, "Silver", "5GB" }, new object[] { (string)changed["Period"], (decimal)changed["Price"], (string)changed["Type"], (string)changed["StorageCapacity"] });
            Assert.Contains(Node.Json("GET", "api/PlansTypeMasters/GetPlansTypeMasters"), p => (int)p["Id"] == id);
            Node.Json("DELETE", "api/PlansTypeMasters/DeletePlansTypeMaster/" + id);
            Assert.Equal(HttpStatusCode.NotFound, Node.Send("GET", "api/PlansTypeMasters/GetPlansTypeMaster/" + id).StatusCode);
        }

        [Fact]
        public void KathaFilesAreTheRootFoldersOfTheFilePlan()
        {
            Node.Sql("INSERT INTO FolderView (FileplanName, FolderName, ParentGroup) VALUES ('7001', 'Registers', 0), ('7001', 'Scans', 1), ('7002', 'Other plan', 0)");
            var folders = Node.Json("POST", "api/Katha/Kathafiles", new { RegId = "7001" });
            Assert.Equal(new[] { "Registers" }, folders.Select(f => (string)f["FolderName"]));
        }

        // Each change made on node 8080 is numbered there and pushed to its peer at 8081, past the
        // node listed before it, which is down. Node 8080 alone holds one more row, so the two nodes'
        // row Ids differ. Major subjects take their number from the caller, here one that differs from the row's Id.
        [Theory]
        [InlineData("Department_Master", "Department_Master", "GetDepartment_Master", "DepartmentName", "Did", 0)]
        [InlineData("Section_Master", "Section_Master", "GetSection_Master", "SectionName", "SId", 0)]
        [InlineData("MajorSubjectMasters", "MajorSubjectMaster", "GetMajorSubjectMasters", "MajorSubject", "MajorId", 40)]
        [InlineData("MinorSubject", "Subject", "GetSubjects", "Subject1", "MinorId", 0)]
        public void MasterChangesAreNumberedAndReachThePeer(string controller, string entity, string list, string name, string number, int offset)
        {
            string api = "api/" + controller + "/";
            // For example, with 5 rows listed, next is 7 (47 for major subjects). The SQL insert
            // then adds number 6 (or 46) on node 8080 alone.
            int next = Node.Json("GET", api + list).Count() + 2 + offset;
            // Table and number column come from the theory data. UserId 61 keeps this row out of
            // the user-60 listing checked at the end.
            Node.Sql("INSERT INTO " + entity + " (" + number + ", UserId) VALUES (@p0, 61)", next - 1);
            // A JObject lets the property names come from the theory data; each post sends the
            // number the test expects back.
            var first = Node.Json("POST", api + "Post" + entity, new JObject { [name] = "First", ["UserId"] = 60, [number] = next });
            var second = Node.Json("POST", api + "Post" + entity, new JObject { [name] = "Second", ["UserId"] = 60, [number] = next + 1 });
            Assert.Equal(new[] { next, next + 1 }, new[] { (int)first[number], (int)second[number] });

            // The second answer, with the Id it got on node 8080, is reused as the PUT body.
            second[name] = "Second, renamed";
            Node.Json("PUT", api + "Put" + entity, second);
            // Three of the entities answer their key as Id and Subject answers it as ID, so
            // whichever is present is used.
            Node.Json("DELETE", api + "Delete" + entity + "/" + (first["Id"] ?? first["ID"]));

            // On each node, user 60 must have only the renamed second row: the first was deleted
            // and the second renamed on both nodes.
            foreach (string node in new[] { Node.Main, Node.Peer })
                Assert.Equal(new[] { "Second, renamed" }, Node.Json("GET", node + api + "Get" + entity + "/60").Select(m => (string)m[name]));
        }

        [Fact]
        public void UsersAreThoseOfTheUserManagementService()
        {
            // The expected users are read from the same users.json that the user-management
            // service serves, found under Node.Root.
            var expected = JObject.Parse(File.ReadAllText(Path.Combine(Node.Root, "stubs", "usermgmt", "users.json")))["Users"];
            var users = Node.Json("GET", "api/File/GetUser");
            // The two lists are compared by email and first name, in order, so the user list must
            // keep the service's order.
            Assert.Equal(expected.Select(u => (string)u["Email"] + " " + u["FirstName"]), users.Select(u => (string)u["Email"] + " " + u["FirstName"]));
        }
    }
}
