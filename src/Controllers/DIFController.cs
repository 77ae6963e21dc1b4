/*
 * Serves authenticated GET requests by passing an integer id to the repository's DIFUSIONES and
 * returning the result as a 200. CORS accepts any origin, header and method.
 */
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Cors;
using System.Web.Http.Description;

using Seldara.Web.Api.Models;
using Seldara.Web.Vale.Repositorio;

namespace Seldara.Web.Api.Controllers
{
    [Authorize]
    [EnableCors(origins: "*", headers: "*", methods: "*")]
    public class DIFController : ApiController
    {
        [ResponseType(typeof(DIF))]
        public IHttpActionResult Get(int id)
        {
            Repo rp = new Repo();
            return Ok(rp.DIFUSIONES(id));
        }
    }
}
