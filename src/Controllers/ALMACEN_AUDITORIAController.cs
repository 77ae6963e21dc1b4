/*
 * Handles each POST, which takes no body, by asking a new Repo for the ALMACEN_AUDITOR list and
 * returning it with status 200.
 */
using System;
using System.Collections.Generic;
using Seldara.Web.Api.Models;
using Seldara.Web.Vale.Repositorio;
using System.Web.Http;

namespace Seldara.Web.Api.Controllers
{
    public class ALMACEN_AUDITORIAController : ApiController
    {
        public IHttpActionResult Post()
        {
            try
            {
                
                Repo repository = new Repo();
                List<ALMACEN_AUDITORIAS> Datos = repository.ALMACEN_AUDITOR();
                
                return Ok(Datos);
            }
            catch (Exception ex)
            {
                // Any exception from building the Repo or running the query becomes a 500 that
                // carries the exception.
                return InternalServerError(ex);
            }

        }
    }

}
