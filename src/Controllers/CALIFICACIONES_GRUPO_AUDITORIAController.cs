/*
 * Returns the audit ratings by rubric for one group: the group id is read from the posted body and
 * passed to a new Repo, and the list it returns is sent back.
 */
using System;
using System.Web.Http;
using Seldara.Web.Vale.Repositorio;
using Seldara.Web.Api.Models;
using System.Collections.Generic;

namespace Seldara.Web.Api.Controllers
{
    public class CALIFICACIONES_GRUPO_AUDITORIAController : ApiController
    {
        public IHttpActionResult Post([FromBody] dynamic value)
        {
            try
            {
                // The body's id member is converted to int at runtime, so if it is missing or not
                // numeric the exception goes to the catch below.
                int grupoId = value.id;
                Repo repo = new Repo();
                List<CALIFICACION_POR_RUBROS_AUDITORIA> grupoInspecciona = repo.calificacionPorGrupo(grupoId);
                return Ok(grupoInspecciona);
            }
            catch(Exception ex)
            {
                // Failures still return 200 OK, with the exception text as the body.
                return Ok(ex.ToString());
            }
        }
    }
}
