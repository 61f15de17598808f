/*
 * Serves the department table over HTTP and copies every local insert, rename and delete to the
 * other nodes of a cluster. Each write action saves to the local database first. It then fetches
 * the node list from a registry service and hands it to a private helper, which posts the same
 * entity to each node whose address differs from this machine's. Peers receive those posts on
 * PostAddDept, PostUpdateDept and PostDeleteDept, which change only their own database and never
 * broadcast again. Rows are matched across nodes by Did, which the inserting node assigns.
 */
using Application.Dal.DataModel;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using System.Web.Http.Description;
using Newtonsoft.Json;
using DMS.API.Models;
using DMS.DAL.ViewModel;

namespace DMS.API.Controllers
{
    public class Department_MasterController : ApiController
    {
        /// <summary>
        /// One context per controller instance; every action reads and writes through it, and
        /// Dispose releases it.
        /// </summary>
        private BSDMSEntities db = new BSDMSEntities();

        // GET: api/Department_Master
        public IQueryable<Department_Master> GetDepartment_Master()
        {
            // Returns the query unexecuted, so it runs when Web API serializes the response, and
            // the whole table is sent.
            return db.Department_Master;
        }

        [ResponseType(typeof(Department_Master))]
        public IHttpActionResult GetDepartment_Master(int id)
        {
            // Filters on UserId, not on the key, so the result is that user's departments; an
            // unknown id yields an empty list with 200 rather than NotFound.
            List<Department_Master> dept = db.Department_Master.Where(c => c.UserId == id).ToList();
            return Ok(dept);
        }

        // PUT: api/Department_Master/5
        [ResponseType(typeof(void))]
        public IHttpActionResult PutDepartment_Master(Department_Master department_Master)
        {
            if (department_Master == null)
            {
                return BadRequest();
            }
            // Looks the row up by Did, the value shared across nodes, rather than by Id.
            var Result = db.Department_Master.Where(c => c.Did == department_Master.Did).FirstOrDefault();
            if (Result == null)
            {
                return NotFound();
            }
            // Only DepartmentName is copied onto the stored row; every other field in the request
            // body is ignored.
            Result.DepartmentName = department_Master.DepartmentName;
            db.Entry(Result).State = EntityState.Modified;
            try
            {
                db.SaveChanges();
            }
            catch (DbUpdateConcurrencyException aa)
            {
                throw aa;
            }
            // Reached only after the local save succeeded, so this node already holds the new name
            // whatever the broadcast below does.
            if (department_Master != null)
            {

                HttpClient client = new HttpClient();
                client.BaseAddress = new Uri("http://services.example/bcsusrmapi/");

                HttpResponseMessage response = new HttpResponseMessage();
                client.DefaultRequestHeaders.Accept.Clear();
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                string url1 = "api/NodeMasters/GetNode/";
                // Blocks the request thread until the registry answers; an exception here leaves
                // the action after the local change is already saved.
                response = client.GetAsync(url1).Result;
                var results = response.Content.ReadAsStringAsync().Result;
                List<NodeInfo> nodes = JsonConvert.DeserializeObject<List<NodeInfo>>(results);
                // A null or empty node list skips the broadcast, leaving the change on this node
                // only.
                if (nodes != null && nodes.Count != 0)
                    UpdateToNode(nodes, department_Master);
            }

            return StatusCode(HttpStatusCode.NoContent);
        }
        /// <summary>
        /// Posts the updated entity to each listed node's PostUpdateDept action, one node at a time
        /// in list order.
        /// </summary>
        private void UpdateToNode(List<NodeInfo> cc, Department_Master department_Master)
        {
            
            // Post Result
            string ipAddress = CurrentIPAddress.GetLocalIPAddress();
            for (int i = 0; i < cc.Count(); i++)
            {
                // Skips the entry whose NodeIP equals this machine's address, since the change is
                // already saved here. The test is plain string equality, so this machine listed
                // under another form of its address would still be posted to.
                if(cc[i].NodeIP != ipAddress)
                {
                    try
                    {
                        HttpClient client = new HttpClient();
                        // NodeIP becomes the host part of the base URI.
                        client.BaseAddress = new Uri("http://" + cc[i].NodeIP + "/bsdmsapi/");
                        HttpResponseMessage response = new HttpResponseMessage();
                        client.DefaultRequestHeaders.Accept.Clear();
                        client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                        string url = "api/Department_Master/PostUpdateDept/";
                        response = client.PostAsJsonAsync(url, department_Master).Result;
                        // Peers reply with a JSON string; a body of another shape makes this
                        // throw, and the catch below absorbs that like a network failure.
                        string json = JsonConvert.DeserializeObject<string>(response.Content.ReadAsStringAsync().Result);
                    }
                    catch (Exception)
                    {
                        // a node that is down or answers with an error misses this change; the others still get it
                    }
                }

            }

        }


