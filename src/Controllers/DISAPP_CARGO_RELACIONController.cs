/*
 * Handles a POST that sends webdis and id_corte to the repository's ACEPTA_CARGO_RELACION. It
 * returns the string that method gives back, wrapped in a one-element list of RESPONSE.
 */
using Seldara.Web.Api.Models;
using Seldara.Web.Vale.Repositorio;
using System.Collections.Generic;
using System.Web.Http;

namespace Seldara.Web.Api.Controllers
{
    public class DISAPP_CARGO_RELACIONController : ApiController
    {
        public IHttpActionResult Post([FromBody]dynamic value)
        {
            List<RESPONSE> respuestas = new List<RESPONSE>();
            try
            {
                string webDis = value.webdis;
                int idCorte = value.id_corte;
                Repo repo = new Repo();
                string response = repo.ACEPTA_CARGO_RELACION(webDis, idCorte);
                respuestas.Add(new RESPONSE { response = response });

            }
            catch
            {
                respuestas.Add(new RESPONSE { response = "ERROR" });
            }
            return Ok(respuestas);
        }
    }
}
