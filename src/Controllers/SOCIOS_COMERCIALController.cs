/*
 * Serves the repository's SOCIOS_COMERCIALES list on GET as 200 OK. Authorization and any-origin
 * CORS are declared on the class, so they cover every action in it.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Cors;
using Seldara.Web.Api.Models;
using Seldara.Web.Vale.Repositorio;
using System.Web.Http.Description;

namespace Seldara.Web.Api.Controllers
{
    [Authorize]
    [EnableCors(origins: "*", headers: "*", methods: "*")]
    public class SOCIOS_COMERCIALController : ApiController
    {
        [ResponseType(typeof(SOCIOS_COMERCIALES))]

        public IHttpActionResult Get()
        {
            // With no try/catch here, a repository exception is left to Web API's default error
            // handling.
            Repo r = new Repo();

            List<SOCIOS_COMERCIALES> socios = r.getSociosComerciales();

            return Ok(socios);
        }

    }
}
