/*
 * Dispatches a posted body on its opcion value. Option 1 inserts a rubro taken from the body's
 * rubro field and option 3 updates one, each returning the repository's message. Option 2 and any
 * other value do no repository work.
 */
using Seldara.Web.Api.Models;
using Seldara.Web.Vale.Repositorio;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Description;
using System.Web.Http.Controllers;
using System.Web.Http.Results;
using System.Web.Http.Cors;

namespace Seldara.Web.Api.Controllers
{
    public class INSERT_RUBRO_AUDITORIAController : ApiController
    {

        // POST: api/INSERT_RUBRO_AUDITORIA

        public IHttpActionResult Post([FromBody]dynamic value)
        {
            try
            {

                Repo repo = new Repo();
                if (value.opcion == 1)
                {
                    string valor = Convert.ToString(value.rubro);
                    
                    RUBRO_NUEVO_CALIFICACION rnc = JsonConvert.DeserializeObject<RUBRO_NUEVO_CALIFICACION>(valor);
                    string mensaje = repo.INSERT_RUBRO(rnc);
                    return Ok(mensaje);
                }
                else if (value.opcion == 2)
                {                   
                 
                    // Option 2 answers 200 with no body.
                    return Ok();
                }

                else if (value.opcion == 3)
                {
                    string valor = Convert.ToString(value.rubro);
                    // Option 3 reads the same rubro field as option 1, but as EDITAR_RUBRO, for
                    // Repo.UPDATE_RUBRO.
                    EDITAR_RUBRO r = JsonConvert.DeserializeObject<EDITAR_RUBRO>(valor);
                    string mensaje = repo.UPDATE_RUBRO(r);
                    return Ok(mensaje);
                }



                // An opcion value that matches no branch still succeeds, with an empty string as
                // the body.
                return Ok("");

            }
            catch (Exception ex)
            {

                // Exceptions from parsing or from either repository call become a 500 response.
                return InternalServerError(ex);
            }

        }



    }
}
