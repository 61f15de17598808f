/*
 * Manages MajorSubjectMasters rows and copies each change to peer nodes. Each public write (post,
 * put, delete) first commits to the local database, then fetches the node list from a registry
 * service. Through PostToNode, UpdateToNode or DeleteInNode it posts the same entity to every node
 * whose IP differs from this machine's. Peers receive it on PostAddMajorSubject,
 * PostUpdateMajorSubject or PostDeletecompany, which only write locally and do not fan out again,
 * so a change travels one hop. Every HTTP call blocks on .Result, and a failure at one peer is
 * caught without affecting the others or the local write.
 */
using Application.Dal;
using Application.Dal.DataModel;
using DMS.DAL.ViewModel;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Description;

namespace DMS.API.Controllers
{
    public class MajorSubjectMastersController : ApiController
    {
        /// <summary>
        /// Entity context used by every action in this controller and disposed with it.
        /// </summary>
        private BSDMSEntities db = new BSDMSEntities();

        // GET: api/MajorSubjectMasters
        public IQueryable<MajorSubjectMaster> GetMajorSubjectMasters()
        {
            // Returns the whole table unfiltered as a deferred query, which runs when the result
            // is serialized.
            return db.MajorSubjectMasters;
        }

        // GET: api/MajorSubjectMasters/5
        [ResponseType(typeof(MajorSubjectMaster))]
        public IHttpActionResult GetMajorSubjectMaster(int id)
        {
            // Filters by UserId, not by the key, so id is a user id and the result is a list,
            // empty when that user has none.
            var userdata = (from v in db.MajorSubjectMasters where v.UserId == id select v).ToList();
            return Ok(userdata);
        }

        // PUT: api/MajorSubjectMasters/5        
        [ResponseType(typeof(void))]
        public IHttpActionResult PutMajorSubjectMaster(MajorSubjectMaster majorSubjectMaster)
        {

            // A missing body gives 400 before any lookup.
            if (majorSubjectMaster == null)
            {
                return BadRequest();
            }
            // Matches on MajorId rather than Id and copies only MajorSubject onto the stored row,
            // ignoring the other incoming fields. An unknown MajorId gives 404.
            var u = db.MajorSubjectMasters.Where(c => c.MajorId == majorSubjectMaster.MajorId).FirstOrDefault();
            if (u == null)
            {
                return NotFound();
            }
            u.MajorSubject = majorSubjectMaster.MajorSubject;
            
            // Marks the whole row modified, so SaveChanges writes every column, not just the
            // changed one.
            db.Entry(u).State = EntityState.Modified;
            // A concurrency conflict is rethrown, so the request fails and no peer is contacted.
            try
            {
                db.SaveChanges();
            }
            catch (DbUpdateConcurrencyException ex)
            {

                throw ex;
            }

            if (majorSubjectMaster != null)
            {
                // Asks the registry service for the node list after the local save. If this call
                // fails, the exception reaches the caller while the local change stays committed.
                HttpClient c1 = new HttpClient
                {
                    BaseAddress = new Uri("http://nodes.example/bcsusrmapi/")
                };

                c1.DefaultRequestHeaders.Accept.Clear();
                c1.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                string cmdUrl = "api/NodeMasters/GetNode/";
                List<NodeInfo> cc = JsonConvert.DeserializeObject<List<NodeInfo>>(c1.GetAsync(cmdUrl).Result.Content.ReadAsStringAsync().Result);
                // A null or empty node list skips replication, and the response is still 204.
                if (cc != null && cc.Count != 0)
                {
                    UpdateToNode(cc, majorSubjectMaster);
                    
                }
            }
            return StatusCode(HttpStatusCode.NoContent);
        }

        // POST: api/MajorSubjectMasters
        [ResponseType(typeof(MajorSubjectMaster))]
        public IHttpActionResult PostMajorSubjectMaster(MajorSubjectMaster majorSubjectMaster)
        {
            // Invalid model binding returns 400 with the validation errors, and nothing is saved.
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }



            // Saves locally before replication, so the entity sent to peers and used in the
            // Location route holds whatever Id it has after SaveChanges.
            db.MajorSubjectMasters.Add(majorSubjectMaster);
            db.SaveChanges();


