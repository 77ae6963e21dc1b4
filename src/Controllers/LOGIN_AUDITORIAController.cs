/*
 * Reads usuario and clave from the POST body, passes them to Repo.LOGIN_AUDITORIAS and returns its
 * result as 200 OK.
 */
using Seldara.Web.Api.Models;
using Seldara.Web.Vale.Repositorio;
using System;
using System.Net.Http;
using System.Web.Http;

namespace Seldara.Web.Api.Controllers
{
    public class LOGIN_AUDITORIAController : ApiController
    {
        public IHttpActionResult Post([FromBody] dynamic value)
        {
           


            try
            {

                // A missing or non-numeric usuario makes this dynamic conversion throw, and the
                // catch below turns that into a 500 response.
                int id = value.usuario;

                string contrasena = value.clave;

                Repo Repo = new Repo();

                var usr = Repo.LOGIN_AUDITORIAS(id, contrasena);

                return Ok(usr);

                


            }
            catch (Exception ex)
            {
                return InternalServerError(ex);
            }


        }
    }
}
