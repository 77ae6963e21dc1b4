/*
 * Serves the repository's TABCOR list from tabulador on GET as 200 OK. Authorization and
 * any-origin CORS are placed on the Get method, not on the class. No exception handling is done
 * here.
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
    public class TABCORController : ApiController
    {
        [Authorize]
        [EnableCors(origins: "*", headers: "*", methods: "*")]
        [ResponseType(typeof(TABCOR))]

        public IHttpActionResult Get()
        {
            Repo r = new Repo();

            List<TABCOR> tabulador = r.tabulador();

            return Ok(tabulador);
        }

    }
}
