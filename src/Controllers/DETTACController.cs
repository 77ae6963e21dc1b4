/*
 * Serves authenticated GET requests by passing the string id to the repository's detalletacks and
 * returning the result as a 200. CORS accepts any origin, header and method.
 */
using System.Web.Http;
using System.Web.Http.Cors;
using System.Web.Http.Description;
using Seldara.Web.Api.Models;
using Seldara.Web.Vale.Repositorio;

namespace Seldara.Web.Api.Controllers
{
    [Authorize]
    [EnableCors(origins: "*", headers: "*",methods:"*")]
    public class DETTACController : ApiController
    {
        [ResponseType(typeof(DETTAC))]
        public IHttpActionResult Get(string id)
        {
            Repo rp = new Repo();
            return Ok(rp.detalletacks(id));
        }
    }
}
