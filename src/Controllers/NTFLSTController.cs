/*
 * Exposes Repo.ListaNotificaciones to authorized callers from any origin through two GET
 * overloads, one taking a plain id and one binding an NTFLST from the URI, and each returns the
 * list as 200 OK.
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

    public class NTFLSTController : ApiController
    {
        // GET: api/NTFLST/5
        
      
        [ResponseType(typeof(NTFLST))]
        public IHttpActionResult Get(int id)
        {
            Repo Repo = new Repo();
            List<NTFLST> mensajes = Repo.ListaNotificaciones(id);
            return Ok(mensajes);
        }
        
        [ResponseType(typeof(NTFLST))]
        public IHttpActionResult Get([FromUri] NTFLST MENSAJE)
        {
            Repo Repo = new Repo();
            // Only NUMDIS and ID_MENSAJE of the bound object reach the repository.
            List<NTFLST> mensajes = Repo.ListaNotificaciones(MENSAJE.NUMDIS ,MENSAJE.ID_MENSAJE);
            return Ok(mensajes);
        }

    }
}
