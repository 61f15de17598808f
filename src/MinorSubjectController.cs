/*
 * Stores minor subjects in the local database and copies each create, edit and delete to the other
 * nodes of a cluster. The public PUT, POST and DELETE actions change the local row first, then
 * fetch the node list from the user-management service and hand it to a private helper that posts
 * the subject to every node except this one. Those peers receive it through PostAddMinorSubject,
 * PostUpdateMinorSubject and PostDeletecompany, which change only their own database and do not
 * forward again, so a change travels one hop. Nodes match a subject by MinorId rather than by ID,
 * so MinorId must be the same on every node.
 */
using Application.Dal.DataModel;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Description;
using DMS.DAL.ViewModel;
using DMS.API.Models;
using Newtonsoft.Json;
using System.Net.Http.Headers;

namespace DMS.API.Controllers
{
    public class MinorSubjectController : ApiController
    {
        /// <summary>
        /// One context per controller instance, shared by every action of the request and released
        /// in Dispose.
        /// </summary>
        private BSDMSEntities db = new BSDMSEntities();

        // GET: api/MinorSubject
        public IQueryable<Subject> GetSubjects()
        {
            // Returns the query unexecuted; Web API runs it when it serializes the response.
            return db.Subjects;
        }

        [ResponseType(typeof(Subject))]
        public IHttpActionResult GetSubject(int id)
        {
            // Filters on UserId, not on the key, so the reply is a list of every subject of that
            // user, and an empty list still comes back with 200 rather than NotFound.
            List<Subject> users = db.Subjects.Where(c => c.UserId == id).ToList();

            return Ok(users);
        }

        // PUT: api/MinorSubject
        [ResponseType(typeof(void))]
        public IHttpActionResult PutSubject(Subject sub)
        {
            if (sub == null)
            {
                return BadRequest();
            }
            // The row is found by MinorId, the cluster-wide identifier, so the body must carry
            // MinorId; its ID is not used for the lookup.
            var subjects = db.Subjects.Where(c => c.MinorId == sub.MinorId).FirstOrDefault();
            if (subjects == null)
            {
                return NotFound();
            }
            // Only the subject text is copied; other fields of the stored row stay as they were.
            subjects.Subject1 = sub.Subject1;
            db.Entry(subjects).State = EntityState.Modified;

            try
            {
                db.SaveChanges();
            }
            catch (DbUpdateConcurrencyException ex)
            {

                throw ex;
            }

            #region Sync For Update
            // The local save has already committed here, so a failure while fetching the node list
            // surfaces as an error even though this node holds the change.
            if (sub != null)
            {
                HttpClient client2 = new HttpClient { BaseAddress = new Uri("http://usermgmt.example/usrmapi/") };
                client2.DefaultRequestHeaders.Accept.Clear();
                client2.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                string url1 = "api/NodeMasters/GetNode/";
                // Blocks on the call; the node list is expected as a JSON array, and a null or
                // empty list means there is nobody to notify.
                HttpResponseMessage response1 = client2.GetAsync(url1).Result;
                string resultContent = response1.Content.ReadAsStringAsync().Result;
                List<DMS.DAL.ViewModel.NodeInfo> Nodeentity = JsonConvert.DeserializeObject<List<DMS.DAL.ViewModel.NodeInfo>>(resultContent);

                if (Nodeentity != null && Nodeentity.Count != 0)
                {

                    UpdateToNode(Nodeentity, sub);

                }


            }

            #endregion

            return StatusCode(HttpStatusCode.NoContent);
        }

        // POST: api/MinorSubject
        [ResponseType(typeof(Subject))]
        public IHttpActionResult PostSubject(Subject subject)
        {
            // Takes the highest MinorId so far and adds one, e.g. highest 41 gives 42; with no
            // rows FirstOrDefault yields null and numbering starts at 1.
            var mid = db.Subjects.OrderByDescending(c => c.MinorId).Select(c => c.MinorId).FirstOrDefault();
            if (mid != null)
            {
                mid = mid + 1;
            }
            else
            {
                mid = 1;
            }
            // The validity check comes after the MinorId lookup, so an invalid body still costs
            // one query but nothing is written.
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }
            // MinorId is set here, before the save and before the copy to peers, so each node
            // stores the same value.
            subject.MinorId = mid;
            db.Subjects.Add(subject);
            db.SaveChanges();

