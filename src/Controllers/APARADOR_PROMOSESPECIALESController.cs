/*
 * Reads numalm and estilom from the POST body, gets the APARADOR_PROMOESPECIAL list for them from
 * a new Repo, and returns it with status 200, or a 500 on any exception.
 */
using System;
using System.Collections.Generic;
using Seldara.Web.Api.Models;
using Seldara.Web.Vale.Repositorio;
using System.Web.Http;


namespace Seldara.Web.Api.Controllers
{
    public class APARADOR_PROMOSESPECIALESController : ApiController
    {
        public IHttpActionResult Post([FromBody] object value)
        {
            try
            {
                int ALMACEN = ((dynamic)value).numalm;
                long ESTILO = ((dynamic)value).estilom;
                Repo repo = new Repo();
                // The arguments go estilo first, then almacén, so a body of {numalm: 5, estilom:
                // 900} calls APARADOR_GET_PROMOESPECIAL(900, 5).
                List<APARADOR_PROMOESPECIAL> Datos = repo.APARADOR_GET_PROMOESPECIAL(ESTILO, ALMACEN);
                return Ok(Datos);
            }
            catch (Exception ex)
            {
                return InternalServerError(ex);
            }
        }
    }
}
