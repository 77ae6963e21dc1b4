/*
 * Serves authenticated GET requests by passing the string id to the repository's comprasxcortardis
 * and returning its result as a 200. CORS accepts any origin, header and method.
 */
using Seldara.Web.Api.Models;
using Seldara.Web.Vale.Repositorio;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Cors;
using System.Web.Http.Description;

namespace Seldara.Web.Api.Controllers
{
    [Authorize]
    [EnableCors(origins: "*", headers: "*", methods: "*")]
    public class CXCDISTController : ApiController
    {
        [ResponseType(typeof(CXCDIST))]
        public IHttpActionResult Get(string id)
        {
            Repo rp = new Repo();
            return Ok(rp.comprasxcortardis(id));
        }
    }
}
