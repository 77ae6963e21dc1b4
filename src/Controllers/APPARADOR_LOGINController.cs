/*
 * Checks a numeric user and a password against the repository and returns whatever user data it
 * yields.
 */
using Seldara.Web.Vale.Repositorio;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Web.Http;

namespace Seldara.Web.Api.Controllers
{
    /// <summary>
    /// The class carries no Authorize attribute, so this login endpoint is open to unauthenticated
    /// callers.
    /// </summary>
    public class APPARADOR_LOGINController : ApiController
    {
        public IHttpActionResult Post([FromBody]dynamic value)
        {
            // Any exception from reading the dynamic body or from the repository becomes a 500
            // response that carries the exception.
            try
            {
                int usuario = value.usuario;
                string clave = value.clave;
                Repo repo = new Repo();
                var usuarios = repo.APPARADOR_LOGIN(usuario, clave);
                return Ok(usuarios);
            }
            catch (Exception ex)
            {
                return InternalServerError(ex);
            }

        }
    }
}