            #region SyncForPost
            if (subject != null)
            {
                HttpClient client2 = new HttpClient { BaseAddress = new Uri("http://usermgmt.example/usrmapi/") };
                client2.DefaultRequestHeaders.Accept.Clear();
                client2.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                string url1 = "api/NodeMasters/GetNode/";
                HttpResponseMessage response1 = client2.GetAsync(url1).Result;
                string resultContent = response1.Content.ReadAsStringAsync().Result;
                List<DMS.DAL.ViewModel.NodeInfo> Nodeentity = JsonConvert.DeserializeObject<List<DMS.DAL.ViewModel.NodeInfo>>(resultContent);

                if (Nodeentity != null && Nodeentity.Count != 0)
                {

                    PostToNode(Nodeentity, subject);

                }

            }
            #endregion
            // The location header uses the ID that the local save filled in; peers assign their
            // own ID.
            return CreatedAtRoute("DefaultApi", new { id = subject.ID }, subject);

        }
        /// <summary>
        /// Sends the newly created subject, MinorId included, to each listed node's
        /// PostAddMinorSubject; the entry whose NodeIP equals this machine's local address is
        /// skipped so this node does not add the row twice.
        /// </summary>
        private void PostToNode(List<DMS.DAL.ViewModel.NodeInfo> Nodeentity, Subject sub)
        {
            var ipaddress = CurrentIPAddress.GetLocalIPAddress();
            for (var i = 0; i < (Nodeentity.Count()); i++)
            {

                if (Nodeentity[i].NodeIP != ipaddress)
                {
                    try
                    {
                        HttpClient client2 = new HttpClient { BaseAddress = new Uri("http://" + Nodeentity[i].NodeIP + "/bsdmsapi/") };
                        client2.DefaultRequestHeaders.Accept.Clear();
                        client2.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                        string url1 = "api/MinorSubject/PostAddMinorSubject/";
                        HttpResponseMessage response = client2.PostAsJsonAsync(url1, sub).Result;
                        string resultContent = response.Content.ReadAsStringAsync().Result;
                        var message = JsonConvert.DeserializeObject<string>(resultContent);
                    }
                    catch (Exception)
                    {
                        // a node that is down or answers with an error misses this change; the others still get it
                    }
                }
            }
        }
        /// <summary>
        /// Same loop as PostToNode but aimed at PostUpdateMinorSubject, which looks the row up by
        /// the MinorId carried in sub.
        /// </summary>
        private void UpdateToNode(List<DMS.DAL.ViewModel.NodeInfo> Nodeentity, Subject sub)
        {
            var ipaddress = CurrentIPAddress.GetLocalIPAddress();
            for (var i = 0; i < (Nodeentity.Count()); i++)
            {

                if (Nodeentity[i].NodeIP != ipaddress)
                {
                    try
                    {
                        HttpClient client2 = new HttpClient { BaseAddress = new Uri("http://" + Nodeentity[i].NodeIP + "/bsdmsapi/") };
                        client2.DefaultRequestHeaders.Accept.Clear();
                        client2.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                        string url1 = "api/MinorSubject/PostUpdateMinorSubject/";
                        HttpResponseMessage response = client2.PostAsJsonAsync(url1, sub).Result;
                        string resultContent = response.Content.ReadAsStringAsync().Result;
                        var message = JsonConvert.DeserializeObject<string>(resultContent);
                    }
                    catch (Exception)
                    {
                        // a node that is down or answers with an error misses this change; the others still get it
                    }
                }
            }
        }



