/*
 * Serves a parameterless GET that returns the result of Repo.DISAPP_GET_LIMITE_VALE with 200 OK.
 */
using Seldara.Web.Api.Models;
using System.Data.SqlClient;
using System.Web.Http;
using Seldara.Web.Vale.Repositorio;
using System.Web.Http.Cors;


namespace Seldara.Web.Api.Controllers
{
    /// <summary>
    /// Allows cross-origin calls from any origin, with any header and method.
    /// </summary>
    [EnableCors(origins: "*", headers: "*", methods: "*")]
	public class DISAPP_GET_LIMITE_VALEController : ApiController
	{

		public IHttpActionResult GET()
		{
            var r = new Repo();
            var limites = r.DISAPP_GET_LIMITE_VALE();
			return Ok(limites);
		}
	}
}
