/*
 * Exposes create, read, update and delete actions for document types, all working on the
 * DocumentTypeMasters set through one context the controller owns. Reads and deletes look rows up
 * by key with Find. Update attaches the whole posted object as modified, and insert copies
 * selected fields into a fresh entity before saving. Missing rows produce NotFound, and invalid
 * model state produces BadRequest carrying the validation errors.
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
using System.Web;
using System.Web.Http;
using System.Web.Http.Description;

namespace DMS.API.Controllers
{
    public class DocumentTypeController : ApiController
    {
        private BSDMSEntities db = new BSDMSEntities();

        // GET: api/DocumentType
        public IQueryable<DocumentTypeMaster> GetDocumentTypeMasters()
        {
            // Returns the unexecuted query, so the full set is sent when Web API serializes it.
            return db.DocumentTypeMasters;
        }

        // GET: api/DocumentType/5
        [ResponseType(typeof(DocumentTypeMaster))]
        public IHttpActionResult GetDocumentTypeMaster(int id)
        {
            DocumentTypeMaster documenttypemaster = db.DocumentTypeMasters.Find(id);
            if (documenttypemaster == null)
            {
                return NotFound();
            }

            return Ok(documenttypemaster);
        }

        // PUT: api/DocumentType/5
        public IHttpActionResult PutDocumentTypeMaster(DocumentTypeMaster documenttypemaster)
        {

            // The key comes from the body itself, since the action takes no route id.
            int id = documenttypemaster.ID;

            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            if (id != documenttypemaster.ID)
            {
                return BadRequest();
            }

            // Marks every column modified, so all fields are written from the request; a field
            // left out of the body is saved as its default value.
            db.Entry(documenttypemaster).State = EntityState.Modified;
            try
            {
                db.SaveChanges();
            }
            catch (DbUpdateConcurrencyException)
            {
                // A concurrency error means no row was updated. If the id no longer exists the
                // caller gets NotFound; otherwise the error is rethrown.
                if (!DocumentTypeMasterExists(id))
                {
                    return NotFound();
                }
                else
                {
                    throw;
                }
            }

            return StatusCode(HttpStatusCode.NoContent);
        }



        // POST: api/DocumentType
        [ResponseType(typeof(DocumentTypeMaster))]
        public IHttpActionResult PostDocumentTypeMaster(DocumentTypeMaster documenttypemaster)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }
            // Only the fields listed here are copied into the new entity, so other properties in
            // the body are not stored.
            DocumentTypeMaster doctype = new DocumentTypeMaster();
            doctype.ID = documenttypemaster.ID;
            doctype.DocumentTypeName = documenttypemaster.DocumentTypeName;
            doctype.Description = documenttypemaster.Description;
            doctype.IsGlobal = documenttypemaster.IsGlobal;
            doctype.IsShared = documenttypemaster.IsShared;
            doctype.Department = documenttypemaster.Department;
            doctype.Preservation = documenttypemaster.Preservation;
            doctype.DMY = documenttypemaster.DMY;
            db.DocumentTypeMasters.Add(doctype);

            db.SaveChanges();
            // Responds 201 with the request object, not the saved copy, so values the store sets
            // on doctype do not appear in the reply.
            return CreatedAtRoute("DefaultApi", new { id = documenttypemaster.ID }, documenttypemaster);
        }

        // DELETE: api/DocumentType/5
        [ResponseType(typeof(DocumentTypeMaster))]
        public IHttpActionResult DeleteDocumentTypeMaster(int id)
        {
            DocumentTypeMaster documenttypemaster = db.DocumentTypeMasters.Find(id);
            if (documenttypemaster == null)
            {
                return NotFound();
            }

            db.DocumentTypeMasters.Remove(documenttypemaster);

            db.SaveChanges();

            // Returns the removed row as it was before deletion.
            return Ok(documenttypemaster);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                db.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Used by the update's concurrency handler to tell a missing row from a real conflict.
        /// </summary>
        private bool DocumentTypeMasterExists(int id)
        {
            return db.DocumentTypeMasters.Count(e => e.ID == id) > 0;
        }
    }
}
