/*
 * Handles a bodyless POST by creating a Repo, calling selectCatalogoAuditoriaEditar and returning
 * its DATOS_AUDITORIA_EDITAR result as 200 OK.
 */
using Seldara.Web.Api.Models;
using Seldara.Web.Vale.Repositorio;
using System;
using System.Net.Http;
using System.Web.Http;

namespace Seldara.Web.Api.Controllers
{
    public class SELECT_CATALOFO_AUDITORIAController : ApiController
    {
        public IHttpActionResult Post()
        {
            try
            {
                Repo repo = new Repo();

                DATOS_AUDITORIA_EDITAR selection = repo.selectCatalogoAuditoriaEditar();

                return Ok(selection);
            }
            catch (Exception ex)
            {
                // Any exception, including one from the repository call, becomes a 500 response
                // carrying that exception.
                return InternalServerError(ex);
            }

        }

    }
}
