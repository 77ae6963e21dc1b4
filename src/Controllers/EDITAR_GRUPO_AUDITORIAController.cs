/*
 * Handles a POST by reading the lista JSON text from the body and parsing it into a
 * GRUPO_EDIT_CALIFICACION model. It sends the model to Repo.updateGrupos and wraps the result in a
 * 200 response.
 */
using System;
using System.Net.Http;
using System.Web.Http;
using Seldara.Web.Api.Models;
using Seldara.Web.Vale.Repositorio;
using Newtonsoft.Json;

namespace Seldara.Web.Api.Controllers
{
    public class EDITAR_GRUPO_AUDITORIAController : ApiController
    {
        public IHttpActionResult Post([FromBody] dynamic value )
        {
            try
            {
                string lista = Convert.ToString(value.lista);
                Repo repo = new Repo();
                // The Repo is created before parsing, so malformed JSON is caught only after that
                // point.
                GRUPO_EDIT_CALIFICACION model = JsonConvert.DeserializeObject<GRUPO_EDIT_CALIFICACION>(lista);

                var data = repo.updateGrupos(model);
               
                return Ok(data);

            }
            catch
            {
                // Any failure is swallowed and its details are dropped, including a missing lista
                // or bad JSON.
                return null;
            }
            
        }
    }
}
