/*
 * Passes the POST body's plataforma, version and compilacion strings to
 * Repo.VALIDA_ACTUALIZACION_APP_DISTRIB and returns its result with 200 OK.
 */
using Seldara.Web.Api.Models;
using System.Data.SqlClient;
using System.Web.Http;
using Seldara.Web.Vale.Repositorio;

namespace Seldara.Web.Api.Controllers
{
	public class DISAPP_VALIDA_ACTUALIZACION_APPController : ApiController
	{
		public IHttpActionResult Post([FromBody]dynamic value)
		{
            // Members of the dynamic body are bound and converted at run time, not compile time.
            string plataforma = value.plataforma;
            string version = value.version;
            string compilacion = value.compilacion;
            Repo r = new Repo();
            return Ok(r.VALIDA_ACTUALIZACION_APP_DISTRIB(plataforma,version,compilacion));

        }
	}
}
