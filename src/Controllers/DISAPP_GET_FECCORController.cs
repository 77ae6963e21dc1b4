/*
 * Forwards the POST body's id_corte and param fields to Repo.GET_FECHA_CORTE and returns its
 * result with 200 OK.
 */
using Seldara.Web.Api.Models;
using System.Data.SqlClient;
using System.Web.Http;
using Seldara.Web.Vale.Repositorio;

namespace Seldara.Web.Api.Controllers
{
	public class DISAPP_GET_FECCORController : ApiController
	{
		public IHttpActionResult Post([FromBody]dynamic value)
		{
            int IdCorte = value.id_corte;
            string parametro = value.param;
            Repo r = new Repo();
			return Ok(r.GET_FECHA_CORTE(IdCorte,parametro));
        }
	}
}
