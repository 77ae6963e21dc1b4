/*
 * Reads numdis from the POST body, passes it to Repo.tabuladorPorZona and returns the result with
 * 200 OK.
 */
using Seldara.Web.Api.Models;
using System.Data.SqlClient;
using System.Web.Http;
using Seldara.Web.Vale.Repositorio;

namespace Seldara.Web.Api.Controllers
{
	public class DISAPP_GET_TABULADORController : ApiController
	{
		public IHttpActionResult Post([FromBody]dynamic value)
		{
            int numdis = value.numdis;
            var r = new Repo();
			return Ok(r.tabuladorPorZona(numdis));
        }

	}
}
