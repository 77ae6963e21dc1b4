/*
 * On GET, passes numdis, bound from the request URI, to getTotalComprasPorCortar and returns the
 * resulting TOTAL_COMPRAS_POR_CORTAR list as 200 OK. The action sits behind authorization and
 * any-origin CORS and has no exception handling.
 */
using Seldara.Web.Api.Models;
using Seldara.Web.Vale.Repositorio;
using System.Collections.Generic;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Cors;
using System.Web.Http.Description;

namespace Seldara.Web.Api.Controllers
{
    public class TOTCOMPRAS_POR_CORTARController : ApiController
    {

        [Authorize]
        [EnableCors(origins: "*", headers: "*", methods: "*")]
        [ResponseType(typeof(TOTCOMPRAS_POR_CORTARController))]

        public IHttpActionResult Get(int numdis)
        {
            Repo repo = new Repo();

            List<TOTAL_COMPRAS_POR_CORTAR> cortes = repo.getTotalComprasPorCortar(numdis);

            return Ok(cortes);
        }
    }
}
