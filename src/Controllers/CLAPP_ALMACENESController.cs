/*
 * Returns the warehouse list from a new Repo on a parameterless POST, with no exception handling.
 */
using System.Web.Http;
using Seldara.Web.Vale.Repositorio;
using Seldara.Web.Api.Models;
using System.Collections.Generic;
using System.Web.Http.Cors;

namespace Seldara.Web.Api.Controllers
{
    /// <summary>
    /// Cross-origin calls are allowed from any origin, with any header and method.
    /// </summary>
    [EnableCors(origins: "*", headers: "*", methods: "*")]
    public class CLAPP_ALMACENESController : ApiController
    {
        public IHttpActionResult POST()
        {
            Repo repo = new Repo();
            List<CLAPP_ALMACENES> almacenes = repo.CLAPP_GET_ALMACENES();
            return Ok(almacenes);
        }
    }
}
