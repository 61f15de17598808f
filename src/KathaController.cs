/*
 * Lists the top-level folder entries of one registration: the FolderViews rows whose FileplanName
 * equals the posted RegId and whose ParentGroup is 0. The rows are returned as stored, or as an
 * empty list when none match. The entity context is a field released in Dispose.
 */
using Application.Dal;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using Application.Dal.DataModel;
using Newtonsoft.Json;
using DMS.DAL.ViewModel;
using System.Web;
using DMS.API.Controllers.Block;
using StackExchange.Redis;
using System.Security.Cryptography;


namespace DMS.API.Controllers
{
    public class KathaController : ApiController
    {
        private BSDMSEntities db = new BSDMSEntities();
        public IHttpActionResult Kathafiles(KathaId ki)
        {

            var kathafiles = (from c in db.FolderViews where c.FileplanName == ki.RegId && c.ParentGroup == 0 select c).ToList();


            return Ok(kathafiles);
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                db.Dispose();
            }
            base.Dispose(disposing);
        }

    }
}