        /// <summary>
        /// Receiving end of PostToNode: stores the subject exactly as sent, keeping the sender's
        /// MinorId, and does not pass it on.
        /// </summary>
        public async Task<IHttpActionResult> PostAddMinorSubject(Subject subject)
        {
            db.Subjects.Add(subject);
            db.SaveChanges();
            return Ok("Ok");

        }
        /// <summary>
        /// Receiving end of UpdateToNode; mirrors the local update in PutSubject without the sync
        /// step, so a change never bounces back to the sender.
        /// </summary>
        public async Task<IHttpActionResult> PostUpdateMinorSubject(Subject sub)
        {
            var subjects = db.Subjects.Where(c => c.MinorId == sub.MinorId).FirstOrDefault();
            if (subjects == null)
            {
                return NotFound();
            }
            subjects.Subject1 = sub.Subject1;
            db.Entry(subjects).State = EntityState.Modified;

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
        // DELETE: api/MinorSubject/5
        [ResponseType(typeof(Subject))]
        public IHttpActionResult DeleteSubject(int id)
        {
            // Here the lookup is by the local primary key, while peers later match the deleted row
            // by its MinorId.
            Subject subject = db.Subjects.Find(id);
            if (subject == null)
            {
                return NotFound();
            }

            db.Subjects.Remove(subject);
            db.SaveChanges();
            #region Sync For Update
            // subject still holds its values after Remove and SaveChanges, and those values are
            // what DeleteInNode sends to the peers.
            if (subject != null)
            {
                HttpClient client2 = new HttpClient { BaseAddress = new Uri("http://usermgmt.example/usrmapi/") };
                client2.DefaultRequestHeaders.Accept.Clear();
                client2.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                string url1 = "api/NodeMasters/GetNode/";
                HttpResponseMessage response1 = client2.GetAsync(url1).Result;
                string resultContent = response1.Content.ReadAsStringAsync().Result;
                List<DMS.DAL.ViewModel.NodeInfo> Nodeentity = JsonConvert.DeserializeObject<List<DMS.DAL.ViewModel.NodeInfo>>(resultContent);

                if (Nodeentity != null && Nodeentity.Count != 0)
                {

                    DeleteInNode(Nodeentity, subject);

                }


            }

            #endregion
            return Ok(subject);

        }
        /// <summary>
        /// Posts the removed subject to each other node's PostDeletecompany, skipping the entry
        /// that has this machine's address.
        /// </summary>
        private void DeleteInNode(List<DMS.DAL.ViewModel.NodeInfo> Nodeentity, Subject subject)
        {
            var ipaddress = CurrentIPAddress.GetLocalIPAddress();
            for (var i = 0; i < (Nodeentity.Count()); i++)
            {

                if (Nodeentity[i].NodeIP != ipaddress)
                {
                    try
                    {
                        HttpClient client2 = new HttpClient { BaseAddress = new Uri("http://" + Nodeentity[i].NodeIP + "/bsdmsapi/") };
                        client2.DefaultRequestHeaders.Accept.Clear();
                        client2.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                        string url1 = "api/MinorSubject/PostDeletecompany/";
                        HttpResponseMessage response = client2.PostAsJsonAsync(url1, subject).Result;
                        string resultContent = response.Content.ReadAsStringAsync().Result;
                        var message = JsonConvert.DeserializeObject<string>(resultContent);
                    }
                    catch (Exception)
                    {
                        // a node that is down or answers with an error misses this change; the others still get it
                    }
                }
            }
        }
        /// <summary>
        /// Receiving end of DeleteInNode: deletes the local row with the same MinorId, or returns
        /// NotFound when this node has no such row.
        /// </summary>
        public async Task<IHttpActionResult> PostDeletecompany(Subject c)
        {
            Subject companymaster = db.Subjects.Where(s => s.MinorId == c.MinorId).FirstOrDefault();
            if (companymaster == null)
            {
                return NotFound();
            }
            db.Subjects.Remove(companymaster);
            db.SaveChanges();

            return Ok("Ok");


        }
        /// <summary>
        /// Releases the database context owned by this controller.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                db.Dispose();
            }
            base.Dispose(disposing);
        }

        private bool SubjectExists(int id)
        {
            return db.Subjects.Count(e => e.ID == id) > 0;
        }
    }
}