            if (majorSubjectMaster != null)
            {
                HttpClient c1 = new HttpClient
                {
                    BaseAddress = new Uri("http://nodes.example/bcsusrmapi/")
                };

                c1.DefaultRequestHeaders.Accept.Clear();
                c1.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                string cmdUrl = "api/NodeMasters/GetNode/";
                List<NodeInfo> cc = JsonConvert.DeserializeObject<List<NodeInfo>>(c1.GetAsync(cmdUrl).Result.Content.ReadAsStringAsync().Result);
                if (cc != null && cc.Count != 0)
                {
                    PostToNode(cc, majorSubjectMaster);
                }
            }


            // Returns 201 with a Location built from the DefaultApi route and the entity's Id.
            return CreatedAtRoute("DefaultApi", new { id = majorSubjectMaster.Id }, majorSubjectMaster);
        }

        /// <summary>
        /// Posts the new entity to each listed node except this one, identified by comparing NodeIP
        /// with the local IP as exact strings. Nodes are called in list order, one at a time, each
        /// waiting for its response. For example, with nodes A, B and this machine C, only A and B
        /// are called.
        /// </summary>
        private void PostToNode(List<NodeInfo> cc, MajorSubjectMaster majorSubjectMaster)
        {
            var currentip = DMS.API.Models.CurrentIPAddress.GetLocalIPAddress();
            for (int i = 0; i < cc.Count(); i++)
            {
                if (cc[i].NodeIP != currentip)
                {
                    try
                    {
                        // The base address is built from NodeIP and a fixed application path. A
                        // value that does not form a valid URI throws inside the try, and that
                        // node is skipped.
                        HttpClient c1 = new HttpClient
                        {
                            BaseAddress = new Uri("http://" + cc[i].NodeIP + "/bsdmsapi/")
                        };

                        c1.DefaultRequestHeaders.Accept.Clear();
                        c1.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));


                        string EndURL = "api/MajorSubjectMasters/PostAddMajorSubject/";
                        // The reply is parsed as a JSON string and then discarded. A peer
                        // answering Ok("Ok") parses cleanly, while a body that is not a JSON
                        // string throws and is caught below.
                        var json = JsonConvert.DeserializeObject<string>(c1.PostAsJsonAsync<MajorSubjectMaster>(EndURL, majorSubjectMaster).Result.Content.ReadAsStringAsync().Result);
                    }
                    catch (Exception)
                    {
                        // a node that is down or answers with an error misses this change; the others still get it
                    }
                }
            }
        }


        /// <summary>
        /// Same fan-out as PostToNode, but it targets PostUpdateMajorSubject, so peers apply the
        /// edit by MajorId.
        /// </summary>
        private void UpdateToNode(List<NodeInfo> cc, MajorSubjectMaster majorSubjectMaster)
        {
            var currentip = DMS.API.Models.CurrentIPAddress.GetLocalIPAddress();
            for (int i = 0; i < cc.Count(); i++)
            {
                if (cc[i].NodeIP != currentip)
                {
                    try
                    {
                        HttpClient c1 = new HttpClient
                        {
                            BaseAddress = new Uri("http://" + cc[i].NodeIP + "/bsdmsapi/")
                        };

                        c1.DefaultRequestHeaders.Accept.Clear();
                        c1.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));


                        string EndURL = "api/MajorSubjectMasters/PostUpdateMajorSubject/";
                        var json = JsonConvert.DeserializeObject<string>(c1.PostAsJsonAsync<MajorSubjectMaster>(EndURL, majorSubjectMaster).Result.Content.ReadAsStringAsync().Result);
                    }
                    catch (Exception)
                    {
                        // a node that is down or answers with an error misses this change; the others still get it
                    }
                }
            }
        }



        /// <summary>
        /// Peer-side insert: adds the received entity and saves it without contacting other nodes.
        /// It has no awaits, so it completes synchronously despite returning a Task.
        /// </summary>
        public async Task<IHttpActionResult> PostAddMajorSubject(MajorSubjectMaster majorSubjectMaster)
        {
            db.MajorSubjectMasters.Add(majorSubjectMaster);
            db.SaveChanges();
            return Ok("Ok");
        }
        /// <summary>
        /// Peer-side update mirroring the local part of PutMajorSubjectMaster: match by MajorId,
        /// copy MajorSubject, save. It returns 404 when the row is absent and does no further
        /// fan-out.
        /// </summary>
        public async Task<IHttpActionResult> PostUpdateMajorSubject(MajorSubjectMaster majorSubjectMaster)
        {
            var u = db.MajorSubjectMasters.Where(c => c.MajorId == majorSubjectMaster.MajorId).FirstOrDefault();
            if (u == null)
            {
                return NotFound();
            }
            u.MajorSubject = majorSubjectMaster.MajorSubject;
            db.Entry(u).State = EntityState.Modified;
            try
            {
                db.SaveChanges();
            }
            catch (DbUpdateConcurrencyException ex)
            {

                throw ex;
            }

            return Ok("Ok");
        }


        // DELETE: api/MajorSubjectMasters/5
        [ResponseType(typeof(MajorSubjectMaster))]
        public IHttpActionResult DeleteMajorSubjectMaster(int id)
        {
            // Finds the row by its primary key. When it is absent the action returns 404 and
            // nothing is sent to peers.
            MajorSubjectMaster majorSubjectMaster = db.MajorSubjectMasters.Find(id);
            if (majorSubjectMaster == null)
            {
                return NotFound();
            }

            // Deletes locally first. Peers then delete by MajorId, and the entity returned to the
            // caller is the removed one.
            db.MajorSubjectMasters.Remove(majorSubjectMaster);
            db.SaveChanges();
            if (majorSubjectMaster != null)
            {
                HttpClient c1 = new HttpClient
                {
                    BaseAddress = new Uri("http://nodes.example/bcsusrmapi/")
                };

                c1.DefaultRequestHeaders.Accept.Clear();
                c1.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                string cmdUrl = "api/NodeMasters/GetNode/";
                List<NodeInfo> cc = JsonConvert.DeserializeObject<List<NodeInfo>>(c1.GetAsync(cmdUrl).Result.Content.ReadAsStringAsync().Result);
                if (cc != null && cc.Count != 0)
                {
                    DeleteInNode(cc, majorSubjectMaster);
                }
            }

            return Ok(majorSubjectMaster);
        }
        /// <summary>
        /// Same fan-out as PostToNode, targeting PostDeletecompany on each other node.
        /// </summary>
        private void DeleteInNode(List<NodeInfo> cc, MajorSubjectMaster majorSubjectMaster)
        {
            var currentip = DMS.API.Models.CurrentIPAddress.GetLocalIPAddress();
            for (int i = 0; i < cc.Count(); i++)
            {
                if (cc[i].NodeIP != currentip)
                {
                    try
                    {
                        HttpClient c1 = new HttpClient
                        {
                            BaseAddress = new Uri("http://" + cc[i].NodeIP + "/bsdmsapi/")
                        };


                        c1.DefaultRequestHeaders.Accept.Clear();
                        c1.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));


                        string EndURL = "api/MajorSubjectMasters/PostDeletecompany/";
                        var json = JsonConvert.DeserializeObject<string>(c1.PostAsJsonAsync<MajorSubjectMaster>(EndURL, majorSubjectMaster).Result.Content.ReadAsStringAsync().Result);
                    }
                    catch (Exception)
                    {
                        // a node that is down or answers with an error misses this change; the others still get it
                    }
                }
            }
        }
        /// <summary>
        /// Peer-side delete: removes the row whose MajorId matches, or returns 404 when there is
        /// none. It does not contact other nodes.
        /// </summary>
        public async Task<IHttpActionResult> PostDeletecompany(MajorSubjectMaster c)
        {
            MajorSubjectMaster companyMaster = db.MajorSubjectMasters.Where(m => m.MajorId == c.MajorId).FirstOrDefault();
            if (companyMaster == null)
            {
                return NotFound();
            }

            db.MajorSubjectMasters.Remove(companyMaster);
            db.SaveChanges();
            return Ok("Ok");
        }
        /// <summary>
        /// Releases the entity context when the controller is disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                db.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// True when at least one row has this Id. The count runs in the database instead of
        /// loading rows.
        /// </summary>
        private bool MajorSubjectMasterExists(int id)
        {
            return db.MajorSubjectMasters.Count(e => e.Id == id) > 0;
        }
    }
}
