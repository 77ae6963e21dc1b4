/*
 * Exposes Repo.ListaMensajes to authorized callers from any origin through two GET overloads, one
 * taking a plain id and one binding an MSGLST from the URI, and each returns the list as 200 OK.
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

    public class MSGLSTController : ApiController
    {
        // GET: api/MSGLST/5
        
      
        [ResponseType(typeof(MSGLST))]
        public IHttpActionResult Get(int id)
        {
            Repo Repo = new Repo();
            List<MSGLST> mensajes = Repo.ListaMensajes(id);
            return Ok(mensajes);
        }
        
        [ResponseType(typeof(MSGLST))]
        public IHttpActionResult Get([FromUri] MSGLST MENSAJE)
        {
            Repo Repo = new Repo();
            // Only NUMDIS and ID_MENSAJE of the bound object reach the repository.
            List<MSGLST> mensajes = Repo.ListaMensajes(MENSAJE.NUMDIS ,MENSAJE.ID_MENSAJE);
            return Ok(mensajes);
        }

    }
}
