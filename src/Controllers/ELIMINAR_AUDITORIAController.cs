/*
 * Deletes an audit for a POST that gives a user number and an audit id. Both values go to
 * Repo.eliminarAuditoria, whose result is returned with a 200 status.
 */
using System;
using System.Net.Http;
using System.Web.Http;

using Seldara.Web.Api.Models;
using Seldara.Web.Vale.Repositorio;

using Newtonsoft.Json;

namespace Seldara.Web.Api.Controllers
{
    public class ELIMINAR_AUDITORIAController : ApiController
    {
        public IHttpActionResult Post([FromBody] dynamic value )
        {
            try
            {

                int usuario = value.usuario;
                // The audit id is read from the member named idaudet. If that member is missing or
                // not numeric, the conversion to int throws and is caught below.
                int idaudit = value.idaudet;
                
                Repo repo = new Repo();
                // The audit id is passed first and the user second.
                var resultado = repo.eliminarAuditoria(idaudit , usuario);

                return Ok(resultado);

            }
            catch ( Exception e)
            {
                // Returns a 500 response that carries the exception.
                return InternalServerError(e);
                
            }

        }
    }
}
