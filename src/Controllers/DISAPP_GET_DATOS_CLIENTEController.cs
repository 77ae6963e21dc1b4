/*
 * Handles a POST by passing the body's client and distributor numbers to the repository's
 * client-data query and returning its result with 200 OK.
 */
using Seldara.Web.Api.Models;
using System.Data.SqlClient;
using System.Web.Http;
using Seldara.Web.Vale.Repositorio;

namespace Seldara.Web.Api.Controllers
{
	public class DISAPP_GET_DATOS_CLIENTEController : ApiController
	{
		public IHttpActionResult Post([FromBody]dynamic value)
		{
            decimal cliente = value.numcte;
            int distribuidor = value.distrib;

            var r = new Repo();

            return Ok(r.DISAPP_OBTENER_DATOS_CLIENTE(cliente,distribuidor));
        }
	}
}
