/*
 * Handles a bodyless POST by returning the repository's soloAlmacenes list of
 * SOLO_ALMACENES_AUDITORIA as 200 OK. Any exception from the repository becomes a 500 response
 * that carries it.
 */
using Seldara.Web.Api.Models;
using Seldara.Web.Vale.Repositorio;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Web.Http;

namespace Seldara.Web.Api.Controllers
{
    public class SOLO_ALMACENES_AUDITORIAController : ApiController
    {
        public IHttpActionResult Post()
        {

            try
            {
                Repo repo = new Repo();

                List<SOLO_ALMACENES_AUDITORIA> solo_almacenes = repo.soloAlmacenes();

                return Ok(solo_almacenes);
            }
            catch (Exception ex)
            {
                return InternalServerError(ex);
            }

        }

    }
}
