/*
 * Exposes create, read, update and delete actions for plan types over one database context per
 * controller, mostly through the asynchronous Entity Framework calls.
 */
using Application.Dal.DataModel;
using System;
using System.Collections.Generic;
using System.Data.Entity.Infrastructure;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Description;

namespace DMS.API.Controllers
{
    public class PlansTypeMastersController : ApiController
    {
        private BSDMSEntities db = new BSDMSEntities();

        // GET: api/PlansTypeMasters
        public IQueryable<PlansTypeMaster> GetPlansTypeMasters()
        {
            // Returns the query unexecuted; it runs when the response is serialized.
            return db.PlansTypeMasters;
        }

        // GET: api/PlansTypeMasters/5
        [ResponseType(typeof(PlansTypeMaster))]
        public async Task<IHttpActionResult> GetPlansTypeMaster(int id)
        {
            // FindAsync looks the plan up by primary key and checks entities already tracked by
            // this context first; a missing id gives 404.
            PlansTypeMaster plansTypeMaster = await db.PlansTypeMasters.FindAsync(id);
            if (plansTypeMaster == null)
            {
                return NotFound();
            }

            return Ok(plansTypeMaster);
        }

        // PUT: api/PlansTypeMasters
        [ResponseType(typeof(void))]
        public async Task<IHttpActionResult> PutPlansTypeMaster(PlansTypeMaster plansTypeMaster)
        {
            if (plansTypeMaster == null)
            {
                return BadRequest();
            }
            // Task.Run moves this synchronous query off the request thread; the body's Id selects
            // the row to change.
            var entity = await Task.Run(() => db.PlansTypeMasters.Where(c => c.Id == plansTypeMaster.Id).FirstOrDefault());
            if (entity == null)
            {
                return NotFound();
            }

            // Copies the editable fields onto the tracked row; Id is set to the value it was found
            // by, so the key does not change.
            entity.Id = plansTypeMaster.Id;
            entity.Period = plansTypeMaster.Period;
            entity.Price = plansTypeMaster.Price;
            entity.Type = plansTypeMaster.Type;
            entity.StorageCapacity = plansTypeMaster.StorageCapacity;
            db.Entry(entity).State = System.Data.Entity.EntityState.Modified;

            try
            {
                 // A concurrency conflict is rethrown and surfaces as a server error rather than a
                 // status result.
                 await db.SaveChangesAsync();
            }
            catch (DbUpdateConcurrencyException ex)
            {
                throw ex;
            }

            return StatusCode(HttpStatusCode.NoContent);
        }

        // POST: api/PlansTypeMasters
        [ResponseType(typeof(PlansTypeMaster))]
        public async Task<IHttpActionResult> PostPlansTypeMaster(PlansTypeMaster plansTypeMaster)
        {
            db.PlansTypeMasters.Add(plansTypeMaster);
            await db.SaveChangesAsync();

            // Id has been filled in by the save and goes into the location of the created
            // resource.
            return CreatedAtRoute("DefaultApi", new { id = plansTypeMaster.Id }, plansTypeMaster);
        }

        // DELETE: api/PlansTypeMasters/5
        [ResponseType(typeof(PlansTypeMaster))]
        public async Task<IHttpActionResult> DeletePlansTypeMaster(int id)
        {
            PlansTypeMaster plansTypeMaster = await db.PlansTypeMasters.FindAsync(id);
            if (plansTypeMaster == null)
            {
                return NotFound();
            }

            db.PlansTypeMasters.Remove(plansTypeMaster);
            await db.SaveChangesAsync();

            return Ok(plansTypeMaster);
        }

        /// <summary>
        /// Releases the context owned by this controller.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                db.Dispose();
            }
            base.Dispose(disposing);
        }

        private bool PlansTypeMasterExists(int id)
        {
            // Counts rows with this Id; true when at least one exists.
            return db.PlansTypeMasters.Count(e => e.Id == id) > 0;
        }
    }
}
