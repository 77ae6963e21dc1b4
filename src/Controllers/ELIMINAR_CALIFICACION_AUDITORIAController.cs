/*
 * Deletes a grade record for a POST that gives its id and a user number. It calls
 * Repo.DeleteCalificacion and returns the result with a 200 status.
 */
using System;
using System.Net.Http;
using System.Web.Http;

using Seldara.Web.Api.Models;
using Seldara.Web.Vale.Repositorio;

using Newtonsoft.Json;

namespace Seldara.Web.Api.Controllers
{
    public class ELIMINAR_CALIFICACION_AUDITORIAController : ApiController
    {
        public IHttpActionResult Post([FromBody] dynamic value )
        {
            try
            {

                // Both members must convert to int, otherwise the request falls through to the
                // catch below.
                int id = value.id;
                int usuario = value.usuario;
                
                Repo repo = new Repo();
                var resultado = repo.DeleteCalificacion( id , usuario);

                return Ok(resultado);

            }
            catch ( Exception e)
            {
                // Any failure becomes a 500 response that carries the exception.
                return InternalServerError(e);
                
            }

        }
    }
}
