/*
 * Serves authenticated GET requests by passing the string id to the repository's detallepagos and
 * returning the result as a 200. CORS accepts any origin, header and method.
 */
using Seldara.Web.Vale.Repositorio;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Cors;
using System.Web.Http.Description;
using Seldara.Web.Api.Models;

namespace Seldara.Web.Api.Controllers
{
    [Authorize]
    [EnableCors(origins: "*", headers: "*",methods:"*")]
    public class DETPAGController : ApiController
    {
        [ResponseType(typeof(DETPAG))]
        public IHttpActionResult Get(string id)
        {
            Repo rp = new Repo();
            return Ok(rp.detallepagos(id));
        }
    }
}
