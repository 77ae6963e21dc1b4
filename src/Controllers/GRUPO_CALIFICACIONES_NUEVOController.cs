/*
 * Takes a posted body whose lista field holds a GRUPO_CALIFICACIONES_NUEVO object, rebuilds that
 * type from it and passes it to Repo.gruposCalificacionesNuevo, returning the repository's message
 * string in a 200 response.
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
    public class GRUPO_CALIFICACIONES_NUEVOController : ApiController
    {

        // POST: api/GRUPO_CALIFICACIONES_NUEVO
        public IHttpActionResult Post([FromBody]dynamic value)
        {
            try
            {
                // The lista member is turned back into JSON text so that it can be deserialized
                // into the typed model.
                string valor = Convert.ToString(value.lista);
                Repo repo = new Repo();
                GRUPO_CALIFICACIONES_NUEVO gcn = JsonConvert.DeserializeObject<GRUPO_CALIFICACIONES_NUEVO>(valor);
                string mensaje = repo.gruposCalificacionesNuevo(gcn);
                return Ok(mensaje);

            }
            catch (Exception ex)
            {

                // Any exception from parsing or from the repository call becomes a 500 response
                // carrying that exception.
                return InternalServerError(ex);
            }

        }

    }
}
