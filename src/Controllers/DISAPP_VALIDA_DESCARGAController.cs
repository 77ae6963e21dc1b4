/*
 * Passes the POST body's id_corte and zona integers to Repo.VALIDAR_DESCARGA_RELACION and returns
 * its result with 200 OK.
 */
using Seldara.Web.Api.Models;
using System.Data.SqlClient;
using System.Web.Http;
using Seldara.Web.Vale.Repositorio;

namespace Seldara.Web.Api.Controllers
{
	public class DISAPP_VALIDA_DESCARGAController : ApiController
	{
		public IHttpActionResult Post([FromBody]dynamic value)
		{
            int idcorte = value.id_corte;
            int zona = value.zona;

            // A new Repo is created for each request.
            Repo r = new Repo();
            return Ok(r.VALIDAR_DESCARGA_RELACION(idcorte,zona));
        }
	}
}
