/*
 * Handles a bodyless POST by returning the RUBROS_AUDITORIAS list from the repository's RUBROS
 * call as 200 OK. Any exception becomes a 500 response carrying the exception.
 */
using Seldara.Web.Api.Models;
using Seldara.Web.Vale.Repositorio;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Web.Http;

namespace Seldara.Web.Api.Controllers
{
    public class SOLO_RUBROS_AUDITORIAController : ApiController
    {
        public IHttpActionResult Post()
        {

            try
            {
                Repo repo = new Repo();

                List<RUBROS_AUDITORIAS> solo_rubros = repo.RUBROS();

                return Ok(solo_rubros);
            }
            catch (Exception ex)
            {
                return InternalServerError(ex);
            }

        }

    }
}
