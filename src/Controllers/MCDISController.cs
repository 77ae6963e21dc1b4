/*
 * Answers authorized GET requests from any origin by passing the id to Repo.micuenta and returning
 * the list it builds as 200 OK.
 */
using Seldara.Web.Api.Models;
using Seldara.Web.Vale.Repositorio;
using System.Collections.Generic;
using System.Web.Http;
using System.Web.Http.Cors;
using System.Web.Http.Description;

namespace Seldara.Web.Api.Controllers
{
    [Authorize]
    [EnableCors("*", "*", "*")]

    public class MCDISController : ApiController
    {
        // GET: api/MCDIS/5
        
        [ResponseType(typeof(MCDIS))]
        public IHttpActionResult Get(int id)
        {
            // Errors from Repo are not caught here and are left to Web API's own exception
            // handling.
            Repo Repo = new Repo();
            List<MCDIS> mensajes = Repo.micuenta(id);
            return Ok(mensajes);
        }


    }
}
