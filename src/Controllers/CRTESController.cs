/*
 * Lists CRTES records from the repository's cortes query. Authorization and CORS are set on the
 * action, not the class, so they cover this GET only.
 */
using Seldara.Web.Api.Models;
using System.Collections.Generic;
using System.Web.Http;
using System.Web.Http.Description;
using System.Web.Http.Cors;
using Newtonsoft.Json;
using Seldara.Web.Vale.Repositorio;

namespace Seldara.Web.Api.Controllers
{
    public class CRTESController : ApiController
    {
        // GET: api/CRTES
        [Authorize]
        [EnableCors(origins: "*", headers: "*", methods: "*")]
        [ResponseType(typeof(CRTES))]
        public IHttpActionResult Get()
        {
            Repo pr = new Repo();
            List<CRTES> cortes = pr.cortes();
            return Ok(cortes);
        }
    }
}
