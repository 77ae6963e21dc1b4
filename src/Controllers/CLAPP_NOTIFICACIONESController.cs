/*
 * Returns the notifications the repository lists for the client number given in the request body.
 * Any exception is turned into a 500 response that carries it.
 */
using Seldara.Web.Api.Models;
using Seldara.Web.Vale.Repositorio;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Web.Http.Cors;
using System.Web.Http;

namespace Seldara.Web.Api.Controllers
{
    [EnableCors(origins: "*", headers: "*", methods: "*")]
    public class CLAPP_NOTIFICACIONESController : ApiController
    {
        public IHttpActionResult Post([FromBody] dynamic value)
        {
            try
            {
                // This conversion from the dynamic body runs at runtime, and if it fails, the
                // catch below answers with a 500.
                decimal numcte = value.numcte;
            


                Repo r = new Repo();

                List<Notificacion> notificaciones = r.get_Notificaciones_usuario(numcte);

                return Ok(notificaciones);
            }
            catch (Exception ex)
            {
                return InternalServerError(ex);
            }

        }

    }
}
