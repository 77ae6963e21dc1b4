/*
 * Handles a POST whose body carries a JSON text field named lista. It parses that text into an
 * EDITAR_CALIFICACION_AUDITORIA model, passes the model to Repo.updateCalificacion and returns
 * that method's string unchanged.
 */
using System;
using System.Net.Http;
using System.Web.Http;
using Seldara.Web.Api.Models;
using Seldara.Web.Vale.Repositorio;
using Newtonsoft.Json;

namespace Seldara.Web.Api.Controllers
{
    public class EDITAR_CALIFICACION_AUDITORIAController : ApiController
    {
        public string Post([FromBody] dynamic value )
        {
            try
            {
                // The body must have a lista member. Its string form is the JSON that the next
                // line parses.
                string lista = Convert.ToString(value.lista);

                EDITAR_CALIFICACION_AUDITORIA model = JsonConvert.DeserializeObject<EDITAR_CALIFICACION_AUDITORIA>(lista);

                Repo repo = new Repo();
                return repo.updateCalificacion(model);

            }
            catch (Exception e)
            {
                // Failures are not sent as an HTTP error status. The exception text is returned as
                // an ordinary string result.
                return e.ToString();
            }

        }
    }
}