        // POST: api/Department_Master

        [ResponseType(typeof(Department_Master))]
        public IHttpActionResult PostDepartment_Master(Department_Master department_Master)
        {
            // The next Did is the highest existing Did plus one, or 1 when the table is empty. For
            // example, Dids 3 and 7 give 8.
            var did = db.Department_Master.OrderByDescending(c => c.Did).Select(c => c.Did).FirstOrDefault();
            if (did != null)
            {
                did = did + 1;
            }
            else
            {
                did = 1;
            }
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }
            // Any Did sent by the client is overwritten, so peers receive the value chosen here.
            department_Master.Did = did;
            db.Department_Master.Add(department_Master);
            db.SaveChanges();
            if (department_Master != null)
            {

                HttpClient client = new HttpClient();
                client.BaseAddress = new Uri("http://services.example/bcsusrmapi/");

                HttpResponseMessage response = new HttpResponseMessage();
                client.DefaultRequestHeaders.Accept.Clear();
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                string url1 = "api/NodeMasters/GetNode/";
                response = client.GetAsync(url1).Result;
                var results = response.Content.ReadAsStringAsync().Result;
                List<NodeInfo> nodes = JsonConvert.DeserializeObject<List<NodeInfo>>(results);
                if (nodes != null && nodes.Count != 0)
                    PostToNode(nodes, department_Master);
            }
            // The Location route uses Id, while peers match the row by Did.
            return CreatedAtRoute("DefaultApi", new { id = department_Master.Id }, department_Master);
        }
        /// <summary>
        /// Same per-node loop as UpdateToNode, but it posts to PostAddDept, which inserts the
        /// entity as sent, Did included.
        /// </summary>
        private void PostToNode(List<NodeInfo> cc, Department_Master DeptMaster)
        {
            
            // Post Result
            string ipAddress = CurrentIPAddress.GetLocalIPAddress();
            for (int i = 0; i < cc.Count(); i++)
            {
                if(cc[i].NodeIP != ipAddress)
                {
                    try
                    {
                        HttpClient client = new HttpClient();
                        client.BaseAddress = new Uri("http://" + cc[i].NodeIP + "/bsdmsapi/");
                        HttpResponseMessage response = new HttpResponseMessage();
                        client.DefaultRequestHeaders.Accept.Clear();
                        client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                        string url = "api/Department_Master/PostAddDept/";
                        response = client.PostAsJsonAsync(url, DeptMaster).Result;
                        string json = JsonConvert.DeserializeObject<string>(response.Content.ReadAsStringAsync().Result);
                    }
                    catch (Exception)
                    {
                        // a node that is down or answers with an error misses this change; the others still get it
                    }
                }
            }
        }
        /// <summary>
        /// Receiving end of PostToNode: stores the entity exactly as received and does not forward
        /// it, so a broadcast stops after one hop.
        /// </summary>
        public async Task<IHttpActionResult> PostAddDept(Department_Master DeptMaster)
        {
            db.Department_Master.Add(DeptMaster);
            db.SaveChanges();
            return Ok("Ok");
        }
        public async Task<IHttpActionResult> PostUpdateDept(Department_Master DeptMaster)
        {
            // Matches on Did, the value the sending node passed along; a row missing here yields
            // NotFound and nothing is inserted.
            var Result = db.Department_Master.Where(c => c.Did == DeptMaster.Did).FirstOrDefault();
            if (Result == null)
            {
                return NotFound();
            }
            // Copies only the name, the same single field PutDepartment_Master changes.
            Result.DepartmentName = DeptMaster.DepartmentName;
            db.Entry(Result).State = EntityState.Modified;
            try
            {
                db.SaveChanges();
            }
            catch (DbUpdateConcurrencyException aa)
            {
                throw aa;
            }

            return Ok("Ok");
        }
        // DELETE: api/Department_Master/5
        [ResponseType(typeof(Department_Master))]
        public IHttpActionResult DeleteDepartment_Master(int id)
        {
            // Find looks up by primary key, so id here is the key, not Did or UserId.
            Department_Master department_Master = db.Department_Master.Find(id);
            if (department_Master == null)
            {
                return NotFound();
            }

            db.Department_Master.Remove(department_Master);

            db.SaveChanges();

            if (department_Master != null)
            {

                // The broadcast runs after the delete is committed. Peers locate their copy by the
                // Did of the entity removed here, which keeps its property values after Remove.
                HttpClient client = new HttpClient();
                client.BaseAddress = new Uri("http://services.example/bcsusrmapi/");

                HttpResponseMessage response = new HttpResponseMessage();
                client.DefaultRequestHeaders.Accept.Clear();
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                string url1 = "api/NodeMasters/GetNode/";
                response = client.GetAsync(url1).Result;
                var results = response.Content.ReadAsStringAsync().Result;
                List<NodeInfo> nodes = JsonConvert.DeserializeObject<List<NodeInfo>>(results);
                if (nodes != null && nodes.Count != 0)
                    DeleteInNode(nodes, department_Master);
            }
            // Returns the removed entity as it was before deletion.
            return Ok(department_Master);
        }
        /// <summary>
        /// Same loop as UpdateToNode, posting the deleted entity to each peer's PostDeleteDept.
        /// </summary>
        private void DeleteInNode(List<NodeInfo> cc, Department_Master department_Master)
        {
            
            string ipAddress = CurrentIPAddress.GetLocalIPAddress();
            for (int i = 0; i < cc.Count(); i++)
            {
                if(cc[i].NodeIP != ipAddress)
                {
                    try
                    {
                        HttpClient client = new HttpClient();
                        client.BaseAddress = new Uri("http://" + cc[i].NodeIP + "/bsdmsapi/");
                        HttpResponseMessage response = new HttpResponseMessage();
                        client.DefaultRequestHeaders.Accept.Clear();
                        client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                        string url = "api/Department_Master/PostDeleteDept/";
                        response = client.PostAsJsonAsync(url, department_Master).Result;
                        string json = JsonConvert.DeserializeObject<string>(response.Content.ReadAsStringAsync().Result);
                    }
                    catch (Exception)
                    {
                        // a node that is down or answers with an error misses this change; the others still get it
                    }
                }
            }
        }
        /// <summary>
        /// Receiving end of DeleteInNode: removes the local row with the same Did, or answers
        /// NotFound when this node has no such row.
        /// </summary>
        public async Task<IHttpActionResult> PostDeleteDept(Department_Master department_Master)
        {
            Department_Master p = db.Department_Master.Where(c => c.Did == department_Master.Did).FirstOrDefault();
            if (p == null)
            {
                return NotFound();
            }

            db.Department_Master.Remove(p);

            db.SaveChanges();
            return Ok("Ok");
        }
        /// <summary>
        /// Disposing the controller releases the shared context.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                db.Dispose();
            }
            base.Dispose(disposing);
        }

        private bool Department_MasterExists(int id)
        {
            return db.Department_Master.Count(e => e.Id == id) > 0;
        }
    }
}
