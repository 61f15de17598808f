/*
 * Serves create, read, rename and delete actions for section records held in an Entity Framework
 * context, and copies each local create, rename and delete to other nodes. The Post, Put and
 * Delete actions save locally first, then read a node list from a central registry and, for every
 * listed node whose IP differs from this machine's, post the same record to that node's
 * PostAddSection, PostUpdateSection or PostDeleteSection action. Those three actions change only
 * their own store and send nothing further, so a copied change does not travel onward again. All
 * actions of one controller instance share a single context, which is released when the controller
 * is disposed.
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
using System.Web.Http;
using System.Web.Http.Description;
using DMS.DAL.ViewModel;
using Newtonsoft.Json;
using DMS.API.Models;

namespace DMS.API.Controllers
{
    public class Section_MasterController : ApiController
    {
        /// <summary>
        /// Shared by every action of this controller instance and released in Dispose, so entities
        /// must not be used after the request ends.
        /// </summary>
        private JALNOZAEntities db = new JALNOZAEntities();

        /// <summary>
        /// Returns the whole table as a query, not a list, so the database is read only when the
        /// response is serialized, while the context is still open.
        /// </summary>
        public IQueryable<Section_Master> GetSection_Master()
        {
            return db.Section_Master;
        }

        [ResponseType(typeof(Section_Master))]
        public IHttpActionResult GetSection_Master(int id)
        {
            // The id is matched against UserId, not the key, so this returns every section of that
            // user as a list; with no match it returns an empty list, never NotFound.
            var section_Master = db.Section_Master.Where(c => c.UserId == id).ToList();

            return Ok(section_Master);
        }

        [ResponseType(typeof(void))]
        public IHttpActionResult PutSection_Master(Section_Master section_Master)
        {


            if (section_Master == null)
            {
                return BadRequest();
            }
            // The record is found by SId, and only SectionName is copied from the request, so any
            // other fields the client sends are ignored.
            Section_Master sm = db.Section_Master.Where(c => c.SId == section_Master.SId).FirstOrDefault();
            if (sm == null)
            {
                return NotFound();
            }
            sm.SectionName = section_Master.SectionName;

            // Marks the whole entity as modified, so the save writes all of its columns, not only
            // the name.
            db.Entry(sm).State = EntityState.Modified;


            try
            {
                db.SaveChanges();
            }
            catch (DbUpdateConcurrencyException aa)
            {
                throw aa;
            }
            if (section_Master != null)
            {
                // The registry is asked for nodes only after the local save, so if the registry
                // call fails the local change stays saved but no node receives it.
                HttpClient client = new HttpClient();
                client.BaseAddress = new Uri("http://central.example/usrmapi/");
                client.DefaultRequestHeaders.Accept.Clear();
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                string urlParameters = "api/NodeMasters/GetNode/";
                HttpResponseMessage responsea = client.GetAsync(urlParameters).Result;
                string ss = responsea.Content.ReadAsStringAsync().Result;
                var nodeslist = JsonConvert.DeserializeObject<List<NodeInfo>>(ss);

                // A null or empty node list means the change stays on this machine only.
                if (nodeslist != null && nodeslist.Count != 0)
                    UpdateToNode(nodeslist, section_Master);
            }

            return StatusCode(HttpStatusCode.NoContent);
        }

        [ResponseType(typeof(Section_Master))]
        public IHttpActionResult PostSection_Master(Section_Master section_Master)
        {
            // The next SId is the highest existing SId plus one, for example 1, 4 and 7 give 8; an
            // empty table gives 1 through the else branch.
            var sid = (from c in db.Section_Master orderby c.SId descending select c.SId).FirstOrDefault();
            if (sid != null)
            {
                sid = sid + 1;
            }
            else
            {
                sid = 1;
            }
            
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }
            // Any SId the client sent is replaced by the computed value, which PostToNode then
            // sends to every other node.
            section_Master.SId = sid;
            db.Section_Master.Add(section_Master);
            db.SaveChanges();
            if (section_Master != null)
            {
                HttpClient client = new HttpClient();
                client.BaseAddress = new Uri("http://central.example/usrmapi/");
                client.DefaultRequestHeaders.Accept.Clear();
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                string urlParameters = "api/NodeMasters/GetNode/";
                HttpResponseMessage responsea = client.GetAsync(urlParameters).Result;
                string ss = responsea.Content.ReadAsStringAsync().Result;
                var nodeslist = JsonConvert.DeserializeObject<List<NodeInfo>>(ss);

                if (nodeslist != null && nodeslist.Count != 0)
                    PostToNode(nodeslist, section_Master);
            }

            // The Location route uses Id, not SId, so it points at this node's key value.
            return CreatedAtRoute("DefaultApi", new { id = section_Master.Id }, section_Master);
        }

        /// <summary>
        /// Sends a newly created section to every node except this one; each node is tried on its
        /// own, and one failing does not stop the loop.
        /// </summary>
        private void PostToNode(List<NodeInfo> nodeslist, Section_Master section_Master)
        {
            // Nodes are skipped by exact string comparison of their NodeIP with this machine's
            // address, so this machine gets the record only once, from the local save.
            string CurrentNodeIP = CurrentIPAddress.GetLocalIPAddress();
            for (int i = 0; i < nodeslist.Count(); i++)
            {
                if(nodeslist[i].NodeIP!= CurrentNodeIP)
                {
                    try
                    {
                        HttpClient client = new HttpClient();
                        // Each node's base address is built from its NodeIP alone, so NodeIP must
                        // hold a host, optionally with a port, that the node's API answers on.
                        client.BaseAddress = new Uri("http://" + nodeslist[i].NodeIP + "/bsdmsapi/");
                        client.DefaultRequestHeaders.Accept.Clear();
                        client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                        string urlParameters = "api/Section_Master/PostAddSection/";
                        HttpResponseMessage responsea = client.PostAsJsonAsync(urlParameters, section_Master).Result;
                        string aas = responsea.Content.ReadAsStringAsync().Result;
                        // The reply is parsed as a JSON string, matching the "Ok" that the
                        // receiving actions return.
                        var ss = JsonConvert.DeserializeObject<string>(aas);
                    }
                    catch (Exception)
                    {
                        // a node that is down or answers with an error misses this change; the others still get it
                    }
                }
            }
            
           
        }

        /// <summary>
        /// Sends a renamed section to every other node in the same way as PostToNode, but to the
        /// update action, which finds the record there by SId.
        /// </summary>
        private void UpdateToNode(List<NodeInfo> nodeslist, Section_Master section_Master)
        {
            string CurrentNodeIP = CurrentIPAddress.GetLocalIPAddress();
            for (int i = 0; i < nodeslist.Count(); i++)
            {
                if (nodeslist[i].NodeIP != CurrentNodeIP)
                {
                    try
                    {
                        HttpClient client = new HttpClient();
                        client.BaseAddress = new Uri("http://" + nodeslist[i].NodeIP + "/bsdmsapi/");
                        client.DefaultRequestHeaders.Accept.Clear();
                        client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                        string urlParameters = "api/Section_Master/PostUpdateSection/";
                        HttpResponseMessage responsea = client.PostAsJsonAsync(urlParameters, section_Master).Result;
                        string aas = responsea.Content.ReadAsStringAsync().Result;
                        var ss = JsonConvert.DeserializeObject<string>(aas);
                    }
                    catch (Exception)
                    {
                        // a node that is down or answers with an error misses this change; the others still get it
                    }
                }
            }


        }
        /// <summary>
        /// Receives a section from another node and stores it as sent, keeping the SId given by the
        /// originating node, and sends nothing further.
        /// </summary>
        public async Task<IHttpActionResult> PostAddSection(Section_Master section_Master)
        {
            db.Section_Master.Add(section_Master);
            db.SaveChanges();

            return Ok("Ok");
        }

        public async Task<IHttpActionResult> PostUpdateSection(Section_Master section_Master)
        {
            // Matched by SId, the value shared across nodes, and only SectionName is changed, as
            // in PutSection_Master.
            Section_Master sm = db.Section_Master.Where(c => c.SId == section_Master.SId).FirstOrDefault();
            if (sm == null)
            {
                return NotFound();
            }
            sm.SectionName = section_Master.SectionName;

            db.Entry(sm).State = EntityState.Modified;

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

        [ResponseType(typeof(Section_Master))]
        public IHttpActionResult DeleteSection_Master(int id)
        {
            // Find looks up by the entity's primary key, while the copy sent to other nodes is
            // matched there by SId.
            Section_Master section_Master = db.Section_Master.Find(id);
            if (section_Master == null)
            {
                return NotFound();
            }

            db.Section_Master.Remove(section_Master);
            db.SaveChanges();
            // The removed entity stays in memory after SaveChanges, so its SId can still be sent
            // to the other nodes and it can be returned.
            if (section_Master != null)
            {
                HttpClient client = new HttpClient();
                client.BaseAddress = new Uri("http://central.example/usrmapi/");
                client.DefaultRequestHeaders.Accept.Clear();
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                string urlParameters = "api/NodeMasters/GetNode/";
                HttpResponseMessage responsea = client.GetAsync(urlParameters).Result;
                string ss = responsea.Content.ReadAsStringAsync().Result;
                var nodeslist = JsonConvert.DeserializeObject<List<NodeInfo>>(ss);

                if (nodeslist != null && nodeslist.Count != 0)
                    DeleteInNode(nodeslist, section_Master);
            }


            return Ok(section_Master);
        }

        /// <summary>
        /// Sends a deleted section to every other node, each node tried on its own, as in
        /// PostToNode.
        /// </summary>
        private void DeleteInNode(List<NodeInfo> nodeslist, Section_Master section_Master)
        {
            string CurrentNodeIP = CurrentIPAddress.GetLocalIPAddress();
            for (int i = 0; i < nodeslist.Count(); i++)
            {
                if (nodeslist[i].NodeIP != CurrentNodeIP)
                {
                    try
                    {
                        HttpClient client = new HttpClient();
                        client.BaseAddress = new Uri("http://" + nodeslist[i].NodeIP + "/bsdmsapi/");
                        client.DefaultRequestHeaders.Accept.Clear();
                        client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                        string urlParameters = "api/Section_Master/PostDeleteSection/";
                        HttpResponseMessage responsea = client.PostAsJsonAsync(urlParameters, section_Master).Result;
                        string aas = responsea.Content.ReadAsStringAsync().Result;
                        var ss = JsonConvert.DeserializeObject<string>(aas);
                    }
                    catch (Exception)
                    {
                        // a node that is down or answers with an error misses this change; the others still get it
                    }
                }
            }



        }


        /// <summary>
        /// Deletes the local record with the same SId as the one sent by another node; it returns
        /// NotFound if this node never had it, and sends nothing further.
        /// </summary>
        public async Task<IHttpActionResult> PostDeleteSection(Section_Master section_Master)
        {
            Section_Master cm = db.Section_Master.Where(c => c.SId == section_Master.SId).FirstOrDefault();
            if (cm == null)
            {
                return NotFound();
            }

            db.Section_Master.Remove(cm);
            db.SaveChanges();

            return Ok("Ok");
        }

        /// <summary>
        /// Disposes the shared context together with the controller when called with disposing set
        /// to true.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                db.Dispose();
            }
            base.Dispose(disposing);
        }

        private bool Section_MasterExists(int id)
        {
            // Checks by Id, the same field used for the Location route in PostSection_Master, not
            // by SId.
            return db.Section_Master.Count(e => e.Id == id) > 0;
        }
    }
}
