/*
 * Returns the single article the repository finds for the route id to any authenticated caller.
 */
using Seldara.Web.Api.Models;
using Seldara.Web.Vale.Repositorio;
using System.Web.Http;
using System.Web.Http.Cors;
using System.Web.Http.Description;

namespace Seldara.Web.Api.Controllers
{
    [Authorize]
    [EnableCors(origins: "*", headers: "*", methods: "*")]
    public class ARTVALController : ApiController
    {
        /// <summary>
        /// Only describes the response type for API documentation; the repository result is
        /// returned as is.
        /// </summary>
        [ResponseType(typeof(ARTVAL))]
        public IHttpActionResult Get(int id)
        {
            Repo repo = new Repo();
            return Ok(repo.articulo(id));
        }
    }
}
