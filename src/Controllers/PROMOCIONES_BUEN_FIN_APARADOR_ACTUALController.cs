/*
 * Reads numalm and estilom from a JSON POST body, passes them to the repository's
 * BUEN_FIN_APARADOR_ACTUAL query and returns its list as 200 OK, or a 500 on any exception.
 */
using System;
using System.Collections.Generic;
using System.Web.Http;
using System.Web.Http.Cors;
using Seldara.Web.Vale.Repositorio;
using Seldara.Web.Api.Models;

namespace Seldara.Web.Api.Controllers
{
    public class PROMOCIONES_BUEN_FIN_APARADOR_ACTUALController:ApiController
    {
        public IHttpActionResult Post([FromBody]dynamic value)
        {
            try
            {
                // Both values are converted from the dynamic body, so an absent or non-integer
                // value throws.
                int numalm = value.numalm;
                int estilom = value.estilom;

                Repo repo = new Repo();
                List<BUEN_FIN_APARADOR_ACTUAL> resultado = repo.BUEN_FIN_APARADOR_ACTUAL(numalm, estilom);
                return Ok(resultado);
            }
            catch (Exception ex)
            {
                return InternalServerError(ex);
            }
        }
    }
}
