/*
 * Returns the whole article list from the repository to any authenticated caller.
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
    public class ARTSVALController : ApiController
    {
        /// <summary>
        /// Only describes the response type for API documentation; Ok still returns the repository
        /// result as is.
        /// </summary>
        [ResponseType(typeof(ARTSVAL))]
        public IHttpActionResult Get()
        {
            Repo repo = new Repo();


            return Ok(repo.articulos());
        }

    }
}
