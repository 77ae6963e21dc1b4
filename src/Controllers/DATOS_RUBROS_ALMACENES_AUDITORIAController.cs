/*
 * Handles a POST by reading the body's estatus field as an integer and returning the repository's
 * selectRubrosAlmacenesUpdateAuditoria result for it, or a 500 on any exception.
 */
using Seldara.Web.Api.Models;
using Seldara.Web.Vale.Repositorio;
using System;
using System.Web.Http;

namespace Seldara.Web.Api.Controllers
{
    public class DATOS_RUBROS_ALMACENES_AUDITORIAController : ApiController
    {
        public IHttpActionResult Post([FromBody]dynamic value)
        {
            try
            {
                // The integer is read from estatus, not from id, so callers must send it under
                // that field name.
                int idAuditoria = value.estatus;
                Repo repo = new Repo();
                DATOS_RUBROS_ALMACENES_AUDITORIA datos = repo.selectRubrosAlmacenesUpdateAuditoria(idAuditoria);
                return Ok(datos);
            }
            catch (Exception ex)
            {
                return InternalServerError(ex);
            }
        }
    }
}
