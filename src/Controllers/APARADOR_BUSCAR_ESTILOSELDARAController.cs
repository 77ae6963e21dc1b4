/*
 * Reads codigo from the POST body and passes it as a decimal to a new Repo's
 * APPARADOR_GET_ESTILO_SELDARA, then returns the resulting list with status 200; any error becomes
 * a 500.
 */
using System;
using System.Collections.Generic;
using Seldara.Web.Api.Models;
using Seldara.Web.Vale.Repositorio;
using System.Web.Http;


namespace Seldara.Web.Api.Controllers
{
    public class APARADOR_BUSCAR_ESTILOSELDARAController : ApiController
    {
        public IHttpActionResult Post([FromBody] object value)
        {
            try
            {

                // A body with no codigo that converts to decimal fails here at run time and ends
                // in the 500 below.
                decimal ESTILO = ((dynamic)value).codigo;
                Repo repo = new Repo();
                List<APARADOR_ESTILOSELDARA> Datos = repo.APPARADOR_GET_ESTILO_SELDARA(ESTILO);

                
                return Ok(Datos);
            }
            catch (Exception ex)
            {
                return InternalServerError(ex);
            }

        }

    }
}
