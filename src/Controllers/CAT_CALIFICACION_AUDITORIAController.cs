/*
 * Returns the audit rating catalog from a parameterless POST: a new Repo supplies the list, and it
 * is sent back unchanged.
 */
using System;
using System.Web.Http;
using Seldara.Web.Vale.Repositorio;
using Seldara.Web.Api.Models;
using System.Collections.Generic;

namespace Seldara.Web.Api.Controllers
{
    public class CAT_CALIFICACION_AUDITORIAController : ApiController
    {
        public IHttpActionResult Post()
        {
            try
            {
                Repo repo = new Repo();
                List<CALIFICACION_POR_RUBROS_AUDITORIA> catCalificaiones = repo.SELECT_CAT_CALIFICACION();
                return Ok(catCalificaiones);
            }
            catch (Exception ex)
            {
                // Errors still come back as 200 OK, as a string made of the "ERROR CONTROLLER"
                // prefix followed directly by the exception text.
                return Ok("ERROR CONTROLLER" + ex.ToString());
            }
        }
    }
}
