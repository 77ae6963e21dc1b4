/*
 * Handles a bodyless POST by returning the repository's totalGrupos list of TOTAL_GRUPOS_AUDITORIA
 * as 200 OK. Any exception thrown while building or querying the repository becomes a 500 carrying
 * it.
 */
using Seldara.Web.Api.Models;
using Seldara.Web.Vale.Repositorio;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Web.Http;

namespace Seldara.Web.Api.Controllers
{
    public class TOTAL_GRUPOS_AUDITORIAController : ApiController
    {
        public IHttpActionResult Post()
        {
            try
            {
                Repo repo = new Repo();

                List<TOTAL_GRUPOS_AUDITORIA> solo_grupos = repo.totalGrupos();

                return Ok(solo_grupos);
            }
            catch (Exception ex)
            {
                return InternalServerError(ex);
            }

        }

    }
}
