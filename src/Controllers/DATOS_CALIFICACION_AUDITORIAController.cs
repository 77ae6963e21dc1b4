/*
 * Handles a POST by reading an id from the JSON body and returning the repository's
 * DATOS_CALIFICACION_AUDITORIA for that id.
 */
using Seldara.Web.Api.Models;
using Seldara.Web.Vale.Repositorio;
using System;
using System.Web.Http;

namespace Seldara.Web.Api.Controllers
{
    public class DATOS_CALIFICACION_AUDITORIAController : ApiController
    {
        public IHttpActionResult Post([FromBody]dynamic value)
        {
            try
            {
                // A missing or unconvertible id makes this dynamic conversion throw, so the
                // request ends as a 500 below.
                int idAuditoria = value.id;
                Repo repo = new Repo();
                DATOS_CALIFICACION_AUDITORIA datos = repo.DatosCalificacion(idAuditoria);
                return Ok(datos);
            }
            catch (Exception ex)
            {
                return InternalServerError(ex);
            }
        }
    }
}
