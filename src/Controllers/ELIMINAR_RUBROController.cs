/*
 * Takes a POST body whose lista member holds JSON text and parses it into an
 * ELIMINAR_RUBRO_AUDITORIA model. It hands the model to Repo.eliminarRubro and returns that result
 * with a 200 status.
 */
using System;
using System.Net.Http;
using System.Web.Http;
using Seldara.Web.Api.Models;
using Seldara.Web.Vale.Repositorio;
using Newtonsoft.Json;

namespace Seldara.Web.Api.Controllers
{
    public class ELIMINAR_RUBROController : ApiController
    {
        public IHttpActionResult Post([FromBody] dynamic value)
        {
            try
            {
                string lista = Convert.ToString(value.lista);
                Repo repo = new Repo();

                // Bad or missing JSON throws here, so eliminarRubro is never reached.
                ELIMINAR_RUBRO_AUDITORIA modelo = JsonConvert.DeserializeObject<ELIMINAR_RUBRO_AUDITORIA>(lista);
                var resultado = repo.eliminarRubro(modelo);
                return Ok(resultado);

                
            } 
            
            catch (Exception e)
            {
                // Returns a 500 response that carries the exception.
                return InternalServerError(e);
            }


        }
            

    }
}
