/*
 * Reads numalm and estilom from a POST body accepted from any origin, passes them to
 * Repo.BUEN_FIN_ARTICULO and returns its result as 200 OK, or a 500 carrying any exception.
 */
using Seldara.Web.Api.Models;
using Seldara.Web.Vale.Repositorio;
using System;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Cors;

namespace Seldara.Web.Api.Controllers
{
    [EnableCors("*", "*", "*")]
    public class PROMOCIONES_BUENFINController : ApiController
    {

        public IHttpActionResult Post([FromBody] dynamic value)
        {



            try
            {

                int numalm = value.numalm;

                // The body field read here is named estilom, not estilo.
                int estilo = value.estilom;


                Repo Repo = new Repo();

                var resultado = Repo.BUEN_FIN_ARTICULO(numalm , estilo);
              
                return Ok(resultado);




            }
            catch (Exception ex)
            {
                return InternalServerError(ex);
            }


        }




    }
}
